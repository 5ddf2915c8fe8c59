/*
 * Sweeps the cache once a second: it copies parent.servers, removes each expired entry and logs
 * its IP off through StatusLogOff, and queues a refresh for each other entry with
 * REFRESH_BEFORE_SECONDS or fewer left. A refresh is a GetUserCommandParams without a console
 * connection placed on pendingList for MonitorThread; when a source answers, processRequest
 * extends the entry's expiry by another cache time.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Asks again for each cached IP in its last REFRESH_BEFORE_SECONDS (an answer keeps it for
        /// another cache time) and removes the expired ones. Users set by "set user" are not asked
        /// for, and nothing is asked while "add users" is still adding.
        /// </summary>
        public class RefreshCacheThread
        {
            /// <summary>
            /// An entry is first queued when 30 seconds or fewer remain; if that lookup finds no
            /// user, later sweeps queue it again until it expires.
            /// </summary>
            const int REFRESH_BEFORE_SECONDS = 30;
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
                    Thread.Sleep(1000);
                    try
                    {
                        List<ServerInfo> list;
                        lock (parent.servers)
                            list = new List<ServerInfo>(parent.servers.Values);
                        foreach (ServerInfo si in list)
                        {
                            if (si.isExpired())
                            {
                                log("{0}{1} expired, removed from the cache", "[Cache] ", si.IP);
                                lock (parent.servers)
                                {
                                    // Removed only if the dictionary still holds this same object,
                                    // so a newer entry stored for the IP during the sweep is kept.
                                    if (parent.servers.ContainsKey(si.IP) && parent.servers[si.IP] == si)
                                        parent.servers.Remove(si.IP);
                                }
                                parent.StatusLogOff(si.IP);
                            }
                            else if (!si.fromSetUser && parent.addUsersTime <= 0 && si.iSecondsTillExpiration() <= REFRESH_BEFORE_SECONDS)
                            {
                                refresh(si.IP);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log("{0}Exception occurred in refreshing the cache, exp={1}", "[Cache] ", e.Message);
                    }
                }
            }

            private void refresh(string ip)
            {
                // A new GUID for each request; conThread is not set here, and processRequest and
                // parseResponse treat a request without conThread as having no asker.
                GetUserCommandParams gucp = new GetUserCommandParams(Guid.NewGuid().ToString());
                gucp.server = ip;
                gucp.port = SSO_CLIENT_PORT;
                gucp.dest_server = gucp.server;
                gucp.dest_port = gucp.port;
                gucp.parent = parent;
                gucp.cmd = new MyCommand("get user " + ip);
                lock (parent.pendingList)
                {
                    // Checks pendingList and then processingList under both locks, the same order
                    // beginThread uses, so an IP already waiting or being looked up is not queued
                    // twice.
                    if (parent.pendingList.Exists(gucp.findMatchWithIP))
                        return;
                    lock (parent.processingList)
                    {
                        if (parent.processingList.Exists(gucp.findMatchWithIP))
                            return;
                    }
                    log("{0}Refresh {1} before it expires", "[Cache] ", ip);
                    parent.pendingList.Add(gucp);
                }
            }
        }
    }
}
