using System;
using System.Configuration;
using System.Globalization;
using System.Windows.Forms;
using Model;
using Utils;

namespace UI
{
    public partial class Edit_Domain : Form
    {
        /// <summary>
        /// ID of the entry to edit; it starts as Constants.INVALID_SELECTED_ID, so it must be set
        /// through SetSelectAdInfoId before the form is shown.
        /// </summary>
        private int m_iSelectID;
        /// <summary>
        /// The entry found in the main form's list at load time; IsValidFields compares against it
        /// to spot duplicates and unchanged input.
        /// </summary>
        protected ADInfo m_oADInfo;

        public Edit_Domain()
        {
            InitializeComponent();
            // Marks "no selection" until SetSelectAdInfoId is called, so that EditDomain_Load can
            // detect a missing call.
            m_iSelectID = Constants.INVALID_SELECTED_ID;

            //initialize the resource language
            string strCulture = ConfigurationManager.AppSettings["SSOToolCulture"];
            // A missing or empty SSOToolCulture setting leaves the resource culture unchanged.
            if (null != strCulture && "" != strCulture)
            {
                Properties.Resources.Culture = new CultureInfo(strCulture);
            }
        }

        /// <summary>
        /// valid the userName is exist in domain
        /// </summary>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        private bool ValidUserUPN(string strUserName, string strFullUser, string strSearchBase)
        {
            // Each semicolon-separated address is tried in turn; the user is accepted only if
            // every address returns success, and the first failure returns false.
            string[] ipAllAddrs = txtIP.Text.Trim().Split(';');
            // Convert.ToInt32 throws on non-numeric text; callers reach this only after
            // IsValidFields has already checked the port with Utils.IsValidPort.
            int port = Convert.ToInt32(txtPort.Text.Trim());
            string searchPwd = txtSearchingPwd.Text.Trim();
            // Required by the out parameter; the UPN returned by the lookup is not used.
            string userUPN = "";                
            foreach (string ipAddr in ipAllAddrs)
            {
                // Exceptions from the lookup are not caught here and pass up to the calling
                // validator and the OK handler.
                if (!Utils.Utils.getUserUPNWithLdapCredentials(ipAddr, port, strFullUser, searchPwd, strSearchBase, strUserName, out userUPN))
                {
                    return false;
                }
            }
            return true;
                
        }

        /// <summary>
        /// Set select ad's id
        /// </summary>
        /// <param name="iID"></param>
        public void SetSelectAdInfoId(int iID)
        {
            // Must run before the form loads, because EditDomain_Load reads this value once.
            m_iSelectID = iID;
        }

