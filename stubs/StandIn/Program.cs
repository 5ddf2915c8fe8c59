// STAND-IN (not the maker's code). StandIn.exe replaces the maker's other programs that the agent
// (002_jalsavel) and the tool's diagnostics (001_UI GetLogProcessor) talk to:
//   - the SSO client on each user's PC        (TCP 4116, mode "client")
//   - the Event Log Monitor                    (TCP 4135, mode "elm")
//   - the Exchange Monitor                     (TCP 4136, mode "em")
// It speaks their side of the agent's marked-line protocol, as the agent's code reads it
// (SSOClientConnection.Commands.cs getCommandParamsFromMark, SSOClientResponse.cs getServerInfo / getVersionResponse /
// getLogEventInfo), from the input it is given.
//
// Command line:
//   mono StandIn.exe client <bind-ip> <user> <domain> [group ...] [--logdir DIR]
//   mono StandIn.exe elm    <bind-ip> [event-file] [--logdir DIR]
//   mono StandIn.exe em     <bind-ip> [event-file] [--logdir DIR]
// <bind-ip> is the address to listen on (127.0.0.x, so several "PCs" run on one machine).
// client: <user> is the user logged on to that PC, <domain> its NetBIOS domain, then its groups.
// elm/em: logon and logoff events are read from <event-file> (read, then followed for appended
// lines) or, without one, from standard input, one a line ("quotes" keep spaces in a value):
//   logon  <ip> <user> <domain> [group ...]
//   logoff <ip> [<user> [<domain>]]
// --logdir: folder of the stand-in's log file (default ./standin-logs/<mode>-<bind-ip>).
//
// Wire (lines end in CR LF; a mark is a first token "async-XXXX-CODE-SEQ-SETTINGS-CONN", echoed on
// every reply):
//   <mark> get user <ip>           -> <mark> N=1 IP=<ip> user="<u>" domain=<d> group="<g>" ...
//                                     (one N= record per user), or <mark> IP=<ip> ERROR="..."
//   <mark> get version <x>         -> <mark> N=1 IP=<bind-ip> product="..." version=... build=... OS="..."
//   <mark> get clear cache status  -> <mark> IP=<bind-ip> product="..." ADMD=<...> clear_cache=<...>
//   <mark> get elm debug status    -> <mark> IP=<bind-ip> product="..." debug=<...> API_version2=<...>
//   keep alive, set ..., admd connected|disconnected, reset, log off <ip>: taken, no answer; quit: closes.
//   pushed (elm/em) to the agent's connections:
//     async-0000-000F-<ip>-00-0 EVENT user IP=<ip> user="<u>" domain=<d> TYPE=logon|logoff group="<g>" ...
//   get encrypt <16 bytes>         -> "get encrypt 20 " + SHA1(challenge + Secret.hashKey) (20 bytes)
//   get log filecount<N>           -> 4-byte little-endian length + zip of the log files
//                                     (N > 0: only files written in the last N hours)
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UserDefine.Security;

namespace StandIn
{
    class Logon
    {
        public string User;
        public string Domain;
        public List<string> Groups = new List<string>();
    }

    class Program
    {
        static string mode, product, bindIP, logDir;
        static string clientUser, clientDomain;
        static List<string> clientGroups = new List<string>();

        static readonly object logLock = new object();
        static StreamWriter logWriter;

        static readonly object stateLock = new object();
        static Dictionary<string, List<Logon>> logons = new Dictionary<string, List<Logon>>();
        static List<Connection> connections = new List<Connection>();
        static List<string> unsentEvents = new List<string>();

        // Settings the agent sent.
        static string domainFilter = "", admd = "unknown", clearCache = "unset", debug = "off", apiVersion2 = "0";

        static int Usage()
        {
            Console.Error.WriteLine("StandIn.exe - stand-in for the SSO client, Event Log Monitor and Exchange Monitor");
            Console.Error.WriteLine("  StandIn.exe client <bind-ip> <user> <domain> [group ...] [--logdir DIR]   (port 4116)");
            Console.Error.WriteLine("  StandIn.exe elm    <bind-ip> [event-file] [--logdir DIR]                   (port 4135)");
            Console.Error.WriteLine("  StandIn.exe em     <bind-ip> [event-file] [--logdir DIR]                   (port 4136)");
            Console.Error.WriteLine("Event lines (event-file, followed, or standard input):");
            Console.Error.WriteLine("  logon  <ip> <user> <domain> [group ...]");
            Console.Error.WriteLine("  logoff <ip> [<user> [<domain>]]");
            return 1;
        }

