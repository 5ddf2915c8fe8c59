/*
 * Polls the parent's SSO client, event log monitor and Exchange monitor connections and queues
 * whatever each one sends. Each pass waits on threadRunningEvent, copies the three dictionaries'
 * values under their own locks, then reads every connection outside those locks. Received text
 * goes into parent.cmdList with the sender's address and port, and threadProcessEvent is set so
 * that SSOClientsProcessCommandsThread handles it. A peer that closed, or a read that throws,
 * sends the connection through parent.dropConnection.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using structs_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Reads what the SSO client and monitor connections send into cmdList; a connection the
        /// contact closed is closed and dropped.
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
                byte[] buffer = new byte[8192];
                while (isRunning)
                {
                    try
                    {
                        // Blocks while the event is reset, which pauses the reads; a failure of
                        // the wait ends the loop.
                        parent.threadRunningEvent.WaitOne();
                    }
                    catch (Exception)
                    {
                        break;  // the service stops
                    }
                    // A copy, so the socket work below, including dropConnection, runs without
                    // holding any dictionary lock.
                    List<SSOClientConnection> conns = new List<SSOClientConnection>();
                    lock (parent.scctDict)
                        conns.AddRange(parent.scctDict.Values);
                    lock (parent.ELMDict)
                        foreach (EventLogMonitorConnection c in parent.ELMDict.Values)
                            conns.Add(c);
                    lock (parent.EMDict)
                        foreach (ExchangeMonitorConnection c in parent.EMDict.Values)
                            conns.Add(c);

                    foreach (SSOClientConnection conn in conns)
                    {
                        try
                        {
                            Socket s = conn.tcpSSOClient.Client;
                            // Poll with a zero timeout returns at once, giving true when data is
                            // waiting or the peer has closed, so a quiet socket is skipped.
                            if (s == null || !conn.tcpSSOClient.Connected || !s.Poll(0, SelectMode.SelectRead))
                            {
                                continue;
                            }
                            // A readable socket with nothing available means the peer closed, so n
                            // is 0 and Receive is not called; otherwise up to 8192 bytes are
                            // taken, and each read becomes its own command.
                            int n = s.Available > 0 ? s.Receive(buffer) : 0;
                            if (n <= 0)
                            {
                                log("{0}{1} {2} closed the connection", "[Connection Process] ", conn.class_info_.class_name, conn.IP);
                                parent.dropConnection(conn);
                                continue;
                            }
                            Commands c = new Commands();
                            c.strCommand = Encoding.UTF8.GetString(buffer, 0, n);
                            c.strIP = conn.IP;
                            c.port = conn.port;
                            lock (parent.cmdList)
                            {
                                parent.cmdList.Add(c);
                            }
                            // Wakes the processing thread, which otherwise waits up to 500 ms.
                            parent.threadProcessEvent.Set();
                        }
                        catch (Exception e)
                        {
                            log("{0}Exception occurred when reading from {1}, exp={2}", "[Connection Process] ", conn.IP, e.Message);
                            parent.dropConnection(conn);
                        }
                    }
                    Thread.Sleep(50);
                }
            }
        }
    }
}
