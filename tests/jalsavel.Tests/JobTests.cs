/*
 * Runs the agent's jobs end to end. Each test builds a JALSAVEL with one read-write console user
 * and serves its console on a free loopback port through AgentDomain.ServeConsole. It then drives
 * the console with Line, writing command lines and reading replies. Peers are TcpListeners bound
 * on 127.0.9.x at the agent's client ports: either the agent's worker threads, started by Run,
 * connect to them, or Contact connects a connection object and registers it in the agent's
 * dictionary. Each opened resource pushes a cleanup onto stops, and Dispose runs them newest
 * first. Private fields are set or read by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using jalsavel;
using types_namespace;
using Xunit;

namespace jalsavel.Tests
{
    // Logs in an AppDomain of its own, apart from the other tests' static log settings.
    public class LogRotation : MarshalByRefObject
    {
        /// <summary>
        /// Sets the static log fields so the next log call meets a file that is already over its
        /// limit, with the size check due at once. FullLogIsArchivedAndThirtyKept expects this
        /// single log call to archive the existing file.
        /// </summary>
        public void LogPastMaxLength(string dir)
        {
            JALSAVEL.logPath = dir;
            JALSAVEL.logToFile = true;
            const BindingFlags st = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(JALSAVEL).GetField("logFileMaxLength", st).SetValue(null, 0); // megabytes: any content is past it
            typeof(JALSAVEL).GetField("logCheckTime", st).SetValue(null, DateTime.MinValue);
            JALSAVEL.log("after");
        }
    }

    // One test per agent job, through the agent's threads and its console (TcpServer + OnConnected, free port);
    // the stand-in contacts are TcpListeners on 127.0.9.x.
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Short names for the agent's SSO client, Event Log Monitor and Exchange Monitor ports,
        /// where the listeners bind.
        /// </summary>
        private const int SSO = JALSAVEL.SSO_CLIENT_PORT, ELM = JALSAVEL.ELM_CLIENT_PORT, EM = JALSAVEL.EM_CLIENT_PORT;
        private JALSAVEL agent = new JALSAVEL();
        private int port;
        private List<Action> stops = new List<Action>();

        /// <summary>
        /// File logging is turned off so tests write no log file. The admin user with rights 2 is
        /// what Console logs in as. The console stop is pushed first, so Dispose runs it last.
        /// </summary>
        public JobTests()
        {
            JALSAVEL.logToFile = false;
            agent.UserCredsList.Add(new UserCredsInfo { username = "admin", password = "readwrite", ad_right = 2, user_right = 2 });
            stops.Add(AgentDomain.ServeConsole(agent, out port).StopListening);
            stops.Add(() => { agent.CloseAllSSOClientConnections(); agent.CloseAllELMConnections(); agent.CloseAllExchMonConnections(); });
        }

        /// <summary>
        /// Reversing makes cleanups run newest first: sockets, listeners and worker flags go before
        /// the connection close-all and the console server.
        /// </summary>
        public void Dispose()
        {
            stops.Reverse();
            stops.ForEach(a => a());
        }

        /// <summary>
        /// A line reader over one TcpClient. The 10-second read timeout makes ReadLine throw when a
        /// peer stays silent, so a test fails instead of hanging.
        /// </summary>
        private class Line
        {
            public TcpClient c;
            private StreamReader r;

            public Line(TcpClient c)
            {
                this.c = c;
                c.GetStream().ReadTimeout = 10000;
                r = new StreamReader(c.GetStream());
            }

            /// <summary>
            /// The byte count is the UTF-8 length of s plus 2 for the CRLF, which matches the
            /// length of the encoded buffer.
            /// </summary>
            public void Say(string s) => c.GetStream().Write(Encoding.UTF8.GetBytes(s + "\r\n"), 0, Encoding.UTF8.GetByteCount(s) + 2);

            // the first line that contains text; null when the peer closed first
            public string Wait(string text)
            {
                string l;
                // Lines before the match are consumed and lost, so a later Wait only sees what
                // follows.
                while ((l = r.ReadLine()) != null && !l.Contains(text))
                {
                }
                return l;
            }
        }

        private TcpListener Listen(string ip, int p)
        {
            TcpListener l = new TcpListener(IPAddress.Parse(ip), p);
            l.Start();
            // Registering Stop frees the address and port for the next test.
            stops.Add(l.Stop);
            return l;
        }

        private Line Accept(TcpListener l)
        {
            // Poll takes microseconds: 10,000,000 is 10 seconds. If the agent never connects, the
            // test fails here rather than blocking in AcceptTcpClient.
            Assert.True(l.Server.Poll(10000000, SelectMode.SelectRead));
            Line line = new Line(l.AcceptTcpClient());
            stops.Add(line.c.Close);
            return line;
        }

        private Line Console(int p, bool login)
        {
            Line l = new Line(new TcpClient("127.0.0.1", p));
            stops.Add(l.c.Close);
            // The banner is read first so that later Waits start at the replies to this test's
            // commands.
            l.Wait("Agent Version");
            if (login)
            {
                l.Say("login admin readwrite");
                l.Wait("logged in");
            }
            return l;
        }

        private void Run(object worker)
        {
            // beginThread is called by reflection on a background thread, so a worker that never
            // returns does not keep the test process alive. Cleanup clears the worker's isRunning
            // field.
            new Thread(() => worker.GetType().GetMethod("beginThread").Invoke(worker, null)) { IsBackground = true }.Start();
            stops.Add(() => worker.GetType().GetField("isRunning").SetValue(worker, false));
        }

        private void ReadReplies()
        {
            // Set before the reply threads start, so they find the event already signaled.
            agent.threadRunningEvent.Set();
            Run(new JALSAVEL.SSOClientsListenThread(agent));
            Run(new JALSAVEL.SSOClientsProcessCommandsThread(agent));
        }

        // a contact connection made as MonitorConnectionThread and askSSOClient make theirs
        private Line Contact<T>(Dictionary<string, T> dict, T conn) where T : JALSAVEL.SSOClientConnection
        {
            // The listener starts before Connect(3000) so that the connect finds it. The
            // connection is stored under the dictionary's lock, keyed by its IP, and the accepted
            // server side is returned for the test to read and answer.
            TcpListener l = Listen(conn.IP, conn.port);
            Assert.True(conn.Connect(3000));
            lock (dict)
                dict[conn.IP] = conn;
            return Accept(l);
        }

        /// <summary>
        /// Replaces the agent's private priority array, so lookups only try the given contact types
        /// in that order.
        /// </summary>
        private void Priority(params SSOAgentContactsPriority[] p) =>
            typeof(JALSAVEL).GetField("priorityArray", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(agent, p);

        private void Cached(string ip, int seconds)
        {
            // A cache entry holding user bob, whose expiry is set `seconds` from now. The tests
            // use -1 for an entry that is already expired.
            ServerInfo si = new ServerInfo(ip, new MyCommand("get user " + ip));
            si.users.Add(new UserInfo { username = "bob", logon_domain = "EXAMPLE" });
            si.forceExpiration(seconds);
            lock (agent.servers)
                agent.servers[ip] = si;
        }

        /// <summary>
        /// The first token of a request, its async tag. A reply starting with it lets the agent
        /// match the reply to its request.
        /// </summary>
        private static string Mark(string line) => line.Split(' ')[0];

        private static void Poll(Func<bool> done)
        {
            // At most 100 checks 100 ms apart, about 10 seconds, then a final assert that fails if
            // the condition never held.
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        [Fact]
        public void AddUsersQueuesAndAnswersBoth()
        {
            // Only SSO clients are asked, so MonitorThread sends each queued address to the
            // listener on that IP.
            Priority(SSOAgentContactsPriority.SSOCLIENT);
            ReadReplies();
            TcpListener[] pcs = { Listen("127.0.9.1", SSO), Listen("127.0.9.2", SSO) };
            Line fw = Console(port, true);
            fw.Say("add users 127.0.9.1,127.0.9.2");
            Assert.Equal("OK", fw.Wait("OK")); // answered before the addresses are queued
            Poll(() => agent.pendingList.Count == 2);
            Assert.Equal(new[] { "127.0.9.1", "127.0.9.2" }, agent.pendingList.ConvertAll(g => g.server));
            // The monitor thread starts only after both addresses are queued, so the order check
            // above sees the pending list untouched.
            Run(new JALSAVEL.MonitorThread(agent, 64));
            foreach (TcpListener pc in pcs)
            {
                Line c = Accept(pc);
                string ip = ((IPEndPoint)pc.LocalEndpoint).Address.ToString();
                c.Say(Mark(c.Wait(" get user " + ip)) + " N=1 IP=" + ip + " user=\"u" + ip[8] + "\" domain=D group=\"G\"");
            }
            List<string> answers = new List<string> { fw.Wait("N=1"), fw.Wait("N=1") };
            // The two answers can arrive in either order, so they are sorted before comparing.
            answers.Sort();
            for (int i = 1; i <= 2; i++)
            {
                Assert.Equal("async-u" + i + " N=1 IP=127.0.9." + i + " user=\"u" + i + "\" domain=D server=127.0.9." + i + " group=\"G\"", answers[i - 1]);
                Assert.True(agent.servers.ContainsKey("127.0.9." + i));
            }
        }

        [Fact]
        public void GetVersionIpAndAllAnswerTheAsker()
        {
            ReadReplies();
            Line pc = Contact(agent.scctDict, new JALSAVEL.SSOClientConnection(agent, "127.0.9.3", SSO));
            Line fw = Console(port, true);
            // One command carries its own async tag and one uses "all"; both must reach the single
            // registered contact.
            foreach (string cmd in new[] { "async-7 get version 127.0.9.3", "get version all" })
            {
                fw.Say(cmd);
                string asked = pc.Wait(" get version 127.0.9.3");
                Assert.Contains("-000G-", asked);
                pc.Say(Mark(asked) + " N=1 IP=127.0.9.3 product=\"P Q\" version=1.2 build=3 OS=L");
                // The answer keeps whatever preceded "get": "async-7 " for the first command and
                // nothing for the second.
                Assert.Equal(cmd.Substring(0, cmd.IndexOf("get")) + "IP:127.0.9.3, Product:P Q, Version:1.2, Build:3, hosted OS:L", fw.Wait("IP:"));
            }
        }

        [Fact]
        public void GetStatusDetailListsContactsAndLists()
        {
            // No reply threads are started, because this job only reports the connection
            // dictionaries and the pending and processing lists.
            Contact(agent.scctDict, new JALSAVEL.SSOClientConnection(agent, "127.0.9.4", SSO));
            Contact(agent.ELMDict, new JALSAVEL.EventLogMonitorConnection(agent, "127.0.9.4"));
            agent.pendingList.Add(new GetUserCommandParams("p") { server = "10.1.2.3" });
            agent.processingList.Add(new GetUserCommandParams("q") { server = "10.1.2.4", query_priority = SSOAgentContactsPriority.SSOCLIENT });
            Line fw = Console(port, true);
            fw.Say("get status detail");
            // Each Wait reads forward, so the entries must appear in this order.
            foreach (string e in new[] { "## SSO Client connections list: 1", "127.0.9.4 Version:", "## Event Log Monitor connections list: 1",
                "127.0.9.4 Version:", "## Pending IP list: 1", "10.1.2.3", "## Processing IP list: 1", "10.1.2.4 - querying SSOClient" })
                Assert.NotNull(fw.Wait(e));
        }

        [Fact]
        public void RefreshAsksBeforeExpiryAndRemovesExpired()
        {
            Priority(SSOAgentContactsPriority.SSOCLIENT);
            ReadReplies();
            TcpListener pc = Listen("127.0.9.5", SSO);
            Cached("127.0.9.5", 10);
            Cached("10.1.2.6", -1);
            Run(new JALSAVEL.MonitorThread(agent, 64));
            Run(new JALSAVEL.RefreshCacheThread(agent));
            Line c = Accept(pc);
            string mark = Mark(c.Wait(" get user 127.0.9.5"));
            // "-000A-" is the tag code the agent uses for a get user request.
            Assert.StartsWith("async-0000-000A-127.0.9.5-00-0", mark);
            c.Say(mark + " N=1 IP=127.0.9.5 user=\"bob\" domain=EXAMPLE group=\"Sales\"");
            // An expiry above 30 seconds shows the reply replaced the 10-second entry.
            Poll(() => agent.servers["127.0.9.5"].iSecondsTillExpiration() > 30 && !agent.servers.ContainsKey("10.1.2.6"));
            Assert.Equal(new List<string> { "Sales" }, agent.servers["127.0.9.5"].users[0].groups);
            Assert.True(agent.cmdAuthSuccessDict.ContainsKey("127.0.9.5"));
        }

        [Fact]
        public void FirewallStatusReachesMonitorsAndClearsCache()
        {
            Line elm = Contact(agent.ELMDict, new JALSAVEL.EventLogMonitorConnection(agent, "127.0.9.6"));
            Cached("10.1.2.8", 600);
            Run(new JALSAVEL.CheckClearCacheThread(agent));
            Line fw = Console(port, false);
            var mcts = (List<JALSAVEL.MyConnectionThread>)typeof(JALSAVEL).GetField("mctsList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(agent);
            // Waits until the console connection has its MyConnectionThread in the private list.
            Poll(() => mcts.Count == 1);
            // the "list info" peer check always refuses here: the firewall's connection gets the state a passed check
            // leaves (MyConnectionThread.Commands.cs), and the agent's own code then takes "set clear cache on" as the firewall's
            mcts[0].isTelnetConnection_ = false;
            fw.Say("set clear cache on");
            Assert.Equal("OK", fw.Wait("OK"));
            // Turning clear cache on tells the Event Log Monitor that admd connected, with a
            // "-000L-" tag. The cache is kept while the firewall stays connected.
            Assert.Contains("-000L-", elm.Wait("admd connected"));
            Assert.True(agent.servers.ContainsKey("10.1.2.8"));
            // Closing the firewall's connection sends "admd disconnected" ("-000M-"), and with
            // clear cache on the cache empties.
            fw.c.Close();
            Assert.Contains("-000M-", elm.Wait("admd disconnected"));
            Poll(() => agent.servers.Count == 0);
        }

        [Fact]
        public void MonitorCommandsAndRepliesAreForwarded()
        {
            ReadReplies();
            Line elm = Contact(agent.ELMDict, new JALSAVEL.EventLogMonitorConnection(agent, "127.0.9.7"));
            Line em = Contact(agent.EMDict, new JALSAVEL.ExchangeMonitorConnection(agent, "127.0.9.7"));
            Line fw = Console(port, true);
            // A log off command is passed to the Exchange Monitor.
            fw.Say("log off 10.1.2.7");
            Assert.NotNull(em.Wait(" log off 10.1.2.7"));
            foreach (string q in new[] { "get clear cache status", "get elm debug status" })
            {
                fw.Say(q);
                // Each answer's state is the question's length, 22 and 20, so each forwarded
                // answer can be matched to its question. The agent forwards the answer without the
                // tag.
                elm.Say(Mark(elm.Wait(q + " 127.0.9.7")) + " IP=127.0.9.7 state=" + q.Length);
                Assert.Equal("IP=127.0.9.7 state=" + q.Length, fw.Wait("IP=127.0.9.7"));
            }
        }

        private T In<T>()
        {
            // Unloading the domain is pushed onto stops, so Dispose tears down everything created
            // in it.
            AppDomain d;
            T t = AgentDomain.Create<T>(out d);
            stops.Add(() => AppDomain.Unload(d));
            return t;
        }

        [Fact]
        public void DroppedSourceLosesItsConnections()
        {
            // The agent runs in its own domain so that it reads EventLogMonitors.xml from beside
            // the exe.
            AgentDomain runner = In<AgentDomain>();
            TcpListener elmL = Listen("127.0.9.8", ELM), emL = Listen("127.0.9.8", EM);
            // {0} is first filled with "EXCHANGE_MONITOR&gt;", putting the Exchange Monitor in the
            // priority, then with "", dropping it. "&gt;" is ">" escaped for XML.
            string xml = "<Settings><Version>2</Version><Priority>EVENT_LOG_MONITOR&gt;{0}ACTIVE_DIRECTORY_SERVER</Priority><Contacts>0</Contacts>"
                + "<ELMS><ELM><Domain>D</Domain><Type>Event Log Monitor</Type><IP>127.0.9.8</IP></ELM><ELM><Domain>D</Domain>"
                + "<Type>Exchange Monitor</Type><IP>127.0.9.8</IP></ELM></ELMS></Settings>";
            int p = runner.StartConsole();
            // Pushed before runner.Stop, so the console stops first and the file is deleted
            // afterwards.
            stops.Add(() => File.Delete(Path.Combine(runner.ExePath(), "EventLogMonitors.xml")));
            stops.Add(runner.Stop);
            runner.SaveAsTool("EventLogMonitors.xml", string.Format(xml, "EXCHANGE_MONITOR&gt;"), "Settings");
            Console(p, false).Say("load eventlogmonitors");
            Line elm = Accept(elmL), em = Accept(emL);
            Assert.NotNull(em.Wait("get version"));
            Assert.NotNull(elm.Wait("get version"));
            runner.SaveAsTool("EventLogMonitors.xml", string.Format(xml, ""), "Settings");
            Console(p, false).Say("load eventlogmonitors");
            // "\0" never appears in a line, so Wait returns null only once the agent has closed
            // the Exchange Monitor connection.
            Assert.Null(em.Wait("\0"));
            Assert.False(elm.c.Client.Poll(0, SelectMode.SelectRead)); // the kept source's connection stays open
        }

        [Fact]
        public void FullLogIsArchivedAndThirtyKept()
        {
            // A fresh temporary directory, removed with its contents by cleanup.
            string dir = Path.Combine(Path.GetTempPath(), "jobtests-" + Guid.NewGuid().ToString("N")), zips = Path.Combine(dir, "agent_logs");
            Directory.CreateDirectory(zips);
            stops.Add(() => Directory.Delete(dir, true));
            for (int i = 0; i < 30; i++)
            {
                File.WriteAllText(Path.Combine(zips, i + ".log.gz"), "");
                // Thirty empty archives dated 40 down to 11 days old, so 0.log.gz is the oldest.
                File.SetLastWriteTime(Path.Combine(zips, i + ".log.gz"), DateTime.Now.AddDays(i - 40));
            }
            File.WriteAllText(Path.Combine(zips, "raw.log"), "left by an unfinished compression");
            File.WriteAllText(Path.Combine(dir, "jalsavel.log"), "full\n");
            // Runs in its own domain so the static log settings it changes do not reach the other
            // tests.
            In<LogRotation>().LogPastMaxLength(dir);
            // Thirty old archives, the raw copy and the new archive make 32; removing two leaves
            // 30.
            Assert.Equal(30, Directory.GetFiles(zips).Length); // the oldest archive and the raw copy are gone
            Assert.False(File.Exists(Path.Combine(zips, "0.log.gz")));
            string[] zip = Directory.GetFiles(zips, "jalsavel_*.log.gz");
            // The new archive holds the log's previous content.
            using (StreamReader sr = new StreamReader(new GZipStream(File.OpenRead(zip[0]), CompressionMode.Decompress)))
                Assert.Equal("full\n", sr.ReadToEnd());
            Assert.EndsWith("after\n", File.ReadAllText(Path.Combine(dir, "jalsavel.log")));
            Assert.DoesNotContain("full", File.ReadAllText(Path.Combine(dir, "jalsavel.log")));
        }
    }
}
