/*
 * Collects diagnostic log files from the selected SSO components and packs them into one archive.
 * A click on the download button reads EventLogMonitors.xml for monitor addresses and probes each
 * checked component over TCP. It then greys out the unreachable ones and starts one processor per
 * reachable target, recording each in m_glpList. Processors report back through TransferDone,
 * which runs on the UI thread and counts reports in static counters. When that count reaches the
 * number of started processors, TransferDone packs the temp folder, deletes it, shows a summary
 * and resets the form. The counters must be zeroed before any processor starts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using Ionic.Zip;
using Utils;

namespace UI
{
    public partial class DiagFileForm : Form
    {
        /// <summary>
        /// AVAILABLE is also the designer's initial text for the four status labels. The shown code
        /// sets those labels only to AVAILABLE, UNAVAILABLE, RET_OK or RET_FAIL.
        /// </summary>
        public const string AVAILABLE = "Available";
        public const string UNAVAILABLE = "Unavailable";
        public const string GET_LOG_HDR = "get log";
        public const string DIAGNOSTIC = "Diagnostics";
        public const string TEMP = "temp";
        public const string SLASH = @"\";
        public const string agentlogsfolder = "agent_logs";
        public const string RET_OK = "Downloaded";
        public const string RET_FAIL = "Failed";
        /// <summary>
        /// Loopback address used as the sole ELM target when configuration leaves the ELM list
        /// empty.
        /// </summary>
        public const string LOCALHOST = "127.0.0.1";

        /// <summary>
        /// Member names, turned into strings with ToString, label each processor in Init.
        /// TransferDone matches them to pick the status label and counters to update.
        /// </summary>
        public enum ComponentName
        {
            SSOAgent,
            SSOELM,
            SSOExMon,
            SSOClient,
            MAXValue
        }

        /// <summary>
        /// Set when a configured ELM address matches one of this machine's own addresses in
        /// m_localipaddrs.
        /// </summary>
        private bool m_localElmCfged;
        private bool m_agentAvail;
        private bool m_ssoclientAvail;
        /// <summary>
        /// Latched true by any failed report during a run and picks the warning summary; cleared at
        /// the start of each download.
        /// </summary>
        private bool m_erroroccur;
        private string m_pathLogRoot;
        /// <summary>
        /// Staging folder that FinializePackageFile packs into an archive in m_pathLogDiag and then
        /// deletes.
        /// </summary>
        private string m_pathLogTmp;
        private string m_pathLogDiag;
        /// <summary>
        /// Keyed by IP address and used as sets: values are always written as 0 here, and a
        /// duplicate address collapses into one entry.
        /// </summary>
        private Dictionary<string, int> m_elmList = new Dictionary<string, int>();
        private Dictionary<string, int> m_exmonList = new Dictionary<string, int>();
        private Dictionary<string, int> m_localipaddrs = new Dictionary<string, int>();
        /// <summary>
        /// Processors started by the current download; its count is the number of reports
        /// TransferDone waits for.
        /// </summary>
        private List<GetLogProcessor> m_glpList = new List<GetLogProcessor>();
        /// <summary>
        /// Static, so shared by every instance of this form in the process.
        /// </summary>
        private static int elmFinishCount;
        private static int ExMonFinishCount;
        private static int targetFinishCount;

        public DiagFileForm()
        {
            InitializeComponent();
            // This switch is static and process-wide. TransferDone moves itself to the UI thread
            // while the form is shown.
            Control.CheckForIllegalCrossThreadCalls = false;
            m_pathLogRoot = Utils.Utils.getLogRootPath();
            // The Diagnostics folder is created at once; the temp folder beneath it is only named
            // here.
            m_pathLogDiag = m_pathLogRoot + SLASH + DIAGNOSTIC;
            Directory.CreateDirectory(m_pathLogDiag);
            m_pathLogTmp = m_pathLogDiag + SLASH + TEMP;
            ResetControls();

            textBoxSelectComps.Text = Properties.Resources.MSG_DIAG_SELECT_COMPS;
            textBoxVerRequired.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Italic);
            textBoxVerRequired.Text = Properties.Resources.MSG_DIAG_VER_REQUIRED;
        }

        /// <summary>
        /// Packs everything under the temp folder into one archive in the Diagnostics folder, then
        /// removes the temp folder. With no temp folder, nothing is written. Failures in either
        /// step are only logged. The delete has its own try, so it is attempted even when packing
        /// failed.
        /// </summary>
        private void FinializePackageFile()
        {
            if (!Directory.Exists(m_pathLogTmp))
                return;

            string format = "yyyy-MM-dd-HH-mm-ss";
            // The name carries the local time to the second, following the pattern
            // Diagnostics-yyyy-MM-dd-HH-mm-ss.log.gz.
            string filename = string.Format("{0}\\{1}-{2}.log.gz", m_pathLogDiag, DIAGNOSTIC, DateTime.Now.ToString(format));
            try
            {
                using (ZipFile zip = new ZipFile(filename, System.Text.Encoding.UTF8))
                {
                    zip.AddDirectory(m_pathLogTmp);
                    zip.Save();
                }
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception e)
            {
                Utils.Log.log("Compress Zip file error: " + e.Message + e.StackTrace);
            }
            try
            {
                Directory.Delete(m_pathLogTmp, true);
            }
            catch (Exception e)
            {
                Utils.Log.log("Delete folder error: " + e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Called once per started processor with its ComponentName string and outcome. Calls from
        /// other threads are queued with BeginInvoke, so they run only after BtnRetrieve_Click
        /// returns. By then, m_glpList already holds every started processor.
        /// </summary>
        public void TransferDone(string componentName, bool retVal)
        {
            // A processor reports from its own thread; the form's controls and message box are
            // used on the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, bool>(TransferDone), componentName, retVal);
                return;
            }
            lock (this)
            {
                Utils.Log.log("{0} Transfer complete. Result: {1}", componentName, retVal);
                if (!retVal)
                {
                    m_erroroccur = true;
                }

                if (ComponentName.SSOAgent.ToString() == componentName)
                {
                    targetFinishCount++;

                    labelAgent.Text = retVal ? RET_OK : RET_FAIL;
                }

                if (ComponentName.SSOClient.ToString() == componentName)
                {
                    targetFinishCount++;

                    labelClient.Text = retVal ? RET_OK : RET_FAIL;
                }

                if (ComponentName.SSOELM.ToString() == componentName)
                {
                    targetFinishCount++;
                    elmFinishCount++;
                    // The ELM label changes only when the report that completes the ELM count
                    // arrives, and it shows that report's result. With three ELMs, the third
                    // report sets it; an earlier failure shows only through m_erroroccur.
                    if (elmFinishCount == m_elmList.Count)
                    {
                        labelELM.Text = retVal ? RET_OK : RET_FAIL;
                    }
                }

                if (ComponentName.SSOExMon.ToString() == componentName)
                {
                    targetFinishCount++;
                    ExMonFinishCount++;
                    if (ExMonFinishCount == m_exmonList.Count)
                    {
                        labelExMon.Text = retVal ? RET_OK : RET_FAIL;
                    }
                }

                // Every started processor has reported; for example, one agent plus two ELMs gives
                // three reports. The list is cleared so the next run counts afresh.
                if (targetFinishCount >= m_glpList.Count)
                {
                    //Clear process list
                    m_glpList.Clear();

                    //Compress files
                    FinializePackageFile();

                    // Set button status
                    BtnRetrieve.Enabled = true;

                    string msg = (m_erroroccur ? Properties.Resources.MSG_DIAG_FILE_SOMEFAIL : Properties.Resources.MSG_DIAG_FILE_SUCCESS);
                    // The status labels still show Downloaded or Failed while this modal box is
                    // open; ResetControls afterwards turns them all back to Available.
                    MessageBox.Show(this, msg, this.Text, MessageBoxButtons.OK, m_erroroccur ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
                    ResetControls();
                }
            }
        }

        /// <summary>
        /// Checks and enables all four components with Available status, undoing the greying done
        /// after probing.
        /// </summary>
        private void ResetControls()
        {
            checkBoxAgent.Checked = true;
            UpdateSSOAgentControls(true);

            checkBoxELM.Checked = true;
            UpdateELMControls(true);

            checkBoxEXMON.Checked = true;
            UpdateExMonControls(true);

            checkBoxClient.Checked = true;
            UpdateSSOClientControls(true);
        }

        private void UpdateELMControls(bool enable)
        {
            checkBoxELM.Enabled = enable;
            numUpDownELM.Enabled = enable;
            labelELM.Text = enable ? AVAILABLE : UNAVAILABLE;
        }

        private void UpdateExMonControls(bool enable)
        {
            checkBoxEXMON.Enabled = enable;
            numUpDownExMon.Enabled = enable;
            labelExMon.Text = enable ? AVAILABLE : UNAVAILABLE;
        }

        private void UpdateSSOClientControls(bool enable)
        {
            checkBoxClient.Enabled = enable;
            textBoxClientIP.Enabled = enable;
            labelClient.Text = enable ? AVAILABLE : UNAVAILABLE;
        }

        private void UpdateSSOAgentControls(bool enable)
        {
            checkBoxAgent.Enabled = enable;
            numUpDownAgent.Enabled = enable;
            labelAgent.Text = enable ? AVAILABLE : UNAVAILABLE;
        }

        /// <summary>
        /// Version-2 layout: each child of ELMS carries Type and IP. Only the exact types "Event
        /// Log Monitor" and "Exchange Monitor" with a non-empty IP are kept. A missing ELMS, Type
        /// or IP node throws, which LoadConfigure catches; entries added before that stay in the
        /// lists.
        /// </summary>
        private void LoadV2CfgFile(XmlNode root)
        {
            XmlNode eventLogMonitorNode = root.SelectSingleNode(@"ELMS");
            XmlNodeList list = eventLogMonitorNode.ChildNodes;

            foreach (XmlNode node in list)
            {
                XmlNode typeNode = node.SelectSingleNode(@"Type");
                XmlNode ipNode = node.SelectSingleNode(@"IP");
                if (("Event Log Monitor" == typeNode.InnerText) && (ipNode.InnerText.Length > 0))
                {
                    m_elmList[ipNode.InnerText] = 0;
                    if (m_localipaddrs.ContainsKey(ipNode.InnerText))
                    {
                        m_localElmCfged = true;
                    }
                }
                else if (("Exchange Monitor" == typeNode.InnerText) && (ipNode.InnerText.Length > 0))
                {
                    m_exmonList[ipNode.InnerText] = 0;
                }
            }
        }

        /// <summary>
        /// The version-1 layout has no Type, so every child of ELMS with a non-empty IP becomes an
        /// Event Log Monitor; no Exchange Monitor is added here.
        /// </summary>
        private void LoadV1CfgFile(XmlNode root)
        {
            XmlNode eventLogMonitorNode = root.SelectSingleNode(@"ELMS");
            XmlNodeList list = eventLogMonitorNode.ChildNodes;
            foreach (XmlNode node in list)
            {
                XmlNode ipNode = node.SelectSingleNode(@"IP");
                if (ipNode.InnerText.Length > 0)
                {
                    m_elmList[ipNode.InnerText] = 0;
                    if (m_localipaddrs.ContainsKey(ipNode.InnerText))
                    {
                        m_localElmCfged = true;
                    }
                }
            }
        }

        // Load SSO server list
        private bool LoadConfigure()
        {
            bool retVal = false;

            // The file name is relative, so it resolves against the process's current directory. A
            // missing file returns false and leaves the lists as they were.
            if (!File.Exists("EventLogMonitors.xml"))
            {
                return false;
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load("EventLogMonitors.xml");

                des_namespace.DesClass des = des_namespace.DesClass.getInstance();
                // The loaded document goes through DesClass.Decrypt before any node is read.
                des.Decrypt(doc, des.decryptor, "SAGTKEYNAME");

                XmlNode rootNode = doc.SelectSingleNode(@"Settings");
                if (rootNode == null)
                {
                    Log.log("Did not find the Event Log Monitor root info");
                    return false;
                }

                m_localElmCfged = false;
                // Local addresses must be known before parsing, since both loaders test each ELM
                // IP against them.
                GetLocalIPAddresses();
                // A Version node under Settings selects the version-2 layout; its absence selects
                // version 1.
                XmlNode version = rootNode.SelectSingleNode(@"Version");
                if (version == null)
                {
                    LoadV1CfgFile(rootNode);
                }
                else
                {
                    LoadV2CfgFile(rootNode);
                }
                // The lists are never cleared here, so entries from earlier clicks persist.
                // Loopback is added only when the ELM list ends up empty.
                if (!m_localElmCfged && m_elmList.Count == 0)
                {
                    m_elmList[LOCALHOST] = 0;
                }

                retVal = true;
            }
            catch (Exception exp)
            {
                Log.log("Error loading configurations. Detailed:{0}", exp.Message);
                retVal = false;
            }
            return retVal;
        }

        private void GetLocalIPAddresses()
        {
            m_localipaddrs.Clear();
            try
            {
                // Resolves this machine's own host name and keeps the IPv4 and IPv6 addresses as
                // strings. A lookup failure is logged and leaves the set empty, so no ELM is
                // treated as local.
                System.Net.IPHostEntry localhost = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                foreach (System.Net.IPAddress ip in localhost.AddressList)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ||
                        ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        m_localipaddrs[ip.ToString()] = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.log("GetLocalIPAddresses" + ex.Message);
            }
        }

        /// <summary>
        /// Probes run one after another on the UI thread with a timeout argument of 1000, so many
        /// unreachable hosts hold up the form. Each checked monitor list is replaced by its
        /// reachable subset; unchecked lists stay as they were. The agent is marked available with
        /// no probe. Neither availability flag is cleared when its box is unchecked, so a value
        /// from an earlier click remains.
        /// </summary>
        private void VerifyTargetConnective()
        {
            int lastError = 0;
            string lastMessage = "";

            if (checkBoxELM.Checked)
            {
                Dictionary<string, int> elmAvailList = new Dictionary<string, int>();
                foreach (KeyValuePair<string, int> elm in m_elmList)
                {
                    if (Utils.Utils.testTCPPortWithTimeout(elm.Key, Utils.Constants.SSO_ELM_PORT, 1000, out lastError, out lastMessage))
                    {
                        elmAvailList.Add(elm.Key, elm.Value);
                    }
                }

                // Reset element in current dictionary.
                m_elmList.Clear();
                m_elmList = new Dictionary<string, int>(elmAvailList);
            }
            // Exchange monitor
            if (checkBoxEXMON.Checked)
            {
                Dictionary<string, int> exmonAvailList = new Dictionary<string, int>();
                foreach (KeyValuePair<string, int> exmon in m_exmonList)
                {
                    if (Utils.Utils.testTCPPortWithTimeout(exmon.Key, Utils.Constants.SSO_EXMON_PORT, 1000, out lastError, out lastMessage))
                    {
                        exmonAvailList.Add(exmon.Key, exmon.Value);
                    }
                }
                // Reset element in current dictionary.
                m_exmonList.Clear();
                m_exmonList = new Dictionary<string, int>(exmonAvailList);
            }
            // SSO Client
            if (checkBoxClient.Checked)
            {
                m_ssoclientAvail = Utils.Utils.testTCPPortWithTimeout(textBoxClientIP.Text, Utils.Constants.SSO_CLIENT_PORT, 1000, out lastError, out lastMessage);
            }
            // Agent
            if (checkBoxAgent.Checked)
            {
                m_agentAvail = true;
            }
        }
        // Start retrieving log file
        private void BtnRetrieve_Click(object sender, EventArgs e)
        {
            // The steps run in order: check the selection, load configuration, disable the button,
            // probe, grey out unreachable parts, zero the counters and start processors. A
            // configuration failure is only logged, so a run can proceed with lists left from
            // earlier clicks.
            try
            {
                //check select components
                if (!checkBoxAgent.Checked &&
                    !checkBoxELM.Checked &&
                    !checkBoxClient.Checked &&
                    !checkBoxEXMON.Checked)
                {
                    MessageBox.Show(this, Properties.Resources.MSG_DIAG_NO_COMP_SELECT, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                //Load configure
                if (!LoadConfigure())
                {
                    Log.log("Error while loading configuration file.");
                }

                // Disable button
                BtnRetrieve.Enabled = false;

                //Check Alive Target
                VerifyTargetConnective();

                //Update connected components
                UpdateELMControls(m_elmList.Count != 0);
                // Unreachable components are greyed out and marked Unavailable, but their check
                // boxes stay checked. The start conditions below therefore also test availability.
                UpdateExMonControls(m_exmonList.Count != 0);
                UpdateSSOClientControls(m_ssoclientAvail);
                UpdateSSOAgentControls(m_agentAvail);

                //Clear temp variables
                m_erroroccur = false;
                // Zeroed before any processor starts, since TransferDone compares them with the
                // list counts.
                elmFinishCount = 0;
                ExMonFinishCount = 0;
                targetFinishCount = 0;

                //Starting Download log files
                if (checkBoxAgent.Checked && m_agentAvail)
                {
                    // The spinner limits this to between 1 and 30. The agent processor gets a
                    // placeholder host, port 0 and only the hour count.
                    int lastHours = Convert.ToInt32(numUpDownAgent.Value);
                    AgentGetLogProcessor lp = new AgentGetLogProcessor();
                    lp.Init(ComponentName.SSOAgent.ToString(), this);
                    lp.GetLogFile(@"unused", 0, lastHours);
                    m_glpList.Add(lp);
                }

                if (checkBoxClient.Checked && m_ssoclientAvail)
                {
                    GetLogProcessor lp = new GetLogProcessor();
                    lp.Init(ComponentName.SSOClient.ToString(), this);
                    // The client request passes 0 as its hour count rather than a spinner value.
                    lp.GetLogFile(textBoxClientIP.Text, Utils.Constants.SSO_CLIENT_PORT, 0);
                    m_glpList.Add(lp);
                }

                if (checkBoxELM.Checked && m_elmList.Count > 0)
                {
                    int lastHours = Convert.ToInt32(numUpDownELM.Value);
                    // One processor per reachable ELM, so an ELM run reports as many times as
                    // m_elmList has entries.
                    foreach (KeyValuePair<string, int> elm in m_elmList)
                    {
                        GetLogProcessor lp = new GetLogProcessor();
                        lp.Init(ComponentName.SSOELM.ToString(), this);
                        lp.GetLogFile(elm.Key, Utils.Constants.SSO_ELM_PORT, lastHours);
                        m_glpList.Add(lp);
                    }
                }

                if (checkBoxEXMON.Checked && m_exmonList.Count > 0)
                {
                    int lastHours = Convert.ToInt32(numUpDownExMon.Value);
                    foreach (KeyValuePair<string, int> exmon in m_exmonList)
                    {
                        GetLogProcessor lp = new GetLogProcessor();
                        lp.Init(ComponentName.SSOExMon.ToString(), this);
                        lp.GetLogFile(exmon.Key, Utils.Constants.SSO_EXMON_PORT, lastHours);
                        m_glpList.Add(lp);
                    }
                }
                // Nothing started, so no TransferDone call will come to re-enable the button; it
                // is restored here.
                if (m_glpList.Count == 0)
                {
                    MessageBox.Show(this, Properties.Resources.MSG_DIAG_NO_COMP_AVAIL, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ResetControls();
                    BtnRetrieve.Enabled = true;
                    return;
                }

            }
            catch (Exception ex)
            {
                // Any exception is only logged; the button keeps whatever state it had reached.
                Log.log(ex.Message + ex.StackTrace);
            }
        }
    }
}
