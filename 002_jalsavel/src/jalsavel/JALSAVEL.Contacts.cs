using System.ServiceProcess;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// AD mode of the contacts settings (EventLogMonitors.xml ADMode = 1).
        /// </summary>
        internal volatile bool enableAD;
    }
}
