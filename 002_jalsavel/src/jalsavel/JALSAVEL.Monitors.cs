using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Groups the monitors of ELMList and __EMList by domain into DomainELMs_Dict and
        /// Domain__EMs_Dict.
        /// </summary>
        internal void buildELMAnd__EM_Dicts()
        {
            lock (DomainELMs_Dict)
            {
                DomainELMs_Dict.Clear();
                lock (ELMList)
                {
                    foreach (EventLogMonitor elm in ELMList)
                    {
                        if (!DomainELMs_Dict.ContainsKey(elm.domain))
                        {
                            DomainELMs_Dict.Add(elm.domain, new List<EventLogMonitor>());
                        }
                        DomainELMs_Dict[elm.domain].Add(elm);
                    }
                }
            }
            lock (Domain__EMs_Dict)
            {
                Domain__EMs_Dict.Clear();
                lock (__EMList)
                {
                    foreach (ExchangeMonitor em in __EMList)
                    {
                        if (!Domain__EMs_Dict.ContainsKey(em.domain))
                        {
                            Domain__EMs_Dict.Add(em.domain, new List<ExchangeMonitor>());
                        }
                        Domain__EMs_Dict[em.domain].Add(em);
                    }
                }
            }
        }

        /// <summary>
        /// (Re)starts the thread that connects to the configured monitors.
        /// </summary>
        internal void launchClientlessSettingsConnectThread()
        {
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
            lock (scctDict)
            {
                foreach (KeyValuePair<string, SSOClientConnection> pair in scctDict)
                {
                    pair.Value.CloseConnection();
                }
                scctDict.Clear();
            }
        }

        internal void CloseAllELMConnections()
        {
            lock (ELMDict)
            {
                foreach (KeyValuePair<string, EventLogMonitorConnection> pair in ELMDict)
                {
                    pair.Value.CloseConnection();
                }
                ELMDict.Clear();
            }
        }

        internal void CloseAllExchMonConnections()
        {
            lock (__EMDict)
            {
                foreach (KeyValuePair<string, ExchangeMonitorConnection> pair in __EMDict)
                {
                    pair.Value.CloseConnection();
                }
                __EMDict.Clear();
            }
        }

        public partial class MyConnectionThread
        {
            /// <summary>
            /// Tells the Exchange Monitors their session check interval after a reload (written
            /// under the monitors issue).
            /// </summary>
            private void NotifySSOEMIntervalChange()
            {
            }
        }
    }
}
