using System.ServiceProcess;
using types_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Outbound connection to an Exchange Monitor (port 4136); it speaks the same marked lines
        /// as an SSO client connection.
        /// </summary>
        public class ExchangeMonitorConnection : SSOClientConnection
        {
            public ExchangeMonitorConnection(JALSAVEL parent, string IP)
                : base(parent, IP, EM_CLIENT_PORT)
            {
                class_info_ = new ClassInfo("ExchangeMonitorConnection", SSOAgentContactsPriority.EXCHANGE_MONITOR);
            }
        }
    }
}
