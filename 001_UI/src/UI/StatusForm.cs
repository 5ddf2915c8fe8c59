/*
 * Polls an agent for a text status report and shows it in a fixed-size window of labels and four
 * list views. The constructor starts a background thread running DoWork. Each pass, getStatusInfo
 * sends one command, splits the reply into CRLF lines, empties the four shared lists and refills
 * them through parse methods. Each parse method finds its header line with
 * Utils.Utils.parseStrInArray and reads the lines after it up to the first empty line. BeginInvoke
 * then queues refreshConnection on the UI thread, which copies the lists and fields into the
 * controls. The combo box sets the pause between passes, and closing the form clears the flag that
 * keeps the loop going.
 */
namespace UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using Model;
    using Log = Utils.Log;

    public class StatusForm : Form
    {
        #region Members

        private Label label1; // Debug Log   
        /// <summary>
        /// Shows "On" or "Off" from m_logStatus. It keeps the designer text "Unknown" until a reply
        /// carries a log line.
        /// </summary>
        private Label m_logLabel;
        private ListView m_connectionListView;   
        private ColumnHeader Domain;
        private ColumnHeader IP;
        private ColumnHeader Type;
        private ColumnHeader Status;
        private ColumnHeader Version;
        private ColumnHeader Build;
        private Label label2;
        private Label m_agentVersionLabel;
        private ListView m_authListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private Label label3;
        private Label m_authUserLabel;
        private Label m_processingLabel;
        private Label label5;
        private ListView m_processinglistView;    
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader8;
        private Label lblCacheDataTime;
        private ComboBox refreshRate_ComboBox;
        private ListView m_pendinglistView;
        private ColumnHeader columnHeader6;
        private Label m_pendingLabel;
        /// <summary>
        /// Rebuilt on every poll. ELM and EM entries come from their domain lists, and SSO client
        /// entries come from the client connection list. refreshConnection shows one row per entry
        /// in list order.
        /// </summary>
        private IList<Connection> m_connectionList = new List<Connection>();
        private IList<AuthUser> m_authUserList = new List<AuthUser>();
        /// <summary>
        /// One entry per row under the "Processing IP list" header, with the IP and a type taken
        /// from tags in the row text.
        /// </summary>
        private IList<processingUser> m_processingIPList = new List<processingUser>();
        /// <summary>
        /// Raw row text under the "Pending IP list" header, stored exactly as received.
        /// </summary>
        private IList<string> m_pendingIPList = new List<string>();     


        /// <summary>
        /// -1 until a reply contains a "Log enabled" line, then 1 or 0. getStatusInfo never resets
        /// it, so a later reply without the line keeps the last value.
        /// </summary>
        private int m_logStatus = -1;
        private string m_agentVersion = "";
        private string m_agentBuild = "";
        private string m_authInfo = "";
        /// <summary>
        /// Milliseconds the poll thread sleeps after each pass. The UI thread writes it from the
        /// combo box handler, and DoWork reads it again on every pass.
        /// </summary>
        private int m_refreshTime = 5000;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Header counts shown in the labels. They are not reset between polls, so a missing header
        /// or an unparsable number leaves the previous count on screen.
        /// </summary>
        private int m_processingUserCount = 0;
        private int m_pendingUserCount = 0;
        /// <summary>
        /// Loop flag for DoWork. It is set before the thread starts and cleared when the form
        /// closes.
        /// </summary>
        private bool running = false;
        /// <summary>
        /// One sorter per sortable view. The pending list view gets none and has no column click
        /// handler.
        /// </summary>
        private ListViewColumnSorter lvwColumnSorter;
        private ListViewColumnSorter authUserlvwColumnSorter;
        private ListViewColumnSorter processingUserlvwColumnSorter;

        #endregion
        #region Constructor and Destructor
        /// <summary>
        /// InitializeComponent must run first, because it creates the list views that the sorters
        /// are attached to. The thread is a background thread, so it does not keep the process
        /// alive. It may start before the window handle exists, which DoWork allows for.
        /// </summary>
        public StatusForm()
        {
            InitializeComponent();
            // Create an instance of a ListView column sorter and assign it 
            // to the ListView control.
            this.lvwColumnSorter = new ListViewColumnSorter();
            this.authUserlvwColumnSorter = new ListViewColumnSorter();
            this.processingUserlvwColumnSorter = new ListViewColumnSorter();
            this.m_connectionListView.ListViewItemSorter = this.lvwColumnSorter;
            this.m_authListView.ListViewItemSorter = this.authUserlvwColumnSorter;
            this.m_processinglistView.ListViewItemSorter = this.processingUserlvwColumnSorter;
            Thread pollThread = new Thread(new ThreadStart(DoWork));
            pollThread.IsBackground = true;
            running = true;
            pollThread.Start();          
        }
        #endregion
        #region Private Methods
        private int parseIPVersion(String input, out String ip, out String version, out String build)
        {
            ip = "";
            version ="";            
            build = "";     

            String[] ipAndVersion = input.Split(new string[] { " Version:" }, StringSplitOptions.RemoveEmptyEntries);            
            if (ipAndVersion.Length > 1)
            {
                ip = ipAndVersion[0];
                String[] versionAndBuild = ipAndVersion[1].Split(new string[] { "(build" }, StringSplitOptions.RemoveEmptyEntries);
                version = versionAndBuild[0].Replace(',', '.');
                version = version.Replace(" ", "");
                // With no "(build" part, the build stays empty and the version is the whole tail.
                build = versionAndBuild.Length > 1 ? versionAndBuild[1].Split(new string[] { ")" }, StringSplitOptions.RemoveEmptyEntries)[0] : "";
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Reads the version and build from the reply's first line. For "Agent Version 12.2 Build
        /// 55660.1", splitting at "Version " gives "Agent " and "12.2 Build 55660.1". The version
        /// becomes "12.2" and the build "55660", the text before the first dot. Because empty
        /// pieces are dropped, a line that starts with "Version " yields a single piece and returns
        /// -1.
        /// </summary>
        private int parseSSOagentVersion(String input, out String version, out String build)
        {      
            version = "";
            build = "";           

            String[] versionParts = input.Split(new string[] { "Version " }, StringSplitOptions.RemoveEmptyEntries);
            if (versionParts.Length > 1)
            {                
                String[] versionAndBuild = versionParts[1].Split(new string[] { " Build " }, StringSplitOptions.RemoveEmptyEntries);
                version = versionAndBuild[0];
                build = versionAndBuild.Length > 1 ? versionAndBuild[1].Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries)[0] : "";
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Parses an authentication line of the form "IP - user, domain, TYPE Last Auth: time". The
        /// IP is the trimmed text before the first " - ". The user and domain are the first two
        /// comma fields, trimmed, with any quotes kept. The type tag and time both come from the
        /// third field. Returns -1 when there is no " - " or when the third field lacks "Last
        /// Auth:". Callers treat that as the end of the list. A third field with no known tag
        /// leaves the type as NONE.
        /// </summary>
        private int parseDomain(String input, out String IP, out String domain,
            out String username, out String authTime, out AuthType authType)
        {
            IP = "";
            domain = "";
            username = "";
            authTime = "";
            authType = AuthType.NONE;

            String[] ipAndDetails = input.Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);
            if (ipAndDetails.Length > 1)
            {
                IP = ipAndDetails[0].Trim();
                // Only the first three comma fields are read. Any further commas in the line split
                // the time and are dropped.
                String[] detailFields = ipAndDetails[1].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                // A line without three comma fields and a last-auth marker is not an auth line.
                if (detailFields.Length < 3 || !detailFields[2].Contains("Last Auth:"))
                {
                    return -1;
                }
                username = detailFields[0].Trim();
                domain = detailFields[1].Trim();
                if (detailFields[2].Contains("SSOClient"))
                {
                    authType = AuthType.SSOClientAuth;
                }
                else if (detailFields[2].Contains("ELM"))
                {
                    authType = AuthType.ELMAuth;
                }
                else if (detailFields[2].Contains("EM"))
                {
                    authType = AuthType.EMAuth;
                }
                else if(detailFields[2].Contains("AD"))
                {
                    authType = AuthType.AdAuth;
                }
                // The time is the trimmed text after "Last Auth:". For " SSOClient Last Auth:
                // 12:00" that gives "12:00".
                authTime = detailFields[2].Split(new string[] { "Last Auth:" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// The poll loop for the background thread. It checks running only at the top of each pass,
        /// so closing the form can take up to one full interval to end the loop. BeginInvoke
        /// returns at once, so the thread does not wait for the UI to redraw before sleeping.
        /// </summary>
        public void DoWork()
        {           
            while (running)
            {
                this.getStatusInfo();
                // Each poll is followed by one refresh interval. Until the window handle exists,
                // no refresh is queued.
                if (this.IsHandleCreated)
                {
                    this.BeginInvoke(new MethodInvoker(this.refreshConnection));
                    Thread.Sleep(m_refreshTime);                   
                }
                else
                {
                    Log.log("The handle is null.");                   
                    Thread.Sleep(m_refreshTime);
                }              
            }
        }
        /// <summary>
        /// Adds one connected SSOClient entry for each line under the client header that
        /// parseIPVersion splits into an IP. Lines without one are skipped. If at least one client
        /// was added, it walks the authentication block and copies the domain from each SSOClient
        /// auth line onto every client entry with the same IP. A client without a matching auth
        /// line keeps the Domain that Connection starts with.
        /// </summary>
        private int parseClientConnectionResult(String[] recvArray, String connectionsHeader, String authUsersHeader)
        {
            //first parse SSO client connection
            int index = Utils.Utils.parseStrInArray(recvArray, connectionsHeader);
            if (index < 0)
            {
                Log.log("Cannot find {0}.", connectionsHeader);
                return -1;
            }
            // Steps past the header line itself.
            index = index + 1;
            int clientNumber = 0;
            // The list ends at an empty line or at the end of the reply.
            for (; index < recvArray.Length && recvArray[index].Length > 0; index++)
            {
                String ip = "";
                String version = "";
                String build = "";
                parseIPVersion(recvArray[index], out ip, out version, out build);
                if (ip.Length > 0)
                {
                    Connection conn = new Connection();
                    conn.ConnectionStatus = true;
                    conn.ConnectionType = ConnectionType.SSOClientConnection;
                    conn.Version = version;
                    conn.IP = ip;
                    conn.Build = build;
                    m_connectionList.Add(conn);
                    clientNumber ++;
                }
            }
            // With no clients, the auth block is not needed and its absence is not reported. This
            // counts as success.
            if(clientNumber == 0)
            {
                return 0;
            }    
         
            // parse SSO client authentication item
            index = Utils.Utils.parseStrInArray(recvArray, authUsersHeader);
            if (index < 0)
            {
                Log.log("Cannot find {0}.", authUsersHeader);
                return -1;
            }
            index = index + 1;
            for (; index < recvArray.Length && recvArray[index].Length > 0; index++)
            {
                String ip = "";
                String domain = "";
                String username = "";
                String authTime = "";
                AuthType authType = AuthType.NONE;
                if (parseDomain(recvArray[index], out ip, out domain,
                    out username, out authTime, out authType) != 0)
                {
                    // The first line parseDomain rejects ends the scan, even if valid lines
                    // follow.
                    break;
                }
                if (authType == AuthType.SSOClientAuth)
                {
                    for (int m = 0; m < m_connectionList.Count; m++)
                    {
                        if (m_connectionList[m].ConnectionType == ConnectionType.SSOClientConnection
                            && m_connectionList[m].IP.Equals(ip))
                        {
                            m_connectionList[m].Domain = domain;
                        }
                    }
                }
            }
            return 0;
        }
        private int parseConnectionResult(String[] recvArray, ConnectionType connectionType, String domainsHeader, String connectionsHeader)
        {
            //first find the domains
            int index = Utils.Utils.parseStrInArray(recvArray, domainsHeader);
            if (index < 0)
            {
                Log.log("Cannot find {0}.", domainsHeader);
                return -1;
            }
            index = index + 1;
            for (; index < recvArray.Length && recvArray[index].Length > 0; index++)
            {
                String[] domainAndIP = recvArray[index].Split(new string[] { ": IP=" }, StringSplitOptions.RemoveEmptyEntries);
                if (domainAndIP.Length == 2)
                {

                    Connection conn = new Connection();
                    conn.ConnectionStatus = false;
                    conn.ConnectionType = connectionType;
                    conn.Domain = domainAndIP[0];
                    conn.IP = domainAndIP[1].Split(new string[] { "(" }, StringSplitOptions.None)[0];
                    m_connectionList.Add(conn);
                }
            }
            //second parameter
            index = Utils.Utils.parseStrInArray(recvArray, connectionsHeader);
            // If the domains header is missing, the method returns before this point. The entries
            // from the first pass then all stay disconnected when this header is missing.
            if (index < 0)
            {
                Log.log("Cannot find {0}.", connectionsHeader);
                return -1;
            }
            index = index + 1;
            for (; index < recvArray.Length && recvArray[index].Length > 0; index++)
            {
                for (int i = 0; i < m_connectionList.Count; i++)
                {
                    if (m_connectionList[i].ConnectionType == connectionType)
                    {
                        String ip = "";
                        String version = "";
                        String build = "";
                        parseIPVersion(recvArray[index], out ip, out version, out build);
                        // Uses an ordinal, case-sensitive match. The IP text must be identical to
                        // the domain line's IP.
                        if (string.Equals(m_connectionList[i].IP, ip))
                        {
                            m_connectionList[i].ConnectionStatus = true;
                            m_connectionList[i].Version = version;
                            m_connectionList[i].Build = build;
                        }
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Stores the prefix "Authentication Info: " plus the trimmed line that follows the header.
        /// The out value is assigned before the search, so a missing header still replaces the
        /// previous m_authInfo with the bare prefix. A header on the last line gives the prefix
        /// alone.
        /// </summary>
        private int parseAuthInfoResult(String[] recvArray, String search, out String authInfo)
        {
            authInfo = "Authentication Info: ";
            int index = Utils.Utils.parseStrInArray(recvArray, search);
            if (index < 0)
            {
                Log.log("Cannot find {0}.", search);
                return -1;
            }
            index = index + 1;
            if (index < recvArray.Length)
            {
                authInfo = authInfo + recvArray[index].Trim();
            }
            return 0;
        }
        /// <summary>
        /// Reads the same "[Success]:" block that parseClientConnectionResult uses. Every line that
        /// parseDomain accepts becomes one AuthUser, with double quotes removed from the username,
        /// so "\"user1\"" becomes "user1". The first rejected line ends the list.
        /// </summary>
        private int parseAuthUsersResult(String[] recvArray, String search)
        {
            int index = Utils.Utils.parseStrInArray(recvArray, search);
            if (index < 0)
            {
                Log.log("Cannot find {0}.", search);
                return -1;
            }
            index = index + 1;
            for (; index < recvArray.Length && recvArray[index].Length > 0; index++)
            {
                String ip = "";
                String domain = "";
                String username = "";
                String authTime = "";
                AuthType authType = AuthType.NONE;
                if (parseDomain(recvArray[index], out ip, out domain,
                    out username, out authTime, out authType) != 0)
                {
                    break;
                }
                AuthUser authUser = new AuthUser();
                authUser.AuthType = authType;
                authUser.Domain = domain;
                authUser.IP = ip;
                authUser.Username = username.Replace("\"", "");
                authUser.AuthTime = authTime;
                m_authUserList.Add(authUser);
            }
            return 0;
        }
        /// <summary>
        /// Examines only the header line itself. For "Log enabled: Yes", "Yes" is found after
        /// position 0, so the status becomes 1. Any other text on that line gives 0. A "Yes" at
        /// position 0 would also give 0.
        /// </summary>
        private int parseLogStatus(String[] recvArray, String search)
        {
            int index = Utils.Utils.parseStrInArray(recvArray, search);
            if (index < 0)
            {
                Log.log("Cannot find {0}.", search);
                return -1;
            }
            if (recvArray[index].IndexOf("Yes") > 0)
            {
                m_logStatus = 1;
            }
            else
            {
                m_logStatus = 0;
            }
            return 0;
        }
        /// <summary>
        /// Takes the count from the header. For "Processing IP list: 3", splitting at ": " gives
        /// "3" and the count becomes 3. A non-numeric count is logged and the old value stays. The
        /// rows that follow are split at " - " into the IP and a type text. The first row without "
        /// - " ends the list, like an empty line does. The count and the rows are read
        /// independently, and the label shows the header count.
        /// </summary>
        private int parseProcessingUser(String[] recvArray, String search)
        {
            int index = Utils.Utils.parseStrInArray(recvArray, search);
            if (index < 0)
            {
                Log.log("Cannot find {0}.", search);
                return -1;
            }
            String[] headerParts = recvArray[index].Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries);
            if (headerParts.Length > 1)
            {
                try
                {
                    m_processingUserCount = int.Parse(headerParts[1]);
                }
                catch (FormatException exp)
                {
                    Log.log(exp.Message);
                }
            }
            index = index + 1;
            for (; index < recvArray.Length && recvArray[index].Length > 0; index++)
            {
                String[] ipAndType = recvArray[index].Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);
                if (ipAndType.Length > 1)
                {                   
                    processingUser user = new processingUser();
                    user.IP = ipAndType[0];
                    // A tag counts anywhere in the text following the dash. The check order here
                    // differs from parseDomain.
                    if (ipAndType[1].IndexOf("ELM") >= 0)
                    {
                        user.AuthType = AuthType.ELMAuth;
                    }
                    else if (ipAndType[1].IndexOf("EM") >= 0)
                    {
                        user.AuthType = AuthType.EMAuth;
                    }
                    else if (ipAndType[1].IndexOf("SSOClient") >= 0)
                    {
                        user.AuthType = AuthType.SSOClientAuth;
                    }
                    else if(ipAndType[1].IndexOf("AD") >= 0)
                    {
                        user.AuthType = AuthType.AdAuth;
                    }
                    // A row whose text has none of the four tags is still added, with AuthType
                    // left as processingUser sets it.
                    m_processingIPList.Add(user);
                }
                else
                {
                    break;
                }
            }
            return 0;
        }
        /// <summary>
        /// Reads the count from the header the same way as parseProcessingUser. It then stores
        /// every following non-empty line whole, with no splitting or trimming.
        /// </summary>
        private int parsePendingUser(String[] recvArray, String search)
        {
            int index = Utils.Utils.parseStrInArray(recvArray, search);
            if (index < 0)
            {
                Log.log("Cannot find {0}.", search);
                return -1;
            }
            String[] headerParts = recvArray[index].Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries);
            if (headerParts.Length > 1)
            {
                try
                {
                    m_pendingUserCount = int.Parse(headerParts[1]);
                }
                catch (FormatException exp)
                {
                    Log.log(exp.Message);
                }
            }
            index = index + 1;
            for (; index < recvArray.Length && recvArray[index].Length > 0; index++)
            {               
                m_pendingIPList.Add(recvArray[index]);
            }
            return 0;
        }
       
        /// <summary>
        /// Runs on the UI thread through BeginInvoke. It rewrites the labels and rebuilds every
        /// view from scratch using the lists from the latest poll. The cells are added in the same
        /// order as the column headers declared in InitializeComponent. The connection view uses
        /// Domain, IP, Type, Status, Version, Build. The auth view uses Domain, IP, Type, User
        /// Name, Authentication Time.
        /// </summary>
        private void refreshConnection()
        {
            // At -1 neither branch runs, so the label keeps its current text.
            if (m_logStatus == 1)
            {
                m_logLabel.Text = "On";
            }
            else if (m_logStatus == 0)
            {
                m_logLabel.Text = "Off";
            }           
            // For version "12.2" and build "55660" this shows "12.2 B55660". Before any parse
            // succeeds it shows " B".
            m_agentVersionLabel.Text = m_agentVersion + " B" + m_agentBuild;
            m_authUserLabel.Text = m_authInfo;
            m_processingLabel.Text = "Processing IP list: " + m_processingUserCount.ToString();
            m_pendingLabel.Text = "Pending IP list: " + m_pendingUserCount.ToString();   
            m_connectionListView.Items.Clear();
            //show connection info
            if (m_connectionList.Count > 0)
            {
                for (int i = 0; i < m_connectionList.Count; i++)
                {                   
                    ListViewItem item = new ListViewItem(m_connectionList[i].Domain);
                    item.SubItems.Add(m_connectionList[i].IP);
                    if (m_connectionList[i].ConnectionType == ConnectionType.ELMConnection)
                    {
                        item.SubItems.Add("ELM");
                    }
                    else if(m_connectionList[i].ConnectionType == ConnectionType.EMConnection)
                    {
                        item.SubItems.Add("EM");
                    }
                    else if(m_connectionList[i].ConnectionType == ConnectionType.SSOClientConnection)
                    {
                        item.SubItems.Add("SSOClient");
                    }
                    if (m_connectionList[i].ConnectionStatus)
                    {                        
                        item.SubItems.Add("connected");
                    }
                    else
                    {                        
                        item.SubItems.Add("disconnected");
                    }  
                    if(m_connectionList[i].Version != null && 
                        m_connectionList[i].Version.Length > 0)
                    {
                        item.SubItems.Add(m_connectionList[i].Version);
                    }
                    else
                    {
                        // A single space keeps the later cells in their own columns when the
                        // version is empty.
                        item.SubItems.Add(" ");
                    }
                    if(m_connectionList[i].Build != null &&
                        m_connectionList[i].Build.Length > 0)
                    {
                        item.SubItems.Add(m_connectionList[i].Build);
                    }
                    else
                    {
                        item.SubItems.Add(" ");
                    }                   
                    m_connectionListView.Items.Add(item);
                }
            }
            //show auth user info
            m_authListView.Items.Clear();
            if (m_authUserList.Count > 0)
            {                                
                for (int i = 0; i < m_authUserList.Count; i++)
                {
                    ListViewItem item = new ListViewItem(m_authUserList[i].Domain);
                    item.SubItems.Add(m_authUserList[i].IP);
                    if (m_authUserList[i].AuthType == AuthType.ELMAuth)
                    {
                        item.SubItems.Add("ELM");
                    }
                    else if (m_authUserList[i].AuthType == AuthType.EMAuth)
                    {
                        item.SubItems.Add("EM");
                    }
                    else if (m_authUserList[i].AuthType == AuthType.SSOClientAuth)
                    {
                        item.SubItems.Add("SSOClient");
                    }
                    else if (m_authUserList[i].AuthType == AuthType.AdAuth)
                    {
                        item.SubItems.Add("AD");
                    }
                    item.SubItems.Add(m_authUserList[i].Username);
                    item.SubItems.Add(m_authUserList[i].AuthTime);                  
                    m_authListView.Items.Add(item);
                }             
            } 
            //show processing ipaddresses info
            this.m_processinglistView.Items.Clear();
            if (m_processingIPList.Count > 0)
            {               
                for (int i = 0; i < m_processingIPList.Count; i++)
                {
                    ListViewItem item = new ListViewItem(m_processingIPList[i].IP);
                    if (m_processingIPList[i].AuthType == AuthType.ELMAuth)
                    {
                        item.SubItems.Add("ELM");
                    }
                    else if (m_processingIPList[i].AuthType == AuthType.EMAuth)
                    {
                        item.SubItems.Add("EM");
                    }
                    else if (m_processingIPList[i].AuthType == AuthType.SSOClientAuth)
                    {
                        item.SubItems.Add("SSOClient");
                    }
                    else if (m_processingIPList[i].AuthType == AuthType.AdAuth)
                    {
                        item.SubItems.Add("AD");
                    }
                    this.m_processinglistView.Items.Add(item);
                }
            }
            //show pending ipaddresses info
            this.m_pendinglistView.Items.Clear();           
            if (m_pendingIPList.Count > 0)
            {               
                for (int i = 0; i < m_pendingIPList.Count; i++)
                {
                    this.m_pendinglistView.Items.Add(new ListViewItem(m_pendingIPList[i]));
                }
            }
        }
        /// <summary>
        /// Opens a new NotifySSOAgent for each command. Any exception is caught, logged and
        /// returned as errorstr, and the result is then false. Otherwise it returns whatever the
        /// client's SendCmdToSSOAgent returned.
        /// </summary>
        public bool SendCmdToSSOAgent(string strCommand, out string strRecv, out string errorstr)
        {
            strRecv = "";
            errorstr = "";
            NotifySSOAgent client = new NotifySSOAgent();
            bool bret = false;
            try
            {
                bret = client.SendCmdToSSOAgent(strCommand, out strRecv);           
            }
            catch (Exception exp)
            {
                errorstr = exp.Message;
                Utils.Log.log("Exception occurred when send command to SSO Agent. msg={0}", exp.Message);
            }
            return bret;
        }
        /// <summary>
        /// Polls only while MainForm.getMainForm() returns a form. The send result is not checked.
        /// Splitting with None keeps empty lines, which the parsers use as list terminators. Even
        /// an empty reply yields one element, so the lists are still cleared, each parser logs its
        /// missing header, and the views come up empty.
        /// </summary>
        private void getStatusInfo()
        {
            MainForm form = MainForm.getMainForm();
            String strSend = "get status info\r\n";
            String errorstr = "";
            String recvstr = "";
            if (form != null)
            {
                SendCmdToSSOAgent(strSend, out recvstr, out errorstr);
                String[] recvArray = recvstr.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                if (recvArray.Length > 0)
                {
                    m_connectionList.Clear();
                    m_authUserList.Clear();
                    this.m_processingIPList.Clear();
                    this.m_pendingIPList.Clear();
                    parseLogStatus(recvArray, "Log enabled");
                    // Version and build are taken from the reply's first line, whatever it
                    // contains. A failed parse leaves both empty.
                    parseSSOagentVersion(recvArray[0], out m_agentVersion, out m_agentBuild);
                    // The ELM and EM calls run before the client call, so their rows come first in
                    // the connection view.
                    parseConnectionResult(recvArray, ConnectionType.ELMConnection, "Event Log Monitor domains count", "Event Log Monitor connections list");
                    parseConnectionResult(recvArray, ConnectionType.EMConnection, "Exchange Monitor domains count", "Exchange Monitor connections list");
                    parseClientConnectionResult(recvArray, "SSO Client connections list", "[Success]:");
                    parseAuthInfoResult(recvArray, "Authentication Info:", out m_authInfo);
                    // Reads the same auth block as the client call. There, SSOClient lines only
                    // feed client domains, while here every accepted line becomes a row.
                    parseAuthUsersResult(recvArray, "[Success]:");
                    parseProcessingUser(recvArray, "Processing IP list");
                    parsePendingUser(recvArray, "Pending IP list");
                }
            }
        }

        /// <summary>
        /// Only stops the loop. DoWork notices after its current sleep ends.
        /// </summary>
        private void StatusForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            running = false;
        }

        /// <summary>
        /// This event handler is used for connection status view sorting
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void ColumnClick(object o, ColumnClickEventArgs e)
        {
            // Check if the column clicked was a new column
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }
            // Sort applies lvwColumnSorter, which the constructor set as this view's
            // ListViewItemSorter, using the column and order chosen above.
            this.m_connectionListView.Sort();
        }
        /// <summary>
        /// This event handler is used for authenticated user status view sorting
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void AuthUsersColumnClick(object o, ColumnClickEventArgs e)
        {
            // Check if the column clicked was a new column
            if (e.Column == authUserlvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column
                if (authUserlvwColumnSorter.Order == SortOrder.Ascending)
                {
                    authUserlvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    authUserlvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                authUserlvwColumnSorter.SortColumn = e.Column;
                authUserlvwColumnSorter.Order = SortOrder.Ascending;
            }
            // Same toggle logic as ColumnClick, with the authentication view's own sorter so each
            // view keeps its own column and direction.
            this.m_authListView.Sort();
        }
        /// <summary>
        /// This event handler is used for processing ip status view sorting
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void processingUsersColumnClick(object o, ColumnClickEventArgs e)
        {
            // Check if the column clicked was a new column
            if (e.Column == processingUserlvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column
                if (processingUserlvwColumnSorter.Order == SortOrder.Ascending)
                {
                    processingUserlvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    processingUserlvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                processingUserlvwColumnSorter.SortColumn = e.Column;
                processingUserlvwColumnSorter.Order = SortOrder.Ascending;
            }
            // Same toggle logic, using the processing view's sorter.
            this.m_processinglistView.Sort();
        }
        #endregion
        #region Component Designer Generated Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Setting index 0 also raises SelectedIndexChanged, which sets the same 5000 ms. The next
        /// line repeats that value directly.
        /// </summary>
        private void StatusForm_Load(object sender, EventArgs e)
        {
            // Default refresh time is 5 seconds
            this.refreshRate_ComboBox.SelectedIndex = 0;
            m_refreshTime = 5000;
        }

        /// <summary>
        /// Maps the combo index to milliseconds in the order of the Items list built in
        /// InitializeComponent. For example, index 2 gives 30 × 1000 = 30000. Any index outside 0
        /// to 5, including -1, falls back to 5000. Reordering the items requires changing these
        /// cases as well.
        /// </summary>
        private void refreshRate_ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int millisecondsPerSecond = 1000;
            switch (this.refreshRate_ComboBox.SelectedIndex)
            {
                case 0:
                    m_refreshTime = 5 * millisecondsPerSecond;
                    break;
                case 1:
                    m_refreshTime = 10 * millisecondsPerSecond;
                    break;
                case 2:
                    m_refreshTime = 30 * millisecondsPerSecond;
                    break;
                case 3:
                    m_refreshTime = 60 * millisecondsPerSecond;
                    break;
                case 4:
                    m_refreshTime = 120 * millisecondsPerSecond;
                    break;
                case 5:
                    m_refreshTime = 300 * millisecondsPerSecond;
                    break;
                default:
                    m_refreshTime = 5 * millisecondsPerSecond;
                    break;
            }
        }
        /// <summary>
        /// Builds and lays out the controls. It also wires the column click handlers for three of
        /// the views, the refresh combo box, and the Load and FormClosing events. The column order
        /// set here fixes which cell refreshConnection must add in each position.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.m_logLabel = new System.Windows.Forms.Label();
            this.m_connectionListView = new System.Windows.Forms.ListView();
            this.Domain = new System.Windows.Forms.ColumnHeader();
            this.IP = new System.Windows.Forms.ColumnHeader();
            this.Type = new System.Windows.Forms.ColumnHeader();
            this.Status = new System.Windows.Forms.ColumnHeader();
            this.Version = new System.Windows.Forms.ColumnHeader();
            this.Build = new System.Windows.Forms.ColumnHeader();
            this.label2 = new System.Windows.Forms.Label();
            this.m_agentVersionLabel = new System.Windows.Forms.Label();
            this.m_authListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.label3 = new System.Windows.Forms.Label();
            this.m_authUserLabel = new System.Windows.Forms.Label();
            this.m_processingLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.m_processinglistView = new System.Windows.Forms.ListView();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.lblCacheDataTime = new System.Windows.Forms.Label();
            this.refreshRate_ComboBox = new System.Windows.Forms.ComboBox();
            this.m_pendinglistView = new System.Windows.Forms.ListView();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.m_pendingLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(44, 12);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Debug Log :";
            // 
            // m_logLabel
            // 
            this.m_logLabel.AutoSize = true;
            this.m_logLabel.Location = new System.Drawing.Point(224, 12);
            this.m_logLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.m_logLabel.Name = "m_logLabel";
            this.m_logLabel.Size = new System.Drawing.Size(76, 20);
            this.m_logLabel.TabIndex = 1;
            this.m_logLabel.Text = "Unknown";
            // 
            // m_connectionListView
            // 
            this.m_connectionListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Domain,
            this.IP,
            this.Type,
            this.Status,
            this.Version,
            this.Build});
            this.m_connectionListView.GridLines = true;
            this.m_connectionListView.Location = new System.Drawing.Point(48, 135);
            this.m_connectionListView.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_connectionListView.Name = "m_connectionListView";
            this.m_connectionListView.Size = new System.Drawing.Size(1068, 252);
            this.m_connectionListView.TabIndex = 2;
            this.m_connectionListView.UseCompatibleStateImageBehavior = false;
            this.m_connectionListView.View = System.Windows.Forms.View.Details;
            this.m_connectionListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ColumnClick);
            // 
            // Domain
            // 
            this.Domain.Text = "Domain Name";
            this.Domain.Width = 147;
            // 
            // IP
            // 
            this.IP.Text = "IP Address";
            this.IP.Width = 142;
            // 
            // Type
            // 
            this.Type.Text = "Type";
            this.Type.Width = 67;
            // 
            // Status
            // 
            this.Status.Text = "Status";
            this.Status.Width = 100;
            // 
            // Version
            // 
            this.Version.Text = "Version";
            this.Version.Width = 134;
            // 
            // Build
            // 
            this.Build.Text = "Build";
            this.Build.Width = 116;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(44, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(142, 20);
            this.label2.TabIndex = 3;
            this.label2.Text = "SSOagent version:";
            // 
            // m_agentVersionLabel
            // 
            this.m_agentVersionLabel.AutoSize = true;
            this.m_agentVersionLabel.Location = new System.Drawing.Point(226, 52);
            this.m_agentVersionLabel.Name = "m_agentVersionLabel";
            this.m_agentVersionLabel.Size = new System.Drawing.Size(100, 20);
            this.m_agentVersionLabel.TabIndex = 4;
            this.m_agentVersionLabel.Text = "12.2 B55660";
            // 
            // m_authListView
            // 
            this.m_authListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
            this.m_authListView.GridLines = true;
            this.m_authListView.Location = new System.Drawing.Point(48, 445);
            this.m_authListView.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_authListView.Name = "m_authListView";
            this.m_authListView.Size = new System.Drawing.Size(1068, 252);
            this.m_authListView.TabIndex = 8;
            this.m_authListView.UseCompatibleStateImageBehavior = false;
            this.m_authListView.View = System.Windows.Forms.View.Details;
            this.m_authListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.AuthUsersColumnClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Domain Name";
            this.columnHeader1.Width = 147;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "IP Address";
            this.columnHeader2.Width = 142;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Type";
            this.columnHeader3.Width = 66;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "User Name";
            this.columnHeader4.Width = 140;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Authentication Time";
            this.columnHeader5.Width = 197;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(44, 102);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(236, 20);
            this.label3.TabIndex = 9;
            this.label3.Text = "ELM, EM and SSO client status:";
            // 
            // m_authUserLabel
            // 
            this.m_authUserLabel.AutoSize = true;
            this.m_authUserLabel.Location = new System.Drawing.Point(44, 409);
            this.m_authUserLabel.Name = "m_authUserLabel";
            this.m_authUserLabel.Size = new System.Drawing.Size(158, 20);
            this.m_authUserLabel.TabIndex = 10;
            this.m_authUserLabel.Text = "Authentication Users";
            // 
            // m_processingLabel
            // 
            this.m_processingLabel.AutoSize = true;
            this.m_processingLabel.Location = new System.Drawing.Point(44, 729);
            this.m_processingLabel.Name = "m_processingLabel";
            this.m_processingLabel.Size = new System.Drawing.Size(110, 20);
            this.m_processingLabel.TabIndex = 12;
            this.m_processingLabel.Text = "Processing IP ";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(44, 943);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(21, 20);
            this.label5.TabIndex = 13;
            this.label5.Text = "   ";
            // 
            // m_processinglistView
            // 
            this.m_processinglistView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader7,
            this.columnHeader8});
            this.m_processinglistView.GridLines = true;
            this.m_processinglistView.Location = new System.Drawing.Point(48, 763);
            this.m_processinglistView.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_processinglistView.Name = "m_processinglistView";
            this.m_processinglistView.Size = new System.Drawing.Size(386, 199);
            this.m_processinglistView.TabIndex = 14;
            this.m_processinglistView.UseCompatibleStateImageBehavior = false;
            this.m_processinglistView.View = System.Windows.Forms.View.Details;
            this.m_processinglistView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.processingUsersColumnClick);
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "IP Address";
            this.columnHeader7.Width = 142;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "Type";
            this.columnHeader8.Width = 206;
            // 
            // lblCacheDataTime
            // 
            this.lblCacheDataTime.AutoSize = true;
            this.lblCacheDataTime.Location = new System.Drawing.Point(606, 12);
            this.lblCacheDataTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblCacheDataTime.Name = "lblCacheDataTime";
            this.lblCacheDataTime.Size = new System.Drawing.Size(126, 20);
            this.lblCacheDataTime.TabIndex = 16;
            this.lblCacheDataTime.Text = "Refresh Interval:";
            // 
            // refreshRate_ComboBox
            // 
            this.refreshRate_ComboBox.FormattingEnabled = true;
            this.refreshRate_ComboBox.Items.AddRange(new object[] {
            "5 seconds",
            "10 seconds",
            "30 seconds",
            "60 seconds",
            "2 minutes",
            "5 minutes"});
            this.refreshRate_ComboBox.Location = new System.Drawing.Point(742, 8);
            this.refreshRate_ComboBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.refreshRate_ComboBox.Name = "refreshRate_ComboBox";
            this.refreshRate_ComboBox.Size = new System.Drawing.Size(124, 28);
            this.refreshRate_ComboBox.TabIndex = 17;
            this.refreshRate_ComboBox.SelectedIndexChanged += new System.EventHandler(this.refreshRate_ComboBox_SelectedIndexChanged);
            // 
            // m_pendinglistView
            // 
            this.m_pendinglistView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader6});
            this.m_pendinglistView.GridLines = true;
            this.m_pendinglistView.Location = new System.Drawing.Point(895, 763);
            this.m_pendinglistView.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_pendinglistView.Name = "m_pendinglistView";
            this.m_pendinglistView.Size = new System.Drawing.Size(219, 199);
            this.m_pendinglistView.TabIndex = 19;
            this.m_pendinglistView.UseCompatibleStateImageBehavior = false;
            this.m_pendinglistView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "IP Address";
            this.columnHeader6.Width = 142;
            // 
            // m_pendingLabel
            // 
            this.m_pendingLabel.AutoSize = true;
            this.m_pendingLabel.Location = new System.Drawing.Point(891, 729);
            this.m_pendingLabel.Name = "m_pendingLabel";
            this.m_pendingLabel.Size = new System.Drawing.Size(90, 20);
            this.m_pendingLabel.TabIndex = 18;
            this.m_pendingLabel.Text = "Pending IP ";
            // 
            // StatusForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1173, 848);
            this.Controls.Add(this.m_pendinglistView);
            this.Controls.Add(this.m_pendingLabel);
            this.Controls.Add(this.refreshRate_ComboBox);
            this.Controls.Add(this.lblCacheDataTime);
            this.Controls.Add(this.m_processinglistView);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.m_processingLabel);
            this.Controls.Add(this.m_authUserLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_authListView);
            this.Controls.Add(this.m_agentVersionLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_connectionListView);
            this.Controls.Add(this.m_logLabel);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StatusForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Status";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StatusForm_FormClosing);
            this.Load += new System.EventHandler(this.StatusForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
