using System;
using System.Windows.Forms;
using Model;

namespace UI
{
    /// <summary>
    /// The Add Domain dialog: Edit_Domain's fields and checks on a new, empty entry (so every listed
    /// domain counts as another one), plus the checks of the new domain name. OK adds the new ADInfo
    /// with a free ID to MainForm.m_listViewAdinfos; MainForm then saves AdInfos.xml and tells the
    /// agent to reload it.
    /// </summary>
    public class AddDomain : Edit_Domain
    {
        public AddDomain()
        {
            this.txtDomainName.ReadOnly = false;
            this.txtDomainName.TabIndex = 0;
            this.txtNetbiosDomain.TabIndex = 1;
            this.Name = "AddDomain";
            this.Text = "Add Domain";
        }

        protected override void EditDomain_Load(object sender, EventArgs e)
        {
            // A new entry starts with the DN form of the searching user and the LDAP port.
            m_oADInfo = new ADInfo();
            this.rbtnDn.Checked = true;
            this.txtPort.Text = "389";
        }

        /// <summary>
        /// OK button click event.
        /// </summary>
        protected override void btnOK_Click(object sender, EventArgs e)
        {
            if (!IsValidDomainName() || !IsValidFields())
            {
                return;
            }

            // The new ID is one above the highest ID in the list, as ADInfoManager allots it.
            int iMaxID = 0;
            foreach (ADInfo adInfo in MainForm.getMainForm().m_listViewAdinfos)
            {
                if (iMaxID < adInfo.ID)
                {
                    iMaxID = adInfo.ID;
                }
            }

            ADInfo oADInfo = new ADInfo();
            oADInfo.ID = iMaxID + 1;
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
    }
}
