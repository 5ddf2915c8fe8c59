/*
 * Shows a modal dialog that changes one stored user's password. The caller passes the target id
 * through SetSelectUserId before showing the form. The Load handler then fetches that user from
 * the UserManager singleton, fills the fields and keeps the record in m_oUser. On OK, the inputs
 * are checked against that record, and if they pass, the trimmed new password is handed to the
 * UserManager and the outcome is reported through message boxes and DialogResult. If the id is
 * invalid or the user cannot be found, Load disables the OK button instead.
 */
using System;
using System.Windows.Forms;

namespace UI
{
    public partial class ChangePassword : Form
    {
        #region Member Variable
        /// <summary>
        /// Starts at the invalid sentinel, so a form shown without a prior SetSelectUserId call is
        /// caught in Load.
        /// </summary>
        private int m_iSelectID;
        /// <summary>
        /// Set only by Load; IsValidFields reads its Password, so validation depends on Load having
        /// found the user, which is also the only case where OK stays enabled.
        /// </summary>
        private Model.User m_oUser = null;
        #endregion

        #region Constructor
        public ChangePassword()
        {
            InitializeComponent();
            m_iSelectID = Utils.Constants.INVALID_SELECTED_ID;

            // Optional app setting; a non-empty value switches the culture used to look up the
            // resource strings shown in this form's message boxes.
            string culture = System.Configuration.ConfigurationManager.AppSettings["SSOToolCulture"];
            if (culture != null && culture != "")
            {
                UI.Properties.Resources.Culture = new System.Globalization.CultureInfo(culture);
            }
        }
        #endregion

        #region Public Method is used to set the user id of selected user to this ChangePassword form instance to decide which user's password will be changed
        /// <summary>
        /// Must be called before the form loads, because Load reads the id once to fetch the user.
        /// </summary>
        public void SetSelectUserId(int iID)
        {
            this.m_iSelectID = iID;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// According to defined logic to validate that whether the field content is valid.
        /// </summary>
        /// <returns></returns>
        private bool IsValidFields()
        {

            //Password and confirm password can not be null
            if (txtPwd.Text.Trim() == "")
            {
                // All checks compare trimmed text, so a box holding only spaces counts as empty
                // and is cleared before focus returns to it.
                MessageBox.Show(this,
                                UI.Properties.Resources.MSG_INPUT_PWD,
                                this.Text,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                txtPwd.Text = "";
                txtPwd.Focus();
                return false;
            }

            if (txtCfmPwd.Text.Trim() == "")
            {
                MessageBox.Show(this,
                                UI.Properties.Resources.MSG_INPUT_CONFIRM_PWD,
                                this.Text,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                txtCfmPwd.Text = "";
                txtCfmPwd.Focus();
                return false;
            }
            //Comparing the password and confirm password of ChangePassword form got input password value wit the Text property value of txtPwd and txtCfmPwd
            if (txtPwd.Text.Trim() != txtCfmPwd.Text.Trim())
            {
                MessageBox.Show(this,
                                UI.Properties.Resources.MSG_PWD_NOT_MATCH,
                                this.Text,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                txtCfmPwd.SelectAll();
                txtCfmPwd.Focus();
                return false;
            }

            // Load pads short passwords with spaces, and trimming strips that padding, so pressing
            // OK without edits usually lands here; the dialog then closes as Cancel without
            // saving.
            if (this.m_oUser.Password == txtPwd.Text.Trim())
            {
                string strText = this.m_oUser.UserName + UI.Properties.Resources.MSG_PWD_NO_CHANGE;
                MessageBox.Show(this,
                                strText,
                                "Notice",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);

                this.DialogResult = DialogResult.Cancel;
                this.Close();
                return false;
            }

            return true;
        }

        #endregion

        #region Event Handler
        private void ChangePassword_Load(object sender, EventArgs e)
        {

            // Warns and disables OK instead of closing, so the user can only leave with Cancel.
            if (Utils.Constants.INVALID_SELECTED_ID == m_iSelectID)
            {
                MessageBox.Show(this,
                                UI.Properties.Resources.MSG_INVALID_SEL_ID,
                                this.Text,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);

                Utils.Log.log("UI Error: Load change password dialog failed. Reason: The selected id is invalid.");
                btnOK.Enabled = false;
                return;
            }

            BLL.UserManager um = BLL.UserManager.getInstance();

            m_oUser = um.FindUser(m_iSelectID);

            if (null == m_oUser)
            {

                MessageBox.Show(this,
                                UI.Properties.Resources.MSG_USER_NOT_FOUND,
                                this.Text,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);

                Utils.Log.log("UI Error: Load change password dialog failed. Reason: Can not find the specified user in DB.");
                btnOK.Enabled = false;
                return;
            }

            txtUserName.Text = m_oUser.UserName;
            // Pads so the masked box shows at least DISPLAY_PASSWORD_COUNT characters; e.g. with a
            // count of 8, "abc" becomes "abc" plus five spaces, shown as eight mask characters.
            if (m_oUser.Password.Length < Utils.Constants.DISPLAY_PASSWORD_COUNT)
            {
                txtPwd.Text = m_oUser.Password.PadRight(Utils.Constants.DISPLAY_PASSWORD_COUNT, ' ');
                txtCfmPwd.Text = m_oUser.Password.PadRight(Utils.Constants.DISPLAY_PASSWORD_COUNT, ' ');
            }
            else
            {
                txtPwd.Text = m_oUser.Password;
                txtCfmPwd.Text = m_oUser.Password;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // IsValidFields may already have closed the form on an unchanged password, so nothing
            // further may run here.
            if (!IsValidFields())
            {
                return;
            }

            try
            {
                BLL.UserManager um = BLL.UserManager.getInstance();
                // Stores the same trimmed value that passed validation.
                um.ChangePassword(this.m_iSelectID, txtPwd.Text.Trim());
            }
            catch (BLL.BllException bllException)
            {
                // Every failure path shows a message, logs the reason and returns, leaving the
                // dialog open so the user can retry or cancel.
                switch (bllException.exceptionType)
                {
                    case BLL.ExceptionType.UserNotFound:
                        {
                            MessageBox.Show(this,
                                          UI.Properties.Resources.MSG_USER_NOT_FOUND,
                                          this.Text,
                                          MessageBoxButtons.OK,
                                          MessageBoxIcon.Error);
                            Utils.Log.log("UI Exception: Change user's password failed. Reason: The specified user can not be found in DB.");
                            return;
                        }
                    default:
                        {
                            MessageBox.Show(this,
                                          "Unknown exception occurred!",
                                          this.Text,
                                          MessageBoxButtons.OK,
                                          MessageBoxIcon.Error);
                            Utils.Log.log("UI Exception: Change user's password failed. Reason: Unknown reason.");
                            return;
                        }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this,
                                ex.Message,
                                this.Text,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                Utils.Log.log("UI Exception: Change user's password Failed. Reason: " + ex.Message);
                return;
            }

            // Only reached when ChangePassword did not throw, so the caller sees OK only after a
            // successful save.
            this.DialogResult = DialogResult.OK;
            string strText = txtUserName.Text + UI.Properties.Resources.MSG_PWD_CHANGED;
            MessageBox.Show(this,
                            strText,
                            this.Text,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Leaves the stored password untouched; the caller can tell this outcome apart from a
            // save through DialogResult.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        #endregion
    }
}
