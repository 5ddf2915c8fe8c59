/*
 * Checks the Event Log Monitor contacts on one shared agent. A logon event adds a cache entry for
 * its IP and a logoff removes it. MonitorConnectionThread connects to a configured monitor, sends
 * a set keep-alive and then asks for its version. Replies are passed in as Commands made by From.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using jalsavel;
using structs_namespace;
using Xunit;

namespace jalsavel.Tests
{
    // Issue 5: the Event Log Monitor and Exchange Monitor contacts.
    public class MonitorTests
    {
        static readonly JALSAVEL agent = new JALSAVEL();

        /// <summary>
        /// Wraps text as a Commands from the connection's IP and port, the form
        /// processReceivedResponse takes for a received reply.
        /// </summary>
        internal static Commands From(JALSAVEL.SSOClientConnection conn, string text)
        {
            Commands c = new Commands();
            c.strCommand = text;
            c.strIP = conn.IP;
            c.port = conn.port;
            return c;
        }

        [Fact]
        public void LogonEventFillsTheCacheAndLogoffEmptiesIt()
        {
            var elm = new JALSAVEL.EventLogMonitorConnection(agent, "127.0.0.1");
            // A logon event creates the cache entry under the event's IP, with its user and group.
            elm.processReceivedResponse(From(elm, "async-0000-000F-10.0.0.9-00-0 EVENT user IP=10.0.0.9 user=\"bob\" domain=EXAMPLE TYPE=logon group=\"Sales\"\r\n"));
            Assert.Equal("bob", agent.servers["10.0.0.9"].users[0].username);
            Assert.Equal("Sales", agent.servers["10.0.0.9"].users[0].groups[0]);

            // A logoff for the same user and IP removes the whole entry.
            elm.processReceivedResponse(From(elm, "async-0000-000F-10.0.0.9-00-0 EVENT user IP=10.0.0.9 user=\"bob\" domain=EXAMPLE TYPE=logoff\r\n"));
            Assert.False(agent.servers.ContainsKey("10.0.0.9"));
        }

        [Fact]
        public void ConnectionThreadConnectsAConfiguredMonitorAndSendsItsSettings()
        {
            EventLogMonitor m = new EventLogMonitor();
            m.domain = "EXAMPLE.COM";
            m.IP = "127.0.0.78";
            agent.ELMList.Add(m);
            TcpListener monitor = new TcpListener(IPAddress.Parse(m.IP), JALSAVEL.ELM_CLIENT_PORT);
            monitor.Start();
            var mct = new JALSAVEL.MonitorConnectionThread(agent);
            new Thread(mct.beginThread).Start();
            try
            {
                using (TcpClient c = monitor.AcceptTcpClient())
                {
                    StreamReader r = new StreamReader(c.GetStream());
                    Assert.StartsWith("async-0000-000N-", r.ReadLine());   // set keep-alive
                    string line;
                    // Lines between the keep-alive and the version request are skipped.
                    while (!(line = r.ReadLine()).Contains("get version"))
                    {
                    }
                    Assert.StartsWith("async-0000-000G-127.0.0.78-", line);
                    // By the time the version request arrives, the connection is registered under
                    // the monitor's IP.
                    Assert.True(agent.ELMDict.ContainsKey(m.IP));
                }
            }
            finally
            {
                // Clearing isRunning, stopping the listener and closing the ELM connections ends
                // the thread's work even when an assert fails.
                mct.isRunning = false;
                monitor.Stop();
                agent.CloseAllELMConnections();
            }
        }

    }
}
