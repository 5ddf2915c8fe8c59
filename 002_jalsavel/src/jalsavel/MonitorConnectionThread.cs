using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Connects to the configured monitors and keeps them alive (written under the monitors issue).
        /// </summary>
        public class MonitorConnectionThread
        {
            private JALSAVEL parent;
            public Thread thread;
            public volatile bool isRunning = true;

            public MonitorConnectionThread(JALSAVEL parent)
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
