/*
 * Runs as a Windows service and holds the shared state its worker threads and client connections
 * use. The constructor points Trace output at a file and hooks unhandled exceptions. OnStart and
 * OnStop forward to MyStart and MyStop. StatusCollect parses each GET_USER command line with
 * ParseCmdGetUser and files the outcome under the user IP in one of three dictionaries (success,
 * read error, other); StatusLogOff removes it again. Three static writers (log, critical_log,
 * log_error) stamp each line with time and thread id. Each guards its file with its own lock and
 * checks the file size at most every CHECK_LOGFILE_SIZE_INTERVAL_SECONDS before rotating it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using gzip_namespace;
using diagex_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {

        #region local constants
        /// <summary>
        /// Seconds between size checks in the three log writers. Between checks a file can grow
        /// past the limit, so rotation can start a little late.
        /// </summary>
        const int CHECK_LOGFILE_SIZE_INTERVAL_SECONDS = 10;
        /// <summary>
        /// The three client ports are used by StatusCollect, together with the sender IP's presence
        /// in scctDict, ELMDict or EMDict, to label where a GET_USER command came from.
        /// </summary>
        internal const int SSO_CLIENT_PORT = 4116;
        internal const int ELM_CLIENT_PORT = 4135;
        internal const int EM_CLIENT_PORT = 4136;
        internal const int SESSION_DEFAULT_CHECK_INTERVAL = 40;
        internal const int COMMAND_TIME_OUT_MILLI_SECONDS = 35000;
        #endregion

        #region stuff to do with service management and threads

        /// <summary>
        /// Set to this in the constructor, so OnStart and OnStop act on the running instance
        /// through it.
        /// </summary>
        public JALSAVEL service;
        internal bool turnOffDomainFilter;
        internal string domainFilter = "";
        // domainFilter is replaced on each set domain, so its changes lock this object instead.
        internal readonly object domainFilterLock = new object();
        internal string domainFilterBackup = "";
        internal string thisComputersDomain = "";
        internal string thisComputersDomain_ADFormat = "";
        public string thisComputersNetBIOSDomain = "";
        public string dnsHostName = "";
        public List<string> localIPs = new List<string>();
        public LocalInfo localhostInfo;
        internal int m_groupNest = 0;
        internal string m_groupRule = "0";
        internal List<string> m_forcedLDAPGroups = new List<string>();

        /// <summary>
        /// Designer container that InitializeComponent fills in.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The 32-bit and 64-bit imports come in pairs with identical signatures. A process can
        /// only load the DLL that matches its own bitness, so callers must pick the matching entry
        /// point. Cdecl must match the native exports.
        /// </summary>
        [DllImport("wgutils.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int check32(StringBuilder info, StringBuilder request);

        [DllImport("wgutils64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int check64(StringBuilder info, StringBuilder request);

        [DllImport("wgutils.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int getInfo32(StringBuilder info, StringBuilder result);

        [DllImport("wgutils64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int getInfo64(StringBuilder info, StringBuilder result);

        /// <summary>
        /// Windows API that lists users logged on to a workstation. The system allocates the buffer
        /// returned in bufptr, and it must be released with NetApiBufferFree.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern uint NetWkstaUserEnum(
            [MarshalAs(UnmanagedType.LPWStr)] string servername,
            uint level,
            out IntPtr bufptr,
            uint prefmaxlen,
            out uint entriesread,
            out uint totalentries,
            [In, Out]IntPtr resumehandle
            );

        /// <summary>
        /// Releases buffers allocated by NetWkstaUserEnum and NetUserGetGroups; skipping it leaks
        /// native memory on each call.
        /// </summary>
        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(
            IntPtr Buffer
            );

        /// <summary>
        /// Windows API that returns the global groups of a user; its output buffer also has to be
        /// freed with NetApiBufferFree.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern uint NetUserGetGroups(
            string servername,
            string username,
            uint level,
            out IntPtr bufptr,
            uint prefmaxlen,
            out uint entriesread,
            out uint totalentries
            );

        /// <summary>
        /// Reads an integer key from an INI file and returns nDefault when the section or key is
        /// missing.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetPrivateProfileInt(
             string lpApplicationName,
             string lpKeyName,
             int nDefault,
             string lpFileName
             );

        /// <summary>
        /// No CharSet is given, so the ANSI entry point is used and retVal receives single-byte
        /// characters. The return value is the number of characters copied, without the terminating
        /// null.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(
            string section,
            string key,
            string def,
            Byte[] retVal,
            int size,
            string filePath
            );

        internal RefreshCacheThread rct;
        internal CheckClearCacheThread ccct;
        internal AddUsersTimerThread autt;
        internal GetNetBIOSDomainThread gndt;
        internal TcpServer tcpServer;

        internal Dictionary<string, ServerInfo> servers = new Dictionary<string, ServerInfo>();
        internal List<LookupIPThread> lookupIPThreadList = new List<LookupIPThread>();

        /// <summary>
        /// Keyed by client IP. StatusCollect labels a command "SSOClient" only when the sender IP
        /// is a key here and the port is SSO_CLIENT_PORT.
        /// </summary>
        public Dictionary<string, SSOClientConnection> scctDict = new Dictionary<string, SSOClientConnection>();
        private SSOClientsListenThread sclt;
        private SSOClientsProcessCommandsThread scpct;
        internal List<string> ssoclientList = new List<string>();

        /// <summary>
        /// Keyed by the user IP parsed from the command, not by the sender. StatusCollect keeps
        /// each user IP in at most one of these three dictionaries and changes them under a lock on
        /// the dictionary itself. Other code that changes them should take the same lock.
        /// </summary>
        public Dictionary<string, structs_namespace.stCmdAuthStatus> cmdAuthSuccessDict = new Dictionary<string, structs_namespace.stCmdAuthStatus>();
        public Dictionary<string, structs_namespace.stCmdAuthStatus> cmdAuthFailedDict = new Dictionary<string, structs_namespace.stCmdAuthStatus>();
        public Dictionary<string, structs_namespace.stCmdAuthStatus> cmdAuthOtherDict = new Dictionary<string, structs_namespace.stCmdAuthStatus>();

        public List<structs_namespace.Commands> cmdList = new List<structs_namespace.Commands>();

        /// <summary>
        /// Both events start unsignaled; once Set, they stay signaled and release every waiter
        /// until Reset is called.
        /// </summary>
        public ManualResetEvent threadProcessEvent = new ManualResetEvent(false);
        public ManualResetEvent threadRunningEvent = new ManualResetEvent(false);

        public List<ADInfo> ADList = new List<ADInfo>();
        public List<UserCredsInfo> UserCredsList = new List<jalsavel.UserCredsInfo>();
        types_namespace.SSOAgentContactsPriority[] priorityArray = new types_namespace.SSOAgentContactsPriority[]{
            types_namespace.SSOAgentContactsPriority.EVENT_LOG_MONITOR,
            types_namespace.SSOAgentContactsPriority.EXCHANGE_MONITOR,
            types_namespace.SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER,
            types_namespace.SSOAgentContactsPriority.UNSET_PRIORITY
        };

        public List<EventLogMonitor> ELMList = new List<EventLogMonitor>();
        internal Dictionary<string, List<EventLogMonitor>> DomainELMs_Dict = new Dictionary<string, List<EventLogMonitor>>();
        /// <summary>
        /// Keyed by monitor IP; StatusCollect tests membership here together with ELM_CLIENT_PORT.
        /// </summary>
        public Dictionary<string, EventLogMonitorConnection> ELMDict = new Dictionary<string, EventLogMonitorConnection>();

        public List<ExchangeMonitor> EMList = new List<ExchangeMonitor>();
        internal Dictionary<string, List<ExchangeMonitor>> DomainEMs_Dict = new Dictionary<string, List<ExchangeMonitor>>();
        /// <summary>
        /// Keyed by monitor IP; StatusCollect tests membership here together with EM_CLIENT_PORT.
        /// </summary>
        public Dictionary<string, ExchangeMonitorConnection> EMDict = new Dictionary<string, ExchangeMonitorConnection>();
        private List<MyConnectionThread> mctsList = new List<MyConnectionThread>();
        /// <summary>
        /// Volatile so that changes made by one thread are seen by others that read the value
        /// without a lock.
        /// </summary>
        public volatile int keepAliveInterval = 10;
        public volatile int keepAliveTimeout = 60;

        private MonitorThread monitorThread;
        private MonitorConnectionThread monitorConnThread;

        public volatile int clearCache;
        
        public List<GetUserCommandParams> pendingList = new List<GetUserCommandParams>();
        public List<GetUserCommandParams> processingList = new List<GetUserCommandParams>();
        public volatile int admdConnectionStatus;
        public volatile uint lastAdmdActiveTime = 0;
        public volatile int addUsersTime;

        #endregion

        /// <summary>
        /// Builds the service object. The three log size checks are pushed 10 seconds ahead, so no
        /// rotation can happen during startup.
        /// </summary>
        public JALSAVEL()
        {
            InitializeComponent();
            service = this;
            logCheckTime = DateTime.Now.AddSeconds(CHECK_LOGFILE_SIZE_INTERVAL_SECONDS);
            error_logCheckTime = DateTime.Now.AddSeconds(CHECK_LOGFILE_SIZE_INTERVAL_SECONDS);
            critical_logCheckTime = DateTime.Now.AddSeconds(CHECK_LOGFILE_SIZE_INTERVAL_SECONDS);

            // Set the global exception handler
            var currentDomain = AppDomain.CurrentDomain;
            // Registered before anything else can fail, so an exception on any thread is logged
            // and MyStop gets a chance to run before the runtime ends the process.
            currentDomain.UnhandledException += GlobalUnhandledExceptionHandler;

            // catch pre main exceptions - the ones where the service doesn't start
            // when run automatically and you have to run jalsavel -install to find
            // the error.
            Trace.Listeners.Clear();
            // Flushing each line lets startup messages reach the file even if the process dies
            // before OnStart.
            Trace.AutoFlush = true;
            // The relative name is resolved against the process's current directory, not against
            // GetAppPath.
            Trace.Listeners.Add(new TextWriterTraceListener("wagapp.log"));
            Trace.WriteLine("starting jalsavel...");
        }

        /// <summary>
        /// Service Control Manager entry point. Start-up work is delegated to MyStart on the same
        /// instance.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            log("OnStart");
            service.MyStart();
        }

        /// <summary>
        /// Writes the stop to both the normal and the critical log before MyStop, so the stop is
        /// recorded even when normal file logging is off.
        /// </summary>
        protected override void OnStop()
        {
            log("OnStop");
            critical_log("OnStop");
            service.MyStop();
        }

        /// <summary>
        /// Turns file logging on for the one message about the exception and then puts back the
        /// previous setting. If ExceptionObject is not an Exception, the cast fails and the inner
        /// catch logs that failure instead. MyStop runs in every case.
        /// </summary>
        void GlobalUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            bool loggingState = logToFile;

            // Logging is forced on for the exception message below
            if (!logToFile)
            {
                logToFile = true;
            }
            try
            {
                var exp = (Exception)args.ExceptionObject;
                log("## UNHANDLED EXCEPTION caught: exp={0}, stack trace={1}", exp.Message, exp.StackTrace);
            }
            catch (Exception exc)
            {
                log("UnhandledException handler exception occurred, exp={0}", exc.Message);
            }

            logToFile = loggingState;

            log("Clean up now...");

            MyStop();
        }

        int ParseCmdGetUser(string strCmd, out string IP, out string user, out string domain)
        {
            //command: GET_USER [IP=203.0.113.15] [USER=] [DOMAIN=]
            IP = "";
            user = "";
            domain = "";

            // This test is case-sensitive, while the token checks below upper-case each token
            // first. So a command that only contains "ip=" is rejected here with -1.
            if (strCmd.Length < 1 || strCmd.IndexOf("IP=") == -1)
            {
                return -1;
            }
            // right most spaces are bad for IP[0]
            if (strCmd.Length > 0)
            {
                int nPos = strCmd.IndexOf(" N=", StringComparison.OrdinalIgnoreCase);
                if (nPos != -1)
                {
                    // Everything before the first " N=" token (any case) is dropped before
                    // splitting. The "IP=" test above has already run on the whole command.
                    strCmd = strCmd.Substring(nPos + 1);
                }
            }

            // Splitting on single spaces yields empty tokens for repeated spaces, and those count
            // toward the five-token limit.
            string[] tokens = strCmd.Split(' ');

            int nForCount = 0;
            foreach (string token in tokens)
            {
                // Only the first five tokens are examined. nForCount reaches 5 only when a sixth
                // token is reached, and the loop breaks there.
                if (nForCount > 4)
                {
                    break;
                }

                nForCount++;
                // ERROR= wins only if it appears before all three values are collected; after
                // that, Valid has already been returned.
                if (-1 != token.ToUpper().IndexOf("ERROR="))
                {
                    return (int)structs_namespace.UserIdentType.eUseridentTypeErrorRead;
                }
                else
                {
                    if (-1 != token.ToUpper().IndexOf("IP=") && 0 == IP.Length)
                    {
                        // The value is the text after the first three characters, so the key must
                        // start the token. Only the first match fills each value; later duplicates
                        // are ignored.
                        IP = token.Substring(3).Trim();
                    }
                    if (-1 != token.ToUpper().IndexOf("USER=") && 0 == user.Length)
                    {
                        user = token.Substring(5).Trim();
                    }
                    if (-1 != token.ToUpper().IndexOf("DOMAIN=") && 0 == domain.Length)
                    {
                        domain = token.Substring(7).Trim();
                    }
                    // Seven characters is the length of the shortest dotted IPv4 address, such as
                    // 1.1.1.1.
                    if (IP.Length >= 7 && user.Length > 0 && domain.Length > 0)
                    {
                        return (int)structs_namespace.UserIdentType.eUseridentTypeValid;
                    }
                }
            }
            // Reached when the tokens run out or five have been read without all three values.
            return (int)structs_namespace.UserIdentType.eUseridentTypeErrorIP;
        }
        /// <summary>
        /// IP and port identify the sender. The parsed user IP is the dictionary key. The entry is
        /// moved into the dictionary that matches the parse result and removed from the other two,
        /// and a newer command replaces an older entry for the same user IP. ErrorRead can come
        /// back before any IP= token is read. In that case strUserIP is empty, and all such
        /// commands share one key.
        /// </summary>
        public void StatusCollect(int port, string IP, bool bAD, string strCmd)
        {
            if (strCmd.Length < 1)
            {
                return;
            }

            string userIP = "";
            string userName = "";
            string userDomain = "";
            int IdentifyType = ParseCmdGetUser(strCmd, out userIP, out userName, out userDomain);
            if (IdentifyType == -1)
            {
                return;
            }
            structs_namespace.stCmdAuthStatus authstatus = new structs_namespace.stCmdAuthStatus();
            authstatus.bFromAD = bAD;
            authstatus.nPort = port;
            authstatus.strIP = IP;
            authstatus.strCmd = strCmd;
            authstatus.strUserIP = userIP;
            authstatus.strUserName = userName;
            authstatus.strDomain = userDomain;

            // Checked in this order, so bAD wins over any port. A sender that is not a known
            // client still counts as "AD" when it uses port 445. A known ELM sender on the SSO
            // client port falls through to "UNKNOWN".
            if (bAD)
            {
                authstatus.strFrom = "AD";
            }
            else if (scctDict.ContainsKey(IP) && port == SSO_CLIENT_PORT)
            {
                authstatus.strFrom = "SSOClient";
            }
            else if (ELMDict.ContainsKey(IP) && port == ELM_CLIENT_PORT)
            {
                authstatus.strFrom = "ELM";
            }
            else if (EMDict.ContainsKey(IP) && port == EM_CLIENT_PORT)
            {
                authstatus.strFrom = "EM";
            }
            else if (port == (int)types_namespace.Ports.Port_445)
            {
                authstatus.strFrom = "AD";
            }
            else
            {
                authstatus.strFrom = "UNKNOWN";
            }

            switch (IdentifyType)
            {
            // Covers any value other than the three handled cases. ParseCmdGetUser's -1 has
            // already returned above.
            default:
                return;

            case (int)structs_namespace.UserIdentType.eUseridentTypeValid: //correct GET_USER

                //remove from the otherlist
                if (cmdAuthFailedDict.ContainsKey(authstatus.strUserIP))
                {
                    lock (cmdAuthFailedDict)
                    {
                        cmdAuthFailedDict.Remove(authstatus.strUserIP);
                    }
                }
                if (cmdAuthOtherDict.ContainsKey(authstatus.strUserIP))
                {
                    lock (cmdAuthOtherDict)
                    {
                        cmdAuthOtherDict.Remove(authstatus.strUserIP);
                    }
                }

                // Remove followed by Add overwrites the entry. Add alone throws on a key that
                // already exists.
                if (cmdAuthSuccessDict.ContainsKey(authstatus.strUserIP))
                {
                    lock (cmdAuthSuccessDict)
                    {
                        cmdAuthSuccessDict.Remove(authstatus.strUserIP);
                        cmdAuthSuccessDict.Add(authstatus.strUserIP, authstatus);
                    }
                }
                else
                {
                    lock (cmdAuthSuccessDict)
                    {
                        cmdAuthSuccessDict.Add(authstatus.strUserIP, authstatus);
                    }
                }
                break;

            case (int)structs_namespace.UserIdentType.eUseridentTypeErrorRead: //read error GET_USER
                if (cmdAuthOtherDict.ContainsKey(authstatus.strUserIP))
                {
                    lock (cmdAuthOtherDict)
                    {
                        cmdAuthOtherDict.Remove(authstatus.strUserIP);
                    }
                }
                if (cmdAuthSuccessDict.ContainsKey(authstatus.strUserIP))
                {
                    lock (cmdAuthSuccessDict)
                    {
                        cmdAuthSuccessDict.Remove(authstatus.strUserIP);
                    }
                }

                if (cmdAuthFailedDict.ContainsKey(authstatus.strUserIP))
                {
                    lock (cmdAuthFailedDict)
                    {
                        cmdAuthFailedDict.Remove(authstatus.strUserIP);
                        cmdAuthFailedDict.Add(authstatus.strUserIP, authstatus);
                    }
                }
                else
                {
                    lock (cmdAuthFailedDict)
                    {
                        cmdAuthFailedDict.Add(authstatus.strUserIP, authstatus);
                    }
                }
                break;

            case (int)structs_namespace.UserIdentType.eUseridentTypeErrorIP: //other condition GET_USER
                if (cmdAuthSuccessDict.ContainsKey(authstatus.strUserIP))
                {
                    lock (cmdAuthSuccessDict)
                    {
                        cmdAuthSuccessDict.Remove(authstatus.strUserIP);
                    }
                }
                if (cmdAuthFailedDict.ContainsKey(authstatus.strUserIP))
                {
                    lock (cmdAuthFailedDict)
                    {
                        cmdAuthFailedDict.Remove(authstatus.strUserIP);
                    }
                }

                if (cmdAuthOtherDict.ContainsKey(authstatus.strUserIP))
                {
                    lock (cmdAuthOtherDict)
                    {
                        cmdAuthOtherDict.Remove(authstatus.strUserIP);
                        cmdAuthOtherDict.Add(authstatus.strUserIP, authstatus);
                    }
                }
                else
                {
                    lock (cmdAuthOtherDict)
                    {
                        cmdAuthOtherDict.Add(authstatus.strUserIP, authstatus);
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Removes the IP from the first dictionary that holds it, checked in the order success,
        /// failed, other. Because StatusCollect keeps each user IP in only one of them, one removal
        /// is enough.
        /// </summary>
        void StatusLogOff(string strIP)
        {
            if (cmdAuthSuccessDict.ContainsKey(strIP))
            {
                lock (cmdAuthSuccessDict)
                {
                    cmdAuthSuccessDict.Remove(strIP);
                }
            }
            else if (cmdAuthFailedDict.ContainsKey(strIP))
            {
                lock (cmdAuthFailedDict)
                {
                    cmdAuthFailedDict.Remove(strIP);
                }
            }
            else if (cmdAuthOtherDict.ContainsKey(strIP))
            {
                lock (cmdAuthOtherDict)
                {
                    cmdAuthOtherDict.Remove(strIP);
                }
            }
        }

        /// <summary>
        /// Tests write access by creating, appending to and deleting a probe file in the folder.
        /// Any exception, including failure to delete the probe afterwards, gives false. A leftover
        /// probe is deleted first so that the append starts from an empty file.
        /// </summary>
        private bool isWithWritePermission(string folder)
        {
            bool isAccess = false;
            string tempFile = folder + "\\__tempxxfile";
            try
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }

                using (StreamWriter wr = new StreamWriter(tempFile, true))
                {
                    wr.WriteLine("a");
                    wr.Close();
                }

                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                    isAccess = true;
                }
            }
            catch (Exception)
            {
            }
            return isAccess;
        }

        /// <summary>
        /// Counts whole seconds from 1970-01-01 to local time (DateTime.Now), so the result differs
        /// from a UTC-based Unix time by the local UTC offset. The cast drops fractional seconds.
        /// Returns 0 if anything throws.
        /// </summary>
        public static ulong getDateTime()
        {
            ulong seconds = 0;

            try
            {
                DateTime currentTime = DateTime.Now;
                DateTime startTime = new DateTime(1970, 1, 1);
                TimeSpan ts = currentTime - startTime;
                seconds = (ulong)ts.TotalSeconds;
            }
            catch (Exception e)
            {
                log("getDateTime failed with {0}", getExceptionMessage(e));
            }

            return seconds;
        }
        /// <summary>
        /// With verbose set, the message includes the exception type, inner exceptions and stack
        /// trace; otherwise only Message.
        /// </summary>
        static string getExceptionMessage(Exception exp) {
            if (verbose)
                return exp.ToString();
            else
                return exp.Message;
        }
        /// <summary>
        /// Folder of the executing assembly's first module, which is the folder of the service
        /// binary.
        /// </summary>
        public static string GetAppPath()
        {
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }

        /// <summary>
        /// Drops the message when logToFile is off. Otherwise it writes under logFile_lockObject,
        /// with a single StreamWriter that stays open between calls. Size problems and exceptions
        /// are reported through log_error, which has its own file and lock, so a failure here never
        /// recurses into this method.
        /// </summary>
        public static void log(string message)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} [tid:{1}] {2}", DateTime.Now.ToString("s"), Thread.CurrentThread.ManagedThreadId, message);

            if (logToFile)
            {
                if (logFile == null)
                {
                    // Built on first use, so logPath must be set before the first logged message.
                    logFile = logPath + "\\jalsavel.log";
                }

                lock (logFile_lockObject)
                {
                    
                    try
                    {
                        // A thrown exception skips the reset of logCheckTime below, so the next
                        // call checks again at once.
                        if (logCheckTime < DateTime.Now)
                        {
                            if (File.Exists(logFile))
                            {
                                FileInfo fi = new FileInfo(logFile);
                                // logFileMaxLength is in MiB. Example: 5 gives a limit of 5 *
                                // 1048576 = 5,242,880 bytes.
                                if (fi.Length > logFileMaxLength * 1048576)
                                {
                                    bool bZipFinish = false, bWithPermission = false;
                                    string ziplogPath = logPath + "\\" + m_ziplogFolder;
                                    if (!Directory.Exists(ziplogPath))
                                    {
                                        Directory.CreateDirectory(ziplogPath);
                                    }

                                    // At most 30 archives matching *.log.gz are kept in the zip
                                    // folder.
                                    GZipLogFiles LogFiles = new GZipLogFiles(ziplogPath);
                                    LogFiles.setFileExtension("*.log.gz");
                                    LogFiles.setMaxFiles(30);
                                    // A false result means the archive folder could not be listed.
                                    // Archiving is then skipped and the .bak fallback below is
                                    // used.
                                    bWithPermission = LogFiles.getDirectoryFileList();
                                    if (bWithPermission)
                                    {
                                        // Old archives are rotated, and raw files cleaned up, only
                                        // once the cap has been reached.
                                        if (LogFiles.isHavingMaxFiles())
                                        {
                                            bWithPermission = LogFiles.filesRotation();
                                            if (!bWithPermission)
                                            {
                                                log_error(string.Format("Failed on files rotation, details: {0}", LogFiles.getLastError()));

                                            }
                                            //Cleanup unzipped log files
                                            int jTotalFiles = 0, jDeletedCount = 0;
                                            LogFiles.CleanupRawLogFiles(out jTotalFiles, out jDeletedCount);

                                        }
                                    }
                                    else
                                    {
                                        log_error(string.Format("Failed to get directory list, details: {0}", LogFiles.getLastError()));
                                    }

                                    // Cleared so that the fallback runs unless a compressed
                                    // archive is actually produced below.
                                    bZipFinish = false;
                                    if (bWithPermission)
                                    {
                                        string zipfilename = "";
                                        bZipFinish = generateZipFilename(logFile, ref zipfilename);
                                        if (bZipFinish)
                                        {
                                            string NewlogFile = ziplogPath + "\\" + zipfilename;
                                            try
                                            {
                                                // The open writer is closed first so that every
                                                // buffered line is in the file being copied and the
                                                // file can be deleted afterwards.
                                                if (m_logWriter != null)
                                                {
                                                    m_logWriter.Close();
                                                    m_logWriter = null;
                                                }
                                                System.IO.File.Copy(logFile, NewlogFile);

                                                GZip NewGZip = new GZip();
                                                string NewGZipFile = NewlogFile + ".gz";
                                                bZipFinish = NewGZip.GZipCompress(NewlogFile, NewGZipFile);
                                                if (bZipFinish)
                                                {
                                                    // The live log is deleted only after compression
                                                    // succeeds. The new writer then starts an empty file
                                                    // in append mode.
                                                    System.IO.File.Delete(logFile);
                                                    m_logWriter = new System.IO.StreamWriter(logFile, true);
                                                }
                                                else
                                                {
                                                    // The uncompressed log stays in place. bZipFinish is
                                                    // false, so the .bak fallback below moves it aside.
                                                    log_error(string.Format("Failed to compress, details: {0}", LogFiles.getLastError()));
                                                }

                                            }
                                            catch (Exception exc)
                                            {
                                                log_error(string.Format("Exception occurred in log file operation. Details:{0}", exc.getDetailedStackTrace()));
                                            }
                                            finally
                                            {
                                                // remove working temporary file
                                                if( bZipFinish && System.IO.File.Exists(NewlogFile) )
                                                {
                                                    System.IO.File.Delete(NewlogFile);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            log_error("Failed to generate zip file name");
                                        }
                                    }

                                    // Fallback when archiving was not possible: the log moves to a
                                    // single jalsavel.log.bak in the log root, replacing the
                                    // previous one.
                                    if (!bWithPermission || !bZipFinish)
                                    {
                                        // if folder is not available or no permission or can't zip it, then create jalsavel.log.bak file in root folder
                                        string bakLogFile = logPath + "\\jalsavel.log.bak";
                                        if (File.Exists(bakLogFile))
                                        {
                                            File.Delete(bakLogFile);
                                        }

                                        if (m_logWriter != null)
                                        {
                                            m_logWriter.Close();
                                            m_logWriter = null;
                                        }
                                        System.IO.File.Copy(logFile, bakLogFile);
                                        System.IO.File.Delete(logFile);

                                        m_logWriter = new System.IO.StreamWriter(logFile, true);
                                    }
                                }
                            }
                            // Reached only when the check finished without an exception.
                            logCheckTime = DateTime.Now.AddSeconds(CHECK_LOGFILE_SIZE_INTERVAL_SECONDS);
                        }
                    }
                    catch (Exception exc)
                    {
                        log_error(string.Format("Exception occurred in log. Details:{0}", exc.getDetailedStackTrace()));
                    }

                    try
                    {
                        // The writer is reopened here if rotation or an earlier failure left it
                        // null. The flush after each line puts it on disk, because the writer
                        // stays open between calls.
                        if (m_logWriter == null)
                        {
                            m_logWriter = new StreamWriter(logFile, true);
                        }
                        m_logWriter.WriteLine(sb);
                        m_logWriter.Flush();
                    }
                    catch (Exception exc)
                    {
                        log_error(string.Format("Exception occurred in log. Details:{0}", exc.getDetailedStackTrace()));
                    }

                }
            }
        }

        /*
         * use critical_log for messages that really should be written to the log
         * as we are trying to pick out these log messages for bug reports.
         * Don't just use Trace.WriteLine for this because they then get included
         * in the bug request - which can run away with log rotation needs.
         */
        public static void critical_log(string message)
        {
            // Unlike log, this ignores logToFile and always writes. It uses its own lock and
            // writer. An oversized file is replaced by a single .bak next to it. Failures go to
            // the console rather than to log_error.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} [tid:{1}] {2}", DateTime.Now.ToString("s"), Thread.CurrentThread.ManagedThreadId, message);

            if (critical_logFile == null)
            {
                critical_logFile = logPath + "\\jalsavel_critical.log";
            }

            lock (critical_logFile_lockObject)
            {
                try
                {
                    if (critical_logCheckTime < DateTime.Now)
                    {
                        if (File.Exists(critical_logFile))
                        {
                            FileInfo fi = new FileInfo(critical_logFile);
                            if (fi.Length > logFileMaxLength * 1048576)
                            {
                                string bakLogFile = critical_logFile + ".bak";
                                Console.Write("\n logFile Bak is {0} \n", bakLogFile);
                                if (File.Exists(bakLogFile))
                                {
                                    File.Delete(bakLogFile);
                                }

                                if (m_criticalLogWriter != null)
                                {
                                    m_criticalLogWriter.Close();
                                    m_criticalLogWriter = null;
                                }

                                System.IO.File.Copy(critical_logFile, bakLogFile);
                                Console.WriteLine("Created jalsavel_critical.log.bak");
                                System.IO.File.Delete(critical_logFile);

                                m_criticalLogWriter = new System.IO.StreamWriter(critical_logFile, true);
                            }
                        }


                        // Skipped when the rotation above throws, so the size is checked again on
                        // the next call.
                        critical_logCheckTime = DateTime.Now.AddSeconds(CHECK_LOGFILE_SIZE_INTERVAL_SECONDS);
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine("Exception occurred in critical log file operation.  Details: {0}",
                        exc.getDetailedStackTrace());
                }

                try
                {
                    // Reopened lazily in append mode after rotation or when first used. The flush
                    // after each line puts it on disk.
                    if (m_criticalLogWriter == null)
                    {
                        m_criticalLogWriter = new StreamWriter(critical_logFile, true);
                    }
                    m_criticalLogWriter.WriteLine(sb);
                    m_criticalLogWriter.Flush();
                }
                catch (Exception exc)
                {
                    Console.WriteLine("Exception occurred in critical log file operation.  Details: {0}",
                    exc.getDetailedStackTrace());
                }
            }
           
        }

        /// <summary>
        /// In these overloads the message is a String.Format pattern. Literal braces must be
        /// doubled, or a FormatException is thrown before anything is logged. The single-argument
        /// log writes its text as is.
        /// </summary>
        internal static void log(string message, object a)
        {
            log(String.Format(message, a));
        }

        internal static void log(string message, object a, object b)
        {
            log(String.Format(message, a, b));
        }

        internal static void log(string message, object a, object b, object c)
        {
            log(String.Format(message, a, b, c));
        }

        internal static void log(string message, object a, object b, object c, object d)
        {
            log(String.Format(message, a, b, c, d));
        }

        internal static void log(string message, object a, object b, object c, object d, object e)
        {
            log(String.Format(message, a, b, c, d, e));
        }

        internal static void log(string message, object a, object b, object c, object d, object e, object f)
        {
            log(String.Format(message, a, b, c, d, e, f));
        }

        /// <summary>
        /// Same pattern rules as the log overloads: the message is a format string, so literal
        /// braces must be doubled.
        /// </summary>
        internal static void critical_log(string message, object a)
        {
            critical_log(String.Format(message, a));
        }

        internal static void critical_log(string message, object a, object b)
        {
            critical_log(String.Format(message, a, b));
        }

        internal static void critical_log(string message, object a, object b, object c)
        {
            critical_log(String.Format(message, a, b, c));
        }

        internal static void critical_log(string message, object a, object b, object c, object d)
        {
            critical_log(String.Format(message, a, b, c, d));
        }

        internal static void critical_log(string message, object a, object b, object c, object d, object e)
        {
            critical_log(String.Format(message, a, b, c, d, e));
        }

        internal static void critical_log(string message, object a, object b, object c, object d, object e, object f)
        {
            critical_log(String.Format(message, a, b, c, d, e, f));
        }

        /// <summary>
        /// Ignores logToFile. Each message opens and closes its own writer, so no handle is held
        /// between messages and rotation can delete the file without closing anything. Every
        /// exception is swallowed, because there is nowhere further to report it.
        /// </summary>
        private static void log_error(string message)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} [tid:{1}] {2}", DateTime.Now.ToString("s"), Thread.CurrentThread.ManagedThreadId, message);

            if (error_logFile == null)
            {
                error_logFile = logPath + "\\jalsavel_error.log";
            }

            // Rotation and writing share one lock, so two threads never rotate at once.
            lock (error_logFile_lockObject)
            {
                try
                {
                    if (error_logCheckTime < DateTime.Now)
                    {
                        if (File.Exists(error_logFile))
                        {
                            FileInfo fi = new FileInfo(error_logFile);
                            // Uses the same logFileMaxLength limit as the other two logs. The file
                            // is replaced by one jalsavel_error.log.bak, and any earlier one is
                            // deleted.
                            if (fi.Length > logFileMaxLength * 1048576)
                            {
                                string bakLogFile = logPath + "\\jalsavel_error.log.bak";
                                if (File.Exists(bakLogFile))
                                {
                                    File.Delete(bakLogFile);
                                }

                                System.IO.File.Copy(error_logFile, bakLogFile);
                                System.IO.File.Delete(error_logFile);
                            }
                        }
                        // Not reached when the rotation throws, so the next message checks the
                        // size again.
                        error_logCheckTime = DateTime.Now.AddSeconds(CHECK_LOGFILE_SIZE_INTERVAL_SECONDS);
                    }
                }
                catch (Exception)
                {

                }
            }

            // Another thread may write or rotate between the two lock sections. Because each write
            // opens the file fresh in append mode, a rotated file is simply created again.
            lock (error_logFile_lockObject)
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(error_logFile, true))
                    {
                        sw.WriteLine(sb);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public static AddressFamily getAddressFamily(string server, out IPAddress ipAddressObj)
        {
            AddressFamily myfamily = AddressFamily.Unknown;
            if (IPAddress.TryParse(server, out ipAddressObj))
            {
                myfamily = ipAddressObj.AddressFamily;
            }
            return myfamily;
        }

    }
}
