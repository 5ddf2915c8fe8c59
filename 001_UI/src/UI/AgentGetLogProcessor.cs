/*
 * Collects SSO agent diagnostics from the local machine rather than over the network. It asks the
 * agent over IPC for its log directory, then gathers the newest compressed backup logs, up to two
 * newest crash dumps, the current log and three XML configuration files. These are copied into
 * %TEMP%\agent-temp\, the folder is zipped into the shared diagnostics temp folder, and the copy
 * is deleted. The base class's worker thread calls this override, and Finish reports the result to
 * the form on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography;

using Utils;
using UserDefine;
using Ionic.Zip;

namespace UI
{
    class AgentGetLogProcessor : GetLogProcessor
    {
        string m_agentBakLogpath;
        string m_diagtemppath;
        public AgentGetLogProcessor()
        {
            // The base constructor has already set m_logrootpath, so this default backup folder
            // sits under the log root; ProcessIt replaces it when the agent reports its own log
            // path.
            m_agentBakLogpath = m_logrootpath + @"\agent_logs";
            m_diagtemppath = m_logrootpath + @"\Diagnostics\temp";
        }

        private string getAgentLogPath()
        {
            string command = "get agent log path" + "\r\n";
            string errorstr = "";
            string outputstr = "";
            if (SendCmdToSSOAgent(command, out outputstr, out errorstr) && outputstr.Length > 0)
            {
                // For a reply such as "agent log path is: D:\logs\r\n", the two splits yield
                // "D:\logs". Null comes back when the command fails, the reply is empty or the
                // marker is absent, and the caller then falls back to the log root.
                string[] substringArray = outputstr.Split(new string[] { "agent log path is: " }, StringSplitOptions.None);
                if (substringArray.Length > 1)
                {
                    string[] subsubstringArray = substringArray[1].Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    if (subsubstringArray.Length > 0)
                        return subsubstringArray[0];
                }
            }
            return null;
        }

        public override void ProcessIt()
        {
            bool bGetLog = false;
            string tempPath = "";
            try
            {
                string rootPath = m_logrootpath + "\\";

                //get sso agent log path from ipc
                //if failed to get path from ipc, will copy log from default path(aka: rootPath)
                string agentLogPath = getAgentLogPath();
                if (agentLogPath != null)
                {
                    m_agentBakLogpath = agentLogPath + @"\agent_logs";
                }
                Utils.Log.log("agentLogPath is {0}, m_agentBakLogpath is {1}", agentLogPath, m_agentBakLogpath);

                List<string> fileList = new List<string>();
                //#1 sso agent backup log
                Utils.Log.log("agentLogPath is {0}, m_agentBakLogpath is {1}", agentLogPath, m_agentBakLogpath);
                if (Directory.Exists(m_agentBakLogpath))
                {
                    string[] files = Directory.GetFiles(m_agentBakLogpath, "*.gz");
                    if (files.Length > 0)
                    {
                        DateTime[] lastWriteTimes = new DateTime[files.Length];

                        for (int i = 0; i < files.Length; i++)
                        {
                            lastWriteTimes[i] = new FileInfo(files[i]).LastWriteTime;
                        }

                        // Array.Sort orders the times ascending and reorders files to match, so
                        // the newest backups end up at the end of the array.
                        Array.Sort(lastWriteTimes, files);

                        // Taking from the end adds the newest first, and at most m_filecount - 1
                        // of them: with m_filecount 3 and five backups, files[4] and files[3] are
                        // added; m_filecount of 0 or 1 adds none.
                        for (int i = 0; i < m_filecount - 1 && i < files.Length; i++)
                        {
                            fileList.Add(files[files.Length - i - 1]);
                        }
                    }
                }

                //#2 sso agent dump
                string[] dumpfiles = Directory.GetFiles(m_logrootpath, "*.dmp");
                if (dumpfiles.Length > 0)
                {
                    DateTime[] lastWriteTimes = new DateTime[dumpfiles.Length];
                    for (int i = 0; i < dumpfiles.Length; i++)
                    {
                        lastWriteTimes[i] = new FileInfo(dumpfiles[i]).LastWriteTime;
                    }
                    Array.Sort(lastWriteTimes, dumpfiles);

                    // Dumps use the same newest-last sort but are capped at the two most recent,
                    // and they are searched only in the log root.
                    for (int i = 0; i < 2 && i < dumpfiles.Length; i++)
                    {
                        fileList.Add(dumpfiles[dumpfiles.Length - i - 1]);
                    }
                }

                //#3 sso agent current log
                if (agentLogPath != null)
                {
                    // The current log is looked up in the reported agent directory when there is
                    // one, otherwise in the log root, never in both.
                    if (File.Exists(agentLogPath + "\\jalsavel.log"))
                    {
                        fileList.Add(agentLogPath + "\\jalsavel.log");
                    }
                }
                else if (File.Exists(rootPath + "jalsavel.log"))
                {
                    fileList.Add(rootPath + "jalsavel.log");
                }

                //#4 AdInfos.xml
                if (File.Exists(rootPath + "AdInfos.xml"))
                {
                    fileList.Add(rootPath + "AdInfos.xml");
                }

                //#5 EventLogMonitors.xml
                if (File.Exists(rootPath + "EventLogMonitors.xml"))
                {
                    fileList.Add(rootPath + "EventLogMonitors.xml");
                }

                //#6 SSOConfig.xml
                if (File.Exists(rootPath + "SSOConfig.xml"))
                {
                    fileList.Add(rootPath + "SSOConfig.xml");
                }

                tempPath = Environment.ExpandEnvironmentVariables("%TEMP%");
                tempPath += "\\agent-temp\\";
                Directory.CreateDirectory(tempPath);

                //Everything is alright here, copy temp file to tempPath and then zip it
                foreach (string file in fileList)
                {
                    // Existence is checked again so that a listed file that is gone by now is
                    // skipped rather than throwing. CopyTo overwrites, so a same-named file left
                    // in the staging folder is replaced.
                    if (File.Exists(file))
                    {
                        FileInfo sourceFile = new FileInfo(file);
                        sourceFile.CopyTo(tempPath + sourceFile.Name, true);
                    }
                }
                // The archive is named for "localhost" and the SSOAgent component, and goes into
                // the hidden Diagnostics\temp folder built by the base class.
                string zipFileName = GetLogZipFileFullPath("localhost", DiagFileForm.ComponentName.SSOAgent.ToString());

                using (ZipFile zip = new ZipFile(zipFileName, Encoding.UTF8))
                {
                    zip.AddDirectory(tempPath);
                    zip.Save();
                }
                System.Threading.Thread.Sleep(100);
                // bGetLog becomes true only after the archive has been saved; any exception above
                // leaves it false.
                bGetLog = true;    //have log on local, not from remote.
            }
            catch (Exception e)
            {
                Log.log("Error: {0}:{1}", e.Message, e.StackTrace);
            }
            //Clear up
            try
            {
                // Cleanup has its own try so it runs after both success and failure; if the
                // failure came before the staging path was set, tempPath is empty and
                // Directory.Exists returns false.
                if (Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }
            }
            catch (Exception e)
            {
                Utils.Log.log("Delete SSO Agent Temp folder error: {0}", e.Message);
            }

            // Finish is reached on every path, so the form always learns the outcome of the local
            // collection.
            Finish(bGetLog);
        }
    }
}
