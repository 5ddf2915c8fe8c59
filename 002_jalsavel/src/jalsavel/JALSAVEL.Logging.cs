using System;
using System.IO;
using System.ServiceProcess;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Folder of the logs; initLog sets it again when the service starts. It starts as the exe
        /// folder so that lines written before that land beside the exe.
        /// </summary>
        public static string logPath = GetAppPath();
        /// <summary>
        /// On until initLog reads the persisted "set debug" choice from the registry.
        /// </summary>
        public static volatile bool logToFile = true;
        public static volatile bool verbose = false;
        static string logFile = null;
        static string critical_logFile = null;
        static string error_logFile = null;
        /// <summary>
        /// Sub-folder of logPath that holds the gzip archives; the tool's diagnostics collect it.
        /// </summary>
        static string m_ziplogFolder = "agent_logs";
        static object logFile_lockObject = new object();
        static object critical_logFile_lockObject = new object();
        static object error_logFile_lockObject = new object();
        static DateTime logCheckTime = DateTime.Now;
        static DateTime critical_logCheckTime = DateTime.Now;
        static DateTime error_logCheckTime = DateTime.Now;
        /// <summary>
        /// Megabytes; ELM.ini [LoggerFile] LogFileSize overrides it.
        /// </summary>
        static int logFileMaxLength = 5;
        static StreamWriter m_logWriter = null;
        static StreamWriter m_criticalLogWriter = null;

        /// <summary>
        /// Archive name for a full log: its name with the current time, e.g.
        /// "jalsavel_20240131_235959.log". False when the log name is empty.
        /// </summary>
        static bool generateZipFilename(string logFileName, ref string zipfilename)
        {
            bool ret = false;
            try
            {
                string name = logFileName.Substring(logFileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                int dot = name.LastIndexOf('.');
                if (dot > 0)
                {
                    name = name.Substring(0, dot);
                }
                if (name.Length > 0)
                {
                    zipfilename = string.Format("{0}_{1}.log", name, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
                    ret = true;
                }
            }
            catch (Exception e)
            {
                log_error(string.Format("generateZipFilename failed, exp={0}", e.Message));
            }
            return ret;
        }
    }
}
