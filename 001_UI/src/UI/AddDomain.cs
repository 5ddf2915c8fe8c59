using System;
using System.Configuration;
using System.Globalization;
using System.Windows.Forms;
using Model;
using Utils;

namespace UI
{
    /// <summary>
    /// The Add Domain dialog. It has the fields and checks of Edit_Domain, plus the checks of the
    /// new domain name, and adds the new ADInfo with a free ID to MainForm.m_listViewAdinfos;
    /// MainForm then saves AdInfos.xml and tells the agent to reload it.
    /// </summary>
    public partial class AddDomain : Form
    {
        public AddDomain()
        {
            InitializeComponent();

            //initialize the resource language
            string strCulture = ConfigurationManager.AppSettings["SSOToolCulture"];
            if (null != strCulture && "" != strCulture)
            {
                Properties.Resources.Culture = new CultureInfo(strCulture);
            }
        }

        private void AddDomain_Load(object sender, EventArgs e)
        {
            // A new entry starts with the DN form of the searching user and the LDAP port.
            this.rbtnDn.Checked = true;
            this.txtPort.Text = "389";
        }

        /// <summary>
        /// OK button click event.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!IsValidFields())
            {
                return;
            }

            // The new ID is one above the highest ID in the list, as ADInfoManager allots it.
            int iNextID = 0;
            foreach (ADInfo adInfo in MainForm.getMainForm().m_listViewAdinfos)
            {
                if (iNextID < adInfo.ID)
                {
                    iNextID = adInfo.ID;
                }
            }

