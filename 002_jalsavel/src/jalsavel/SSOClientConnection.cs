/*
 * Holds one TCP connection from the agent to a contact: Connect opens it within a time limit,
 * SSOClientNsWriteLine writes marked commands, and parseResponse handles each reply line. A
 * reply's mark, its async prefix, carries the command code, the IP asked about, the query priority
 * and the number of the asking console connection. parseResponse uses these to find the waiting
 * GetUserCommandParams in processingList and the console connection through findAsker. For get
 * user it caches the answer through AddOrReplaceServers, forwards it, sets found and wakes the
 * waiting askContact; version and status replies go straight to the asker, and events go to
 * takeLogEvent.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using types_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Outbound connection to an SSO client (port 4116) that carries marked commands and their
        /// replies.
        /// </summary>
        public partial class SSOClientConnection
        {
            /// <summary>
            /// What kind of contact a connection talks to, for the log.
            /// </summary>
            public class ClassInfo
            {
                public string class_name;
                /// <summary>
                /// The base constructor sets SSOCLIENT.
                /// </summary>
                public SSOAgentContactsPriority type;

                public ClassInfo(string class_name, SSOAgentContactsPriority type)
                {
                    this.class_name = class_name;
                    this.type = type;
                }
            }

            public JALSAVEL parent;
            public TcpClient tcpSSOClient;
            public string IP;
            public int port;
            public string clientVersion = "";
            public ClassInfo class_info_;
            public bool isLocalDomainMember;
            public byte[] lineBuffer = new byte[8192];
            public int lineIndex = 0;
            private object writeLock = new object();

            public SSOClientConnection(JALSAVEL parent, string IP, int port)
            {
                this.parent = parent;
                this.IP = IP;
                this.port = port;
                tcpSSOClient = new TcpClient();
                // Connect replaces this TcpClient with one made for the address family of IP.
                class_info_ = new ClassInfo("SSOClientConnection", SSOAgentContactsPriority.SSOCLIENT);
            }

            /// <summary>
            /// Writes the text as it is; runCommand has ended it with a line feed.
            /// </summary>
            public void SSOClientNsWriteLine(string text)
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                lock (writeLock)
                {
                    // writeLock keeps lines written by several lookup threads from interleaving;
                    // GetStream throws when the client is not connected, which askContact catches.
                    tcpSSOClient.GetStream().Write(data, 0, data.Length);
                }
            }

            public void CloseConnection()
            {
                try
                {
                    // Errors are logged rather than thrown, so callers can close from cleanup
                    // paths.
                    tcpSSOClient.Close();
                }
                catch (Exception e)
                {
                    JALSAVEL.log("{0} Exception occurred when closing connection to {1}, exp={2}", class_info_.class_name, IP, e.Message);
                }
            }

            /// <summary>
            /// The command code of a mark, the inverse of the table in getCommandParamsFromMark.
            /// Types without a code there give "FFFF".
            /// </summary>
            private string getCommandMarkFromType(SSOClientResponse.COMMAND_TYPE cmdType)
            {
                switch (cmdType)
                {
                    // Codes run 000A to 000R in the order of these cases; CMD_GET_USER's 000A is
                    // the code askContact writes into its marks.
                    case SSOClientResponse.COMMAND_TYPE.CMD_GET_USER: return "000A";
                    case SSOClientResponse.COMMAND_TYPE.CMD_SET_DOMAIN: return "000B";
                    case SSOClientResponse.COMMAND_TYPE.CMD_SET_DEBUG_ON: return "000C";
                    case SSOClientResponse.COMMAND_TYPE.CMD_SET_DEBUG_OFF: return "000D";
                    case SSOClientResponse.COMMAND_TYPE.CMD_QUIT: return "000E";
                    case SSOClientResponse.COMMAND_TYPE.CMD_EVENT: return "000F";
                    case SSOClientResponse.COMMAND_TYPE.CMD_GET_VERSION: return "000G";
                    case SSOClientResponse.COMMAND_TYPE.CMD_RESET: return "000H";
                    case SSOClientResponse.COMMAND_TYPE.CMD_GET_LOG: return "000I";
                    case SSOClientResponse.COMMAND_TYPE.CMD_SET_CLEAR_CACHE_ON: return "000J";
                    case SSOClientResponse.COMMAND_TYPE.CMD_SET_CLEAR_CACHE_OFF: return "000K";
                    case SSOClientResponse.COMMAND_TYPE.CMD_ADMD_CONNECTED: return "000L";
                    case SSOClientResponse.COMMAND_TYPE.CMD_ADMD_DISCONNECTED: return "000M";
                    case SSOClientResponse.COMMAND_TYPE.CMD_SET_KEEPALIVE: return "000N";
                    case SSOClientResponse.COMMAND_TYPE.CMD_KEEP_ALIVE: return "000O";
                    case SSOClientResponse.COMMAND_TYPE.CMD_GET_CLEAR_CACHE_STATUS: return "000P";
                    case SSOClientResponse.COMMAND_TYPE.CMD_GET_ELM_DEBUG_STATUS: return "000Q";
                    case SSOClientResponse.COMMAND_TYPE.CMD_SET_API_VERSION2: return "000R";
                    default: return "FFFF";
                }
            }

            /// <summary>
            /// Connects to IP:port within the given time; false when the contact does not answer.
            /// </summary>
            public bool Connect(int milliseconds)
            {
                try
                {
                    System.Net.IPAddress ip;
                    // The family comes from parsing IP, which also fills ip, so IPv4 and IPv6
                    // addresses each get a matching socket.
                    tcpSSOClient = new TcpClient(getAddressFamily(IP, out ip));
                    tcpSSOClient.NoDelay = true;
                    IAsyncResult iar = tcpSSOClient.BeginConnect(ip, port, null, null);
                    // WaitOne returning true only means the attempt finished; Connected tells a
                    // success from a refused connect, and false from WaitOne means the time ran
                    // out.
                    if (iar.AsyncWaitHandle.WaitOne(milliseconds, false) && tcpSSOClient.Connected)
                    {
                        tcpSSOClient.EndConnect(iar);
                        JALSAVEL.log("{0}{1} connected to {2}:{3}", "[Connection Process] ", class_info_.class_name, IP, port);
                        return true;
                    }
                    JALSAVEL.log("{0}{1} failed to connect to {2}:{3}", "[Connection Process] ", class_info_.class_name, IP, port);
                }
                catch (Exception e)
                {
                    JALSAVEL.log("{0}{1} failed to connect to {2}:{3}, exp={4}", "[Connection Process] ", class_info_.class_name, IP, port, e.Message);
                }
                // Every failure path closes the client.
                CloseConnection();
                return false;
            }

            /// <summary>
            /// The console connection with this number and the prefix its command had ("async-0000"
            /// is the agent's own, no prefix); null when it is gone or the number is 0.
            /// </summary>
            private MyConnectionThread findAsker(uint connection_no, string strCommandMark, out MyCommand askerCmd)
            {
                askerCmd = new MyCommand("");
                string[] components = strCommandMark.Split('-');
                // The first two dash-separated parts form the async ID; for example a mark
                // starting async-12-000A- gives async-12.
                string asyncID = components[0] + "-" + components[1];
                if (asyncID != "async-0000")
                {
                    askerCmd.asyncPrefix = asyncID;
                }
                // 0 is what askContact writes for a request without a console connection, so there
                // is nobody to answer.
                if (connection_no == 0)
                {
                    return null;
                }
                lock (parent.mctsList)
                {
                    foreach (MyConnectionThread mct in parent.mctsList)
                    {
                        // A stopped connection is skipped even while it is still in the list,
                        // since its socket may already be closed.
                        if (mct.connection_no == connection_no && mct.isRunning)
                        {
                            return mct;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// When canQueryLDAP says so, each user's groups from the directory of its logon domain,
            /// as the Active Directory lookup gets them; a user the directory lacks or that cannot
            /// be read keeps the groups of the answer.
            /// </summary>
            internal void queryLDAPGroups(ServerInfo si)
            {
                if (!canQueryLDAP(si))
                {
                    return;
                }
                foreach (UserInfo ui in si.users)
                {
                    // A new LookupIPThread is made for each user, without a request.
                    List<string> groups = new LookupIPThread(parent, null).getGroupsFromDirectory(ui);
                    if (groups != null)
                    {
                        ui.groups = groups;
                    }
                }
            }

            /// <summary>
            /// One reply line of the contact: the mark tells the command and the connection that
            /// asked; the answer goes to that connection.
            /// </summary>
            private void parseResponse(SSOClientResponse response)
            {
                if (!response.originalCommand.Contains("keep alive"))
                {
                    JALSAVEL.log("{0}{1} response from {2}: '{3}'", "[All CMDs Agent Received] ", class_info_.class_name, response.providerIP, response.originalCommand);
                }
                SSOClientResponse.COMMAND_TYPE cmdType;
                string markIP;
                string prioritySettings;
                uint connection_no;
                // Without a readable mark the reply cannot be tied to a command or an asker, so it
                // is dropped.
                if (response.asyncPrefix == null || !getCommandParamsFromMark(response.asyncPrefix, out cmdType, out markIP, out prioritySettings, out connection_no))
                {
                    JALSAVEL.log("{0}Discarded the unmarked response '{1}'", "[All CMDs Agent Received] ", response.originalCommand);
                    return;
                }
                MyCommand askerCmd;
                MyConnectionThread asker = findAsker(connection_no, response.asyncPrefix, out askerCmd);
                string line = response.originalCommand.Trim();
                // The text after the first space, e.g. "a b c" gives "b c"; empty when the line
                // has no space.
                string replyText = line.IndexOf(' ') < 0 ? "" : line.Substring(line.IndexOf(' ') + 1);

                switch (cmdType)
                {
                    case SSOClientResponse.COMMAND_TYPE.CMD_GET_USER:
                        {
                            SSOAgentContactsPriority query_priority;
                            string reserved;
                            parseOutQueryPriorityFromPrioritySettings(prioritySettings, out query_priority, out reserved);
                            GetUserCommandParams gucp = null;
                            lock (parent.processingList)
                            {
                                // A request matches on the IP, the query priority it was asked
                                // with and its console connection number (0 for none), so replies
                                // from other sources or other askers for the same IP do not wake
                                // the wrong request.
                                gucp = parent.processingList.Find(delegate (GetUserCommandParams p) { return p.server == markIP && p.query_priority == query_priority && (p.conThread == null ? 0u : p.conThread.connection_no) == connection_no; });
                            }
                            parent.StatusCollect(port, IP, false, response.originalCommand);
                            ServerInfo si = response.getServerInfo();
                            if (si != null && si.users.Count > 0)
                            {
                                queryLDAPGroups(si);
                                parent.AddOrReplaceServers(si, gucp != null && gucp.conThread != null);
                                // Only one of the two gets the answer: the waiting request's
                                // connection comes first, the one found from the mark is the
                                // fallback.
                                if (gucp != null && gucp.conThread != null)
                                {
                                    gucp.conThread.sendUserAnswer(gucp.cmd, si);
                                }
                                else if (asker != null)
                                {
                                    asker.sendUserAnswer(askerCmd, si);
                                }
                                if (gucp != null)
                                {
                                    // found is set before replyEvent, so askContact sees it as
                                    // soon as it wakes.
                                    gucp.found = true;
                                }
                            }
                            else
                            {
                                JALSAVEL.log("{0}{1} {2} has no user for {3}", "[Get User Command] ", class_info_.class_name, IP, markIP);
                            }
                            if (gucp != null)
                            {
                                // Set even with no user, so askContact stops waiting and moves to
                                // the next contact at once instead of at the timeout.
                                gucp.replyEvent.Set();
                            }
                        }
                        break;
                    case SSOClientResponse.COMMAND_TYPE.CMD_GET_VERSION:
                        {
                            GetVersionResponse gvr = response.getVersionResponse();
                            if (gvr != null && !gvr.isResponseError)
                            {
                                // "<version> (build <build>)": the tool's Status window reads both from it
                                clientVersion = string.Format("{0} (build {1})", gvr.version, gvr.build);
                            }
                            // The asker gets gvr's text even for an error response; only a
                            // successful one updates clientVersion.
                            if (asker != null && gvr != null)
                            {
                                asker.NsWriteLine(askerCmd, gvr.ToString());
                            }
                        }
                        break;
                    case SSOClientResponse.COMMAND_TYPE.CMD_GET_CLEAR_CACHE_STATUS:
                    case SSOClientResponse.COMMAND_TYPE.CMD_GET_ELM_DEBUG_STATUS:
                        if (asker != null)
                        {
                            asker.NsWriteLine(askerCmd, replyText);
                        }
                        break;
                    case SSOClientResponse.COMMAND_TYPE.CMD_EVENT:
                        // Events go to takeLogEvent together with this connection rather than to
                        // an asker.
                        parent.takeLogEvent(response, this);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
