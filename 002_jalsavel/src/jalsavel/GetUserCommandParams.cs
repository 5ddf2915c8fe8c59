using System;
using System.Threading;
using types_namespace;

namespace jalsavel
{
    /// <summary>
    /// One "get user" request on its way through pendingList and processingList: the IP asked
    /// about, the connection that asked and the source being asked now.
    /// </summary>
    public class GetUserCommandParams
    {
        public string guid;
        public string server;
        public int port;
        public string dest_server;
        public int dest_port;
        public JALSAVEL parent;
        public JALSAVEL.MyConnectionThread conThread;
        public MyCommand cmd;
        public SSOAgentContactsPriority query_priority = SSOAgentContactsPriority.UNSET_PRIORITY;
        /// <summary>
        /// Set when the source asked now has answered (with or without a user); found tells
        /// whether the asker got a user.
        /// </summary>
        public ManualResetEvent replyEvent = new ManualResetEvent(false);
        public volatile bool found = false;

        public GetUserCommandParams(string guid)
        {
            this.guid = guid;
        }

        /// <summary>
        /// The same IP is asked about already.
        /// </summary>
        public bool findMatchWithIP(GetUserCommandParams gucp)
        {
            return server == gucp.server;
        }

        /// <summary>
        /// "&lt;IP&gt; - querying &lt;source&gt;", the form the tool's Status window reads (the
        /// source as ELM, EM, SSOClient or AD).
        /// </summary>
        public string getProcessingInfo()
        {
            string source;
            switch (query_priority)
            {
                case SSOAgentContactsPriority.SSOCLIENT:
                    source = "SSOClient";
                    break;
                case SSOAgentContactsPriority.EVENT_LOG_MONITOR:
                    source = "ELM";
                    break;
                case SSOAgentContactsPriority.EXCHANGE_MONITOR:
                    source = "EM";
                    break;
                case SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER:
                    source = "AD";
                    break;
                default:
                    source = "none";
                    break;
            }
            return string.Format("{0} - querying {1}", server, source);
        }
    }
}
