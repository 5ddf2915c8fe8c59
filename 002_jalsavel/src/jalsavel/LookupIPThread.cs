using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Active Directory lookup of one IP; it keeps itself in lookupIPThreadList while it runs
        /// (written under the Active Directory issue).
        /// </summary>
        public class LookupIPThread
        {
            private JALSAVEL parent;
            public volatile bool isRunning = true;
            public Thread myThread;
            /// <summary>
            /// Where the lookup is, for the log when the service stops.
            /// </summary>
            public string where = "";

            public LookupIPThread(JALSAVEL parent)
            {
                this.parent = parent;
            }
        }
    }
}
