using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml;
using des_namespace;
using Xunit;

namespace jalsavel.Tests
{
    /// <summary>
    /// Runs an agent in its own AppDomain in which jalsavel.exe is the entry assembly, so that the
    /// agent finds its files beside the exe as the service does; its console is served on a free
    /// port by the agent's own OnConnected.
    /// </summary>
    public class AgentDomain : MarshalByRefObject
    {
        private JALSAVEL agent;
        private TcpServer server;

        public string ExePath()
        {
            return new JALSAVEL().getExePath();
        }

        /// <summary>
        /// Saves xml beside the exe, its element encrypted as the tool does (tool's key).
        /// </summary>
        public void SaveAsTool(string fileName, string xml, string element)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            if (element != null)
            {
                DesClass.initKeyInfo(Utils.Constants.DES_KEY, Utils.Constants.DES_IV);
                DesClass des = DesClass.getInstance();
                des.Encrypt(doc, element, "EntryElemId", des.encryptor, "SAGTKEYNAME");
            }
            doc.Save(Path.Combine(ExePath(), fileName));
        }

        public int StartConsole()
        {
            JALSAVEL.logToFile = false;
            agent = new JALSAVEL();
            agent.loadUserCreds("Users.xml");
            int port;
            server = ServeConsole(agent, out port);
            return port;
        }

        /// <summary>
        /// The agent's console, served by its own OnConnected on a free port.
        /// </summary>
        internal static TcpServer ServeConsole(JALSAVEL agent, out int port)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            TcpServer server = new TcpServer(port);
            MethodInfo onConnected = typeof(JALSAVEL).GetMethod("OnConnected", BindingFlags.NonPublic | BindingFlags.Instance);
            server.Connected += (TcpServer.TcpServerEventDlgt)Delegate.CreateDelegate(typeof(TcpServer.TcpServerEventDlgt), agent, onConnected);
            server.StartListening();
            return server;
        }

        /// <summary>
        /// An object of T in a new AppDomain in which jalsavel.exe is the entry assembly.
        /// </summary>
        internal static T Create<T>(out AppDomain domain)
        {
            string exe = typeof(JALSAVEL).Assembly.Location;
            domain = AppDomain.CreateDomain("agent", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(exe) });
            // Main only reports that it needs mono-service, and makes jalsavel.exe the entry assembly
            domain.ExecuteAssembly(exe);
            return (T)domain.CreateInstanceFromAndUnwrap(typeof(T).Assembly.Location, typeof(T).FullName);
        }

        public void Stop()
        {
            server.StopListening();
        }
    }

    public class ReloadTests : IDisposable
    {
        private AppDomain domain;
        private AgentDomain runner;
        private string exePath;
        private int port;

        public ReloadTests()
        {
            runner = AgentDomain.Create<AgentDomain>(out domain);
            exePath = runner.ExePath();
            foreach (string f in new string[] { "Users.xml", "AdInfos.xml", "SSOConfig.xml" })
                File.Delete(Path.Combine(exePath, f));
            port = runner.StartConsole();
        }

        public void Dispose()
        {
            runner.Stop();
            foreach (string f in new string[] { "Users.xml", "AdInfos.xml", "SSOConfig.xml" })
                File.Delete(Path.Combine(exePath, f));
            AppDomain.Unload(domain);
        }

        /// <summary>
        /// Opens a console connection, sends the lines and returns everything the agent wrote until
        /// it closed the connection or went quiet.
        /// </summary>
        private string Talk(params string[] lines)
        {
            using (TcpClient c = new TcpClient("127.0.0.1", port))
            {
                NetworkStream s = c.GetStream();
                byte[] data = Encoding.UTF8.GetBytes(string.Join("\r\n", lines) + "\r\n");
                s.Write(data, 0, data.Length);
                s.ReadTimeout = 1500;
                StringBuilder sb = new StringBuilder();
                byte[] buf = new byte[4096];
                try
                {
                    int n;
                    while ((n = s.Read(buf, 0, buf.Length)) > 0)
                        sb.Append(Encoding.UTF8.GetString(buf, 0, n));
                }
                catch (IOException)
                {
                }
                return sb.ToString();
            }
        }

        [Fact]
        public void BuiltInUsersWithoutUsersXml()
        {
            Assert.Contains("User admin logged in", Talk("login admin readwrite"));
        }

        [Fact]
        public void LoadUserAndLoadConfigReadWhatTheToolSaves()
        {
            runner.SaveAsTool("Users.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><Users>"
                + "<User><uid>7</uid><name>carol</name><password>c a</password><type>0</type><ADRight>2</ADRight><UserRight>2</UserRight></User></Users>", "Users");
            runner.SaveAsTool("AdInfos.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><ADInfos><ADInfo><Id>3</Id><DomainName>example.com</DomainName>"
                + "<NetbiosDomain>EXAMPLE</NetbiosDomain><ip>127.0.0.1;127.0.0.2</ip><port>389</port><SearchingDN>searcher@example.com</SearchingDN>"
                + "<DnType>1</DnType><SearchingPwd>secret</SearchingPwd></ADInfo></ADInfos>", "ADInfos");
            Assert.EndsWith("\r\nOK\r\n", Talk("load user"));
            // with more than one domain entry the agent also clears the clients' domain filter
            Assert.Contains("\r\nOK\r\nOK - domain filter is off\r\n", Talk("load config"));
            string reply = Talk("login carol \"c a\"", "list user", "list config");
            Assert.Contains("User carol logged in", reply);
            Assert.Contains("uid=7, name=carol", reply);
            Assert.DoesNotContain("name=admin", reply);
            // one domain with two servers gives two entries, each with the searching user split out
            Assert.Contains("id=3, domain=example.com, netbios=EXAMPLE, IP=127.0.0.1, port=389, s_dn=[dn string=searcher@example.com (user=searcher", reply);
            Assert.Contains("id=3, domain=example.com, netbios=EXAMPLE, IP=127.0.0.2,", reply);
        }

        [Fact]
        public void SetTimeoutSavesAndLoadAgentInfoReads()
        {
            string set = Talk("login admin readwrite", "set timeout 120", "set timeout 5", "get timeout");
            Assert.EndsWith("\r\nOK\r\nERROR\r\nTimeout=120\r\n", set);
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(exePath, "SSOConfig.xml"));
            Assert.Equal("120", doc.SelectSingleNode("SSOConfig/CacheDataTime").InnerText);

            runner.SaveAsTool("SSOConfig.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><SSOConfig><CacheDataTime>300</CacheDataTime><EnableAPIV2>1</EnableAPIV2></SSOConfig>", null);
            Talk("load agentinfo");
            string reply = Talk("login admin readwrite", "get timeout", "get status");
            Assert.Contains("Timeout=300", reply);
            Assert.Contains("Event Log Monitor API: 2", reply);
        }
    }
}
