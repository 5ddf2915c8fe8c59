/*
 * Hosts the main configuration window: it logs the user on, makes sure the AdInfos.xml and
 * SSOConfig.xml files exist, loads the domain entries and shows them in a list view. Menu and key
 * handlers add, edit or delete domain entries. After each change the whole list is written back
 * through ADInfoManager, and then the SSO agent is sent a "load config" command. m_listViewAdinfos
 * holds the entries in memory and refreshList rebuilds the view from it. The rights checked in
 * OnLoad decide which editing commands stay enabled, and several handlers check those rights
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using BLL;
using Model;
using Utils;

namespace UI
{
    public class MainForm : Form
    {
        /// <summary>
        /// Set when a required XML file still does not exist after an attempt to create it. OnClose
        /// then skips logging off the user.
        /// </summary>
        public bool m_bNoIOPermission;
        /// <summary>
        /// Domain-editing right chosen in OnLoad: ReadWrite or ReadOnly, never None, even when the
        /// list is cleared. OnKeyDown reads it to allow the Delete key.
        /// </summary>
        public Right m_rightModifyConfig;
        /// <summary>
        /// Single instance handed out by getMainForm. The constructor is private, so this is the
        /// only way to obtain the form.
        /// </summary>
        private static MainForm m_Instance;
        /// <summary>
        /// User-management right chosen in OnLoad and passed to UserForm when that dialog opens.
        /// </summary>
        private Right m_rightConfigUser;

        /// <summary>
        /// Only logs the exception. The inner catch covers a failed cast, which happens when
        /// ExceptionObject is not an Exception, or a failing Log call, so the handler itself never
        /// throws.
        /// </summary>
        private void GlobalUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            try
            {
                Exception exp = (Exception)args.ExceptionObject;
                Log.log("## UNHANDLED EXCEPTION caught: exp={0}, stack trace={1}", exp.Message, exp.StackTrace);

            }
            catch (System.Exception e)
            {
                Log.log("UnhandledException handler exception occurred, exp={0}", e.Message);
            }
        }

        /// <summary>
        /// Lazily creates the form on the first call and returns the same instance afterwards, so
        /// the constructor and its setup run once per process.
        /// </summary>
        public static MainForm getMainForm()
        {
            if (m_Instance == null)
            {
                m_Instance = new MainForm();
            }
            return m_Instance;
        }

        /// <summary>
        /// In-memory list of domain entries. refreshList displays it, OnDeleteDomain removes from
        /// it, and WriteXml writes all of it to the file.
        /// </summary>
        public List<ADInfo> m_listViewAdinfos = new List<ADInfo>();//save AdInfos

        private MainForm()
        {
            // Subscribed before InitializeComponent, so unhandled exceptions thrown after this
            // point, including during control setup, get logged.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(GlobalUnhandledExceptionHandler);

            InitializeComponent();
            des_namespace.DesClass.initKeyInfo("CHANGEME", "CHANGEIV");//initilize fixed key

            // Applied only when the setting is present and non-empty. Properties.Resources.Culture
            // then decides the language of every MSG_* string this form shows. An unknown culture
            // name makes the CultureInfo constructor throw here.
            string cultureLang = ConfigurationManager.AppSettings["SSOToolCulture"];
            if (!string.IsNullOrEmpty(cultureLang))
            {
                Properties.Resources.Culture = new System.Globalization.CultureInfo(cultureLang);
            }
        }

        void OnLoad(object sender, EventArgs e)
        {
            
            // Keeps the main window hidden while the modal logon dialog is up. It is shown again
            // only after the files are checked and the entries are loaded.
            Visible = false;
            //logon
            LogOnForm logonForm = LogOnForm.getInstance();
            var logOnResult = logonForm.ShowDialog();

            // Any result other than OK, such as the dialog being cancelled, closes the form
            // instead of continuing.
            if (logOnResult != DialogResult.OK)
            {
                
                OnExit(null, null);
                return;
            }

            // The relative file name resolves against the process's current directory. The file is
            // checked again after CreateXmlFile, because that method only logs a failed save.
            if (!File.Exists("AdInfos.xml"))
            {
                CreateXmlFile("AdInfos.xml");
            }

            if (!File.Exists("AdInfos.xml"))
            {
                string strmsg = "Failed to generate configuration files due to no I/O permission. File:AD\n" +
                    ".Solution: Reinstall SSO Agent to a full access folder please.";
                MessageBox.Show(strmsg);
                // The method returns here and the window stays hidden. OnClose then sees this flag
                // and does not log off.
                m_bNoIOPermission = true;
                return;
            }

            // If SSOConfig.xml cannot be created, checkSSOConfig shows its own message and sets
            // the flag, but loading continues after it.
            checkSSOConfig();

            LoadADInfos();
            Visible = true;
            Authentication auth = Authentication.getInstance();

            //user management rights
            if (!auth.getSession().IsGERight(Model.Right.ReadWrite, false))
            {
                if (!auth.getSession().IsGERight(Model.Right.ReadOnly, false))
                {
                    m_rightConfigUser = Model.Right.None;
                    userConfiguartionToolStripMenuItem.Enabled = false;
                }
                else
                {
                    m_rightConfigUser = Model.Right.ReadOnly;
                    userConfiguartionToolStripMenuItem.Enabled = true;
                }
            }
            else
            {
                m_rightConfigUser = Model.Right.ReadWrite;
                userConfiguartionToolStripMenuItem.Enabled = true;
            }

            //domain:
            if (!auth.getSession().IsGERight(Model.Right.ReadWrite, true))
            {
                m_rightModifyConfig = Model.Right.ReadOnly;

                addDomainToolStripMenuItem.Enabled = false;
                addAddDomainToolStripMenuItem.Enabled = false;
                editDomainToolStripMenuItem.Enabled = false;
                deleteDomainToolStripMenuItem.Enabled = false;
                adPopupMenu.Enabled = false;

                if (!auth.getSession().IsGERight(Model.Right.ReadOnly, true))
                {
                    m_ADInfoslistView.Items.Clear();
                }
                else
                {
                    refreshList();
                }
            }
            else
            {
                m_rightModifyConfig = Model.Right.ReadWrite;
                addDomainToolStripMenuItem.Enabled = true;
                addAddDomainToolStripMenuItem.Enabled = true;
                editDomainToolStripMenuItem.Enabled = true;
                deleteDomainToolStripMenuItem.Enabled = true;
                adPopupMenu.Enabled = true;
                refreshList();
            }

            // Status bar shows the logged-on user name and both rights, taken from the same
            // session queried above.
            userToolTrip.Text = auth.getSession().getUser().UserName;
            adRighttoolStripStatusLabel.Text = auth.getSession().getUser().ADRight.ToString();
            userRighttoolStripStatusLabel.Text = auth.getSession().getUser().UserRight.ToString();
        }

        //exit
        void OnExit(object sender, EventArgs e)
        {
            // Raises FormClosing, so OnClose runs and logs the user off unless m_bNoIOPermission
            // is set.
            Close();
        }

        //cacheData
        private void OnCacheData(object sender, EventArgs e)
        {
            SSOAgentInfo ssof = new SSOAgentInfo();
            ssof.ShowDialog();
        }

        //UserConfig
        private void OnUserConfiguration(object sender, EventArgs e)
        {
            // The right computed in OnLoad is passed in before the dialog opens, so UserForm can
            // limit itself to it.
            UserForm frm = new UserForm();
            frm.SetConfigUserRight(m_rightConfigUser);
            frm.ShowDialog();
        }

        //AddDomain
        void OnAddDomain(object sender, EventArgs e)
        {
            AddDomain add = new AddDomain();
            // The list is refreshed and saved only when the dialog returns OK. A cancelled add
            // changes nothing on disk and sends nothing to the agent.
            if (DialogResult.OK == add.ShowDialog())
            {
                refreshList();
                saveDomainConfiguration();
            }
        }

        //EditDomain
        void OnEditDomain(object sender, EventArgs e)
        {
            //must be one selected
            if (m_ADInfoslistView.SelectedItems.Count == 0)
            {
                MessageBox.Show(this, Properties.Resources.MSG_SEL_DMAIN_FOR_EDIT, 
                                this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
                      
            // The Tag holds the entry ID set in refreshList. MultiSelect is off, so index 0 is the
            // only selection.
            int nID = Convert.ToInt32(m_ADInfoslistView.SelectedItems[0].Tag);
                               
            Edit_Domain edit = new Edit_Domain();
            edit.SetSelectAdInfoId(nID);

            // Unlike OnAddDomain, any result other than Cancel triggers a refresh and save, so a
            // dialog closed with No or Abort still writes the file and notifies the agent.
            if (DialogResult.Cancel != edit.ShowDialog())
            {
                refreshList();
                saveDomainConfiguration();
            }
        }

        //DeleteDomain
        void OnDeleteDomain(object sender, EventArgs e)
        {
            if (m_ADInfoslistView.SelectedItems.Count == 0)
            {
                MessageBox.Show(this, Properties.Resources.MSG_SEL_DMAIN_FOR_DEL, 
                                this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Confirm to Delete
            if (DialogResult.Yes != MessageBox.Show(this, Properties.Resources.MSG_DEL_CONFIRM, this.Text,
                                         MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                         MessageBoxDefaultButton.Button2))
            {
                return;
            }
            // Matching is done by the trimmed text of the first column, which refreshList fills
            // with DomainName, and not by the ID in Tag. Only the first entry with an equal name
            // is removed.
            string strDomain = m_ADInfoslistView.SelectedItems[0].SubItems[0].Text.Trim();
            for (int j = 0; j < m_listViewAdinfos.Count; j++)
            {
                if (strDomain == m_listViewAdinfos[j].DomainName)
                {
                    m_listViewAdinfos.Remove(m_listViewAdinfos[j]);
                    break;
                }
            }
            // The view item is removed directly instead of calling refreshList. After this the
            // view and m_listViewAdinfos each lack the deleted entry, and the whole list is saved.
            m_ADInfoslistView.Items.Remove(m_ADInfoslistView.SelectedItems[0]);
            saveDomainConfiguration();
        }

        //edit in DoubleClick
        private void adInfoListView_DoubleClick(object sender, EventArgs e)
        {
            Authentication auth = Authentication.getInstance();
            // Double-click editing is allowed only with the domain ReadWrite right, matching the
            // menu items that OnLoad disables.
            if (!auth.getSession().IsGERight(Model.Right.ReadWrite, true))
            {
                return;
            }

            if (m_ADInfoslistView.SelectedIndices.Count > 0)
            {
                OnEditDomain(null, null);
            }

        }

        private void OnClose(object sender, FormClosingEventArgs e)
        {
            // Skips logging off when startup stopped over a missing file. In that path OnLoad may
            // already have returned after a completed logon.
            if (m_bNoIOPermission)
            {
                return;
            }
            Authentication auth = Authentication.getInstance();
            if (auth == null)
            {
                MessageBox.Show(this, Properties.Resources.MSG_CANNOT_LOGOFF, this.Text, 
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Log.log("Can not logoff current user! Reason: Null reference to Authentication");
                return;
            }

            auth.LogOffCurrentUser();
        }

        /// <summary>
        /// Rebuilds every row from m_listViewAdinfos in list order. The sub-items follow the column
        /// order set in InitializeComponent, and the password column always shows the same fixed
        /// mask rather than any stored value.
        /// </summary>
        public void refreshList()
        {
            m_ADInfoslistView.Items.Clear();
            for (int i = 0; i < m_listViewAdinfos.Count; i++)
            {
                ADInfo adInfo = m_listViewAdinfos[i];
                ListViewItem item = new ListViewItem();
                item.Text = adInfo.DomainName;
                item.SubItems.Add(adInfo.NetbiosDomain);
                item.SubItems.Add(adInfo.IP);
                item.SubItems.Add(adInfo.Port);
                item.SubItems.Add(adInfo.SearchingDN);
                item.SubItems.Add("**********");
                item.Tag = adInfo.ID;
                m_ADInfoslistView.Items.Add(item);
            }
        }

        //about
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        /// <summary>
        /// Notifies the agent only after the file is written. If WriteXml fails, it has already
        /// shown its own error, and this message follows before returning without contacting the
        /// agent.
        /// </summary>
        private void saveDomainConfiguration()
        {
            if (!WriteXml()) // save to AdInfos.xml
            {
                MessageBox.Show(this, Properties.Resources.MSG_NOT_NOTIFIED, this.Text, 
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }


            SendLoadConfigCmdToSSOAgent(); // notice the SSOAgent to reload config
        }

        //save AdInfo to ADInfos.xml
        private bool WriteXml()
        {
            // Returns false after showing a message in two cases: when no manager instance is
            // available and when Flush throws. Otherwise it returns true after Flush has received
            // the whole in-memory list.
            ADInfoManager mgr = ADInfoManager.getInstance();
            if (mgr == null)
            {
                MessageBox.Show(this, Properties.Resources.MSG_CANNOT_SAVE, this.Text, 
                                MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Log.log("Failed to write Xml, reference to ADInfoManager  is null.");
                return false;
            }
            try
            {
                mgr.Flush(m_listViewAdinfos);
            }
            catch (Exception e)
            {
                MessageBox.Show(this, Properties.Resources.MSG_FAILED_SAVE_DATA + e.Message, this.Text, 
                                MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Log.log("Failed to write Xml. Reason: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both outputs start as empty strings, so on an exception the caller gets an empty reply,
        /// the exception text in errorstr, and false. Exceptions from NotifySSOAgent never leave
        /// this method.
        /// </summary>
        public bool SendCmdToSSOAgent(string strCommand, out string strRecv, out string errorstr)
        {
            strRecv = "";
            errorstr = "";
            NotifySSOAgent notifyObj = new NotifySSOAgent();
            bool bResult = false;
            try
            {
                bResult = notifyObj.SendCmdToSSOAgent(strCommand, out strRecv);
            }
            catch (Exception e)
            {
                errorstr = e.Message;
                Log.log("Exception occurred when send command to SSO Agent. msg={0}", e.Message);
            }
            return bResult;
        }

        // send command "load config" to SSO Agent
        private bool SendLoadConfigCmdToSSOAgent()
        {
            // Commands are sent as text lines ending in CRLF. The reply in strRecv is not
            // inspected; only the boolean result decides which message is shown.
            string strCommand = "load config" + "\r\n";
            string strRecv = "";

            string strErr;
            bool bResult = SendCmdToSSOAgent(strCommand, out strRecv, out strErr);
            if (bResult)
            {
                // Both branches say the configuration was saved, because this runs only after
                // WriteXml succeeded. They differ only in whether the agent accepted the reload
                // command.
                string strMsg = Properties.Resources.MSG_SUCCEED_SAVE_CONFIG + "\n" + Properties.Resources.MSG_NOTIFY_SUCCESS;
                MessageBox.Show(this, strMsg, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                string strMsg = Properties.Resources.MSG_SUCCEED_SAVE_CONFIG + "\n" + Properties.Resources.MSG_NOTIFY_FAILED;
                MessageBox.Show(this, strMsg, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Log.log("Failed to Notify SSO Agent to reload config file. Detail:{0}", strErr);
            }

            return bResult;
        }

        // send command "load eventlogmonitors" to SSO Agent
        private bool SendLoadELMSCmdToSSOAgent()
        {
            // Same command pattern as the reload above. It is called after the contacts settings
            // dialog returns OK.
            string strCommand = "load eventlogmonitors" + "\r\n";
            string strRecv = "";

            string strErr;
            bool bResult = SendCmdToSSOAgent(strCommand, out strRecv, out strErr);
            if (bResult)
            {
                MessageBox.Show(this, Properties.Resources.MSG_NOTIFY_LOAD_ELMS_SUCCESS, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show(this, Properties.Resources.MSG_NOTIFY_LOAD_ELMS_FAILED, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Log.log("Failed to Notify SSO Agent to load EventLogMonitor settings. Detail:{0}", strErr);
            }

            return bResult;
        }

        public void checkSSOConfig()
        {
            // A default file is written only when none exists, so existing settings are never
            // overwritten. It holds a root SSOConfig element with CacheDataTime 600 and
            // EnableAPIV2 0.
            if (!File.Exists("SSOConfig.xml"))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();

                    XmlNode node = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                    doc.AppendChild(node);

                    XmlNode rootNode = doc.CreateElement("SSOConfig");
                    doc.AppendChild(rootNode);

                    //cache data time
                    XmlNode cacheDataTimeNode = doc.CreateElement("CacheDataTime");
                    cacheDataTimeNode.InnerText = "600";
                    rootNode.AppendChild(cacheDataTimeNode);

                    //enable api v2
                    XmlNode enableApiV2Node = doc.CreateElement("EnableAPIV2");
                    enableApiV2Node.InnerText = "0";
                    rootNode.AppendChild(enableApiV2Node);

                    doc.Save("SSOConfig.xml");

                }
                catch (Exception e)
                {
                    // A failed save is only logged here. The existence check below is what reports
                    // the problem to the user.
                    Log.log("Error creating {0}: {1}", "SSOConfig", e.Message);
                }
            }

            if (!File.Exists("SSOConfig.xml"))
            {
                string strmsg = "Failed to generate configuration files due to no I/O permission. File:AD\n" +
                    ".Solution: Reinstall SSO Agent to a full access folder please.";
                MessageBox.Show(strmsg);
                m_bNoIOPermission = true;
            }
        }

        //load from file to list
        public void LoadADInfos()
        {
            // A missing file leaves the list unchanged without any message. OnLoad creates the
            // file before calling this method.
            if (!File.Exists("AdInfos.xml"))
            {
                return;
            }
            ADInfoManager mgr = ADInfoManager.getInstance();
            try
            {
                mgr.Load();
            }
            catch (Exception e)
            {
                MessageBox.Show(this, Properties.Resources.MSG_LOAD_DATA_FAILED + e.Message, this.Text, 
                                MessageBoxButtons.OK, MessageBoxIcon.Stop);
                // On a load failure the error is shown and nothing is added to the list.
                return;
            }

            //save to internal reference
            for (int i = 0; i < mgr.ADInfosCount; i++)
            {
                m_listViewAdinfos.Add(mgr[i]);
            }
        }

        //create emty file
        void CreateXmlFile(string fileName)
        {
            // Writes only the XML declaration and an empty ADInfos root element. A failed save is
            // logged rather than thrown, and callers detect it with File.Exists.
            XmlDocument doc = new XmlDocument();

            XmlNode node = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(node);

            //     <ADInfos>
            XmlNode rootNode = doc.CreateElement("ADInfos");
            doc.AppendChild(rootNode);

            try
            {
                doc.Save(fileName);
            }
            catch (Exception e)
            {
                Log.log("Exception in MainForm when CreateXmlFile. exp={0}", e.Message);
            }

        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key acts only when the list has focus, a row is selected, and the domain
            // right is ReadWrite. OnDeleteDomain still asks for confirmation.
            if (!m_ADInfoslistView.Focused || m_ADInfoslistView.SelectedItems.Count == 0
                || m_rightModifyConfig != Model.Right.ReadWrite)
            {
                return;
            }
            if (e.KeyCode == Keys.Delete)
            {
                OnDeleteDomain(null, null);
            }
        }

        //Edit click
        private void OnEditClick(object sender, System.EventArgs e)
        {
            // Runs when the Edit menu is clicked and sets edit and delete to match the current
            // selection. Without ReadWrite it returns early, leaving the items as OnLoad disabled
            // them.
            Authentication auth = Authentication.getInstance();
            if (!auth.getSession().IsGERight(Model.Right.ReadWrite, true))
            {
                return;
            }

            if (m_ADInfoslistView.SelectedIndices.Count == 0)
            {
                editDomainToolStripMenuItem.Enabled = false;
                deleteDomainToolStripMenuItem.Enabled = false;
                return;
            }

            editDomainToolStripMenuItem.Enabled = true;
            deleteDomainToolStripMenuItem.Enabled = true;
        }

        //adPopupMenu_Opening
        private void OnPopupMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Same selection check as OnEditClick, applied to the context menu's own items.
            // Without ReadWrite, OnLoad has already disabled the whole popup menu.
            Authentication auth = Authentication.getInstance();
            if (!auth.getSession().IsGERight(Model.Right.ReadWrite, true))
            {
                return;
            }

            if (m_ADInfoslistView.SelectedIndices.Count == 0)
            {
                editDomainToolStripMenuItem1.Enabled = false;
                deleteDomainToolStripMenuItem1.Enabled = false;
                return;
            }

            editDomainToolStripMenuItem1.Enabled = true;
            deleteDomainToolStripMenuItem1.Enabled = true;

        }

        //Client-less Contacts Settings form 
        private void clientlessSettingsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ClientlessSettingsForm clientlessForm = new ClientlessSettingsForm();
            // The agent is told to load the event log monitor settings only when the dialog
            // returns OK.
            if (clientlessForm.ShowDialog() == DialogResult.OK)
            {
                SendLoadELMSCmdToSSOAgent();
            }
        }

        //collect sso diagnotics log files into single zip file
        private void CollectDiagnotiscFile(object sender, System.EventArgs e)
        {
            DiagFileForm frmDiagFile = new DiagFileForm();
            frmDiagFile.ShowDialog();
        }

        //agent status
        private void statusToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            StatusForm frmStatus = new StatusForm();
            frmStatus.ShowDialog();
        }

        private IContainer components = null;

        /// <summary>
        /// components holds designer-created components such as the context menu. It is disposed
        /// only on an explicit Dispose, not during finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout code. Besides building the controls, it wires every handler above: the
        /// menus, list-view double-click and Delete key, popup opening, form Load, Click and
        /// FormClosing.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mainMenu = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.diagnotiscFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addDomainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editDomainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteDomainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cacheDataTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userConfiguartionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clientlessSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ADInfoslistView = new System.Windows.Forms.ListView();
            this.chDomaiName = new System.Windows.Forms.ColumnHeader();
            this.chNetbiosDomain = new System.Windows.Forms.ColumnHeader();
            this.chIP = new System.Windows.Forms.ColumnHeader();
            this.chPort = new System.Windows.Forms.ColumnHeader();
            this.chSearchingDN = new System.Windows.Forms.ColumnHeader();
            this.chSearchingPwd = new System.Windows.Forms.ColumnHeader();
            this.adPopupMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addAddDomainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editDomainToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteDomainToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.mainFrmStatusTrip = new System.Windows.Forms.StatusStrip();
            this.logonUserStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.userToolTrip = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.adRighttoolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.adRighttoolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.userRightToolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.userRighttoolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.mainMenu.SuspendLayout();
            this.adPopupMenu.SuspendLayout();
            this.mainFrmStatusTrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.statusToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.mainMenu.Location = new System.Drawing.Point(0, 0);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new System.Drawing.Size(884, 24);
            this.mainMenu.TabIndex = 0;
            this.mainMenu.Text = "MainMenu";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.diagnotiscFileToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // diagnotiscFileToolStripMenuItem
            // 
            this.diagnotiscFileToolStripMenuItem.Name = "diagnotiscFileToolStripMenuItem";
            this.diagnotiscFileToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.diagnotiscFileToolStripMenuItem.Text = "&Diagnostic Log Files...";
            this.diagnotiscFileToolStripMenuItem.Click += new System.EventHandler(this.CollectDiagnotiscFile);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.exitToolStripMenuItem.Text = "&Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.OnExit);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addDomainToolStripMenuItem,
            this.editDomainToolStripMenuItem,
            this.deleteDomainToolStripMenuItem,
            this.toolStripSeparator1,
            this.cacheDataTimeToolStripMenuItem,
            this.userConfiguartionToolStripMenuItem,
            this.clientlessSettingsToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
            this.toolsToolStripMenuItem.Text = "&Edit";
            this.toolsToolStripMenuItem.Click += new System.EventHandler(this.OnEditClick);
            // 
            // addDomainToolStripMenuItem
            // 
            this.addDomainToolStripMenuItem.Name = "addDomainToolStripMenuItem";
            this.addDomainToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.addDomainToolStripMenuItem.Text = "Add Domain...";
            this.addDomainToolStripMenuItem.Click += new System.EventHandler(this.OnAddDomain);
            // 
            // editDomainToolStripMenuItem
            // 
            this.editDomainToolStripMenuItem.Name = "editDomainToolStripMenuItem";
            this.editDomainToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.editDomainToolStripMenuItem.Text = "Edit Domain...";
            this.editDomainToolStripMenuItem.Click += new System.EventHandler(this.OnEditDomain);
            // 
            // deleteDomainToolStripMenuItem
            // 
            this.deleteDomainToolStripMenuItem.Name = "deleteDomainToolStripMenuItem";
            this.deleteDomainToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.deleteDomainToolStripMenuItem.Text = "Delete Domain...";
            this.deleteDomainToolStripMenuItem.Click += new System.EventHandler(this.OnDeleteDomain);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(231, 6);
            // 
            // cacheDataTimeToolStripMenuItem
            // 
            this.cacheDataTimeToolStripMenuItem.Name = "cacheDataTimeToolStripMenuItem";
            this.cacheDataTimeToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.cacheDataTimeToolStripMenuItem.Text = "SSO Agent Info...";
            this.cacheDataTimeToolStripMenuItem.Click += new System.EventHandler(this.OnCacheData);
            // 
            // userConfiguartionToolStripMenuItem
            // 
            this.userConfiguartionToolStripMenuItem.Name = "userConfiguartionToolStripMenuItem";
            this.userConfiguartionToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.userConfiguartionToolStripMenuItem.Text = "User Management...";
            this.userConfiguartionToolStripMenuItem.Click += new System.EventHandler(this.OnUserConfiguration);
            // 
            // clientlessSettingsToolStripMenuItem
            // 
            this.clientlessSettingsToolStripMenuItem.Name = "clientlessSettingsToolStripMenuItem";
            this.clientlessSettingsToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.clientlessSettingsToolStripMenuItem.Text = "SSO Agent Contacts Settings...";
            this.clientlessSettingsToolStripMenuItem.Click += new System.EventHandler(this.clientlessSettingsToolStripMenuItem_Click);
            // 
            // statusToolStripMenuItem
            // 
            this.statusToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusToolStripMenuItem1});
            this.statusToolStripMenuItem.Name = "statusToolStripMenuItem";
            this.statusToolStripMenuItem.Size = new System.Drawing.Size(82, 20);
            this.statusToolStripMenuItem.Text = "&Information";
            // 
            // statusToolStripMenuItem1
            // 
            this.statusToolStripMenuItem1.Name = "statusToolStripMenuItem1";
            this.statusToolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            this.statusToolStripMenuItem1.Text = "Status";
            this.statusToolStripMenuItem1.Click += new System.EventHandler(this.statusToolStripMenuItem1_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.aboutToolStripMenuItem.Text = "About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // m_ADInfoslistView
            // 
            this.m_ADInfoslistView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.m_ADInfoslistView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chDomaiName,
            this.chNetbiosDomain,
            this.chIP,
            this.chPort,
            this.chSearchingDN,
            this.chSearchingPwd});
            this.m_ADInfoslistView.ContextMenuStrip = this.adPopupMenu;
            this.m_ADInfoslistView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_ADInfoslistView.FullRowSelect = true;
            this.m_ADInfoslistView.GridLines = true;
            this.m_ADInfoslistView.Location = new System.Drawing.Point(0, 24);
            this.m_ADInfoslistView.MultiSelect = false;
            this.m_ADInfoslistView.Name = "m_ADInfoslistView";
            this.m_ADInfoslistView.Size = new System.Drawing.Size(884, 437);
            this.m_ADInfoslistView.TabIndex = 1;
            this.m_ADInfoslistView.UseCompatibleStateImageBehavior = false;
            this.m_ADInfoslistView.View = System.Windows.Forms.View.Details;
            this.m_ADInfoslistView.DoubleClick += new System.EventHandler(this.adInfoListView_DoubleClick);
            this.m_ADInfoslistView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            // 
            // chDomaiName
            // 
            this.chDomaiName.Text = "Domain Name";
            this.chDomaiName.Width = 100;
            // 
            // chNetbiosDomain
            // 
            this.chNetbiosDomain.Text = "NetBIOS Domain Name";
            this.chNetbiosDomain.Width = 130;
            // 
            // chIP
            // 
            this.chIP.Text = "IP Address of Domain Controller";
            this.chIP.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.chIP.Width = 177;
            // 
            // chPort
            // 
            this.chPort.Text = "Port";
            this.chPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.chPort.Width = 48;
            // 
            // chSearchingDN
            // 
            this.chSearchingDN.Text = "DN of Searching User/User Principal Name (UPN)";
            this.chSearchingDN.Width = 249;
            // 
            // chSearchingPwd
            // 
            this.chSearchingPwd.Text = "Password of Searching User";
            this.chSearchingPwd.Width = 173;
            // 
            // adPopupMenu
            // 
            this.adPopupMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addAddDomainToolStripMenuItem,
            this.editDomainToolStripMenuItem1,
            this.deleteDomainToolStripMenuItem1});
            this.adPopupMenu.Name = "adPopupMenu";
            this.adPopupMenu.Size = new System.Drawing.Size(153, 70);
            this.adPopupMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnPopupMenuOpening);
            // 
            // addAddDomainToolStripMenuItem
            // 
            this.addAddDomainToolStripMenuItem.Name = "addAddDomainToolStripMenuItem";
            this.addAddDomainToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.addAddDomainToolStripMenuItem.Text = "Add Domain";
            this.addAddDomainToolStripMenuItem.Click += new System.EventHandler(this.OnAddDomain);
            // 
            // editDomainToolStripMenuItem1
            // 
            this.editDomainToolStripMenuItem1.Name = "editDomainToolStripMenuItem1";
            this.editDomainToolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            this.editDomainToolStripMenuItem1.Text = "Edit Domain";
            this.editDomainToolStripMenuItem1.Click += new System.EventHandler(this.OnEditDomain);
            // 
            // deleteDomainToolStripMenuItem1
            // 
            this.deleteDomainToolStripMenuItem1.Name = "deleteDomainToolStripMenuItem1";
            this.deleteDomainToolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            this.deleteDomainToolStripMenuItem1.Text = "Delete Domain";
            this.deleteDomainToolStripMenuItem1.Click += new System.EventHandler(this.OnDeleteDomain);
            // 
            // mainFrmStatusTrip
            // 
            this.mainFrmStatusTrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.logonUserStatusLabel,
            this.userToolTrip,
            this.toolStripStatusSeparator1,
            this.adRighttoolStripStatusLabel1,
            this.adRighttoolStripStatusLabel,
            this.toolStripStatusSeparator2,
            this.userRightToolStripStatusLabel1,
            this.userRighttoolStripStatusLabel});
            this.mainFrmStatusTrip.Location = new System.Drawing.Point(0, 461);
            this.mainFrmStatusTrip.Name = "mainFrmStatusTrip";
            this.mainFrmStatusTrip.Size = new System.Drawing.Size(884, 23);
            this.mainFrmStatusTrip.TabIndex = 3;
            this.mainFrmStatusTrip.Text = "statusStrip1";
            // 
            // logonUserStatusLabel
            // 
            this.logonUserStatusLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.logonUserStatusLabel.Name = "logonUserStatusLabel";
            this.logonUserStatusLabel.Size = new System.Drawing.Size(71, 18);
            this.logonUserStatusLabel.Text = "User Name:";
            // 
            // userToolTrip
            // 
            this.userToolTrip.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.userToolTrip.Name = "userToolTrip";
            this.userToolTrip.Size = new System.Drawing.Size(118, 18);
            this.userToolTrip.Text = "toolStripStatusLabel1";
            // 
            // toolStripStatusSeparator1
            // 
            this.toolStripStatusSeparator1.Name = "toolStripStatusSeparator1";
            this.toolStripStatusSeparator1.Size = new System.Drawing.Size(6, 23);
            // 
            // adRighttoolStripStatusLabel1
            // 
            this.adRighttoolStripStatusLabel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.adRighttoolStripStatusLabel1.Name = "adRighttoolStripStatusLabel1";
            this.adRighttoolStripStatusLabel1.Size = new System.Drawing.Size(170, 18);
            this.adRighttoolStripStatusLabel1.Text = "Domain Management Rights:";
            // 
            // adRighttoolStripStatusLabel
            // 
            this.adRighttoolStripStatusLabel.Name = "adRighttoolStripStatusLabel";
            this.adRighttoolStripStatusLabel.Size = new System.Drawing.Size(118, 18);
            this.adRighttoolStripStatusLabel.Text = "toolStripStatusLabel1";
            // 
            // toolStripStatusSeparator2
            // 
            this.toolStripStatusSeparator2.Name = "toolStripStatusSeparator2";
            this.toolStripStatusSeparator2.Size = new System.Drawing.Size(6, 23);
            // 
            // userRightToolStripStatusLabel1
            // 
            this.userRightToolStripStatusLabel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.userRightToolStripStatusLabel1.Name = "userRightToolStripStatusLabel1";
            this.userRightToolStripStatusLabel1.Size = new System.Drawing.Size(153, 18);
            this.userRightToolStripStatusLabel1.Text = "User Management Rights:";
            // 
            // userRighttoolStripStatusLabel
            // 
            this.userRighttoolStripStatusLabel.Name = "userRighttoolStripStatusLabel";
            this.userRighttoolStripStatusLabel.Size = new System.Drawing.Size(118, 18);
            this.userRighttoolStripStatusLabel.Text = "toolStripStatusLabel1";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(884, 484);
            this.Controls.Add(this.m_ADInfoslistView);
            this.Controls.Add(this.mainMenu);
            this.Controls.Add(this.mainFrmStatusTrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mainMenu;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SSO Agent Configuration Tools";
            this.Load += new System.EventHandler(this.OnLoad);
            this.Click += new System.EventHandler(this.OnAddDomain);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClose);
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.adPopupMenu.ResumeLayout(false);
            this.mainFrmStatusTrip.ResumeLayout(false);
            this.mainFrmStatusTrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Designer-created controls. The ones whose Enabled state is switched at run time are
        /// userConfiguartionToolStripMenuItem, the add, edit and delete items in both menus, and
        /// adPopupMenu.
        /// </summary>
        private System.Windows.Forms.MenuStrip mainMenu;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cacheDataTimeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem userConfiguartionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ListView m_ADInfoslistView;
        private System.Windows.Forms.ColumnHeader chDomaiName;
        private System.Windows.Forms.ColumnHeader chIP;
        private System.Windows.Forms.ColumnHeader chPort;
        private System.Windows.Forms.ColumnHeader chSearchingDN;
        private System.Windows.Forms.ColumnHeader chSearchingPwd;
        private System.Windows.Forms.ContextMenuStrip adPopupMenu;
        private System.Windows.Forms.ToolStripMenuItem addAddDomainToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editDomainToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem deleteDomainToolStripMenuItem1;
        private System.Windows.Forms.StatusStrip mainFrmStatusTrip;
        private System.Windows.Forms.ToolStripStatusLabel userToolTrip;
        private System.Windows.Forms.ToolStripStatusLabel adRighttoolStripStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel userRighttoolStripStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel logonUserStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel adRighttoolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel userRightToolStripStatusLabel1;
        private System.Windows.Forms.ToolStripSeparator toolStripStatusSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripStatusSeparator2;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem addDomainToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editDomainToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteDomainToolStripMenuItem;
        private System.Windows.Forms.ColumnHeader chNetbiosDomain;
        private System.Windows.Forms.ToolStripMenuItem clientlessSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem diagnotiscFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem statusToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem statusToolStripMenuItem1;
    }
}
