/*
 * Appends one time-stamped line per call to the tool's log file, working out the file path on
 * first use and starting the file over when it is too long. Formatting, the size check and the
 * write all sit inside one try, so any failure drops the line silently.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Utils
{
    /// <summary>
    /// The tool's log file, SSOGUITool.log under Utils.getLogRootPath(). A file that grew past
    /// Constants.MAX_LOG_FILE_LENGTH is started again. Logging never throws.
    /// </summary>
    public class Log
    {
        public const string LOG_FILE_NAME = "SSOGUITool.log";
        private static object m_lockObject = new object();
        private static string m_logFile = null;

        public static void log(string format, params object[] args)
        {
            try
            {
                // Without args the text is written as given, so braces in a plain message do not
                // reach String.Format.
                string message = (args != null && args.Length > 0) ? string.Format(format, args) : format;
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0} [tid:{1}] {2}", DateTime.Now.ToString("s"), Thread.CurrentThread.ManagedThreadId, message);

                lock (m_lockObject)
                {
                    if (m_logFile == null)
                    {
                        m_logFile = Path.Combine(Utils.getLogRootPath(), LOG_FILE_NAME);
                    }
                    // Over the limit, append is false and the StreamWriter overwrites the file,
                    // which then holds only this line.
                    bool append = !(File.Exists(m_logFile) && new FileInfo(m_logFile).Length > Constants.MAX_LOG_FILE_LENGTH);
                    using (StreamWriter sw = new StreamWriter(m_logFile, append))
                    {
                        sw.WriteLine(sb.ToString());
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
