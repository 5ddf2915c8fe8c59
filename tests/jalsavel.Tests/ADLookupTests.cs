using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using jalsavel;
using structs_namespace;
using Xunit;

namespace jalsavel.Tests
{
    /// <summary>
    /// Issue 6: the Active Directory lookup against the AD stand-in (stubs/ldap, running) and the
    /// netapi32 stand-in (bin/libnetapi32.so, users file named by NETAPI32_USERS_FILE).
    /// </summary>
    public class ADLookupTests : IDisposable
    {
        /// <summary>
        /// Static, so the library setup and the domain entry happen once per run; the tests share
        /// the agent's lists, and the instance constructor resets them.
        /// </summary>
        private static readonly JALSAVEL agent;
        private static readonly ADInfo example;
        /// <summary>
        /// Listener on the current test's port 445; it stays null when the test leaves the port
        /// closed.
        /// </summary>
        private TcpListener pc;

        static ADLookupTests()
        {
            // the netapi32 stand-in is looked up next to jalsavel.exe (a shadow copy under the test host)
            string so = Path.Combine(Path.GetDirectoryName(typeof(JALSAVEL).Assembly.Location), "libnetapi32.so");
            // The copy happens only when the file is absent, so later runs reuse the one already
            // beside the assembly.
            if (!File.Exists(so))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../bin/libnetapi32.so"), so);
            string users = Path.Combine(Path.GetTempPath(), "adlookup-netapi32-users.txt");
            File.WriteAllText(users, "127.0.6.2 alice EXAMPLE\n127.0.6.3 carol EXAMPLE\n127.0.6.4 dave EXAMPLE\n");
            Environment.SetEnvironmentVariable("NETAPI32_USERS_FILE", users);

            // Set before the agent is constructed, so the agent writes no log file.
            JALSAVEL.logToFile = false;
            agent = new JALSAVEL();
            example = new ADInfo { DomainName = "example.com", NetbiosDomain = "EXAMPLE", IP = "127.0.0.1", port = 389,
                s_dn_type = 1, s_dn_string = "Administrator@example.com", s_pwd = "Admin123" };
            // SearchDN is built from the filled entry, so the entry's fields must be set before
            // this line.
            example.s_dn = new ADInfo.SearchDN(example);
            agent.ADList.Add(example);
        }

        public ADLookupTests()
        {
            // Every test uses the same agent, so results cached by an earlier test must not leak
            // into this one.
            agent.servers.Clear();
            agent.cmdAuthSuccessDict.Clear();
            agent.m_forcedLDAPGroups.Clear();
            agent.m_forcedLDAPGroups.Add("0"); // what getForcedLDAPGroups reads when jalsavel.ini lacks the key
        }

        public void Dispose()
        {
            if (pc != null)
                pc.Stop();
        }

        /// <summary>The PC's port 445 (SMB) is open.</summary>
        private void open445(string ip)
        {
            pc = new TcpListener(IPAddress.Parse(ip), 445);
            pc.Start();
        }

        private JALSAVEL.LookupIPThread lookup(string ip, out MyCommand cmd)
        {
            GetUserCommandParams gucp = new GetUserCommandParams(Guid.NewGuid().ToString());
            gucp.server = gucp.dest_server = ip;
            gucp.cmd = cmd = new MyCommand("get user " + ip);
            JALSAVEL.LookupIPThread lit = new JALSAVEL.LookupIPThread(agent, gucp);
            // found and the thread list are read right after beginThread returns, so the lookup
            // must finish within this call and leave the list empty.
            lit.beginThread();
            Assert.Empty(agent.lookupIPThreadList);
            return lit;
        }

