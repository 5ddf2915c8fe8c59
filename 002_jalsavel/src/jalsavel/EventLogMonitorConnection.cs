using System.ServiceProcess;
using types_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Outbound connection to an Event Log Monitor (port 4135); it speaks the same marked lines
        /// as an SSO client connection.
        /// </summary>
        public class EventLogMonitorConnection : SSOClientConnection
        {
            public EventLogMonitorConnection(JALSAVEL parent, string IP)
                : base(parent, IP, ELM_CLIENT_PORT)
            {
                class_info_ = new ClassInfo("EventLogMonitorConnection", SSOAgentContactsPriority.EVENT_LOG_MONITOR);
            }
        }
    }
}
