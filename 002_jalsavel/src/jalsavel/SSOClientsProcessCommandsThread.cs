/*
 * Drains parent.cmdList, which SSOClientsListenThread fills, and passes each entry to
 * processReceivedResponse of the connection that parent.findConnection finds for its address and
 * port. The wait on threadProcessEvent times out after 500 ms, so isRunning is checked again even
 * when nothing arrives.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using structs_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Hands each text of cmdList to the connection it came from (by its address and port).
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
                    try
                    {
                        // Whether the wait timed out is ignored; a timeout just runs a pass over a
                        // list that may be empty.
                        parent.threadProcessEvent.WaitOne(500);
                        List<Commands> commands;
                        lock (parent.cmdList)
                        {
                            commands = new List<Commands>(parent.cmdList);
                            parent.cmdList.Clear();
                            // The reset is inside the lock, so an Add made after the copy is
                            // followed by a Set that stays, and that entry is taken on the next
                            // pass.
                            parent.threadProcessEvent.Reset();
                        }
                        foreach (Commands c in commands)
                        {
                            // When no connection is found, the entry is discarded.
                            SSOClientConnection conn = parent.findConnection(c.strIP, c.port);
                            if (conn != null)
                            {
                                conn.processReceivedResponse(c);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log("{0}Exception occurred in processing responses, exp={1}", "[All CMDs Agent Received] ", e.Message);
                    }
                }
            }
        }
    }
}
