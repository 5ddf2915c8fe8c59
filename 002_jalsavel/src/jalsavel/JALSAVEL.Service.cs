/*
 * Starts and stops a Windows service that finds its own Active Directory domain and reads settings
 * from jalsavel.ini, ELM.ini, the registry and XML files next to the executable. After that it
 * opens a TCP listener and starts several worker threads. MyStart resets logging, prunes archived
 * raw logs and reads group settings, then gets the domain. If that lookup comes back empty it
 * hands off to GetNetBIOSDomainThread; otherwise it calls StartMainWork directly. StartMainWork
 * enlarges the thread pool, derives the domain names and the domain filter, and loads the XML
 * configuration, then starts threads that share ssoclientList, cmdList, pendingList,
 * processingList and the two events. MyStop clears each thread's isRunning flag, wakes any
 * waiters, joins or aborts the threads, then empties the shared lists and closes connections,
 * events and log writers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Reflection;
using System.Xml;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Threading;
using System.DirectoryServices;
using System.Net.Sockets;
using System.Net;
using System.Text;
using structs_namespace;
using types_namespace;
using des_namespace;
using System.Security.Principal;
using Microsoft.Win32;
using System.Management;

namespace jalsavel 
{
	public partial class JALSAVEL : ServiceBase
	{
		#region Logging, port test and jalsavel.ini settings
        /// <summary>
        /// Returns true only when an asynchronous connect to server:port finishes within the wait
        /// and leaves the client connected; a timeout, a refusal or an exception all give false.
        /// getAddressFamily picks the socket family for the TcpClient and also returns the target
        /// address through its out parameter.
        /// </summary>
        private bool testTCPPortWithTimeout(string server, int port, int milliseconds)
        {
            bool ret = false;

            try
            {
                string status = "";
                System.Net.IPAddress ip;
                // A zero or negative wait falls back to 500 ms, so the send and receive timeouts
                // become 490 ms; a 2000 ms wait gives 1990 ms timeouts.
                int connectWaitMilliseconds = milliseconds <= 0 ? 500 : milliseconds;
                DateTime startTime = DateTime.Now;

                TcpClient tcpClient = new TcpClient(getAddressFamily(server, out ip));
                tcpClient.NoDelay = true;
                tcpClient.SendTimeout = connectWaitMilliseconds - 10;
                tcpClient.ReceiveTimeout = connectWaitMilliseconds - 10;
                // On close the socket lingers for at most one second to flush any pending data.
                tcpClient.LingerState = new LingerOption(true, 1);
                IAsyncResult iar = null;
                try
                {
                    // The client itself is passed as the async state, which is the shape
                    // OnConnectSocketTest expects when it is used as a callback.
                    iar = tcpClient.BeginConnect(ip, port, null, tcpClient);                    
                    // WaitOne returns true once the connect attempt has finished, whether it
                    // succeeded or failed, so Connected is checked to tell the two apart.
                    if (iar.AsyncWaitHandle.WaitOne(connectWaitMilliseconds, false)) // Success
                    {
                        if (tcpClient.Connected)
                        {
                            ret = true;
                            status = "Connected:" + tcpClient.Client.LocalEndPoint.ToString();
                        }
                        else
                        {
                            status = "Not connected (Not Timeout):" + tcpClient.Client.LocalEndPoint.ToString();
                        }
                    }
                    else // Timeout
                    {
                        status = "Timeout";
                    }                    
                }
                catch (Exception exp)
                {
                    status = exp.Message;
                    // A refusal is recognised by the English text of the exception message and
                    // shortened; any other message is kept as it stands.
                    if (status.Contains("No connection could be made because the target machine actively refused it"))
                    {
                        status = "actively refused";
                    }
                }
                finally
                {
                    // Only a successful probe is logged and has its stream closed. The elapsed and
                    // allowed times are printed in seconds with three decimals, so 1234 ms shows
                    // as 1.234.
                    if (ret)
                    {
                        DateTime endTime = DateTime.Now;
                        TimeSpan ts = endTime - startTime;
                        log(string.Format("{0}TCP connect test {1}:{2}: {3} {4}. Elapsed: {5:f3}s of {6:f3}s", "[Connection Process] ", server, port, ret, status, ts.TotalMilliseconds / 1000d, milliseconds / 1000d));
                        try
                        {
                            if (ret && tcpClient.Connected)
                            {
                                // EndConnect completes the pending operation. Any exception it
                                // throws is ignored because the result has already been decided.
                                tcpClient.EndConnect(iar);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        if (tcpClient.Connected)
                        {
                            NetworkStream ns = tcpClient.GetStream();
                            if (ns != null)
                                ns.Close();
                        }
                    }

                    // The client is closed in finally, so the socket is released after a success,
                    // a timeout or an exception.
                    tcpClient.Close();
                }

            }
            catch (Exception e)
            {
                // Failures outside the inner try, such as from getAddressFamily or the TcpClient
                // constructor, end up here and leave ret false.
                log("{0}testTCPPortWithTimeout exception occurred, exp={1}", "[Connection Process] ", e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Has the shape of an AsyncCallback for BeginConnect. It casts AsyncState to the
        /// TcpClient, completes the connect only when the client reports connected, and ignores any
        /// exception.
        /// </summary>
        public static void OnConnectSocketTest(IAsyncResult iar)
        {
            try
            {
                if (iar.IsCompleted)
                {
                    TcpClient tcpClient = (TcpClient)iar.AsyncState;
                    if (tcpClient != null && tcpClient.Client != null && tcpClient.Connected)
                    {
                        tcpClient.EndConnect(iar);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Picks the log folder: the executable's folder, or %TEMP% when that folder is not
        /// writable. It then reads the maximum log size from ELM.ini in that folder, using the
        /// current logFileMaxLength as the default, and sets logToFile. A LogEnabled value under
        /// the agent's HKEY_CURRENT_USER key overrides the enabled argument.
        /// </summary>
        public void initLog(bool enabled)
		{
            logPath = getExePath();
            try
            {
                if (!isWithWritePermission(logPath))
                {
                    // If the permission check throws, the exception is ignored and logPath stays
                    // at the executable folder.
                    logPath = Environment.ExpandEnvironmentVariables("%TEMP%");
                }
            }
            catch (Exception )
            {
                //suppress error
            }
            // The path is built from logPath, so ELM.ini is read from %TEMP% whenever the
            // executable folder is not writable.
            string configFilePath = logPath + @"\ELM.ini";
            logFileMaxLength = GetPrivateProfileInt("LoggerFile", "LogFileSize", logFileMaxLength, configFilePath);

            logToFile = enabled;
            registry_ops_namespace.Registry_Ops ro = new registry_ops_namespace.Registry_Ops();
            string errMsg = "";
            object valueData = null;
            bool success = ro.GetValue("HKEY_CURRENT_USER\\Software\\SyriRio\\SSOAgent", "LogEnabled", 0, ref valueData, ref errMsg);
            if (success && valueData != null)
            {
                // Only a stored value of exactly 1 turns logging on. 0 or any other integer turns
                // it off, even when enabled was true.
                logToFile = ((int)valueData==1);

                log("==LOG ENABLED: {0}", logToFile);
            }
		}

        /// <summary>
        /// Reads clientGroupNest (default 0) and clientGroupRule (default "0") from the [config]
        /// section of jalsavel.ini in the executable folder into m_groupNest and m_groupRule.
        /// </summary>
        public void getClientGroupNest()
        {
            string configFilePath = getExePath() + @"\jalsavel.ini";
            m_groupNest = GetPrivateProfileInt("config", "clientGroupNest", 0, configFilePath);

            log("Nest is {0}", m_groupNest);

            //now read rule
            Byte[] retVal = new Byte[4096];
            // GetPrivateProfileString returns the number of characters it copied, so only that
            // prefix of the buffer is decoded. A longer value is cut off at the 4096-byte buffer.
            int sz = GetPrivateProfileString("config", "clientGroupRule", "0", retVal, 4096, configFilePath);
            // This yields the ASCII encoding, so any byte above 127 in the ini value decodes as
            // '?'.
            string rule = Encoding.GetEncoding(Encoding.ASCII.CodePage).GetString(retVal, 0, sz);

            log("Rule is {0}", rule);
            m_groupRule = rule.Trim();
        }


        /// <summary>
        /// Reads forcedADGroups from [config], splits it on '|' and appends each trimmed entry to
        /// m_forcedLDAPGroups. The list is appended to and never cleared here, so each call adds
        /// its entries again.
        /// </summary>
        public void getForcedLDAPGroups()
        {
            string configFilePath = getExePath() + @"\jalsavel.ini";
            
            Byte[] retVal = new Byte[4096];
            int sz = GetPrivateProfileString("config", "forcedADGroups", "0", retVal, 4096, configFilePath);
            string groupsValue = Encoding.GetEncoding(Encoding.ASCII.CodePage).GetString(retVal, 0, sz);
            string trimmed = groupsValue.Trim();

            //uris separated by "|"
            string[] uris = trimmed.Split('|');
            // Example: "grpA | grpB" becomes "grpA" and "grpB". When the key is missing, the
            // default "0" is added as a single entry.
            foreach (string uri in uris)
            {
                log("Forcing LDAP for group {0}", uri);
                m_forcedLDAPGroups.Add(uri.Trim());
            }
        }

		#endregion //Logging, port test and jalsavel.ini settings
		

		#region Service Functions
		/// <summary>
		/// Runs the service start-up sequence. Domain-dependent work waits until the DC-form domain
		/// name is known, either now or later on the retry thread.
		/// </summary>
		public void MyStart()
		{
            // Passing false means logging stays off unless the registry enables it. The call also
            // sets logPath, which the archive folder below is built from.
            initLog(false);         //re-set logging configuration

			// The archive folder sits under logPath, so it moves into %TEMP% together with the log
			// when the executable folder is not writable.
			string baseFolder = logPath + @"\" + m_ziplogFolder;
			int rawLogsFound = 0,
				rawLogsRemoved = 0;
			GZipLogFiles gzlf = new GZipLogFiles(baseFolder);
			gzlf.CleanupRawLogFiles(out rawLogsFound, out rawLogsRemoved);			
			if (rawLogsFound > 0)
			{				
				// The second figure is computed as found minus removed; for example, 5 found and 3
				// removed logs 2.
				log("Found {0} log files in archive folder, {1} deleted", rawLogsFound, rawLogsFound-rawLogsRemoved);
			}

			
			getClientGroupNest();
			getForcedLDAPGroups();

            CultureInfo enUsCulture = new CultureInfo("en-US");
            //get the domain
            thisComputersDomain = getComputerDomain().ToUpper(enUsCulture);
            if (thisComputersDomain.Length > 0)
            {
                // StartMainWork relies on thisComputersDomain already holding a non-empty DC-form
                // name.
                StartMainWork();
            }
            else
            {
                log("Failed to get the domain name, will start up one thread to get it again");
                critical_log("Failed to get the domain name, will start up one thread to get it again");
                //start up one thread to get the domain name.
                gndt = new GetNetBIOSDomainThread(this);
                Thread t = new Thread(new ThreadStart(gndt.beginThread));
                t.Start();
            }
		}

        /// <summary>
        /// Continues start-up once the domain is known. It derives the domain forms and filter,
        /// loads every configuration file, then starts the listener and the worker threads. The
        /// order matters because later steps read fields set by earlier ones.
        /// </summary>
        public void StartMainWork()
        {
            //Find out current maximum work thread count and completion port thread.
            //AD sometime had many thread hang operations which blocks the work in thread pool.
            //change the maximum worker thread if required, it also will change the minimum work thread.
            try
            {
                int maxWorkThreads;
                int maxCompletionPortThreads;
                int minWorkThreads;
                int minCompletionPortThreads;

                ThreadPool.GetMaxThreads(out maxWorkThreads, out maxCompletionPortThreads);
                // Example: a maximum of 400 worker threads is raised to 500. The minimum target is
                // then half the maximum, capped at 500: 500 gives 250, and 32767 gives 500. The
                // minimum is only ever raised, never lowered.
                if (maxWorkThreads < 500)
                {
                    maxWorkThreads = 500;
                    ThreadPool.SetMaxThreads(maxWorkThreads, maxCompletionPortThreads);
                    // The limits are read back because SetMaxThreads can refuse a value, and the
                    // later calculation needs the limit actually in effect.
                    ThreadPool.GetMaxThreads(out maxWorkThreads, out maxCompletionPortThreads);
                }

                int nMinWorkThreads = maxWorkThreads / 2;
                int nCalculatedMinWorkThreads = nMinWorkThreads > 500 ? 500 : nMinWorkThreads;
                
                ThreadPool.GetMinThreads(out minWorkThreads, out minCompletionPortThreads);
                if (minWorkThreads < nCalculatedMinWorkThreads)
                {
                    minWorkThreads = nCalculatedMinWorkThreads;
                    ThreadPool.SetMinThreads(minWorkThreads, minCompletionPortThreads);
                }
            }
            catch (Exception exp)
            {
                log("{0}Exception occurred when enlarge thread pool. Detail={1}", "[SSOAgent Initialize Or Uninitialize] ", exp.Message);
            }

            CultureInfo enUsCulture = new CultureInfo("en-US");
           

            // Turns "DC=CORP,DC=EXAMPLE,DC=COM" into "CORP.EXAMPLE.COM", which LocalInfo and the
            // dotted-name comparisons use.
            thisComputersDomain_ADFormat = convertDomainFormatFromDCToAD(thisComputersDomain).ToUpper(enUsCulture);

            // Empty when the partitions search fails or finds no matching entry. In that case the
            // DC-form name stays the filter.
            thisComputersNetBIOSDomain = getComputerNetBIOSDomain().ToUpper(enUsCulture); 
            localhostInfo = new LocalInfo(thisComputersDomain_ADFormat);

            // true makes getLocalIPs log the host name, its aliases and each address while filling
            // localIPs.
            getLocalIPs(true);


            // The filter starts as the DC-form domain and is replaced by the NetBIOS name when one
            // was found and differs from it.
            string hostDomainFilter = thisComputersDomain;
            

            //use NetBIOS name instead if it exists.
            if (thisComputersNetBIOSDomain.Length > 0 && hostDomainFilter != thisComputersNetBIOSDomain)
            {
                hostDomainFilter = thisComputersNetBIOSDomain;
            }

            registry_ops_namespace.Registry_Ops ro = new registry_ops_namespace.Registry_Ops();
            string errMsg = "";
            object valueData = null;
            // A DomainFilter value of "off", in any letter case, disables filtering. Any other
            // value is read and ignored, and a failed read is only logged.
            bool success = ro.GetValue("HKEY_CURRENT_USER\\Software\\SyriRio\\SSOAgent", "DomainFilter", "", ref valueData, ref errMsg);
            string strDomainFilter;
            if (success && valueData!=null)
            {
                strDomainFilter = valueData.ToString().ToLower(enUsCulture);

                if (strDomainFilter == "off")
                {
                    turnOffDomainFilter = true;
                    log("{0}Turned off the domain filter when service started", "[SSOAgent Initialize Or Uninitialize] ");
                }
            }
            else
            {
                //error, ignore
                log("{0}Registry reading exception occurred, exp={1}", "[SSOAgent Initialize Or Uninitialize] ", errMsg);
            }

            // Exactly one of domainFilter and domainFilterBackup ends up holding hostDomainFilter;
            // the other is set to "".
            if (turnOffDomainFilter)
            {
                domainFilter = "";
                domainFilterBackup = hostDomainFilter;
            }
            else
            {
                domainFilter = hostDomainFilter;
                domainFilterBackup = "";
            }

            // A failure to load AdInfos.xml is written to both logs, but start-up continues with
            // whatever ADList holds.
            if (loadConfig("AdInfos.xml"))
            {

                log("{0}Load configuration success", "[SSOAgent Initialize Or Uninitialize] ");
                critical_log("{0}Load configuration success", "[SSOAgent Initialize Or Uninitialize] ");
            }
            else
                {
                    log("{0}Failed to load configuration when startup", "[SSOAgent Initialize Or Uninitialize] ");
                    critical_log("{0}Failed to load configuration when startup", "[SSOAgent Initialize Or Uninitialize] ");
                }
            //load local domain user names & passwords
            loadLocalDomainSettings();
            

            if (loadUserCreds("Users.xml"))
            {
                log("{0}Load user credentials success", "[SSOAgent Initialize Or Uninitialize] ");
            }
            else
            {
                log("{0}Failed to load user credentials when startup", "[SSOAgent Initialize Or Uninitialize] ");
            }


            // loadEventLogMonitors may replace priorityArray, so the old array is kept. A failed
            // load then leaves the previous priorities in place.
            SSOAgentContactsPriority[] oldPriorityArray = priorityArray;
            
            if (loadEventLogMonitors("EventLogMonitors.xml"))
            {
                log("{0}Load Event Log Monitor configuration success", "[SSOAgent Initialize Or Uninitialize] ");
            }
            else
            {
                priorityArray = oldPriorityArray;
                log("{0}Failed to load Event Log Monitor configuration when startup", "[SSOAgent Initialize Or Uninitialize] ");
            }


            // Appending to a null string works like appending to "". Entries A and B log as "A B
            // ", and an empty array logs nothing after "are".
            string priorities = null;
            foreach (SSOAgentContactsPriority priority in priorityArray)
            {
                priorities += priority.ToString();
                priorities += " ";
            }
            log("{0}Initialize priority are {1}.", "[SSOAgent Initialize Or Uninitialize] ", priorities);


            loadLocalMonitors();

            buildELMAndEMDicts(); //must be after loadEventLogMonitors

            // loadAgentInfo logs its own failures, so only success is reported here.
            if (loadAgentInfo("SSOConfig.xml"))
            {
                log("{0}Load Agent Info configuration success", "[SSOAgent Initialize Or Uninitialize] ");
            }

                // sacc reports whether the priority list includes the ELM and EM components, which
                // decides whether their domain dictionaries count below.
                SSOAgentContactsComponents sacc = new SSOAgentContactsComponents(priorityArray);

                // loadConfig adds one ADList entry per IP, so a single domain listed with two IPs
                // already counts as 2 and clears the filter.
                if ((ADList.Count > 1) || (sacc.isWithELM && DomainELMs_Dict.Count > 1) || (sacc.isWithEM && DomainEMs_Dict.Count > 1))
                {
                    domainFilter = "";  //adding multiple domains, no filter
                }

                // Listens on the port from Utils.Constants. Each accepted connection raises
                // Connected, which OnConnected handles.
                tcpServer = new TcpServer(Utils.Constants.SSO_AGENT_SERVER_PORT);
                tcpServer.Connected += new TcpServer.TcpServerEventDlgt(OnConnected);
                tcpServer.StartListening();
            
                //start the refresh thread
                rct = new RefreshCacheThread(this);
                Thread trct = new Thread(new ThreadStart(rct.beginThread));
                trct.Start();
            
                //start the check thread
                ccct = new CheckClearCacheThread(this);
                Thread tccct = new Thread(new ThreadStart(ccct.beginThread));
                tccct.Start();

                //start the populate thread
                autt = new AddUsersTimerThread(this);
                Thread tautt = new Thread(new ThreadStart(autt.beginThread));
                tautt.Start();


                // The shared queues are emptied before their threads start. threadProcessEvent is
                // reset so the command thread waits for work, and threadRunningEvent is set for
                // the listen thread, which waits on it.
                ssoclientList.Clear();
                cmdList.Clear();
                threadProcessEvent.Reset();
                threadRunningEvent.Set();
                sclt = new SSOClientsListenThread(this);
                sclt.thread = new Thread(new ThreadStart(sclt.beginThread));
                sclt.thread.Start();
                scpct = new SSOClientsProcessCommandsThread(this);
                scpct.thread = new Thread(new ThreadStart(scpct.beginThread));
                scpct.thread.Start();

                // pendingList and processingList are cleared before the monitor thread that works
                // with them is started.
                pendingList.Clear();
                processingList.Clear();
                monitorThread = new MonitorThread(this, 64);
                monitorThread.thread = new Thread(new ThreadStart(monitorThread.beginThread));
                monitorThread.thread.Start();

                // Started last, after the filter, configuration and listener are all in place.
                launchClientlessSettingsConnectThread();
        }

        /// <summary>
        /// Rebuilds localIPs from the DNS entry for this host. The firstTime flag controls the
        /// logging and the marking of known servers as local addresses.
        /// </summary>
        private void getLocalIPs(bool firstTime)
        {
            //recompute localIPs, we don't need so many log, so only log them when first time
            
            string hostName = Dns.GetHostName();
            if (firstTime)
            {
                log("{0}Host Name: {1}", "[SSOAgent Initialize Or Uninitialize] ", hostName);
            }
            IPHostEntry ipEntry = Dns.GetHostEntry(hostName);

            if (firstTime)
            {
                foreach (string alias in ipEntry.Aliases)
                {
                    log("{0}alias = {1}", "[SSOAgent Initialize Or Uninitialize] ", alias);
                }
            }

            localIPs.Clear();
            int tcounter;
            if (firstTime)
            {
                tcounter = 0;
                foreach (IPAddress ip in ipEntry.AddressList)
                {
                    string sip = ip.ToString();
                    localIPs.Add(sip);
                    // servers is keyed by IP string. A known address is flagged as local the first
                    // time it is seen, while unknown addresses are only logged with a running
                    // count starting at 1.
                    if (servers.ContainsKey(sip))
                    {
                        if (!servers[sip].localAddress)
                        {
                            log("{0}Marking {1} as new local address.", "[SSOAgent Initialize Or Uninitialize] ", sip);
                            servers[sip].localAddress = true;
                        }
                    }
                    else
                    {
                        log("[SSOAgent Initialize Or Uninitialize] IP (new)#" + (++tcounter) + ": "
                        + sip);
                    }
                }
            }
        }

		/// <summary>
		/// Shuts the service down in order: listener first, then thread flags, then joins and
		/// aborts, then shared state and logs. Lists are cleared only after their threads have been
		/// stopped.
		/// </summary>
		public void MyStop()
		{
			// Stopping the listener first means no new client connections arrive while the threads
			// wind down.
			if (tcpServer!=null)
				tcpServer.StopListening();			

            threadRunningEvent.Set();   // in case SSOClientsListenThread is waiting on threadRunningEvent
           
            if (scpct != null && scpct.isRunning)
            {
                scpct.isRunning = false;
                threadProcessEvent.Set();   //in case the thread is waiting for event
            }
            if (sclt != null && sclt.isRunning)
            {
                sclt.isRunning = false;
            }

            if (monitorThread != null && monitorThread.isRunning)
            {
                monitorThread.isRunning = false;
            }

            if (monitorConnThread != null && monitorConnThread.isRunning)
            {
                monitorConnThread.isRunning = false;
            }

            // Clearing every connection thread's flag first lets them all start exiting together
            // before any of them is joined below.
            foreach (MyConnectionThread mct in mctsList)
            {
                if (mct.isRunning)
                {
                    mct.isRunning = false;
                }
            }
            
            //mark thread states
            try
            {
                if (rct != null)
                {
                    rct.isRunning = false;
                }

                if (ccct != null)
                {
                    ccct.isRunning = false;
                }

                if (autt != null)
                {
                    autt.isRunning = false;
                }

                if (gndt != null)
                {
                    gndt.isRunning = false;
                }

                // The lookup thread list is walked while holding a lock on the list itself.
                lock (lookupIPThreadList)
                {
                    foreach (LookupIPThread lit in lookupIPThreadList)
                    {
                        lit.isRunning = false;
                    }
                }

                //cannot call sclt.thread.join() directly, because thread is sleep
                Thread.Sleep(250);

                lock (lookupIPThreadList)
                {
                    foreach (LookupIPThread lit in lookupIPThreadList)
                    {
                        // Each lookup thread's state is logged, its flag cleared again, and it is
                        // given 10 ms to exit before being aborted.
                        log("thread where={0} isRunning={1} IsAlive={2}", lit.where, lit.isRunning, lit.myThread != null && lit.myThread.IsAlive);
                        lit.isRunning = false;
                        if (lit.myThread != null && lit.myThread.IsAlive && !lit.myThread.Join(10))
                        {
                            lit.myThread.Abort();
                        }
                    }
                }


                foreach (MyConnectionThread mct in mctsList)
                {
                    // Each connection thread gets up to 200 ms, so the total wait grows with the
                    // list; five stuck threads can take a full second.
                    if (mct.thread.IsAlive && !mct.thread.Join(200))
                    {
                        mct.thread.Abort();
                    }
                }
            }
            catch (Exception)
            {
            }

            Thread.Sleep(100);  //avoid of "The wait completed due to an abandoned mutex. (Exception from HRESULT: 0x800000"

            // The command thread is joined before the listen thread, with pauses before each of
            // them.
            if (scpct != null && scpct.thread != null && scpct.thread.IsAlive && !scpct.thread.Join(200))
            {
                scpct.thread.Abort();
            }

            Thread.Sleep(700);  //avoid of "The wait completed due to an abandoned mutex. (Exception from HRESULT: 0x800000"

            if (sclt != null && sclt.thread != null && sclt.thread.IsAlive && !sclt.thread.Join(200))
            {
                sclt.thread.Abort();
            }

            // The monitor threads get the same 200 ms join, with an abort if they are still alive.
            if (monitorThread != null && monitorThread.thread != null && monitorThread.thread.IsAlive && !monitorThread.thread.Join(200))
            {
                monitorThread.thread.Abort();
            }

            if (monitorConnThread != null && monitorConnThread.thread != null && monitorConnThread.thread.IsAlive && !monitorConnThread.thread.Join(200))
            {
                monitorConnThread.thread.Abort();
            }
            // Shared lists and connections are emptied only after the threads that use them have
            // been stopped.
            pendingList.Clear();
            processingList.Clear();
            ssoclientList.Clear();
            CloseAllSSOClientConnections();
            CloseAllExchMonConnections();
            CloseAllELMConnections();
            cmdAuthSuccessDict.Clear();
            cmdAuthFailedDict.Clear();
            cmdAuthOtherDict.Clear();
            cmdList.Clear();
            // Closing the events releases their handles. Once closed, they cannot be Set or Reset.
            threadProcessEvent.Close();
            threadRunningEvent.Close();

			//close log file
			if (m_logWriter!=null)
			{
				// The writer is set to null after closing so later logging does not use a closed
				// stream.
				m_logWriter.Close();
				m_logWriter = null;
			}

			// The critical log writer is closed and set to null in the same way.
			if (m_criticalLogWriter!=null)
			{
				m_criticalLogWriter.Close();
				m_criticalLogWriter = null;
			}
        }

		#endregion //Service Functions

		#region utility functions

        /// <summary>
        /// Reads dnsHostName from RootDSE. Any failure, including a missing property whose null
        /// Value throws, is logged and returns "".
        /// </summary>
        private string getDnsHostName()
        {
            string hostName = "";
            DirectoryEntry dre = null;
            try
            {
                dre = new DirectoryEntry("LDAP://rootDSE");
                hostName = dre.Properties["dnsHostname"].Value.ToString();
            }
            catch (System.Exception e)
            {
                log("{0}Exception occurred in getDnsHostName, exp={1}", "[SSOAgent Initialize Or Uninitialize] ", e.Message);
            }

            if (dre != null)
            {
                dre.Dispose();
            }

            return hostName;
        }

		/// <summary>
		/// Returns defaultNamingContext from RootDSE in DC form, or "" on failure. Binding to that
		/// context is done only to log its path.
		/// </summary>
		private string getComputerDomain()
		{
            string namingContext = "";
            DirectoryEntry dre = null;
            try
            {
                dre = new DirectoryEntry("LDAP://RootDSE");
                if (dre != null)
                {
                    // ExtractPropValue reads the naming context from the RootDSE entry.
                    namingContext = GetUserGroups.ExtractPropValue(dre, "defaultNamingContext");
                    log("{0}defaultNamingContext={1}", "[SSOAgent Initialize Or Uninitialize] ", namingContext);

                    DirectoryEntry deRootDomain = new DirectoryEntry("LDAP://" + namingContext);
                    log("{0}deRootDomain.Path={1}", "[SSOAgent Initialize Or Uninitialize] ", deRootDomain.Path);
                    deRootDomain.Dispose();
                }
            }
            catch (System.Exception e)
            {
                log("{0}Failed to get local computer domain, exp={1}", "[SSOAgent Initialize Or Uninitialize] ", getExceptionMessage(e));
            }
            if (dre != null)
            {
                dre.Dispose();
            }

			return namingContext;
		}

        /// <summary>
        /// Returns the value of the first RDN when the string starts with "DC=". For example,
        /// "DC=corp,DC=example,DC=com" gives "corp", and "OU=x,DC=corp" gives "".
        /// </summary>
        public string getDomainWithSimpleADFormat(string ADDomain)
        {
            CultureInfo enUsCulture = new CultureInfo("en-US");
            if (!ADDomain.ToUpper(enUsCulture).StartsWith("DC="))
            {
                return "";
            }

            string pureName = "";
            try
            {
                string[] rdns = ADDomain.Split(',');
                string firstRdn = ADDomain;
                if (rdns.Length > 0)
                {
                    firstRdn = rdns[0];
                }

                string[] parts = firstRdn.Split('=');
                // Once the DC= prefix check has passed, this normally matches; the check guards
                // against a first RDN without '='.
                if (parts.Length > 1 && parts[0].ToUpper(enUsCulture) == "DC")
                {
                    pureName = parts[1].Trim();
                }
            }
            catch (System.Exception e)
            {
                log("{0}Exception occurred in getDomainSimpleADFormat, exp={1}", "[SSOAgent Initialize Or Uninitialize] ", e.Message);
            }

            return pureName;
        }

        /// <summary>
        /// Joins the values of every DC component with dots and skips other RDNs. For example,
        /// "OU=x,DC=corp,DC=com" gives "corp.com", and input without DC parts gives "".
        /// </summary>
        public static string convertDomainFormatFromDCToAD(string DCDomain)
        {
            string ADDomain = "";
            try
            {
                string[] parts = DCDomain.Split(',');
                string[] pair;
                foreach (string part in parts)
                {
                    pair = part.Split('=');
                    if (pair.Length > 1 && pair[0].Trim().ToUpper(new CultureInfo("en-US")) == "DC")
                    {
                        if (ADDomain.Length > 0)
                        {
                            ADDomain += ".";
                        }
                        ADDomain += pair[1].Trim();
                    }
                }
            }
            catch (System.Exception e)
            {
                log("{0}Exception occurred in ConvertDomainFromDCFormatToADFormat, exp={1}", "[SSOAgent Initialize Or Uninitialize] ", e.Message);
            }
            return ADDomain;
        }

        /// <summary>
        /// The reverse of convertDomainFormatFromDCToAD: "corp.example.com" gives
        /// "DC=corp,DC=example,DC=com". A single label with no dot, or an empty string, gives "".
        /// </summary>
        public static string convertDomainFormatFromADToDC(string ADDomain)
        {
            if (ADDomain.Length == 0 || ADDomain.IndexOf(".") == -1)
            {
                return "";
            }

            string DCDomain = "";
            try
            {
                string[] parts = ADDomain.Split('.');
                foreach (string part in parts)
                {
                    if (DCDomain.Length > 0)
                    {
                        DCDomain += ",";
                    }
                    DCDomain = DCDomain + "DC=" + part.Trim();
                }
            }
            catch (System.Exception e)
            {
                log("{0}Exception occurred in convertDomainFormatFromADToDC, exp={1}", "[SSOAgent Initialize Or Uninitialize] ", e.Message);
            }
            return DCDomain;
        }

        /// <summary>
        /// Finds the NetBIOS name of this machine's domain. It searches the Partitions container of
        /// the configuration naming context for entries with nETBIOSName and keeps the one whose
        /// nCName equals defaultNamingContext.
        /// </summary>
        public string getComputerNetBIOSDomain()
        {
            string netBIOSName = "";
            DirectoryEntry dre = null;
            try
            {
                dre = new DirectoryEntry("LDAP://RootDSE");
                string defaultNamingContext = dre.Properties["defaultNamingContext"].Value.ToString();
                string configurationNamingContext = dre.Properties["configurationNamingContext"].Value.ToString();
                string partitionsPath = "LDAP://CN=Partitions," + configurationNamingContext;
                DirectoryEntry dePartitions = new DirectoryEntry(partitionsPath);
                DirectorySearcher searcher = new DirectorySearcher(dePartitions);
                searcher.Filter = "nETBIOSName=*";
                searcher.PropertiesToLoad.Add("nCName");
                searcher.PropertiesToLoad.Add("nETBIOSName");
                SearchResultCollection results = searcher.FindAll();
                foreach (SearchResult result in results)
                {
                    // The match uses plain string equality, so nCName must equal
                    // defaultNamingContext exactly, including letter case.
                    if (result.Properties.Count > 0 && result.Properties["nCName"][0].ToString() == defaultNamingContext)
                    {
                        netBIOSName = result.Properties["nETBIOSName"][0].ToString();
                        break;
                    }
                }
                results.Dispose();
                searcher.Dispose();
                dePartitions.Dispose();
            }
            catch (System.Exception e)
            {
                log("{0}Failed to get local computer NetBIOS domain name, exp={1}", "[SSOAgent Initialize Or Uninitialize] ", e.Message);
            }

            if (dre != null)
            {
                dre.Dispose();
            }

            return netBIOSName;
        }

        /// <summary>
        /// Case-insensitive full match. The length test makes an empty hostname false even when the
        /// domain is also empty.
        /// </summary>
        public bool isDomain(string hostname, string ADFormatDomain)
        {
            bool ret = false;
            if (hostname.Length > 0 && hostname.Length == ADFormatDomain.Length)
            {
                ret = hostname.Equals(ADFormatDomain, StringComparison.OrdinalIgnoreCase);
            }
            return ret;
        }

        /// <summary>
        /// Compares the text after the first dot. "pc1.corp.com" matches "corp.com", but
        /// "pc1.sub.corp.com" yields "sub.corp.com" and does not. A name without a dot is never a
        /// member.
        /// </summary>
        public bool isDomainMember(string hostname, string ADFormatDomain)
        {
            bool ret = false;
            if (hostname.Length > 0)
            {
                int dotIndex = hostname.IndexOf('.');
                if (dotIndex != -1)
                {
                    string hostDomain = hostname.Substring(dotIndex + 1);
                    hostDomain = hostDomain.Trim();
                    ret = hostDomain.Equals(ADFormatDomain, StringComparison.OrdinalIgnoreCase);
                }
            }
            return ret;
        }

        /// <summary>
        /// Every config file and jalsavel.ini is resolved relative to the entry assembly's folder,
        /// not the current working directory.
        /// </summary>
        public string getExePath()
        {
            return Path.GetDirectoryName(
                Assembly.GetEntryAssembly().Location);
        }
        /*
          *<?xml version="1.0" encoding="utf-8" ?> 
            <SSOConfig>
            <CacheDataTime>240</CacheDataTime> 
            </SSOConfig>
         */
        public void checkTimeout()
        {
            // Raises ServerInfo.cacheTimeout to EXPIRATION_MINIMUM_SECONDS when it is lower, and
            // logs the change; larger values are left alone.
            int minimum = ServerInfo.EXPIRATION_MINIMUM_SECONDS;
            if (ServerInfo.cacheTimeout < minimum)	//at least one minute
            {
                log("Increasing minimum timeout from {0} to {1}", ServerInfo.cacheTimeout, minimum);
                ServerInfo.cacheTimeout = minimum;
            }
        }

        /// <summary>
        /// Reads CacheDataTime and EnableAPIV2 from the SSOConfig root. A missing file returns
        /// false with settings unchanged. A missing root returns true with nothing changed. A
        /// missing or non-numeric CacheDataTime throws, is caught, returns false and leaves
        /// EnableAPIV2 untouched.
        /// </summary>
        public bool loadAgentInfo(string xmlConfig)
        {
            string exePath = getExePath();
            string configfile = exePath + "\\" + xmlConfig;
            try
            {
                if (!File.Exists(configfile))
                {
                    log("{0}SSO Configuration file does not exit. file={1}", "[SSOAgent Initialize Or Uninitialize] ", configfile);
                    return false;		// event log service will still start
                }
                XmlDocument conf = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched while loading.
                conf.XmlResolver = null;
                conf.PreserveWhitespace = true;
                conf.Load(configfile);

                XmlNode SSOConfigNode = conf.SelectSingleNode("SSOConfig");
                if (SSOConfigNode != null)
                {
                    XmlNode cfgCacheDataTimeNode = SSOConfigNode.SelectSingleNode("CacheDataTime");
                    int timeout = int.Parse(cfgCacheDataTimeNode.InnerText);
                    critical_log("{0}[set timeout]:new timeout={1} ","[Received] ", timeout);
                    // The accepted range is the minimum up to 9999 inclusive. For example, 240 is
                    // taken when the minimum is at most 240, and 10000 is rejected.
                    if (timeout >= ServerInfo.EXPIRATION_MINIMUM_SECONDS && timeout < 10000)
                    {
                        ServerInfo.cacheTimeout = timeout;
                        checkTimeout();
                    }
                    else
                    {
                        log("{0}[set timeout]:new timeout={1} is out of range.", "[Received] ", timeout);
                        //do nothing, the timeout used in memory stays unchanged
                    }

                    XmlNode cfgEnableAPIV2Node = SSOConfigNode.SelectSingleNode("EnableAPIV2");
                    if (cfgEnableAPIV2Node != null)
                    {
                       // Any integer is stored without a range check. A missing element resets the
                       // value to 0 rather than keeping the previous one.
                       ServerInfo.enableAPIV2 =  int.Parse(cfgEnableAPIV2Node.InnerText);
                    }
                    else
                    {
                        ServerInfo.enableAPIV2 = 0; //default is 0(off)
                    }
                    log("API v2 value is {0}.", ServerInfo.enableAPIV2);
                }
            }
            catch (System.Exception e)
            {
                log("{0}Load config file exception occurred, msg={1}", "[SSOAgent Initialize Or Uninitialize] ", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the same two elements that loadAgentInfo reads, replacing the file in the
        /// executable folder, so a save followed by a load round-trips both values. Errors go to
        /// the critical log with the full exception.
        /// </summary>
        public bool saveAgentConfiguration(string xmlConfig)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlNode node = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                doc.AppendChild(node);


                XmlNode SSOConfigNode = doc.CreateElement("SSOConfig");
                doc.AppendChild(SSOConfigNode);

                XmlNode cfgCacheDataTimeNode = doc.CreateElement("CacheDataTime");
                cfgCacheDataTimeNode.InnerText = Convert.ToString(ServerInfo.cacheTimeout);
                SSOConfigNode.AppendChild(cfgCacheDataTimeNode);

                XmlNode cfgEnableAPIV2Node = doc.CreateElement("EnableAPIV2");
                cfgEnableAPIV2Node.InnerText = Convert.ToString(ServerInfo.enableAPIV2);
                SSOConfigNode.AppendChild(cfgEnableAPIV2Node);

                string exePath = getExePath();
                string configfile = exePath + "\\" + xmlConfig;
                doc.Save(configfile); 
            }
            catch (System.Exception e)
            {
                critical_log("Error saving {0} : exception {1}", xmlConfig, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds ADList from AdInfos.xml after decrypting it in memory. A missing file or a
        /// missing ADInfos root leaves the list empty and returns false. An exception during
        /// parsing keeps the entries added so far and also returns false.
        /// </summary>
        public bool loadConfig(string xmlConfig)
        {
            try
            {
                string exePath = getExePath();
                string configfile = exePath + "\\" + xmlConfig;
                if (!File.Exists(configfile))
                {
                    lock (ADList)
                    {
                        ADList.Clear();
                    }
                    log("{0}Domain configuration file does not exit. file={1}", "[SSOAgent Initialize Or Uninitialize] ", configfile);
                    return false;		// event log service will still start
                }
                XmlDocument conf = new XmlDocument();
                conf.XmlResolver = null;
                conf.PreserveWhitespace = true;
                conf.Load(configfile);


                // The key and IV come from Utils.Constants. Elements are decrypted with the
                // SAGTKEYNAME tag before any node is read.
                DesClass.initKeyInfo(Utils.Constants.DES_KEY, Utils.Constants.DES_IV);
                DesClass des = DesClass.getInstance();
                des.Decrypt(conf, des.decryptor, "SAGTKEYNAME");

                // ADList is cleared and refilled under a lock on the list itself, so the list is
                // replaced as one locked step.
                lock (ADList)
                {
                    ADList.Clear();

                    XmlNode adInfosNode = conf.SelectSingleNode("ADInfos");
                    if (adInfosNode == null)
                    {
                        log("{0}No {1} node in configuration file", "[SSOAgent Initialize Or Uninitialize] ", "ADInfos");
                        return false;		// event log service will still start
                    }

                    foreach (XmlNode adInfoNode in adInfosNode.ChildNodes)
                    {
                        ADInfo ai = new ADInfo();
                        foreach (XmlNode node in adInfoNode.ChildNodes)
                        {
                            // Unknown child elements are ignored. Id, DnType and port go through
                            // int.Parse, so a non-numeric value aborts the load.
                            switch (node.Name)
                            {
                                case "Id":
                                    ai.id = int.Parse(node.InnerText);
                                    break;
                                case "DomainName":
                                    ai.DomainName = node.InnerText;
                                    break;
                                case "NetbiosDomain":
                                    ai.NetbiosDomain = node.InnerText;
                                    break;
                               case "DnType":
                                    ai.s_dn_type = int.Parse(node.InnerText);
                                    break;
                               case "ip":
                                    ai.IP = node.InnerText;
                                    break;
                                case "port":
                                    ai.port = int.Parse(node.InnerText);
                                    break;
                                case "SearchingDN":
                                    ai.s_dn_string = node.InnerText;
                                    break;
                                case "SearchingPwd":
                                    ai.s_pwd = node.InnerText;
                                    break;
                            }
                        }

                        // SearchDN is built from the fully populated entry before the IP list is
                        // split.
                        ai.s_dn = new ADInfo.SearchDN(ai);
                        string[] ips = ai.IP.Split(';');
                        ai.IP = ips[0];
                        ADList.Add(ai);
                        for (int j = 1; j < ips.Length; j++)
                        {
                            ADInfo ai2 = ai.Clone() as ADInfo;
                            ai2.IP = ips[j];
                            ADList.Add(ai2);
                        }
                    }



                }		//end lock
            }
            catch (System.Exception e)
            {
                log("{0}Load config file exception occurred, msg={1}", "[SSOAgent Initialize Or Uninitialize] ", e.Message);
                return false;
            }
            return true;
        }
		#endregion  // utility functions

	}
}