        [Fact]
        public void GetUserAnswersTheLoggedOnUserWithDirectoryGroups()
        {
            open445("127.0.6.2");
            // With these group settings the reply lists short group names; the next test, with
            // zeros, gets full distinguished names.
            agent.m_groupNest = 1;
            agent.m_groupRule = "1";
            agent.enableAD = true;
            agent.UserCredsList.Add(new UserCredsInfo { uid = 0, username = "admin", password = "readwrite", type = 0, ad_right = 2, user_right = 2 });
            int port;
            // The command travels through the real console on a free port, as a client's would.
            TcpServer server = AgentDomain.ServeConsole(agent, out port);
            JALSAVEL.MonitorThread monitor = new JALSAVEL.MonitorThread(agent, 64);
            new Thread(monitor.beginThread).Start();
            try
            {
                using (TcpClient c = new TcpClient("127.0.0.1", port))
                {
                    c.GetStream().ReadTimeout = 20000;
                    StreamReader r = new StreamReader(c.GetStream(), Encoding.UTF8);
                    // Discards the greeting; the ReadLine after the write discards the login
                    // reply, which leaves the get user answer.
                    r.ReadLine();
                    byte[] data = Encoding.UTF8.GetBytes("login admin readwrite\r\nget user 127.0.6.2\r\n");
                    c.GetStream().Write(data, 0, data.Length);
                    r.ReadLine();
                    Assert.Equal("N=1 IP=127.0.6.2 user=\"alice\" domain=example.com server= group=\"Sales\" group=\"Staff\"", r.ReadLine());
                }
                // strFrom records the source of the cached user, "AD" for a directory lookup.
                Assert.Equal("AD", agent.cmdAuthSuccessDict["127.0.6.2"].strFrom);
                Assert.Equal("alice", agent.servers["127.0.6.2"].users[0].username);
            }
            finally
            {
                // Done in finally so that a failing assertion still stops the monitor thread and
                // the listener.
                monitor.isRunning = false;
                server.StopListening();
            }
        }

        [Fact]
        public void LogonEventWithoutGroupsOrWithAForcedGroupGetsTheDirectoryGroups()
        {
            agent.m_groupNest = 0;
            agent.m_groupRule = "0";
            // An event naming this forced group gets the directory's groups in place of its own.
            agent.m_forcedLDAPGroups.Add("Staff");
            var elm = new JALSAVEL.EventLogMonitorConnection(agent, "127.0.0.1");
            // Three logon events: one with no group, one with the forced group, and one with
            // another group that is kept as sent.
            foreach (string e in new[] { "10.0.6.5 user=alice domain=EXAMPLE", "10.0.6.6 user=carol domain=EXAMPLE group=\"CN=Staff,\"", "10.0.6.7 user=bob domain=EXAMPLE group=Other" })
            {
                elm.processReceivedResponse(MonitorTests.From(elm, "async-0000-000F-0.0.0.0-00-0 EVENT user IP=" + e + " TYPE=logon\r\n"));
            }
            // A user without groups gets the directory's groups as full distinguished names.
            Assert.Equal(new List<string> { "CN=Sales,CN=Users,DC=example,DC=com" }, agent.servers["10.0.6.5"].users[0].groups);
            Assert.Equal(new List<string> { "CN=Staff,CN=Users,DC=example,DC=com" }, agent.servers["10.0.6.6"].users[0].groups);
            Assert.Equal(new List<string> { "Other" }, agent.servers["10.0.6.7"].users[0].groups);
        }

        [Fact]
        public void ClosedPort445AnswersNoUser()
        {
            MyCommand cmd;
            Assert.False(lookup("127.0.6.3", out cmd).found);
            // The closed port is recorded on the command, and nothing is cached for the address.
            Assert.True(cmd.isPort445TestedFromExternal);
            Assert.False(cmd.isPort445Open);
            Assert.Empty(agent.servers);
        }

        [Fact]
        public void UserTheDirectoryLacksAnswersNoUser()
        {
            open445("127.0.6.4");
            MyCommand cmd;
            Assert.False(lookup("127.0.6.4", out cmd).found);
            // The port is open, yet the directory has no entry for the user, so neither the user
            // cache nor the success record gets an entry.
            Assert.True(cmd.isPort445Open);
            Assert.Empty(agent.servers);
            Assert.Empty(agent.cmdAuthSuccessDict);
        }
    }
}
