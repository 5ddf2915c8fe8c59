using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using jalsavel;
using structs_namespace;
using types_namespace;
using Xunit;

namespace jalsavel.Tests
{
    // Issue 4: the lookup of the user at an IP through an SSO client.
    public class LookupTests
    {
        static readonly JALSAVEL agent = new JALSAVEL();

        [Fact]
        public void MonitorThreadAsksTheSSOClientAndCachesItsAnswer()
        {
            typeof(JALSAVEL).GetField("priorityArray", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(agent,
                new SSOAgentContactsPriority[] { SSOAgentContactsPriority.SSOCLIENT, SSOAgentContactsPriority.UNSET_PRIORITY });
            agent.threadRunningEvent.Set();
            TcpListener client = new TcpListener(IPAddress.Parse("127.0.0.77"), JALSAVEL.SSO_CLIENT_PORT);
            client.Start();
            var listen = new JALSAVEL.SSOClientsListenThread(agent);
            var process = new JALSAVEL.SSOClientsProcessCommandsThread(agent);
            var monitor = new JALSAVEL.MonitorThread(agent, 64);
            new Thread(listen.beginThread).Start();
            new Thread(process.beginThread).Start();
            new Thread(monitor.beginThread).Start();
            try
            {
                GetUserCommandParams gucp = new GetUserCommandParams(Guid.NewGuid().ToString());
                gucp.server = gucp.dest_server = "127.0.0.77";
                gucp.cmd = new MyCommand("get user 127.0.0.77");
                lock (agent.pendingList)
                    agent.pendingList.Add(gucp);

                // the stand-in PC: answers the marked get user with the mark
                using (TcpClient c = client.AcceptTcpClient())
                {
                    StreamReader r = new StreamReader(c.GetStream());
                    StreamWriter w = new StreamWriter(c.GetStream());
                    string line;
                    while (!(line = r.ReadLine()).Contains(" get user "))
                    {
                    }
                    string mark = line.Split(' ')[0];
                    Assert.StartsWith("async-0000-000A-127.0.0.77-00-0", mark);
                    w.Write(mark + " N=1 IP=127.0.0.77 user=\"alice\" domain=EXAMPLE group=\"Sales\"\r\n");
                    w.Flush();
                    for (int i = 0; i < 100 && !agent.servers.ContainsKey("127.0.0.77"); i++)
                        Thread.Sleep(50);
                }
                Assert.True(agent.servers.ContainsKey("127.0.0.77"));
                UserInfo ui = agent.servers["127.0.0.77"].users[0];
                Assert.Equal("alice", ui.username);
                Assert.Equal(new List<string> { "Sales" }, ui.groups);
                Assert.True(agent.cmdAuthSuccessDict.ContainsKey("127.0.0.77"));
            }
            finally
            {
                listen.isRunning = process.isRunning = monitor.isRunning = false;
                client.Stop();
                agent.CloseAllSSOClientConnections();
            }
        }

        [Fact]
        public void ReplyWithTwoUsersKeepsTheFirstUsersLastField()
        {
            SSOClientResponse r = new SSOClientResponse("async-0000-000A-10.0.0.5-00-0 N=1 IP=10.0.0.5 user=\"a\" domain=D group=\"g1\" N=2 IP=10.0.0.5 user=\"b\" domain=D group=\"g2\"");
            ServerInfo si = r.getServerInfo();
            Assert.Equal(2, si.users.Count);
            Assert.Equal(new List<string> { "g1" }, si.users[0].groups);
            Assert.Equal(new List<string> { "g2" }, si.users[1].groups);
        }

        [Fact]
        public void VersionReplyKeepsVersionAndBuildForTheStatusWindow()
        {
            var conn = new JALSAVEL.SSOClientConnection(agent, "127.0.0.1", JALSAVEL.SSO_CLIENT_PORT);
            Commands c = new Commands();
            c.strCommand = "async-0000-000G-127.0.0.1-00-0 N=1 IP=127.0.0.1 product=\"SSO Client\" version=1.2.3 build=45 OS=\"Unix\"\r\n";
            c.strIP = conn.IP;
            c.port = conn.port;
            conn.processReceivedResponse(c);
            // the tool's StatusForm.parseIPVersion reads "<ip> Version:<version>(build <build>)"
            Assert.Equal("1.2.3 (build 45)", conn.clientVersion);
        }
    }
}