        static int Main(string[] args)
        {
            List<string> a = new List<string>(args);
            int i = a.IndexOf("--logdir");
            if (i >= 0)
            {
                if (i + 1 >= a.Count)
                    return Usage();
                logDir = a[i + 1];
                a.RemoveRange(i, 2);
            }
            if (a.Count < 2)
                return Usage();
            mode = a[0];
            bindIP = a[1];
            int port;
            if (mode == "client" && a.Count >= 4)
            {
                port = 4116;
                product = "SSO Client";
                clientUser = a[2];
                clientDomain = a[3];
                clientGroups.AddRange(a.GetRange(4, a.Count - 4));
            }
            else if (mode == "elm" && a.Count <= 3)
            {
                port = 4135;
                product = "Event Log Monitor";
            }
            else if (mode == "em" && a.Count <= 3)
            {
                port = 4136;
                product = "Exchange Monitor";
            }
            else
                return Usage();
            IPAddress addr;
            if (!IPAddress.TryParse(bindIP, out addr))
                return Usage();

            if (logDir == null)
                logDir = Path.Combine(Path.Combine(Directory.GetCurrentDirectory(), "standin-logs"), mode + "-" + bindIP);
            Directory.CreateDirectory(logDir);
            logWriter = new StreamWriter(new FileStream(Path.Combine(logDir, "StandIn.log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            logWriter.AutoFlush = true;

            TcpListener listener = new TcpListener(addr, port);
            listener.Start();
            if (mode == "client")
                Log("{0} stand-in on {1}:{2}, user {3}, domain {4}, groups: {5}", product, bindIP, port, clientUser, clientDomain, string.Join("; ", clientGroups.ToArray()));
            else
                Log("{0} stand-in on {1}:{2}, events from {3}", product, bindIP, port, a.Count > 2 ? a[2] : "standard input");

            if (mode != "client")
            {
                Thread t = new Thread(ReadEvents);
                t.IsBackground = true;
                t.Start(a.Count > 2 ? a[2] : null);
            }
            while (true)
            {
                Connection conn = new Connection(listener.AcceptTcpClient());
                lock (stateLock)
                    connections.Add(conn);
                Thread t = new Thread(conn.Run);
                t.IsBackground = true;
                t.Start();
            }
        }

        internal static void Log(string format, params object[] args)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + string.Format(format, args);
            lock (logLock)
            {
                Console.WriteLine(line);
                logWriter.WriteLine(line);
            }
        }

        // Splits on spaces; a "quoted" part keeps its spaces.
        internal static List<string> Tokens(string s)
        {
            List<string> list = new List<string>();
            StringBuilder cur = new StringBuilder();
            bool inQuotes = false, any = false;
            foreach (char c in s)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    any = true;
                }
                else if ((c == ' ' || c == '\t') && !inQuotes)
                {
                    if (any)
                        list.Add(cur.ToString());
                    cur.Length = 0;
                    any = false;
                }
                else
                {
                    cur.Append(c);
                    any = true;
                }
            }
            if (any)
                list.Add(cur.ToString());
            return list;
        }

