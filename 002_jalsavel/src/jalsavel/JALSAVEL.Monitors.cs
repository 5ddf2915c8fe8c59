/*
 * Keeps the service's monitor and SSO client connections and the per-domain grouping of monitors.
 * Connections sit in three dictionaries keyed by IP (ELMDict, EMDict, scctDict), and every read or
 * change of one happens under that dictionary's own lock. Callers that talk over the network first
 * copy the dictionary's values under the lock and then send without holding it. takeLogEvent turns
 * a pushed logon or logoff into a new cache entry for the event's IP and hands it to
 * AddOrReplaceServers, or flushes that IP when no user is left. When both locks are needed, the
 * domain dictionary is locked first and the monitor list second.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using types_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Groups the monitors of ELMList and EMList by domain into DomainELMs_Dict and
        /// DomainEMs_Dict.
        /// </summary>
        internal void buildELMAndEMDicts()
        {
            // Both dictionaries are rebuilt from scratch on every call, so a monitor taken out of
            // its list also disappears from the grouping.
            groupByDomain(ELMList, DomainELMs_Dict);
            groupByDomain(EMList, DomainEMs_Dict);
        }

        private static void groupByDomain<T>(List<T> monitors, Dictionary<string, List<T>> domainDict) where T : EventLogMonitor
        {
            // The dictionary is cleared and refilled inside one lock, so a reader holding the same
            // lock sees either the old grouping or the complete new one, never a half-built one.
            lock (domainDict)
            {
                domainDict.Clear();
                lock (monitors)
                {
                    foreach (T monitor in monitors)
                    {
                        // The first monitor of a domain creates that domain's list, and later
                        // monitors of the same domain are appended in list order.
                        if (!domainDict.ContainsKey(monitor.domain))
                        {
                            domainDict.Add(monitor.domain, new List<T>());
                        }
                        domainDict[monitor.domain].Add(monitor);
                    }
                }
            }
        }

        /// <summary>
        /// (Re)starts the thread that connects to the configured monitors.
        /// </summary>
        internal void launchClientlessSettingsConnectThread()
        {
            // The old thread is only signalled through isRunning and is not waited for. It leaves
            // its loop at its next check, while the new thread starts at once.
            if (monitorConnThread != null && monitorConnThread.isRunning)
            {
                monitorConnThread.isRunning = false;
            }
            monitorConnThread = new MonitorConnectionThread(this);
            monitorConnThread.thread = new Thread(new ThreadStart(monitorConnThread.beginThread));
            monitorConnThread.thread.Start();
        }

        internal void CloseAllSSOClientConnections()
        {
            closeAll(scctDict);
        }

        internal void CloseAllELMConnections()
        {
            closeAll(ELMDict);
        }

        internal void CloseAllExchMonConnections()
        {
            closeAll(EMDict);
        }

        /// <summary>
        /// Every connection is closed and the dictionary is emptied under one lock, so
        /// findConnection cannot hand out a closed connection afterwards.
        /// </summary>
        private static void closeAll<T>(Dictionary<string, T> dict) where T : SSOClientConnection
        {
            lock (dict)
            {
                foreach (KeyValuePair<string, T> pair in dict)
                {
                    pair.Value.CloseConnection();
                }
                dict.Clear();
            }
        }

        /// <summary>
        /// The SSO client or monitor connection of this address and port.
        /// </summary>
        internal SSOClientConnection findConnection(string IP, int port)
        {
            // The port selects the dictionary: ELM_CLIENT_PORT reads ELMDict, EM_CLIENT_PORT reads
            // EMDict, and any other port reads scctDict. A monitor and an SSO client at the same
            // IP are told apart only by port.
            if (port == ELM_CLIENT_PORT)
            {
                lock (ELMDict)
                    return ELMDict.ContainsKey(IP) ? ELMDict[IP] : null;
            }
            if (port == EM_CLIENT_PORT)
            {
                lock (EMDict)
                    return EMDict.ContainsKey(IP) ? EMDict[IP] : null;
            }
            lock (scctDict)
                return scctDict.ContainsKey(IP) ? scctDict[IP] : null;
        }

        /// <summary>
        /// Closes a connection and takes it out of its dictionary (when it is still the one kept
        /// there).
        /// </summary>
        internal void dropConnection(SSOClientConnection conn)
        {
            // The connection is closed whether or not it is still in a dictionary, and it is
            // closed before its entry is removed.
            conn.CloseConnection();
            if (conn is EventLogMonitorConnection)
            {
                removeIfKept(ELMDict, (EventLogMonitorConnection)conn);
            }
            else if (conn is ExchangeMonitorConnection)
            {
                removeIfKept(EMDict, (ExchangeMonitorConnection)conn);
            }
            else
            {
                removeIfKept(scctDict, conn);
            }
        }

        private static void removeIfKept<T>(Dictionary<string, T> dict, T conn) where T : SSOClientConnection
        {
            // The entry is removed only when the entry under this IP is still this connection, so
            // a newer connection to the same IP that has replaced it stays in place.
            lock (dict)
                if (dict.ContainsKey(conn.IP) && dict[conn.IP] == conn)
                    dict.Remove(conn.IP);
        }

        /// <summary>
        /// Sends the command to every connected monitor of the dictionary.
        /// </summary>
        internal void sendToMonitors<T>(Dictionary<string, T> dict, string command) where T : SSOClientConnection
        {
            List<T> conns;
            // The values are copied under the lock so that runCommand runs without the dictionary
            // locked. A connection dropped meanwhile can still be in the copy, and the Connected
            // check passes over it if its socket is closed.
            lock (dict)
                conns = new List<T>(dict.Values);
            foreach (T conn in conns)
            {
                // Disconnected connections are skipped silently. A failed command is only logged,
                // and the connection is not dropped here.
                if (conn.tcpSSOClient.Connected && conn.runCommand(new MyCommand(command), 0) != (int)MyCommandResponse.MyCommandOk)
                {
                    log("Failed to execute command '{0}' to {1} {2}", command, conn.class_info_.class_name, conn.IP);
                }
            }
        }

        /// <summary>
        /// A logon or logoff event a monitor pushed: a logon puts the user first into the cache of
        /// its IP, a logoff takes the user out; the firewall's connections get the event.
        /// </summary>
        internal void takeLogEvent(SSOClientResponse response, SSOClientConnection conn)
        {
            SSOClientResponse.LOG_EVENT_INFO info = response.getLogEventInfo();
            // getLogEventInfo gives null for a response it cannot read. The raw command text is
            // then logged and the event is ignored.
            if (info == null)
            {
                log("{0}Event not understood from {1}: '{2}'", "[Event] ", conn.IP, response.originalCommand);
                return;
            }
            log("{0}{1} {2}: {3}", "[Event] ", conn.class_info_.class_name, conn.IP, info);

            // The cache entry of the event's IP as it stood before this event, looked up with a
            // probe ServerInfo that carries no command.
            ServerInfo last = FindServer(new ServerInfo(info.IP, null));
            // A new entry is built rather than editing the cached one, and it replaces the cached
            // one further down.
            ServerInfo si = new ServerInfo(info.IP, new MyCommand("get user " + info.IP));
            UserInfo ui = new UserInfo();
            ui.username = info.username;
            ui.logon_domain = info.logon_domain;
            ui.logon_server = conn.IP;
            ui.servername = info.IP;
            ui.groups = info.groups;
            // On a logon the user goes in first, and queryLDAPGroups receives si while it still
            // holds only this user.
            if (info.eventType == SSOClientResponse.LOG_EVENT_TYPE.LOG_EVENT_LOGON)
            {
                si.users.Add(ui);
                conn.queryLDAPGroups(si);
            }
            // The cached users follow, except any with the event's user name (case-insensitive).
            // Example: cache [alice, bob]; a logon of bob gives [bob, alice]; a logoff of alice
            // gives [bob].
            if (last != null)
            {
                foreach (UserInfo u in last.users)
                {
                    if (!u.username.Equals(ui.username, StringComparison.OrdinalIgnoreCase))
                    {
                        si.users.Add(u);
                    }
                }
            }

            if (info.eventType == SSOClientResponse.LOG_EVENT_TYPE.LOG_EVENT_LOGON)
            {
                AddOrReplaceServers(si, true);
                // The user just added is first in si, and element 0 of formatUsersAndGroups(si) is
                // used as the status text.
                StatusCollect(conn.port, conn.IP, false, formatUsersAndGroups(si)[0]);
            }
            else if (si.users.Count > 0)
            {
                // A logoff that leaves other users stores the shortened list.
                AddOrReplaceServers(si, true);
            }
            else
            {
                // A logoff of the last user removes the IP from the cache and records its logoff
                // status.
                FlushServer(info.IP);
                StatusLogOff(info.IP);
            }
            // The event message is generated in every case, after the cache has been updated.
            generateEventMessage(si);
        }

        public partial class MyConnectionThread
        {
            /// <summary>
            /// Tells the Exchange Monitors their session check interval after a reload.
            /// </summary>
            private void NotifySSOEMIntervalChange()
            {
                List<ExchangeMonitor> ems;
                // The monitor list is copied under its lock, and each connection is then looked up
                // under EMDict's lock separately, so neither lock is held while a command is sent.
                lock (parent.EMList)
                    ems = new List<ExchangeMonitor>(parent.EMList);
                foreach (ExchangeMonitor em in ems)
                {
                    ExchangeMonitorConnection conn = null;
                    lock (parent.EMDict)
                    {
                        if (parent.EMDict.ContainsKey(em.IP))
                            conn = parent.EMDict[em.IP];
                    }
                    if (conn != null && conn.tcpSSOClient.Connected)
                    {
                        // Only connected monitors get the command. Its result is not checked, and
                        // connection_no is passed through to runCommand.
                        conn.runCommand(new MyCommand(string.Format("set interval {0}\n", em.sessionCheckInterval)), connection_no);
                    }
                }
            }
        }
    }
}
