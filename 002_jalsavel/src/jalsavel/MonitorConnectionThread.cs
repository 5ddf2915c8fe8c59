/*
 * Keeps the service connected to the Event Log Monitors and Exchange Monitors. beginThread polls
 * every 250 ms against two deadlines. Every RECONNECT_INTERVAL_SECONDS it reconciles each monitor
 * dictionary with a snapshot of its configured list, and replaces a list with an empty one when
 * its source is not in the priority. Every keepAliveInterval it sends "keep alive" to the monitor
 * and SSO client connections. A new connection is entered in its dictionary and then gets the
 * current settings through sendSettings. An exception in a pass is logged and the loop goes on
 * until isRunning is cleared.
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
        /// Connects to every configured monitor of the sources in the priority, reconnects the
        /// ones that went away, sends each new connection the current settings, keeps the
        /// connections alive every keepAliveInterval seconds and closes the ones that are no
        /// longer configured.
        /// </summary>
        public class MonitorConnectionThread
        {
            const int CONNECT_TIME_OUT_MILLI_SECONDS = 3000;
            const int RECONNECT_INTERVAL_SECONDS = 10;
            private JALSAVEL parent;
            public Thread thread;
            public volatile bool isRunning = true;

            public MonitorConnectionThread(JALSAVEL parent)
            {
                this.parent = parent;
            }

            public void beginThread()
            {
                // MinValue makes the first pass connect at once, while the first keep-alive waits
                // one full interval.
                DateTime nextConnect = DateTime.MinValue;
                DateTime nextKeepAlive = DateTime.Now.AddSeconds(parent.keepAliveInterval);
                while (isRunning)
                {
                    try
                    {
                        if (DateTime.Now >= nextConnect)
                        {
                            // A source missing from the priority gets an empty list, so
                            // connectMonitors closes every connection of that source.
                            SSOAgentContactsComponents sacc = new SSOAgentContactsComponents(parent.priorityArray);
                            List<EventLogMonitor> elms;
                            lock (parent.ELMList)
                                elms = new List<EventLogMonitor>(parent.ELMList);
                            List<ExchangeMonitor> ems;
                            lock (parent.EMList)
                                ems = new List<ExchangeMonitor>(parent.EMList);

                            connectMonitors(sacc.isWithELM ? elms : new List<EventLogMonitor>(), parent.ELMDict,
                                delegate (EventLogMonitor m) { return new EventLogMonitorConnection(parent, m.IP); });
                            connectMonitors(sacc.isWithEM ? ems : new List<ExchangeMonitor>(), parent.EMDict,
                                delegate (ExchangeMonitor m) { return new ExchangeMonitorConnection(parent, m.IP); });
                            // The next reconnect is counted from the end of this pass, so slow
                            // connects push it back; each unreachable monitor can take up to 3 s.
                            nextConnect = DateTime.Now.AddSeconds(RECONNECT_INTERVAL_SECONDS);
                        }
                        if (DateTime.Now >= nextKeepAlive)
                        {
                            parent.sendToMonitors(parent.ELMDict, "keep alive\n");
                            parent.sendToMonitors(parent.EMDict, "keep alive\n");
                            parent.sendToMonitors(parent.scctDict, "keep alive\n");
                            // Math.Max keeps the keep-alive period at 1 second or more; an
                            // interval of 0 or less sends one every second.
                            nextKeepAlive = DateTime.Now.AddSeconds(Math.Max(1, parent.keepAliveInterval));
                        }
                    }
                    catch (Exception e)
                    {
                        log("{0}Exception occurred in monitor connections, exp={1}", "[Connection Process] ", e.Message);
                    }
                    // The 250 ms sleep is the granularity of both deadlines and of reacting to a
                    // cleared isRunning.
                    Thread.Sleep(250);
                }
            }

            /// <summary>
            /// Closes the connections of monitors that are not in the list and connects the ones
            /// of the list that have none.
            /// </summary>
            private void connectMonitors<M, C>(List<M> monitors, Dictionary<string, C> dict, Func<M, C> create)
                where M : EventLogMonitor where C : SSOClientConnection
            {
                // Connections are collected under the lock and dropped afterwards. dropConnection
                // removes entries from this dictionary, which would break the enumeration if done
                // inside the loop.
                List<C> dropped = new List<C>();
                lock (dict)
                {
                    foreach (KeyValuePair<string, C> pair in dict)
                    {
                        // A connection is dropped when its IP is no longer in the list (compared
                        // exactly) or its socket is no longer connected. A configured IP whose
                        // connection was dropped is reconnected further down in the same pass.
                        if (!monitors.Exists(delegate (M m) { return m.IP == pair.Key; }) || !pair.Value.tcpSSOClient.Connected)
                        {
                            dropped.Add(pair.Value);
                        }
                    }
                }
                foreach (C conn in dropped)
                {
                    log("{0}Close {1} {2}", "[Connection Process] ", conn.class_info_.class_name, conn.IP);
                    parent.dropConnection(conn);
                }

                foreach (M m in monitors)
                {
                    if (!isRunning)
                    {
                        return;
                    }
                    lock (dict)
                    {
                        // The presence check is done under the lock, but connecting is done
                        // outside it, so a 3 s connect timeout does not block other users of the
                        // dictionary.
                        if (dict.ContainsKey(m.IP))
                        {
                            continue;
                        }
                    }
                    C conn = create(m);
                    // A monitor that cannot be reached is skipped and tried again on the next
                    // pass, 10 s later.
                    if (!conn.Connect(CONNECT_TIME_OUT_MILLI_SECONDS))
                    {
                        continue;
                    }
                    lock (dict)
                    {
                        dict[m.IP] = conn;
                    }
                    // Settings are sent only after the connection is in the dictionary.
                    sendSettings(conn, m);
                }
            }

            /// <summary>
            /// The current settings for a new monitor connection, and a version request.
            /// </summary>
            private void sendSettings(SSOClientConnection conn, EventLogMonitor m)
            {
                // Commands are sent in this order: keep-alive, clear cache (only when the value is
                // On or Off), admd status, domain filter, API version (Event Log Monitor
                // connections only), interval (Exchange monitors only), and a version request
                // last.
                List<string> commands = new List<string>();
                commands.Add(string.Format("set keep-alive {0} {1}\n", parent.keepAliveInterval, parent.keepAliveTimeout));
                if (parent.clearCache == (int)ClearCache.On)
                {
                    commands.Add("set clear cache on\n");
                }
                else if (parent.clearCache == (int)ClearCache.Off)
                {
                    commands.Add("set clear cache off\n");
                }
                commands.Add(parent.admdConnectionStatus == (int)AdmdConnectionStatus.Connected ? "admd connected\n" : "admd disconnected\n");
                // An empty domainFilter is replaced by domainFilterBackup.
                commands.Add(string.Format("set domain {0}\n", parent.domainFilter.Length > 0 ? parent.domainFilter : parent.domainFilterBackup));
                if (conn is EventLogMonitorConnection)
                {
                    commands.Add(string.Format("set API_version2 {0}\n", ServerInfo.enableAPIV2));
                }
                if (m is ExchangeMonitor)
                {
                    commands.Add(string.Format("set interval {0}\n", ((ExchangeMonitor)m).sessionCheckInterval));
                }
                commands.Add(string.Format("get version {0}", conn.IP));
                foreach (string command in commands)
                {
                    // Each failed command is logged, the rest are still sent, and the connection
                    // is kept.
                    if (conn.runCommand(new MyCommand(command), 0) != (int)MyCommandResponse.MyCommandOk)
                    {
                        log("Failed to execute command '{0}' to {1} {2}", command.Trim(), conn.class_info_.class_name, conn.IP);
                    }
                }
            }
        }
    }
}
