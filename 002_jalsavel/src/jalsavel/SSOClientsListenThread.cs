using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Reads the lines the SSO client connections send into cmdList (written under the lookup issue).
        /// </summary>
        public class SSOClientsListenThread
        {
            private JALSAVEL parent;
            public Thread thread;
            public volatile bool isRunning = true;

            public SSOClientsListenThread(JALSAVEL parent)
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
