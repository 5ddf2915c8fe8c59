using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Hands each line of cmdList to its connection (written under the lookup issue).
        /// </summary>
        public class SSOClientsProcessCommandsThread
        {
            private JALSAVEL parent;
            public Thread thread;
            public volatile bool isRunning = true;

            public SSOClientsProcessCommandsThread(JALSAVEL parent)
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
