/*
 * Runs get-user lookups. beginThread polls the shared pendingList every 100 ms, moves the oldest
 * request into processingList while that list holds fewer than capacity entries, and starts a
 * background thread running processRequest for it. processRequest walks a copy of
 * parent.priorityArray, asking the SSO client, the connected event log or Exchange monitor
 * contacts, or Active Directory in turn, and stops once gucp.found is set. A contact's reply is
 * handled by its connection's parseResponse, which sets found and replyEvent; askContact only
 * waits for that signal. However a lookup ends, its request leaves processingList in
 * processRequest's finally block, freeing a slot for the next one.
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
        /// Moves requests from pendingList to processingList up to its capacity and asks the
        /// sources of each in the order of priorityArray until one answers with a user (Active
        /// Directory only in AD mode).
        /// </summary>
        public class MonitorThread
        {
            private JALSAVEL parent;
            /// <summary>
            /// Upper bound on requests looked up at once; for example, with capacity 10 and ten
            /// requests in processingList, an eleventh stays in pendingList until one
            /// processRequest finishes.
            /// </summary>
            private int capacity;
            public Thread thread;
            /// <summary>
            /// Cleared from another thread to end beginThread's loop, to stop processRequest before
            /// its next source, and to cut askContact's waits short; volatile so each loop reads
            /// the current value.
            /// </summary>
            public volatile bool isRunning = true;

            public MonitorThread(JALSAVEL parent, int capacity)
            {
                this.parent = parent;
                this.capacity = capacity;
            }

            public void beginThread()
            {
                while (isRunning)
                {
                    GetUserCommandParams gucp = null;
                    // processingList is locked inside pendingList, the same order
                    // RefreshCacheThread.refresh uses, so a request being moved is always in one
                    // of the two lists for a thread holding both locks.
                    lock (parent.pendingList)
                    {
                        // Oldest first: the request at index 0 is taken.
                        if (parent.pendingList.Count > 0 && parent.processingList.Count < capacity)
                        {
                            gucp = parent.pendingList[0];
                            parent.pendingList.RemoveAt(0);
                            lock (parent.processingList)
                            {
                                parent.processingList.Add(gucp);
                            }
                        }
                    }
                    if (gucp == null)
                    {
                        // Nothing to take or no free slot: sleeping 100 ms keeps the loop from
                        // spinning.
                        Thread.Sleep(100);
                        continue;
                    }
                    // gucp is declared inside the loop, so each delegate captures its own request;
                    // a request on its own thread lets a slow source, which can take up to the
                    // command timeout per contact, not hold up the others.
                    Thread t = new Thread(delegate () { processRequest(gucp); });
                    t.IsBackground = true;
                    t.Start();
                }
            }

            /// <summary>
            /// Asks the sources in priority order; a source that answers
            /// with a user has answered the asker already. With no user anywhere the asker gets the IP without a user.
            /// </summary>
            internal void processRequest(GetUserCommandParams gucp)
            {
                try
                {
                    // The walk runs over a copy, so a change to priorityArray made meanwhile does
                    // not affect this request.
                    SSOAgentContactsPriority[] priorities = (SSOAgentContactsPriority[])parent.priorityArray.Clone();
                    foreach (SSOAgentContactsPriority priority in priorities)
                    {
                        // found can be set by a reply handled on another thread, so it is checked
                        // before each source.
                        if (!isRunning || gucp.found)
                        {
                            break;
                        }
                        // parseResponse matches the reply to this request by query_priority among
                        // other things, so it must be set before the source is asked.
                        gucp.query_priority = priority;
                        switch (priority)
                        {
                            case SSOAgentContactsPriority.SSOCLIENT:
                                askSSOClient(gucp);
                                break;
                            case SSOAgentContactsPriority.EVENT_LOG_MONITOR:
                            case SSOAgentContactsPriority.EXCHANGE_MONITOR:
                                // Gets a snapshot of the connected contacts of the matching
                                // dictionary and asks each in turn until one gives a user.
                                foreach (SSOClientConnection conn in priority == SSOAgentContactsPriority.EVENT_LOG_MONITOR ?
                                         connectedOf(parent.ELMDict) : connectedOf(parent.EMDict))
                                {
                                    if (gucp.found || askContact(conn, gucp))
                                        break;
                                }
                                break;
                            case SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER:
                                // the tool always puts AD last; its AD mode decides whether it is asked
                                if (parent.enableAD)
                                {
                                    askActiveDirectory(gucp);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    if (gucp.found)
                    {
                        // a refresh of the cache keeps the answer for another cache time
                        if (gucp.conThread == null)
                        {
                            // Only a request without a console connection, such as one queued by
                            // RefreshCacheThread, gets here; a null result means the IP has left
                            // the cache meanwhile and nothing is extended.
                            ServerInfo si = parent.FindServer(new ServerInfo(gucp.server, null));
                            if (si != null)
                            {
                                si.forceExpiration(ServerInfo.cacheTimeout);
                            }
                        }
                    }
                    else
                    {
                        log("{0}No user found for {1}", "[Get User Command] ", gucp.server);
                        if (gucp.conThread != null && gucp.conThread.isRunning)
                        {
                            // An asker whose connection has stopped gets nothing; a request
                            // without an asker only logs.
                            gucp.conThread.sendUserAnswer(gucp.cmd, new ServerInfo(gucp.server, gucp.cmd));
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception ends the walk for this request only; the finally below still
                    // frees its slot.
                    log("{0}Exception occurred when looking up {1}, exp={2}", "[Get User Command] ", gucp.server, getExceptionMessage(e));
                }
                finally
                {
                    lock (parent.processingList)
                    {
                        // Runs on every path, so a failed lookup does not keep one of the capacity
                        // slots.
                        parent.processingList.Remove(gucp);
                    }
                }
            }

            /// <summary>
            /// Copies, under the dictionary's lock, the connections whose TcpClient reports
            /// Connected, so askContact's long waits happen without holding that lock; Connected
            /// reflects the last socket operation, so a listed connection can still fail on write,
            /// which askContact catches.
            /// </summary>
            private List<SSOClientConnection> connectedOf<T>(Dictionary<string, T> dict) where T : SSOClientConnection
            {
                List<SSOClientConnection> list = new List<SSOClientConnection>();
                lock (dict)
                {
                    foreach (KeyValuePair<string, T> pair in dict)
                    {
                        if (pair.Value.tcpSSOClient.Connected)
                        {
                            list.Add(pair.Value);
                        }
                    }
                }
                return list;
            }

            /// <summary>
            /// The SSO client on the user's PC: its kept connection, or a new one.
            /// </summary>
            private void askSSOClient(GetUserCommandParams gucp)
            {
                SSOClientConnection sscc = null;
                lock (parent.scctDict)
                {
                    if (parent.scctDict.ContainsKey(gucp.dest_server))
                    {
                        sscc = parent.scctDict[gucp.dest_server];
                        // A kept connection whose socket is no longer connected is closed and
                        // dropped, so a new one is made below.
                        if (!sscc.tcpSSOClient.Connected)
                        {
                            sscc.CloseConnection();
                            parent.scctDict.Remove(gucp.dest_server);
                            sscc = null;
                        }
                    }
                }
                if (sscc == null)
                {
                    sscc = new SSOClientConnection(parent, gucp.dest_server, SSO_CLIENT_PORT);
                    // Waits up to 3000 ms; an unreachable PC just means this source gives no user
                    // and the walk goes on to the next.
                    if (!sscc.Connect(3000))
                    {
                        return;
                    }
                    lock (parent.scctDict)
                    {
                        // Another thread may have stored a connection for the same IP between the
                        // two locks; that older one is closed and replaced by this one.
                        if (parent.scctDict.ContainsKey(sscc.IP))
                        {
                            parent.scctDict[sscc.IP].CloseConnection();
                        }
                        parent.scctDict[sscc.IP] = sscc;
                    }
                    // parseResponse's CMD_GET_VERSION case keeps the version from a successful
                    // reply in clientVersion.
                    sscc.runCommand(new MyCommand("get version " + sscc.IP), 0);
                }
                askContact(sscc, gucp);
            }

            /// <summary>
            /// Sends the marked get user and waits for the reply; true when it gave a user.
            /// </summary>
            private bool askContact(SSOClientConnection conn, GetUserCommandParams gucp)
            {
                // The default ID stands for the agent's own request; findAsker sends no prefix
                // back for async-0000.
                string asyncID = "async-0000";
                // A prefix is reused only when it splits into exactly two parts, because findAsker
                // rebuilds the ID from the first two dash-separated parts of the mark; for example
                // async-12 is kept, while async-12-x falls back to the default.
                if (gucp.cmd != null && gucp.cmd.asyncPrefix != null && gucp.cmd.asyncPrefix.Split('-').Length == 2)
                {
                    asyncID = gucp.cmd.asyncPrefix;
                }
                uint connection_no = gucp.conThread != null ? gucp.conThread.connection_no : 0;
                string line = string.Format("{0}-{1}-{2}-{3}-{4} get user {2}\n", asyncID, "000A", gucp.server,
                    SSOClientConnection.getCommandPriorityMark(gucp), connection_no);
                // Reset before sending, so a signal left by an earlier contact's reply is not
                // taken for this one.
                gucp.replyEvent.Reset();
                try
                {
                    log("{0}{1} Dispatch command '{2}' to {3}", "[Get User Command] ", conn.class_info_.class_name, line.Trim(), conn.IP);
                    conn.SSOClientNsWriteLine(line);
                }
                catch (Exception e)
                {
                    log("{0}Failed to send get user to {1}, exp={2}", "[Get User Command] ", conn.IP, e.Message);
                    // A failed write counts as no user, so the caller moves on to the next
                    // contact.
                    return false;
                }
                int waited = 0;
                // Waits in 250 ms slices so a stop is noticed within a quarter second; the loop
                // ends on the reply signal, on the timeout or on stop.
                while (isRunning && waited < COMMAND_TIME_OUT_MILLI_SECONDS && !gucp.replyEvent.WaitOne(250))
                {
                    waited += 250;
                }
                if (!gucp.found && waited >= COMMAND_TIME_OUT_MILLI_SECONDS)
                {
                    log("{0}{1} {2} did not answer get user {3} in time", "[Get User Command] ", conn.class_info_.class_name, conn.IP, gucp.server);
                }
                // parseResponse also sets the signal for a reply without a user, so found, not the
                // signal, decides the result.
                return gucp.found;
            }

            /// <summary>
            /// The Active Directory lookup answers the asker itself and sets found.
            /// </summary>
            private void askActiveDirectory(GetUserCommandParams gucp)
            {
                // The lookup runs on its own thread so the wait for it can be bounded by the
                // command timeout.
                LookupIPThread lit = new LookupIPThread(parent, gucp);
                lit.myThread = new Thread(new ThreadStart(lit.beginThread));
                lit.myThread.Start();
                if (!lit.myThread.Join(COMMAND_TIME_OUT_MILLI_SECONDS))
                {
                    log("{0}Active Directory lookup of {1} did not end in time", "[Get User Command] ", gucp.server);
                    // A late lookup is asked to stop but not waited for; its found flag is still
                    // read below.
                    lit.isRunning = false;
                }
                if (lit.found)
                {
                    gucp.found = true;
                }
            }
        }
    }
}