        static string GroupFields(List<string> groups)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string g in groups)
                sb.AppendFormat(" group=\"{0}\"", g);
            return sb.ToString();
        }

        // The N= records of the users logged on at ip, or an ERROR answer.
        internal static string UserAnswer(string ip)
        {
            if (mode == "client")
            {
                if (ip != bindIP)
                    return string.Format("IP={0} ERROR=\"{0} is not this PC ({1})\"", ip, bindIP);
                return string.Format("N=1 IP={0} user=\"{1}\" domain={2}{3}", ip, clientUser, clientDomain, GroupFields(clientGroups));
            }
            lock (stateLock)
            {
                List<Logon> list;
                if (!logons.TryGetValue(ip, out list) || list.Count == 0)
                    return string.Format("IP={0} ERROR=\"no logon seen for {0}\"", ip);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                        sb.Append(' ');
                    sb.AppendFormat("N={0} IP={1} user=\"{2}\" domain={3}{4}", i + 1, ip, list[i].User, list[i].Domain, GroupFields(list[i].Groups));
                }
                return sb.ToString();
            }
        }

        internal static string VersionAnswer()
        {
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("N=1 IP={0} product=\"{1}\" version={2}.{3}.{4} build={5} OS=\"{6}\"",
                bindIP, product, v.Major, v.Minor, v.Build, v.Revision, Environment.OSVersion);
        }

        internal static string ClearCacheAnswer()
        {
            lock (stateLock)
                return string.Format("IP={0} product=\"{1}\" ADMD={2} clear_cache={3}", bindIP, product, admd, clearCache);
        }

        internal static string DebugAnswer()
        {
            lock (stateLock)
                return string.Format("IP={0} product=\"{1}\" debug={2} API_version2={3}", bindIP, product, debug, apiVersion2);
        }

        // set keep-alive <i> <t> | set clear cache on|off | set debug on|off | set domain [filter] | set API_version2 <n> | set interval <n>
        internal static void TakeSetting(List<string> t)
        {
            lock (stateLock)
            {
                if (t.Count >= 4 && t[1] == "clear" && t[2] == "cache")
                    clearCache = t[3];
                else if (t.Count >= 3 && t[1] == "debug")
                    debug = t[2];
                else if (t[1] == "domain")
                    domainFilter = string.Join(" ", t.GetRange(2, t.Count - 2).ToArray());
                else if (t.Count >= 3 && t[1] == "API_version2")
                    apiVersion2 = t[2];
                else
                    return; // keep-alive, interval and the rest are only logged
            }
            Log("settings now: domain filter '{0}', clear cache {1}, debug {2}, API_version2 {3}", domainFilter, clearCache, debug, apiVersion2);
        }

        internal static void TakeAdmd(string status)
        {
            lock (stateLock)
                admd = status;
        }

        // reset (ip == null) forgets every logon; log off <ip> forgets those at ip.
        internal static void ForgetLogons(string ip)
        {
            lock (stateLock)
            {
                if (ip == null)
                    logons.Clear();
                else
                    logons.Remove(ip);
            }
            Log("forgot the logons {0}", ip == null ? "of every address" : "at " + ip);
        }

        // A connection that has sent a marked line is the agent's: it gets the events kept so far.
        internal static void BecameAgent(Connection c)
        {
            List<string> kept;
            lock (stateLock)
            {
                kept = new List<string>(unsentEvents);
                unsentEvents.Clear();
            }
            foreach (string line in kept)
            {
                Log("[{0}] push kept event: {1}", c.Remote, line);
                c.WriteLine(line);
            }
        }

        internal static void Closed(Connection c)
        {
            lock (stateLock)
                connections.Remove(c);
        }

        static void PushEvent(string type, string ip, Logon l)
        {
            string line = string.Format("async-0000-000F-{0}-00-0 EVENT user IP={0} user=\"{1}\" domain={2} TYPE={3}{4}",
                ip, l.User, l.Domain, type, GroupFields(l.Groups));
            List<Connection> agents;
            lock (stateLock)
            {
                agents = connections.FindAll(c => c.IsAgent);
                if (agents.Count == 0)
                {
                    unsentEvents.Add(line);
                    Log("no agent connected, event kept: {0}", line);
                    return;
                }
            }
            foreach (Connection c in agents)
            {
                Log("[{0}] push event: {1}", c.Remote, line);
                c.WriteLine(line);
            }
        }

        internal static void TakeEventLine(string line)
        {
            List<string> t = Tokens(line);
            if (t.Count == 0 || t[0].StartsWith("#"))
                return;
            if (t[0] == "logon" && t.Count >= 4)
            {
                Logon l = new Logon();
                l.User = t[2];
                l.Domain = t[3];
                l.Groups.AddRange(t.GetRange(4, t.Count - 4));
                lock (stateLock)
                {
                    List<Logon> list;
                    if (!logons.TryGetValue(t[1], out list))
                        logons[t[1]] = list = new List<Logon>();
                    list.RemoveAll(x => x.User.Equals(l.User, StringComparison.OrdinalIgnoreCase));
                    list.Insert(0, l);
                }
                PushEvent("logon", t[1], l);
            }
            else if (t[0] == "logoff" && t.Count >= 2)
            {
                List<Logon> gone = new List<Logon>();
                lock (stateLock)
                {
                    List<Logon> list;
                    if (logons.TryGetValue(t[1], out list))
                    {
                        gone = list.FindAll(x => t.Count < 3 || x.User.Equals(t[2], StringComparison.OrdinalIgnoreCase));
                        list.RemoveAll(x => gone.Contains(x));
                        if (list.Count == 0)
                            logons.Remove(t[1]);
                    }
                }
                if (gone.Count == 0 && t.Count >= 3)
                {
                    Logon l = new Logon();
                    l.User = t[2];
                    l.Domain = t.Count >= 4 ? t[3] : "";
                    gone.Add(l);
                }
                if (gone.Count == 0)
                    Log("logoff of {0}: no logon seen there and no user given, nothing to send", t[1]);
                foreach (Logon l in gone)
                    PushEvent("logoff", t[1], l);
            }
            else
                Log("event line not understood: {0}", line);
        }

        static void ReadEvents(object file)
        {
            try
            {
                if (file == null)
                {
                    string line;
                    while ((line = Console.In.ReadLine()) != null)
                        TakeEventLine(line);
                    Log("standard input closed: no more events");
                    return;
                }
                string path = (string)file;
                using (StreamReader r = new StreamReader(new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)))
                {
                    while (true)
                    {
                        string line = r.ReadLine();
                        if (line == null)
                            Thread.Sleep(500);
                        else
                            TakeEventLine(line);
                    }
                }
            }
            catch (Exception e)
            {
                Log("reading events failed: {0}", e.Message);
            }
        }

        // The zip of the stand-in's log files; hours > 0 keeps the files written in the last hours.
        internal static byte[] ZipLogs(int hours)
        {
            MemoryStream ms = new MemoryStream();
            lock (logLock)
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (string f in Directory.GetFiles(logDir))
                    {
                        if (hours > 0 && File.GetLastWriteTime(f) < DateTime.Now.AddHours(-hours))
                            continue;
                        ZipArchiveEntry e = zip.CreateEntry(Path.GetFileName(f));
                        using (Stream es = e.Open())
                        using (FileStream fs = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            fs.CopyTo(es);
                    }
                }
            }
            return ms.ToArray();
        }

        internal static byte[] EncryptAnswer(byte[] challenge)
        {
            byte[] temp = new byte[challenge.Length + Secret.hashKey.Length];
            challenge.CopyTo(temp, 0);
            Secret.hashKey.CopyTo(temp, challenge.Length);
            byte[] hash = SHA1.Create().ComputeHash(temp);
            byte[] head = Encoding.ASCII.GetBytes("get encrypt 20 ");
            byte[] answer = new byte[head.Length + hash.Length];
            head.CopyTo(answer, 0);
            hash.CopyTo(answer, head.Length);
            return answer;
        }
    }

    class Connection
    {
        static readonly byte[] ENCRYPT = Encoding.ASCII.GetBytes("get encrypt ");

        TcpClient client;
        NetworkStream stream;
        readonly object writeLock = new object();
        public string Remote;
        public volatile bool IsAgent;

        public Connection(TcpClient c)
        {
            client = c;
            stream = c.GetStream();
            Remote = c.Client.RemoteEndPoint.ToString();
        }

        public void Run()
        {
            Program.Log("[{0}] connected", Remote);
            List<byte> pending = new List<byte>();
            byte[] buf = new byte[4096];
            try
            {
                bool go = true;
                while (go)
                {
                    int n = stream.Read(buf, 0, buf.Length);
                    if (n <= 0)
                        break;
                    for (int k = 0; k < n; k++)
                        pending.Add(buf[k]);
                    go = Process(pending);
                }
            }
            catch (Exception e)
            {
                Program.Log("[{0}] connection error: {1}", Remote, e.Message);
            }
            Program.Closed(this);
            client.Close();
            Program.Log("[{0}] closed", Remote);
        }

        // Takes the whole commands in pending; false when the peer quit.
        bool Process(List<byte> pending)
        {
            while (pending.Count > 0)
            {
                int m = 0;
                while (m < pending.Count && m < ENCRYPT.Length && pending[m] == ENCRYPT[m])
                    m++;
                if (m == ENCRYPT.Length)
                {
                    // get encrypt carries 16 raw bytes and no line end.
                    if (pending.Count < ENCRYPT.Length + Secret.CHALLENGE_LENGTH)
                        return true;
                    byte[] challenge = pending.GetRange(ENCRYPT.Length, Secret.CHALLENGE_LENGTH).ToArray();
                    pending.RemoveRange(0, ENCRYPT.Length + Secret.CHALLENGE_LENGTH);
                    Program.Log("[{0}] received: get encrypt <{1}-byte challenge>", Remote, challenge.Length);
                    Write(Program.EncryptAnswer(challenge));
                    continue;
                }
                int eol = pending.FindIndex(b => b == 10 || b == 13);
                if (eol < 0)
                    return true;
                string line = Encoding.UTF8.GetString(pending.GetRange(0, eol).ToArray()).Trim();
                pending.RemoveRange(0, eol + 1);
                if (line.Length > 0 && !HandleLine(line))
                    return false;
            }
            return true;
        }

        bool HandleLine(string line)
        {
            string mark = null;
            string rest = line;
            int sp = line.IndexOf(' ');
            string first = sp < 0 ? line : line.Substring(0, sp);
            if (first.StartsWith("async-"))
            {
                mark = first;
                rest = sp < 0 ? "" : line.Substring(sp + 1);
            }
            List<string> t = Program.Tokens(rest);
            bool keepAlive = t.Count >= 2 && t[0] == "keep" && t[1] == "alive";
            if (!keepAlive)
                Program.Log("[{0}] received: {1}", Remote, line);
            if (mark != null && !IsAgent)
            {
                IsAgent = true;
                Program.BecameAgent(this);
            }
            if (t.Count == 0 || keepAlive)
                return true;

            if (t[0] == "quit")
                return false;
            if (t[0] == "get" && t.Count >= 2)
            {
                if (t[1] == "user" && t.Count >= 3)
                    Answer(mark, Program.UserAnswer(t[2]));
                else if (t[1] == "version")
                    Answer(mark, Program.VersionAnswer());
                else if (t[1] == "clear" && t.Count >= 4 && t[2] == "cache" && t[3] == "status")
                    Answer(mark, Program.ClearCacheAnswer());
                else if (t[1] == "elm" && t.Count >= 4 && t[2] == "debug" && t[3] == "status")
                    Answer(mark, Program.DebugAnswer());
                else if (t[1] == "log" && t.Count >= 3 && t[2].StartsWith("filecount"))
                {
                    int hours;
                    int.TryParse(t[2].Substring("filecount".Length), out hours);
                    byte[] zip = Program.ZipLogs(hours);
                    byte[] answer = new byte[4 + zip.Length];
                    BitConverter.GetBytes((uint)zip.Length).CopyTo(answer, 0);
                    zip.CopyTo(answer, 4);
                    Program.Log("[{0}] sending a {1}-byte zip of the logs (filecount{2})", Remote, zip.Length, hours);
                    Write(answer);
                }
                else
                    Program.Log("[{0}] not understood, no answer", Remote);
            }
            else if (t[0] == "set" && t.Count >= 2)
                Program.TakeSetting(t);
            else if (t[0] == "admd" && t.Count >= 2)
                Program.TakeAdmd(t[1]);
            else if (t[0] == "reset")
                Program.ForgetLogons(null);
            else if (t[0] == "log" && t.Count >= 3 && t[1] == "off")
                Program.ForgetLogons(t[2]);
            else
                Program.Log("[{0}] not understood, no answer", Remote);
            return true;
        }

        void Answer(string mark, string text)
        {
            string line = mark == null ? text : mark + " " + text;
            Program.Log("[{0}] answer: {1}", Remote, line);
            WriteLine(line);
        }

        public void WriteLine(string line)
        {
            Write(Encoding.UTF8.GetBytes(line + "\r\n"));
        }

        void Write(byte[] bytes)
        {
            try
            {
                lock (writeLock)
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
            }
            catch (Exception e)
            {
                Program.Log("[{0}] write failed: {1}", Remote, e.Message);
            }
        }
    }
}