        /// <summary>
        /// LoadForm
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void EditDomain_Load(object sender, EventArgs e)
        {
            // Without a prior SetSelectAdInfoId call the handler reports the error and returns,
            // leaving every field empty.
            if (Constants.INVALID_SELECTED_ID == m_iSelectID)
            {
                MessageBox.Show(this, Properties.Resources.MSG_INVALID_SEL_ID, Text, MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                Log.log("UI Error: Load domain edit dialog failed. Reason: The selected id is invalid.");
                return;
            }

            //get ad info
            foreach (ADInfo adInfo in MainForm.getMainForm().m_listViewAdinfos)
            {
                // The match is by ID; the first entry with that ID is taken.
                if (adInfo.ID == m_iSelectID)
                {
                    m_oADInfo = adInfo;
                    break;
                }

            }

            //set the value
            this.txtDomainName.Text = m_oADInfo.DomainName;
            this.txtNetbiosDomain.Text = m_oADInfo.NetbiosDomain;
            this.txtIP.Text = m_oADInfo.IP;
            this.txtPort.Text = m_oADInfo.Port;
            // The stored SearchingDN holds whichever form of user the DnType names, so it goes
            // into the matching text box; the other two boxes are disabled.
            switch(m_oADInfo.DnType)
            {
                case DnType.DnOfSearchingUser:
                    this.rbtnDn.Checked = true;
                    this.txtSearchingDN.Text = m_oADInfo.SearchingDN;
                    this.txtUpnPost.Enabled = false;
                    this.txtUpnPre.Enabled = false;
                    break;
                case DnType.UpnPost:
                    this.rbtnUpnPost.Checked = true;
                    this.txtUpnPost.Text = m_oADInfo.SearchingDN;
                    this.txtSearchingDN.Enabled = false;
                    this.txtUpnPre.Enabled = false;
                    break;
                // Covers DnType.UpnPre and any other value, so an unknown type is shown as a
                // pre-Windows 2000 name.
                default:
                    this.rbtnUpnPre.Checked = true;
                    this.txtUpnPre.Text = m_oADInfo.SearchingDN;
                    this.txtSearchingDN.Enabled = false;
                    this.txtUpnPost.Enabled = false;
                    break;
            }
            // Short passwords are padded with spaces to Constants.DISPLAY_PASSWORD_COUNT, so the
            // masked box does not show the real length; were the count 8, "abc" would appear as
            // eight asterisks.
            if (m_oADInfo.SearchingPwd.Length < Constants.DISPLAY_PASSWORD_COUNT)
            {
                // The padding is harmless on save because btnOK_Click and the no-change check in
                // IsValidFields both compare and store the trimmed text.
                this.txtSearchingPwd.Text = m_oADInfo.SearchingPwd.PadRight(Constants.DISPLAY_PASSWORD_COUNT, ' ');
                this.txtCfmPwd.Text = m_oADInfo.SearchingPwd.PadRight(Constants.DISPLAY_PASSWORD_COUNT, ' ');
            }
            else
            {
                this.txtSearchingPwd.Text = m_oADInfo.SearchingPwd;
                this.txtCfmPwd.Text = m_oADInfo.SearchingPwd;
            }
            
        }

        /// <summary>
        /// OK button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void btnOK_Click(object sender, EventArgs e)
        {
            // IsValidFields can itself close the dialog with Cancel when nothing changed; it
            // returns false then, so this handler stops in that case too.
            if (!IsValidFields())
            {
                return;
            }

            
            //modify the selected item
            for (int i = 0; i < MainForm.getMainForm().m_listViewAdinfos.Count; i++)
            {
                // The entry is matched by domain name rather than by ID; the domain name box is
                // read-only, so it still holds the loaded entry's name.
                if (MainForm.getMainForm().m_listViewAdinfos[i].DomainName == txtDomainName.Text.Trim())
                {
                    MainForm.getMainForm().m_listViewAdinfos[i].NetbiosDomain = txtNetbiosDomain.Text.Trim();
                    MainForm.getMainForm().m_listViewAdinfos[i].IP = txtIP.Text.Trim();
                    MainForm.getMainForm().m_listViewAdinfos[i].Port = txtPort.Text.Trim();
                    // Only the box of the checked radio button is saved, together with the DnType
                    // that tells later readers how to interpret SearchingDN.
                    if (rbtnDn.Checked)
                    {
                        MainForm.getMainForm().m_listViewAdinfos[i].DnType = DnType.DnOfSearchingUser;
                        MainForm.getMainForm().m_listViewAdinfos[i].SearchingDN = txtSearchingDN.Text.Trim();
                    }
                    else if (rbtnUpnPost.Checked)
                    {
                        MainForm.getMainForm().m_listViewAdinfos[i].DnType = DnType.UpnPost;
                        MainForm.getMainForm().m_listViewAdinfos[i].SearchingDN = txtUpnPost.Text.Trim();
                    }
                    else
                    {
                        MainForm.getMainForm().m_listViewAdinfos[i].DnType = DnType.UpnPre;
                        MainForm.getMainForm().m_listViewAdinfos[i].SearchingDN = txtUpnPre.Text.Trim();
                    }
                    // The stored password is trimmed, which also strips any display padding added
                    // at load time.
                    MainForm.getMainForm().m_listViewAdinfos[i].SearchingPwd = txtSearchingPwd.Text.Trim();
                    break;
                }
            }
          

            // Setting DialogResult lets the caller of ShowDialog see that the list entry was
            // updated.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// validate the searching dn
        /// </summary>
        /// <param name="strSchDN"></param>
        /// <returns></returns>
        private bool ValidateSearchDN(string strSchDN)
        {
            // Checks the text box rather than the parameter; ValidateDnUpn passes the same trimmed
            // text, so the two agree.
            if (txtSearchingDN.Text.Trim() =="")
            {
                MessageBox.Show(this, Properties.Resources.MSG_SDN_CANNOT_EMPTY, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                txtSearchingDN.Focus();
                txtSearchingDN.SelectAll();
                return false;
            }

            strSchDN = strSchDN.Trim();
            // The first comma separates the user's RDN from the search base; for
            // "cn=ssouser,cn=users,dc=domain,dc=com" the index is 10.
            int indexComma = strSchDN.IndexOf(",");
            if (-1 == indexComma)
            {
                MessageBox.Show(this, Properties.Resources.MSG_INVALID_SEARCHDN, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Error);
                txtSearchingDN.Focus();
                txtSearchingDN.SelectAll();
                string strLogInfo = "EditDomain Dialog " + "\n" +
                                    "Method ValidateSearchDN() " + "\n" +
                                    "Error Type: No ',' contained. " + "\n" +
                                    "DnType: 0(DN), DN of Searching user (user input): " + strSchDN;
                
                Log.log(strLogInfo);
                return false;
            }

            string strRdn = strSchDN.Substring(0, indexComma);
            string[] arrRdnParts = strRdn.Split('=');
            // Splitting twice rejects both extra '=' signs and empty halves: "cn=a=b" gives three
            // raw parts, "cn=" gives one non-empty part, and only "name=value" with a CN name
            // passes, compared in upper case.
            string[] arrRdnNonEmptyParts = strRdn.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (arrRdnParts.Length>2 || arrRdnNonEmptyParts.Length !=2 || arrRdnNonEmptyParts[0].ToUpper() !="CN")
            {
                MessageBox.Show(this, Properties.Resources.MSG_INVALID_SEARCHDN, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Error);
                string strLogInfo = "EditDomain Dialog " + "\n" +
                                    "Method ValidateSearchDN() " + "\n" +
                                    "Error Type: The format of first section is wrong. It should like this: CN=xx... " + "\n" +
                                    "DnType: 0(DN), DN of Searching user (user input): " + strSchDN;
                
                Log.log(strLogInfo);
                return false;
            }

            int port = Convert.ToInt32(txtPort.Text.Trim());
            // For the example DN, userName is "ssouser" and searchBase is
            // "cn=users,dc=domain,dc=com".
            string userName = arrRdnNonEmptyParts[1].Trim();
            string searchBase = strSchDN.Substring(indexComma+1).Trim();
            string searchPwd = txtSearchingPwd.Text.Trim();

            // The search is case-insensitive, and everything from the first "DC" onward is handed
            // to Utils.convertDomainFormatFromDCToAD to build the domain part of the bind name.
            int indexDc = strSchDN.ToUpper().IndexOf("DC");

            if (-1 == indexDc)
            {
                MessageBox.Show(this, Properties.Resources.MSG_INVALID_SEARCHDN, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Error);
                txtSearchingDN.Focus();
                txtSearchingDN.SelectAll();
                string strLogInfo = "EditDomain Dialog " + "\n" +
                                    "Method ValidateSearchDN() " + "\n" +
                                    "Error Type: No 'DC' contained. " + "\n" +
                                    "DnType: 0(DN), DN of Searching user (user input): " + strSchDN;
                
                Log.log(strLogInfo);
                return false;
            }

            // The bind name is user@domain, built from the RDN value and the converted DC part.
            string fullUser = userName + "@" + Utils.Utils.convertDomainFormatFromDCToAD(strSchDN.Substring(indexDc));
            string userUPN = "";
            try
            {
                string[] ipAddrs = txtIP.Text.Trim().Split(';');
                // Every address must accept the credentials and find the user; the first failing
                // address ends validation.
                foreach (string ipAddr in ipAddrs)
                {
                    if (!Utils.Utils.getUserUPNWithLdapCredentials(ipAddr, port, fullUser, searchPwd, searchBase,
                        userName, out userUPN))
                    {
                        MessageBox.Show(this, Properties.Resources.MSG_INVALID_USER_DN, Text, MessageBoxButtons.OK,
                                       MessageBoxIcon.Error);
                        txtSearchingDN.Focus();
                        txtSearchingDN.SelectAll();
                        string strLogInfo = "EditDomain Dialog " + "\n" +
                                            "Method ValidateSearchDN() " + "\n" +
                                            "Error Type: get user UPN failed. " + "\n" +
                                            "DnType: 0(DN), DN of Searching user (user input): " + strSchDN + "\n" +
                                            "SearchBase: " + searchBase + ", user name: " + userName + ", full user: " + fullUser;

                        Log.log(strLogInfo);
                        return false;
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(this, Properties.Resources.MSG_LDAP_SETTING_EXCEPTION + exp.Message, Text, MessageBoxButtons.OK,
                                  MessageBoxIcon.Error);
                txtSearchingDN.Focus();
                txtSearchingDN.SelectAll();
                string strLogInfo = "EditDomain Dialog " + "\n" +
                                   "Method ValidateSearchDN() " + "\n" +
                                   "Exception occurred. exp=" + exp.Message + "\n" +
                                   "DnType: 0(DN), DN of Searching user (user input): " + strSchDN + "\n" +
                                   "SearchBase: " + searchBase + ", user name: " + userName;

                Log.log(strLogInfo);
                return false;
            }            
            return true;
        }

        /// <summary>
        /// validate post windows2000 UPN 
        /// </summary>
        /// <returns></returns>
        private bool ValidatePostWin2000UPN()
        {
            string upn = this.txtUpnPost.Text.Trim();
            if ("" == upn)
            {
                MessageBox.Show(this, Properties.Resources.MSG_UPN_CANNOT_EMPTY, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                txtUpnPost.Focus();
                txtUpnPost.SelectAll();
                return false;
            }

            int indexAt = upn.LastIndexOf('@');
            if (-1 == indexAt)
            {
                MessageBox.Show(this, Properties.Resources.MSG_ILLEGAL_UPN, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Error);
                txtUpnPost.Focus();
                txtUpnPost.SelectAll();
                string strLogInfo = "EditDomain Dialog " + "\n" +
                                    "Method ValidatePostWin2000UPN() " + "\n" +
                                    "Error Type: No '@' contained. " + "\n" +
                                    "DnType: 1(Post2000), UPN (post)2000(user input): " + upn;
                
                Log.log(strLogInfo);
                return false;
            }

            string userName = upn.Substring(0, indexAt);
            string domainName = upn.Substring(indexAt + 1);
            // The DC-style search base is derived from the part after '@', not from the dialog's
            // domain name field.
            string searchBase = Utils.Utils.convertDomainFormatFromADToDC(domainName);
            // The whole UPN is the bind name, and the part before '@' is the user searched for.
            if (!ValidUserUPN(userName, upn, searchBase))
            {
                MessageBox.Show(this, Properties.Resources.MSG_INVALID_UPN, Text, MessageBoxButtons.OK,
                                   MessageBoxIcon.Error);
                txtUpnPost.Focus();
                txtUpnPost.SelectAll();
                string strLogInfo = "EditDomain Dialog " + "\n" +
                                    "Method ValidatePostWin2000UPN() " + "\n" +
                                    "Error Type: get user UPN failed. " + "\n" +
                                    "DnType: 1(Post2000), UPN (post)2000(user input): " + upn + "\n" +
                                    "SearchBase: " + searchBase + ",user name: " + userName + ", full user:" + upn;
                
                Log.log(strLogInfo);
                return false;
            }
            return true;            
        }

        /// <summary>
        /// validate Win2000 UPN
        /// </summary>
        /// <returns></returns>
        private bool ValidatePreWin2000UPN()
        {
            string upn = this.txtUpnPre.Text.Trim();
            if ("" == upn)
            {
                MessageBox.Show(this, Properties.Resources.MSG_PRE_UPN_CANNOT_EMPTY, Text, MessageBoxButtons.OK,
                              MessageBoxIcon.Warning);
                txtUpnPre.Focus();
                txtUpnPre.SelectAll();
                return false;
            }
            // "netbiosDomain\ssouser" splits into two parts; a second backslash gives three and is
            // rejected.
            string[] arrUpns = upn.Split('\\');
            if (arrUpns.Length > 2)
            {
                MessageBox.Show(this, Properties.Resources.MSG_PRE_UPN_INVALID, Text, MessageBoxButtons.OK,
                                 MessageBoxIcon.Error);
                txtUpnPre.Focus();
                txtUpnPre.SelectAll();
                string strLogInfo = "EditDomain Dialog " + "\n" +
                                    "Method ValidatePreWin2000UPN() " + "\n" +
                                    "Error Type: contain more than one '\\' " + "\n" +
                                    "DnType: 2(Pre2000), UPN (Pre)2000(user input): " + upn;
                
                Log.log(strLogInfo);
                return false;
            }
            int indexBack = upn.IndexOf('\\');
            // Reached when there is no backslash at all, since Split then returns a single part
            // that passes the length check.
            if (-1 == indexBack)
            {
                MessageBox.Show(this, Properties.Resources.MSG_PRE_UPN_INVALID, Text, MessageBoxButtons.OK,
                                 MessageBoxIcon.Error);
                txtUpnPre.Focus();
                txtUpnPre.SelectAll();
                string strLogInfo = "EditDomain Dialog " + "\n" +
                                    "Method ValidatePreWin2000UPN() " + "\n" +
                                    "Error Type: No '\\' contained. " + "\n" +
                                    "DnType: 2(Pre2000), UPN (Pre)2000(user input): " + upn;
                
                Log.log(strLogInfo);
                return false;
            }

            string netBios = upn.Substring(0, indexBack);
            // The prefix must equal the NetBIOS Domain Name field, ignoring case, so the two
            // fields have to be edited together.
            if (netBios.ToUpper() != this.txtNetbiosDomain.Text.Trim().ToUpper())
            {
                string strErrInfo = Properties.Resources.MSG_PRE_UPN_INVALID + "\n"
                                    + Properties.Resources.MSG_PRE2000_UPN_FORMAT;
                MessageBox.Show(this, strErrInfo, Text, MessageBoxButtons.OK,
                                 MessageBoxIcon.Error);
                txtUpnPre.Focus();
                txtUpnPre.SelectAll();
                string strLogInfo = "EditDomain Dialog " + "\n" +
                                    "Method ValidatePreWin2000UPN() " + "\n" +
                                    "Error Type: Netbios is not correct. " + "\n" + "User input netBIOS is: " + txtNetbiosDomain.Text + "\n" +
                                    "DnType: 2(Pre2000), UPN (Pre)2000(user input): " + upn;
                Log.log(strLogInfo);
                return false;
            }

            //valid the user ssouser is exist
            string searchBase = Utils.Utils.convertDomainFormatFromADToDC(this.txtDomainName.Text.Trim());
            string userName = upn.Substring(indexBack + 1);
            if (!ValidUserUPN(userName, upn, searchBase))
            {
                MessageBox.Show(this, Properties.Resources.MSG_PRE_UPN_INVALID, Text, MessageBoxButtons.OK,
                                   MessageBoxIcon.Error);
                txtUpnPre.Focus();
                txtUpnPre.SelectAll();
                string strLogInfo = "EditDomain Dialog " + "\n" +
                                    "Method ValidatePreWin2000UPN() " + "\n" +
                                    "Error Type: get user UPN failed. " + "\n" +
                                    "DnType: 2(Pre2000), UPN (pre)2000(user input): " + upn  + "\n" + 
                                    "SearchBase: " + searchBase + ",user name: " + userName + ", full user: " + upn;
                Log.log(strLogInfo);
                return false;
            }

            return true;            
        }

        /// <summary>
        /// validate the searchUser dn, upn post win2000 and upn pre win 2000
        /// </summary>
        /// <returns></returns>
        private bool ValidateDnUpn()
        {
            // None of the radio buttons is checked by default in the designer, so this guards the
            // case where none has been chosen.
            if(!rbtnDn.Checked && !rbtnUpnPre.Checked && !rbtnUpnPost.Checked)
            {
                MessageBox.Show(this, Properties.Resources.MSG_DNUPN_SETTING_TIP, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                btnOK.Focus();
                return false;
            }
            // Exactly one validator runs, matching the checked radio button; each shows its own
            // message and sets focus on failure.
            if (rbtnDn.Checked)
            {
                if (!ValidateSearchDN(this.txtSearchingDN.Text.Trim()))
                {
                    return false;
                }
            }
            else if (rbtnUpnPost.Checked)
            {
                if (!ValidatePostWin2000UPN())
                {
                    return false;
                }
            }
            else
            {
                if (!ValidatePreWin2000UPN())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validate fields.
        /// </summary>
        /// <returns></returns>
        protected bool IsValidFields()
        {
            // Compares the raw, untrimmed text so any difference, including spaces, counts as a
            // mismatch.
            if(txtSearchingPwd.Text != txtCfmPwd.Text)
            {
                MessageBox.Show(this, Properties.Resources.MSG_PWD_NOT_MATCH, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                txtCfmPwd.Focus();
                txtCfmPwd.SelectAll();
                return false;
            }

            if (this.txtNetbiosDomain.Text.Trim() == "")
            {
                MessageBox.Show(this, Properties.Resources.MSG_NETBIOSDN_CANNOT_EMPTY, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                this.txtNetbiosDomain.Text = "";
                this.txtNetbiosDomain.Focus();
                return false;
            }
           

            // A NetBIOS name may repeat only within the entry being edited; any other domain using
            // the same name, ignoring case, is rejected.
            foreach (ADInfo adInfo in MainForm.getMainForm().m_listViewAdinfos)
            {
                if (adInfo.DomainName != m_oADInfo.DomainName && adInfo.NetbiosDomain.ToUpper() == this.txtNetbiosDomain.Text.Trim().ToUpper())
                {
                    MessageBox.Show(this, Properties.Resources.MSG_NETBIOSDN_ALREADY_EXIST, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                    this.txtNetbiosDomain.Focus();
                    this.txtNetbiosDomain.SelectAll();
                    return false;
                }
            }

            // Runs before any network check, so unchanged settings are never retested against the
            // servers.
            if (m_oADInfo.NetbiosDomain == this.txtNetbiosDomain.Text.Trim() &&
                m_oADInfo.IP == this.txtIP.Text.Trim() &&
                m_oADInfo.Port == this.txtPort.Text.Trim() &&
                m_oADInfo.SearchingPwd == this.txtSearchingPwd.Text.Trim())
            {
                // The entry counts as unchanged only if the same radio button is still checked and
                // its box holds the stored name; switching type with the same text counts as a
                // change.
                if ((m_oADInfo.DnType == DnType.DnOfSearchingUser && this.rbtnDn.Checked && m_oADInfo.SearchingDN == this.txtSearchingDN.Text.Trim()) ||
                    (m_oADInfo.DnType == DnType.UpnPost && rbtnUpnPost.Checked && m_oADInfo.SearchingDN == this.txtUpnPost.Text.Trim()) ||
                    (m_oADInfo.DnType == DnType.UpnPre && rbtnUpnPre.Checked && m_oADInfo.SearchingDN == this.txtUpnPre.Text.Trim()))
                {
                    MessageBox.Show(this, Properties.Resources.MSG_NO_MODIFICATION, "Notice", MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                    // Closes the dialog with Cancel and returns false, so btnOK_Click stops
                    // without writing anything.
                    DialogResult = DialogResult.Cancel;
                    Close();
                    return false;

                }
            }
           

            //If the domain no changes, don't need check info
            //valid the IP reason:ip may be change in GUI
            string[] ipAddrs = txtIP.Text.Trim().Split(';');
            foreach (string ipAddr in ipAddrs)
            {
                // Each semicolon-separated entry is trimmed and checked; a result of 0 from
                // Utils.IsValidIP rejects the whole field.
                if (0 == Utils.Utils.IsValidIP(ipAddr.Trim(), false))
                {
                    MessageBox.Show(this, Properties.Resources.MSG_IP_INVALID, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                    txtIP.Focus();
                    txtIP.SelectAll();
                    return false;
                }
            }

            // Checking the port here lets the later Convert.ToInt32 calls, here and in the LDAP
            // validators, parse it without throwing.
            if (!Utils.Utils.IsValidPort(txtPort.Text.Trim()))
            {
                MessageBox.Show(this, Properties.Resources.MSG_VALID_PORT_SCOPE, Text, MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                txtPort.Focus();
                txtPort.SelectAll();
                return false;
            }


            // Both password boxes must be non-blank after trimming, in addition to matching each
            // other.
            if (txtSearchingPwd.Text.Trim() == "")
            {
                MessageBox.Show(this, Properties.Resources.MSG_SPWD_CANNOT_EMPTY, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                txtSearchingPwd.Focus();
                txtSearchingPwd.SelectAll();
                return false;
            }

            if (txtCfmPwd.Text.Trim() == "")
            {
                MessageBox.Show(this, Properties.Resources.MSG_CFIRM_PWD_CANNOT_EMPTY, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                txtCfmPwd.Focus();
                txtCfmPwd.SelectAll();
                return false;
            }


            // Each address gets a TCP connect test on the port with a 500 ms timeout, so
            // unreachable servers fail fast before the slower LDAP lookup.
            int port = Convert.ToInt32(this.txtPort.Text.Trim());
            foreach (string ipAddr in ipAddrs)
            {
                int elapsedMs = 0;
                string errorMsg = "";
                bool bRet = Utils.Utils.testTCPPortWithTimeout(ipAddr, port, 500, //TCP timeout = 500
                                                              out elapsedMs, out errorMsg);
                if (!bRet)
                {
                    MessageBox.Show(this, Properties.Resources.MSG_INVALID_SERVER_PORT, Text, MessageBoxButtons.OK,
                                   MessageBoxIcon.Error);
                    txtIP.Focus();
                    txtIP.SelectAll();
                    string strLogInfo = "EditDomain Dialog " + "\n" +
                                        "Method ValidateSearchDN() " + "\n" +
                                        "Error Type: server port is unavailable. " + "\n" +
                                        "Ip: " + txtIP.Text + ", Port: " + txtPort.Text;
                    Log.log(strLogInfo);
                    return false;
                }
            }

            // The LDAP check of the searching user runs last, after the addresses and port are
            // known to answer.
            if (!ValidateDnUpn())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// search user type checkedchanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtn_CheckedChanged(object sender, EventArgs e)
        {
            // Shared by all three radio buttons; it reads the current state rather than the
            // sender, so the result is the same whichever button raised it. Load's setting of
            // Checked also raises it.
            if(rbtnDn.Checked)
            {
               this.txtSearchingDN.Enabled = true;
               this.txtUpnPost.Enabled = false;
               this.txtUpnPre.Enabled = false;
            }
            else if(rbtnUpnPost.Checked)
            {
                this.txtUpnPost.Enabled = true;
                this.txtSearchingDN.Enabled = false;
                this.txtUpnPre.Enabled = false;
            }
            else
            {
                this.txtUpnPre.Enabled = true;
                this.txtSearchingDN.Enabled = false;
                this.txtUpnPost.Enabled = false;
            }
        }
    }
}
