/*
 * Serves one console connection. The constructor numbers it from a counter shared by all
 * connections, and WorkerThread sends the version greeting, assembles received bytes into lines
 * and passes each to runLine, which builds a MyCommand and runs it through runCommand. Replies go
 * out through NsWriteLine, which holds writeLock because lookup threads answering through
 * sendUserAnswer write to the same socket. When the loop ends for any reason the socket is shut
 * down and closed and the object removes itself from parent.mctsList, after which findAsker no
 * longer routes answers to its connection_no.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// One connection to the command console on port 4114 (firewall, telnet admin or the tool).
        /// </summary>
        public partial class MyConnectionThread
        {
            /// <summary>
            /// Shared by all connections; numbers start at 1 because 0 stands for no console
            /// connection in askContact and findAsker.
            /// </summary>
            private static uint connectionCounter = 0;
            private static object connectionCounterLock = new object();

            public JALSAVEL parent;
            public Thread thread;
            /// <summary>
            /// Set false in WorkerThread's finally; MonitorThread and findAsker check it before
            /// sending answers to this connection.
            /// </summary>
            public volatile bool isRunning = true;
            /// <summary>
            /// Put into the mark of each get user this connection causes, so a contact's reply can
            /// be routed back here.
            /// </summary>
            public uint connection_no;
            public string remoteHost = "";
            public bool isLoggedIn = false;
            public string user = "";
            public string password = "";
            /// <summary>
            /// A new connection is a telnet one until "list info" passes or a "load" command arrives.
            /// </summary>
            public bool isTelnetConnection_ = true;
            public bool isADMDConnection_ = false;
            private Socket connection;
            /// <summary>
            /// Serializes Send so lines from the reading thread and from lookup threads do not
            /// interleave.
            /// </summary>
            private object writeLock = new object();

            public bool isTelnetConnection
            {
                get { return isTelnetConnection_; }
            }

            public MyConnectionThread(TcpServerEventArgs e, JALSAVEL parent)
            {
                this.parent = parent;
                connection = e.ConnectionState.Connection;
                try
                {
                    // Any failure leaves remoteHost empty; it is used only in log lines.
                    remoteHost = connection.RemoteEndPoint.ToString();
                }
                catch (Exception)
                {
                }
                lock (connectionCounterLock)
                {
                    // Incremented under the lock so two connections accepted at once get different
                    // numbers.
                    connection_no = ++connectionCounter;
                }
            }

            /// <summary>
            /// Greets with the agent's version, then reads lines ended by CR or LF (byte 8 removes
            /// the last character) and runs each one, until a command ends the connection, the peer
            /// goes away or the service stops.
            /// </summary>
            public void WorkerThread()
            {
                // buffer takes up to 1024 bytes per Receive; lineBuffer holds up to 8192 bytes of
                // the current line across reads.
                byte[] buffer = new byte[1024];
                byte[] lineBuffer = new byte[8192];
                int lineIndex = 0;
                try
                {
                    Version v = Assembly.GetExecutingAssembly().GetName().Version;
                    NsWriteLine(null, string.Format("Agent Version {0}.{1}.{2} Build {3}", v.Major, v.Minor, v.Build, v.Revision));

                    bool keepGoing = true;
                    while (isRunning && keepGoing)
                    {
                        // Poll waits 500000 microseconds, so while idle isRunning is checked twice
                        // a second.
                        if (!connection.Poll(500000, SelectMode.SelectRead))
                        {
                            continue;
                        }
                        // Receive returns 0 once the peer has closed its side.
                        int n = connection.Receive(buffer);
                        if (n <= 0)
                        {
                            log("[{0}]:[{1}]:Connection closed by peer", connection_no, remoteHost);
                            break;
                        }
                        for (int i = 0; i < n && keepGoing; i++)
                        {
                            byte b = buffer[i];
                            // CR and LF both end a line, and an empty line is skipped, so
                            // "list\r\n" runs "list" once: the LF after the CR finds lineIndex at
                            // 0.
                            if (b == 10 || b == 13)
                            {
                                if (lineIndex > 0)
                                {
                                    // Decoding only the complete line keeps a UTF-8 character
                                    // whole even when it arrived split across two Receive calls.
                                    string line = Encoding.UTF8.GetString(lineBuffer, 0, lineIndex);
                                    lineIndex = 0;
                                    // false stops both the byte loop, dropping any bytes left in
                                    // this read, and the read loop.
                                    keepGoing = runLine(line);
                                }
                            }
                            else if (b == 8) // backspace
                            {
                                if (lineIndex > 0)
                                    --lineIndex;
                            }
                            else if (lineIndex < lineBuffer.Length)
                            {
                                lineBuffer[lineIndex++] = b;
                            }
                            else
                            {
                                // On overflow the byte that did not fit and the whole line so far
                                // are dropped; the following bytes start a new line.
                                lineIndex = 0;
                                log("[{0}]:[{1}]:ERROR:Ignoring data - buffer overflow", connection_no, remoteHost);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log("[{0}]:[{1}]:Connection exception occurred, exp={2}", connection_no, remoteHost, e.Message);
                }
                finally
                {
                    // Set first so threads checking isRunning stop sending answers here.
                    isRunning = false;
                    try
                    {
                        // Shutdown can throw on a socket that is already disconnected; that is
                        // ignored so Close still runs.
                        connection.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception)
                    {
                    }
                    connection.Close();
                    lock (parent.mctsList)
                        parent.mctsList.Remove(this);
                    log("[{0}]:[{1}]:Disconnected", connection_no, remoteHost);
                }
            }

            /// <summary>
            /// Runs one received line; false ends the connection. A failing command is logged and
            /// the connection goes on.
            /// </summary>
            private bool runLine(string line)
            {
                MyCommand cmd = new MyCommand(line);
                if (cmd.cmdArray.Length == 0)
                {
                    return true;
                }
                // So the text of a login line never reaches the log.
                if (!line.StartsWith("login") && !cmd.originalCommand.Contains("keep alive"))
                {
                    log("{0}[{1}]:[{2}]:'{3}'", "[Received] ", connection_no, remoteHost, cmd.originalCommand);
                }
                try
                {
                    // runCommand's result decides whether the connection goes on.
                    return runCommand(cmd);
                }
                catch (Exception e)
                {
                    log("{0}[{1}]:[{2}]:Exception occurred in command '{3}', exp={4}", "[Received] ", connection_no, remoteHost, cmd.cmdArray[0], getExceptionMessage(e));
                }
                // After an exception the connection stays open.
                return true;
            }

            /// <summary>
            /// Writes one reply line ended by CRLF, after the command's async prefix when it has one.
            /// </summary>
            public void NsWriteLine(MyCommand cmd, string text)
            {
                string line = text;
                if (cmd != null && !string.IsNullOrEmpty(cmd.asyncPrefix))
                {
                    line = cmd.asyncPrefix + " " + text;
                }
                byte[] data = Encoding.UTF8.GetBytes(line + "\r\n");
                try
                {
                    lock (writeLock)
                    {
                        connection.Send(data);
                    }
                }
                catch (Exception e)
                {
                    // A failed send is only logged; the caller is not told.
                    log("[{0}]:[{1}]:Failed to write to connection, exp={2}", connection_no, remoteHost, e.Message);
                }
            }

            public void logout()
            {
                isLoggedIn = false;
                user = "";
                password = "";
            }

            /// <summary>
            /// "list": each cached IP with its users and groups, and the seconds until it expires.
            /// </summary>
            private void ListAllServers(MyCommand cmd)
            {
                List<ServerInfo> list;
                // The values are copied under the lock so the slow writes below do not hold the
                // cache.
                lock (parent.servers)
                {
                    list = new List<ServerInfo>(parent.servers.Values);
                }
                foreach (ServerInfo si in list)
                {
                    string expires = si.SecondsTillExpiration();
                    // An IP without users gives one line; otherwise every formatted line of the IP
                    // carries the same expires value.
                    if (si.users.Count == 0)
                    {
                        NsWriteLine(cmd, string.Format("IP={0} no user, expires={1}", si.IP, expires));
                    }
                    else
                    {
                        foreach (string s in parent.formatUsersAndGroups(si))
                        {
                            NsWriteLine(cmd, string.Format("{0} expires={1}", s, expires));
                        }
                    }
                }
            }

            /// <summary>
            /// Peer check of "list info|UI" through the maker's library of the process's bitness;
            /// 0 means the peer passed. A library that cannot be called refuses.
            /// </summary>
            private int checkListInfo(StringBuilder info, StringBuilder request)
            {
                // Stays -1 unless the native call returns, so an exception counts as a refusal.
                int ret = -1;
                try
                {
                    // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, which picks the
                    // matching native entry point.
                    if (IntPtr.Size == 8)
                    {
                        ret = check64(info, request);
                    }
                    else
                    {
                        ret = check32(info, request);
                    }
                }
                catch (Exception e)
                {
                    log("[{0}]:[{1}]:list info check failed, exp={2}", connection_no, remoteHost, e.Message);
                }
                return ret;
            }

            /// <summary>
            /// This agent's connect info from the maker's library of the process's bitness.
            /// </summary>
            private string connectInfo
            {
                get
                {
                    StringBuilder sbInfo = new StringBuilder(256);
                    StringBuilder sbResult = new StringBuilder(256);
                    try
                    {
                        if (IntPtr.Size == 8)
                        {
                            getInfo64(sbInfo, sbResult);
                        }
                        else
                        {
                            getInfo32(sbInfo, sbResult);
                        }
                    }
                    catch (Exception e)
                    {
                        log("[{0}]:[{1}]:get connect info failed, exp={2}", connection_no, remoteHost, e.Message);
                    }
                    // Empty when the native call failed; sbResult is not returned.
                    return sbInfo.ToString();
                }
            }
        }
    }
}
