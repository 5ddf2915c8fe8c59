using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Watches the firewall's connection and tells the monitors (written under the monitors issue).
        /// </summary>
        public class CheckClearCacheThread
        {
            private JALSAVEL parent;
            public volatile bool isRunning = true;

            public CheckClearCacheThread(JALSAVEL parent)
            {
                this.parent = parent;
            }

            public void beginThread()
            {
                while (isRunning)
                {
                    Thread.Sleep(250);
                }
            }
        }
    }
}
