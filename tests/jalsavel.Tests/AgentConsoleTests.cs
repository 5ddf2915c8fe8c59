/*
 * Talks to the agent's command console over TCP as a client would, sending CRLF-terminated lines
 * and checking the replies. Each test gets a fresh agent with one admin account and a console on a
 * free port, and Dispose stops that listener. Console4114 reads the greeting when it connects.
 * Send writes a command and then reads lines until one contains a marker or the connection closes,
 * so each test picks a marker that appears first in the last reply line it wants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using jalsavel;
using Microsoft.Win32;
using Xunit;

namespace jalsavel.Tests
{
    /// <summary>
    /// The agent's command console: a JALSAVEL instance whose own OnConnected handler serves a
    /// TcpServer on a free port (the service itself listens on 4114).
    /// </summary>
    public class AgentConsoleTests : IDisposable
    {
        private JALSAVEL agent;
        private TcpServer server;
        private int port;

        public AgentConsoleTests()
        {
            JALSAVEL.logToFile = false;
            agent = new JALSAVEL();
            // The only account; login admin readwrite in the tests below uses it.
            agent.UserCredsList.Add(new UserCredsInfo { uid = 0, username = "admin", password = "readwrite", type = 0, ad_right = 2, user_right = 2 });
            // ServeConsole returns the server and sets port to the port it chose, which the client
            // connects to.
            server = AgentDomain.ServeConsole(agent, out port);
        }

        public void Dispose()
        {
            server.StopListening();
        }

        /// <summary>
        /// A telnet-style client: each command is one CRLF line; replies are read line by line.
        /// </summary>
        private class Console4114 : IDisposable
        {
            private TcpClient client;
            private StreamReader reader;
            public string Greeting;

            public Console4114(int port)
            {
                client = new TcpClient("127.0.0.1", port);
                // With a five-second read timeout, a missing reply makes ReadLine throw an
                // IOException instead of blocking forever.
                client.GetStream().ReadTimeout = 5000;
                reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                // The console sends its greeting first; reading it here means each Send starts at
                // a command's reply.
                Greeting = reader.ReadLine();
            }

            /// <summary>
            /// Sends cmd and returns the reply lines up to and including the first one that
            /// contains last; null in the list means the agent closed the connection.
            /// </summary>
            public void Write(string cmd)
            {
                // Writes without reading, so the reply stays buffered and is read by the next
                // Send.
                byte[] data = Encoding.UTF8.GetBytes(cmd + "\r\n");
                client.GetStream().Write(data, 0, data.Length);
            }

            public List<string> Send(string cmd, string last)
            {
                Write(cmd);
                List<string> lines = new List<string>();
                while (true)
                {
                    string line = reader.ReadLine();
                    lines.Add(line);
                    // ReadLine returns null once the agent closes the stream, so a dropped
                    // connection ends the loop instead of spinning.
                    if (line == null || line.Contains(last))
                        return lines;
                }
            }

            public void Dispose()
            {
                client.Close();
            }
        }

        [Fact]
        public void SignOnHelpAndQuit()
        {
            using (Console4114 c = new Console4114(port))
            {
                Assert.StartsWith("Agent Version ", c.Greeting);
                Assert.Contains(" Build ", c.Greeting);
                List<string> help = c.Send("help", "Terminate the connection");
                // Before login, help leaves out list config; after login it includes it, so the
                // help text depends on the login state.
                Assert.DoesNotContain(help, l => l.StartsWith("list config"));
                Assert.Equal("User admin logged in", c.Send("login admin readwrite", "admin")[0]);
                help = c.Send("help", "Terminate the connection");
                Assert.Contains(help, l => l.StartsWith("list config"));
                // No line contains "logged out\0", so reading goes on until the agent closes the
                // connection, and the list ends with null.
                Assert.Equal(new string[] { "admin logged out", null }, c.Send("quit", "logged out\0").ToArray());
            }
        }

        [Fact]
        public void WrongPasswordAndNoLoginAreRefused()
        {
            using (Console4114 c = new Console4114(port))
            {
                // With "." as the marker, the read stops at the first line containing a dot.
                Assert.Equal("Please login first.", c.Send("list user", ".")[0]);
                Assert.Equal("ERROR. Password incorrect", c.Send("login admin readonly", "ERROR")[0]);
                // An unknown name gets a different error from a wrong password.
                Assert.Equal("ERROR. No thus user", c.Send("login nobody x", "ERROR")[0]);
                Assert.Equal("Please login first.", c.Send("get timeout", ".")[0]);
            }
        }

        [Fact]
        public void ListInfoPeerCheckRefusesWithAsyncPrefix()
        {
            using (Console4114 c = new Console4114(port))
            {
                // The refusal keeps the async prefix that was sent with the command.
                Assert.Equal("async-42 Invalid command", c.Send("async-42 list info abcdef", "Invalid")[0]);
                Assert.Equal("async-43 Invalid command", c.Send("async-43 list UI abcdef", "Invalid")[0]);
                // the refused UI check does not log the connection in
                Assert.Equal("Please login first.", c.Send("list user", ".")[0]);
            }
        }

        [Fact]
        public void SetUserThenListAndFlush()
        {
            using (Console4114 c = new Console4114(port))
            {
                c.Send("login admin readwrite", "admin");
                // The marker "O" is met by the OK line.
                Assert.Equal("OK", c.Send("set user IP=10.9.8.7 user=\"John Smith\" domain=EXAMPLE server=dc1 group=\"Domain Users\"", "O")[0]);
                string listed = c.Send("list", "10.9.8.7")[0];
                // Quoted values come back quoted; expires= follows with a value the test does not
                // check.
                Assert.StartsWith("N=1 IP=10.9.8.7 user=\"John Smith\" domain=EXAMPLE server=dc1 group=\"Domain Users\" expires=", listed);
                Assert.Equal("OK", c.Send("flush 10.9.8.7", "O")[0]);
                // The first flush removed the entry, so the second finds nothing and answers
                // ERROR.
                Assert.Equal("ERROR", c.Send("flush 10.9.8.7", "ERROR")[0]);
                // the cache is empty: "list" writes nothing, the next reply line is the timeout's
                c.Write("list");
                Assert.StartsWith("Timeout=", c.Send("get timeout", "Timeout")[0]);
            }
        }

        [Fact]
        public void CommandsMissingWordsAreAnsweredWithError()
        {
            using (Console4114 c = new Console4114(port))
            {
                c.Send("login admin readwrite", "admin");
                // Both commands lack a word, and each is answered with a bare ERROR.
                Assert.Equal("ERROR", c.Send("set clear cache", "ERROR")[0]);
                Assert.Equal("ERROR", c.Send("get clear", "ERROR")[0]);
            }
        }

        [Fact]
        public void DomainFilterOffIsKeptInRegistry()
        {
            const string key = "HKEY_CURRENT_USER\\Software\\SyriRio\\SSOAgent";
            // The earlier value is kept so that finally can restore it, or delete the value if
            // there was none.
            object before = Registry.GetValue(key, "DomainFilter", null);
            try
            {
                using (Console4114 c = new Console4114(port))
                {
                    c.Send("login admin readwrite", "admin");
                    // the second line answers the "set domain" that the filter change runs
                    Assert.Equal(new string[] { "OK - domain filter is turned off", "OK - domain filter is off" },
                        c.Send("set domainfilter off", "filter is off").ToArray());
                    // Registry.GetValue returns null for a missing value, so this also checks that
                    // the agent wrote it.
                    Assert.Equal("off", Registry.GetValue(key, "DomainFilter", null));
                        // The marker "NetBIOS" ends the read at the domain reply, whose end shows
                        // the filter state.
                        Assert.EndsWith("status=turned OFF", c.Send("get domain", "NetBIOS")[0]);
                }
            }
            finally
            {
                // flushed at once, as the agent writes it, so that the test host's exit keeps it
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\SyriRio\\SSOAgent"))
                {
                    // Put back the value the test found, or remove the one the agent created;
                    // false keeps the delete from throwing when no value exists.
                    if (before != null)
                        k.SetValue("DomainFilter", before);
                    else
                        k.DeleteValue("DomainFilter", false);
                    k.Flush();
                }
            }
        }

        [Fact]
        public void StopEndsConsoleConnections()
        {
            using (Console4114 c = new Console4114(port))
            {
                c.Send("login admin readwrite", "admin");
                // MyStop is called directly on the agent, and the console connection must close.
                agent.MyStop();
                // No line contains "\0", so only a closed connection ends the read, and the sole
                // line is null.
                Assert.Equal(new string[] { null }, c.Send("help", "\0").ToArray());
            }
        }

        [Fact]
        public void CommandLineTokens()
        {
            // The async prefix is split off, quotes group words and are removed, the double space
            // yields no empty token, and originalCommand keeps the raw text with its CRLF.
            MyCommand cmd = new MyCommand("async-0001 login  \"my user\" \"pa ss\"\r\n");
            Assert.Equal("async-0001", cmd.asyncPrefix);
            Assert.Equal(new string[] { "login", "my user", "pa ss" }, cmd.cmdArray);
            Assert.Equal("async-0001 login  \"my user\" \"pa ss\"\r\n", cmd.originalCommand);
            // an unpaired quote: plain split on spaces
            Assert.Equal(new string[] { "set", "user", "user=\"a" }, new MyCommand("set user user=\"a").cmdArray);
        }
    }
}