            ADInfo oADInfo = new ADInfo();
            oADInfo.ID = iNextID + 1;
            oADInfo.DomainName = txtDomainName.Text.Trim();
            oADInfo.NetbiosDomain = txtNetbiosDomain.Text.Trim();
            oADInfo.IP = txtIP.Text.Trim();
            oADInfo.Port = txtPort.Text.Trim();
            if (rbtnDn.Checked)
            {
                oADInfo.DnType = DnType.DnOfSearchingUser;
                oADInfo.SearchingDN = txtSearchingDN.Text.Trim();
            }
            else if (rbtnUpnPost.Checked)
            {
                oADInfo.DnType = DnType.UpnPost;
                oADInfo.SearchingDN = txtUpnPost.Text.Trim();
            }
            else
            {
                oADInfo.DnType = DnType.UpnPre;
                oADInfo.SearchingDN = txtUpnPre.Text.Trim();
            }
            oADInfo.SearchingPwd = txtSearchingPwd.Text.Trim();
            MainForm.getMainForm().m_listViewAdinfos.Add(oADInfo);

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Checks the new domain name against the format and the domains in the list.
        /// </summary>
        private bool IsValidDomainName()
        {
            string strDomain = txtDomainName.Text.Trim();
            if (strDomain == "")
            {
                MessageBox.Show(this, Properties.Resources.MSG_DNAME_CANNOT_EMPTY, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                txtDomainName.Text = "";
                txtDomainName.Focus();
                return false;
            }

            if (!Utils.Utils.IsValidDomainName(strDomain))
            {
                MessageBox.Show(this, Properties.Resources.MSG_DOMAIN_NAME_INVALID + "\n" + Properties.Resources.MSG_DNAME_TIP, Text,
                               MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtDomainName.Focus();
                txtDomainName.SelectAll();
                return false;
            }

            string[] ipAddrs = txtIP.Text.Trim().Split(';');
            foreach (ADInfo adInfo in MainForm.getMainForm().m_listViewAdinfos)
            {
                // Names compare as ADInfoManager.FindADInfo does: any case, trimmed.
                if (adInfo.DomainName.ToUpper().Trim() == strDomain.ToUpper())
                {
                    MessageBox.Show(this, Properties.Resources.MSG_DNAME_EXISTS, Text, MessageBoxButtons.OK,
                                   MessageBoxIcon.Warning);
                    txtDomainName.Focus();
                    txtDomainName.SelectAll();
                    return false;
                }

                // A domain controller serves one domain of the list.
                foreach (string ipAddr in ipAddrs)
                {
                    if (Array.IndexOf(adInfo.IP.Split(';'), ipAddr.Trim()) >= 0)
                    {
                        MessageBox.Show(this, Properties.Resources.MSG_IP_OVERLAPPED, Text, MessageBoxButtons.OK,
                                       MessageBoxIcon.Warning);
                        txtIP.Focus();
                        txtIP.SelectAll();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Validate fields, in the order of Edit_Domain after the domain name.
        /// </summary>
        private bool IsValidFields()
        {
            if (!IsValidDomainName())
            {
                return false;
            }

            if (txtSearchingPwd.Text != txtCfmPwd.Text)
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

            foreach (ADInfo adInfo in MainForm.getMainForm().m_listViewAdinfos)
            {
                if (adInfo.NetbiosDomain.ToUpper() == this.txtNetbiosDomain.Text.Trim().ToUpper())
                {
                    MessageBox.Show(this, Properties.Resources.MSG_NETBIOSDN_ALREADY_EXIST, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                    this.txtNetbiosDomain.Focus();
                    this.txtNetbiosDomain.SelectAll();
                    return false;
                }
            }

            string[] ipAddrs = txtIP.Text.Trim().Split(';');
            foreach (string ipAddr in ipAddrs)
            {
                if (0 == Utils.Utils.IsValidIP(ipAddr.Trim(), false))
                {
                    MessageBox.Show(this, Properties.Resources.MSG_IP_INVALID, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                    txtIP.Focus();
                    txtIP.SelectAll();
                    return false;
                }
            }

            if (!Utils.Utils.IsValidPort(txtPort.Text.Trim()))
            {
                MessageBox.Show(this, Properties.Resources.MSG_VALID_PORT_SCOPE, Text, MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                txtPort.Focus();
                txtPort.SelectAll();
                return false;
            }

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

            int port = Convert.ToInt32(this.txtPort.Text.Trim());
            foreach (string ipAddr in ipAddrs)
            {
                int iSubCode = 0;
                string subCodeDescription = "";
                bool bRet = Utils.Utils.testTCPPortWithTimeout(ipAddr.Trim(), port, 500, //TCP timeout = 500
                                                              out iSubCode, out subCodeDescription);
                if (!bRet)
                {
                    MessageBox.Show(this, Properties.Resources.MSG_INVALID_SERVER_PORT, Text, MessageBoxButtons.OK,
                                   MessageBoxIcon.Error);
                    txtIP.Focus();
                    txtIP.SelectAll();
                    Log.log("AddDomain Dialog: server port is unavailable. Ip: {0}, Port: {1}, Detail: {2}", txtIP.Text, txtPort.Text, subCodeDescription);
                    return false;
                }
            }

            // The directory bind runs last, after every local and port check has passed.
            if (!ValidateDnUpn())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// valid the userName is exist in domain
        /// </summary>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        private bool ValidUserUPN(string strUserName, string strFullUser, string strSearchBase)
        {
            // Each semicolon-separated address is tried in turn, and the first failure returns
            // false. Exceptions from the lookup are not caught here, so they reach the caller.
            string[] ipAllAddrs = txtIP.Text.Trim().Split(';');
            int port = Convert.ToInt32(txtPort.Text.Trim());
            string searchPwd = txtSearchingPwd.Text.Trim();
            string userUPN = "";                
            foreach (string ipAddr in ipAllAddrs)
            {
                if (!Utils.Utils.getUserUPNWithLdapCredentials(ipAddr, port, strFullUser, searchPwd, strSearchBase, strUserName, out userUPN))
                {
                    return false;
                }
            }
            return true;
                
        }

        /// <summary>
        /// validate the searching dn
        /// </summary>
        /// <param name="strSchDN"></param>
        /// <returns></returns>
        private bool ValidateSearchDN(string strSchDN)
        {
            // This checks the text box rather than the parameter. The caller passes the same
            // trimmed text.
            if (txtSearchingDN.Text.Trim() =="")
            {
                MessageBox.Show(this, Properties.Resources.MSG_SDN_CANNOT_EMPTY, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                txtSearchingDN.Focus();
                txtSearchingDN.SelectAll();
                return false;
            }

            strSchDN = strSchDN.Trim();
            // The first comma splits the user's RDN from the search base. For example,
            // "cn=ssouser,cn=users,dc=domain,dc=com" gives the RDN "cn=ssouser" and the search
            // base "cn=users,dc=domain,dc=com".
            int indexDot = strSchDN.IndexOf(",");
            if (-1 == indexDot)
            {
                MessageBox.Show(this, Properties.Resources.MSG_INVALID_SEARCHDN, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Error);
                txtSearchingDN.Focus();
                txtSearchingDN.SelectAll();
                string strLogInfo = "AddDomain Dialog " + "\n" +
                                    "Method ValidateSearchDN() " + "\n" +
                                    "Error Type: No ',' contained. " + "\n" +
                                    "DnType: 0(DN), DN of Searching user (user input): " + strSchDN;
                
                Log.log(strLogInfo);
                return false;
            }

            string strDn = strSchDN.Substring(0, indexDot);
            string[] arrUserName = strDn.Split('=');
            string[] arrUser = strDn.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            // This rejects "cn=a=b" (more than one '='), "cn=" or "=x" (one non-empty side), and
            // any first attribute other than CN, compared case-insensitively. The attribute is not
            // trimmed, so "cn =x" is rejected.
            if (arrUserName.Length>2 || arrUser.Length !=2 || arrUser[0].ToUpper() !="CN")
            {
                MessageBox.Show(this, Properties.Resources.MSG_INVALID_SEARCHDN, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Error);
                string strLogInfo = "AddDomain Dialog " + "\n" +
                                    "Method ValidateSearchDN() " + "\n" +
                                    "Error Type: The format of first section is wrong. It should like this: CN=xx... " + "\n" +
                                    "DnType: 0(DN), DN of Searching user (user input): " + strSchDN;
                
                Log.log(strLogInfo);
                return false;
            }

            // This cannot throw on format here: IsValidFields has already passed IsValidPort
            // before ValidateDnUpn runs.
            int port = Convert.ToInt32(txtPort.Text.Trim());
            string userName = arrUser[1].Trim();
            string searchBase = strSchDN.Substring(indexDot+1).Trim();
            string searchPwd = txtSearchingPwd.Text.Trim();

            // This finds the first "DC" anywhere in the upper-cased DN, and the substring is taken
            // from the original text at that point. For example,
            // "cn=ssouser,cn=users,dc=domain,dc=com" gives "dc=domain,dc=com", which becomes the
            // part after '@' in fullUser.
            int index = strSchDN.ToUpper().IndexOf("DC");

            if (-1 == index)
            {
                MessageBox.Show(this, Properties.Resources.MSG_INVALID_SEARCHDN, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Error);
                txtSearchingDN.Focus();
                txtSearchingDN.SelectAll();
                string strLogInfo = "AddDomain Dialog " + "\n" +
                                    "Method ValidateSearchDN() " + "\n" +
                                    "Error Type: No 'DC' contained. " + "\n" +
                                    "DnType: 0(DN), DN of Searching user (user input): " + strSchDN;
                
                Log.log(strLogInfo);
                return false;
            }

            string fullUser = userName + "@" + Utils.Utils.convertDomainFormatFromDCToAD(strSchDN.Substring(index));
            string userUPN = "";
            try
            {
                // Every controller address must accept the bind and find the user. The first one
                // that fails stops the loop, and an exception from any address is reported by the
                // catch below.
                string[] iAddrs = txtIP.Text.Trim().Split(';');
                foreach (string iAddr in iAddrs)
                {
                    if (false == Utils.Utils.getUserUPNWithLdapCredentials(iAddr, port, fullUser, searchPwd, searchBase,
                        userName, out userUPN))
                    {
                        MessageBox.Show(this, Properties.Resources.MSG_INVALID_USER_DN, Text, MessageBoxButtons.OK,
                                       MessageBoxIcon.Error);
                        txtSearchingDN.Focus();
                        txtSearchingDN.SelectAll();
                        string strLogInfo = "AddDomain Dialog " + "\n" +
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
                string strLogInfo = "AddDomain Dialog " + "\n" +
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
                string strLogInfo = "AddDomain Dialog " + "\n" +
                                    "Method ValidatePostWin2000UPN() " + "\n" +
                                    "Error Type: No '@' contained. " + "\n" +
                                    "DnType: 1(Post2000), UPN (post)2000(user input): " + upn;
                
                Log.log(strLogInfo);
                return false;
            }

            string userName = upn.Substring(0, indexAt);
            string domainName = upn.Substring(indexAt + 1);
            string searchBase = Utils.Utils.convertDomainFormatFromADToDC(domainName);
            if (!ValidUserUPN(userName, upn, searchBase))
            {
                MessageBox.Show(this, Properties.Resources.MSG_INVALID_UPN, Text, MessageBoxButtons.OK,
                                   MessageBoxIcon.Error);
                txtUpnPost.Focus();
                txtUpnPost.SelectAll();
                string strLogInfo = "AddDomain Dialog " + "\n" +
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
            // More than two parts means more than one backslash.
            string[] arrUpns = upn.Split('\\');
            if (arrUpns.Length > 2)
            {
                MessageBox.Show(this, Properties.Resources.MSG_PRE_UPN_INVALID, Text, MessageBoxButtons.OK,
                                 MessageBoxIcon.Error);
                txtUpnPre.Focus();
                txtUpnPre.SelectAll();
                string strLogInfo = "AddDomain Dialog " + "\n" +
                                    "Method ValidatePreWin2000UPN() " + "\n" +
                                    "Error Type: contain more than one '\\' " + "\n" +
                                    "DnType: 2(Pre2000), UPN (Pre)2000(user input): " + upn;
                
                Log.log(strLogInfo);
                return false;
            }
            int indexBack = upn.IndexOf('\\');
            if (-1 == indexBack)
            {
                MessageBox.Show(this, Properties.Resources.MSG_PRE_UPN_INVALID, Text, MessageBoxButtons.OK,
                                 MessageBoxIcon.Error);
                txtUpnPre.Focus();
                txtUpnPre.SelectAll();
                string strLogInfo = "AddDomain Dialog " + "\n" +
                                    "Method ValidatePreWin2000UPN() " + "\n" +
                                    "Error Type: No '\\' contained. " + "\n" +
                                    "DnType: 2(Pre2000), UPN (Pre)2000(user input): " + upn;
                
                Log.log(strLogInfo);
                return false;
            }

            // The prefix before '\' must equal the NetBIOS box, ignoring case. The search base
            // then comes from the Domain Name box, unlike the post-2000 form. For example,
            // "CORP\ssouser" binds as "CORP\ssouser" and searches for "ssouser".
            string netBios = upn.Substring(0, indexBack);
            if (netBios.ToUpper() != this.txtNetbiosDomain.Text.Trim().ToUpper())
            {
                string strErrInfo = Properties.Resources.MSG_PRE_UPN_INVALID + "\n"
                                    + Properties.Resources.MSG_PRE2000_UPN_FORMAT;
                MessageBox.Show(this, strErrInfo, Text, MessageBoxButtons.OK,
                                 MessageBoxIcon.Error);
                txtUpnPre.Focus();
                txtUpnPre.SelectAll();
                string strLogInfo = "AddDomain Dialog " + "\n" +
                                    "Method ValidatePreWin2000UPN() " + "\n" +
                                    "Error Type: Netbios is not correct. " + "\n" + "User input netBIOS is: " + txtNetbiosDomain.Text + "\n" +
                                    "DnType: 2(Pre2000), UPN (Pre)2000(user input): " + upn;
                Log.log(strLogInfo);
                return false;
            }

            //valid the user ssouser is exist
            string searchBase = string.Empty;
            searchBase = Utils.Utils.convertDomainFormatFromADToDC(this.txtDomainName.Text.Trim());
            string userName = upn.Substring(indexBack + 1);
            if (!ValidUserUPN(userName, upn, searchBase))
            {
                MessageBox.Show(this, Properties.Resources.MSG_PRE_UPN_INVALID, Text, MessageBoxButtons.OK,
                                   MessageBoxIcon.Error);
                txtUpnPre.Focus();
                txtUpnPre.SelectAll();
                string strLogInfo = "AddDomain Dialog " + "\n" +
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
            // This covers the case where none of the three options is selected.
            if(!rbtnDn.Checked && !rbtnUpnPre.Checked && !rbtnUpnPost.Checked)
            {
                MessageBox.Show(this, Properties.Resources.MSG_DNUPN_SETTING_TIP, Text, MessageBoxButtons.OK,
                               MessageBoxIcon.Warning);
                btnOK.Focus();
                return false;
            }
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
        /// search user type checkedchanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtn_CheckedChanged(object sender, EventArgs e)
        {
            // One handler serves all three buttons and reads the current state, so whichever
            // button ends up checked decides the boxes. The else branch also runs when none is
            // checked.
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
