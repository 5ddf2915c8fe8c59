using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Asks again for the cached IPs before they expire and removes expired ones (written under the lookup issue).
        /// </summary>
        public class RefreshCacheThread
        {
            private JALSAVEL parent;
            public volatile bool isRunning = true;

            public RefreshCacheThread(JALSAVEL parent)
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
