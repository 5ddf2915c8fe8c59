using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Moves requests from pendingList to processingList up to its capacity and asks the sources in priority order (written under the lookup issue).
        /// </summary>
        public class MonitorThread
        {
            private JALSAVEL parent;
            private int capacity;
            public Thread thread;
            public volatile bool isRunning = true;

            public MonitorThread(JALSAVEL parent, int capacity)
            {
                this.parent = parent;
                this.capacity = capacity;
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
