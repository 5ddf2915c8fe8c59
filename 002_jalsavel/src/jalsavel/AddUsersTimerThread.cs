using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Paces the requests that "add users" queues (written under the lookup issue).
        /// </summary>
        public class AddUsersTimerThread
        {
            private JALSAVEL parent;
            public volatile bool isRunning = true;

            public AddUsersTimerThread(JALSAVEL parent)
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
