/*
 * Dialog that shows one user's name read-only and lets the operator switch that user's right
 * between Read-Only and Read-Write, saving the change through the business layer. The caller must
 * pass the user's id through SetSelectUserId before the form loads, because the Load handler reads
 * it to fetch the user from UserManager. That fetched User object is then shared with the OK
 * handler, which changes its right in place and calls Update. The dialog closes with
 * DialogResult.OK only after a successful save, and with Cancel when nothing changed or the
 * operator cancels.
 */
using System;
using System.Windows.Forms;

namespace UI
{
    public partial class EditUser : Form
    {
        /// <summary>
        /// Stays at INVALID_SELECTED_ID until SetSelectUserId runs; the Load handler refuses to
        /// fetch a user while it holds that value.
        /// </summary>
        private int m_iSelectID;
        /// <summary>
        /// Set by the Load handler and edited in place by the OK handler; it stays null when
        /// loading fails, which is why OK is disabled on those paths.
        /// </summary>
        private Model.User m_oUser;

        public EditUser()
        {
            InitializeComponent();
            m_iSelectID = Utils.Constants.INVALID_SELECTED_ID;
            // A missing or empty SSOToolCulture setting leaves the resource culture unchanged;
            // otherwise the messages shown later are looked up in that culture, and a name the
            // CultureInfo constructor does not recognise makes it throw here.
            String szCulture = System.Configuration.ConfigurationManager.AppSettings["SSOToolCulture"];
            if (null != szCulture && "" != szCulture)
            {
                UI.Properties.Resources.Culture = new System.Globalization.CultureInfo(szCulture);
            }
        }
        public void SetSelectUserId(int iID)
        {
            m_iSelectID = iID;
        }

        private void EditUser_Load(object sender, EventArgs e)
        {
            if (Utils.Constants.INVALID_SELECTED_ID == m_iSelectID)
            {
                MessageBox.Show(this, Properties.Resources.MSG_INVALID_SEL_ID, this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                Utils.Log.log("UI Error: Load edit user dialog failed. Reason: The selected id is invalid.");
                // The dialog stays open after these load errors, with OK disabled.
                btnOK.Enabled = false;
                return;
            }

            BLL.UserManager manager = BLL.UserManager.getInstance();
            m_oUser = manager.FindUser(m_iSelectID);
            if (null == m_oUser)
            {
                MessageBox.Show(this, Properties.Resources.MSG_USER_NOT_FOUND, this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                Utils.Log.log("UI Error: Load edit user dialog failed. Reason: The selected user can not be found in DB.");
                btnOK.Enabled = false;
                return;
            }

            this.txtUserName.Text = m_oUser.UserName;
            // A user whose right is None gets neither button checked, and the OK handler reads
            // that state back as None.
            if (Model.Right.ReadOnly == m_oUser.ADRight)
            {
                this.rBtnROnly.Checked = true;
            }
            else if (Model.Right.ReadWrite == m_oUser.ADRight)
            {
                this.rBtnRW.Checked = true;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Compares the stored right with the buttons. For example, a stored ReadOnly with
            // Read-Only still checked counts as no change, so the dialog closes with Cancel and
            // nothing is written.
            if ((Model.Right.ReadWrite == m_oUser.ADRight && this.rBtnRW.Checked)
                || (Model.Right.ReadOnly == m_oUser.ADRight && this.rBtnROnly.Checked)
                || (Model.Right.None == m_oUser.ADRight && !this.rBtnRW.Checked && !this.rBtnROnly.Checked))
            {
                MessageBox.Show(this, Properties.Resources.MSG_NO_MODIFICATION, "Notice", MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                this.DialogResult = DialogResult.Cancel;
                this.Close();
                return;
            }

            // Kept so the in-memory user can be restored if the save fails.
            Model.Right oldRight = m_oUser.ADRight;
            if (this.rBtnRW.Checked)
            {
                m_oUser.ADRight = Model.Right.ReadWrite;
            }
            else if (this.rBtnROnly.Checked)
            {
                m_oUser.ADRight = Model.Right.ReadOnly;
            }
            else
            {
                m_oUser.ADRight = Model.Right.None;
            }

            // m_oUser already holds the new right when Update runs. On any failure the old right
            // is put back and the dialog stays open.
            try
            {
                BLL.UserManager manager = BLL.UserManager.getInstance();
                manager.Update(m_oUser);
            }
            catch (BLL.BllException bllError)
            {
                m_oUser.ADRight = oldRight;
                // Only UserNotFound has a resource message; every other BLL error type shows a
                // fixed English text, while non-BLL exceptions show their own message.
                if (BLL.ExceptionType.UserNotFound == bllError.exceptionType)
                {
                    MessageBox.Show(this, Properties.Resources.MSG_USER_NOT_FOUND, this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Utils.Log.log("UI Exception: Edit user information faild. Reason: The specified user can not be found.");
                    return;
                }
                else
                {
                    MessageBox.Show(this, "Unknown exception occurred!", this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Utils.Log.log("UI Exception: Edit user information failed. Reason: Unknown reason.");
                    return;
                }
            }
            catch (Exception ex)
            {
                m_oUser.ADRight = oldRight;
                MessageBox.Show(this, ex.Message, this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                Utils.Log.log("UI Exception: Edit user information failed. Reason: " + ex.Message);
                return;
            }

            MessageBox.Show(this, Properties.Resources.MSG_SUCCEED, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // OK tells the caller that the new right was saved.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
