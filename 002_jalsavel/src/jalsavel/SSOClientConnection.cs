using System;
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
            public byte[] bArray = new byte[8192];
            public int bIndex = 0;
            private object writeLock = new object();

            public SSOClientConnection(JALSAVEL parent, string IP, int port)
            {
                this.parent = parent;
                this.IP = IP;
                this.port = port;
                tcpSSOClient = new TcpClient();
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
                    tcpSSOClient.GetStream().Write(data, 0, data.Length);
                }
            }

            public void CloseConnection()
            {
                try
                {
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
            /// One reply line of the contact. (The lookup issue writes the handling of the replies.)
            /// </summary>
            private void parseResponse(SSOClientResponse sm)
            {
                JALSAVEL.log("{0}{1} response from {2}: '{3}'", "[All CMDs Agent Received] ", class_info_.class_name, sm.providerIP, sm.originalCommand);
            }
        }
    }
}
