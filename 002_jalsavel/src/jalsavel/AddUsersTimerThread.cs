using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Counts down addUsersTime, the time "add users" estimated for its lookups in units of
        /// 1/CHECK_LOGFILE_SIZE_INTERVAL_SECONDS s, as it logs it (the cache refresh waits
        /// meanwhile), and logs when the adding is over.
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
                    Thread.Sleep(1000 / CHECK_LOGFILE_SIZE_INTERVAL_SECONDS);
                    if (parent.addUsersTime > 0)
                    {
                        parent.addUsersTime--;
                        if (parent.addUsersTime == 0)
                        {
                            log("Adding users is over: {0} IPs cached, {1} pending, {2} processing", parent.servers.Count, parent.pendingList.Count, parent.processingList.Count);
                        }
                    }
                }
            }
        }
    }
}
