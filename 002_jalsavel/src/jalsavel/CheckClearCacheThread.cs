/*
 * Runs once a second on its own thread, deciding whether the firewall connection has been lost and
 * telling the ELM and EM monitors whenever the connection status changes. It only ever sets
 * parent.admdConnectionStatus to Disconnected. The change to Connected is made outside this
 * thread, and the loop notices it by comparing the status with the one it last reported.
 */
using System.ServiceProcess;
using System.Threading;
using types_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Watches the firewall's connection: it is gone when no connection is the firewall's or
        /// the firewall has sent nothing for keepAliveTimeout seconds. The monitors are told
        /// "admd connected" / "admd disconnected" on each change, and with clear cache on the
        /// cache is cleared when the firewall goes.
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
                // Starting from Disconnected means that a status which is already Connected on the
                // first pass is announced to the monitors.
                int lastStatus = (int)AdmdConnectionStatus.Disconnected;
                while (isRunning)
                {
                    Thread.Sleep(1000);
                    if (parent.admdConnectionStatus == (int)AdmdConnectionStatus.Connected)
                    {
                        bool admdFound = false;
                        lock (parent.mctsList)
                        {
                            foreach (MyConnectionThread mct in parent.mctsList)
                            {
                                // Only a running connection flagged as the firewall's counts, and
                                // one such connection is enough.
                                if (mct.isRunning && mct.isADMDConnection_)
                                {
                                    admdFound = true;
                                }
                            }
                        }
                        uint now = (uint)getDateTime();
                        // A lastAdmdActiveTime of 0 skips the idle test. For example, with
                        // keepAliveTimeout 30, a last activity at 1000 and now at 1031, the gap is
                        // 31, which is more than 30, so the status drops to Disconnected.
                        if (!admdFound || (parent.lastAdmdActiveTime > 0 && now - parent.lastAdmdActiveTime > parent.keepAliveTimeout))
                        {
                            log("{0}Firewall connection is gone (connected={1}, last active {2}s ago)", "[Connection Process] ", admdFound, now - parent.lastAdmdActiveTime);
                            parent.admdConnectionStatus = (int)AdmdConnectionStatus.Disconnected;
                        }
                    }
                    // Nothing is sent while the status stays the same, so each change is announced
                    // only once.
                    if (parent.admdConnectionStatus == lastStatus)
                    {
                        continue;
                    }
                    lastStatus = parent.admdConnectionStatus;
                    string command = lastStatus == (int)AdmdConnectionStatus.Connected ? "admd connected\n" : "admd disconnected\n";
                    log("{0}Tell the monitors '{1}'", "[Connection Process] ", command.Trim());
                    parent.sendToMonitors(parent.ELMDict, command);
                    parent.sendToMonitors(parent.EMDict, command);
                    // The cache is flushed only on a change to Disconnected, after the monitors
                    // have been told.
                    if (lastStatus == (int)AdmdConnectionStatus.Disconnected && parent.clearCache == (int)ClearCache.On)
                    {
                        log("{0}Clear cache is on: clear the cache", "[Connection Process] ");
                        parent.FlushServers();
                    }
                }
            }
        }
    }
}
