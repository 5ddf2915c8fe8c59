/*
 * Modal dialog that confirms and carries out the deletion of one user chosen by UID. The caller
 * sets the ID with SetSelectUserId before showing the form. The Load handler looks the user up in
 * the shared UserManager, shows the name, and disables OK if the ID is unset or unknown. OK
 * deletes through UserManager and reports the outcome, closing with DialogResult.OK only on
 * success; Cancel closes with DialogResult.Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;

namespace UI
{
    public class DeleteUser : System.Windows.Forms.Form
    {
        public DeleteUser()
        {
            InitializeComponent();
            // Starts invalid so that a form shown without SetSelectUserId is caught in
            // DeleteUser_Load.
            m_iSelectID = Utils.Constants.INVALID_SELECTED_ID;
            string szCulture = ConfigurationManager.AppSettings["SSOToolCulture"];
            // A missing or empty SSOToolCulture setting leaves the culture as it is; otherwise it
            // changes the culture for every later lookup through Properties.Resources, not just
            // for this form.
            if (szCulture != null && szCulture != "")
            {
                UI.Properties.Resources.Culture = new System.Globalization.CultureInfo(szCulture);
            }
        }

        /// <summary>
        /// Must be called before the dialog is shown, because the ID is read in the Load handler.
        /// </summary>
        public void SetSelectUserId(int iID)
        {
            m_iSelectID = iID;
        }

        private void DeleteUser_Load(object sender, EventArgs e)
        {
            if (Utils.Constants.INVALID_SELECTED_ID == m_iSelectID)
            {
                MessageBox.Show(this, Properties.Resources.MSG_INVALID_SEL_ID, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Utils.Log.log("UI Error: Load delete user dialog failed. Reason: The selected id is invalid.");
                btnOK.Enabled = false;
                return;
            }

            BLL.UserManager oUserManager = BLL.UserManager.getInstance();
            // FindUser searches the users already in memory and does not reload from storage.
            m_oUser = oUserManager.FindUser(m_iSelectID);
            if (null == m_oUser)
            {
                MessageBox.Show(this, Properties.Resources.MSG_USER_NOT_FOUND, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Utils.Log.log("UI Error: Load delete user dialog failed. Reason: The selected user can not be found in DB.");
                btnOK.Enabled = false;
                return;
            }

            // m_oUser is used only to show the name; the deletion itself goes by m_iSelectID.
            txtUserName.Text = m_oUser.UserName;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Delete user form user manager
            try
            {
                BLL.UserManager oUserManager = BLL.UserManager.getInstance();
                // Delete looks the user up again, so a user removed after the dialog opened ends
                // in the UserNotFound branch.
                oUserManager.Delete(m_iSelectID);
            }
            // Exception from BLL
            catch (BLL.BllException ex)
            {
                if (ex.exceptionType == BLL.ExceptionType.UserNotFound)
                {
                    MessageBox.Show(this, Properties.Resources.MSG_USER_NOT_FOUND, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Utils.Log.log("UI Exception: Delete User Failed. Reason: The specified user can not found in DB.");
                }
                else
                {
                    // Should never come here
                    MessageBox.Show(this, "Unknown exception occurred!", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Utils.Log.log("UI Exception: Delete User Failed. Reason: Unknown reason.");
                }
                // Returning here keeps the dialog open, so the user can still cancel.
                return;
            }
            // Other exception
            catch (Exception ex)
            {
                // Any other failure, such as one while writing the list, is shown with its own
                // message.
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Utils.Log.log("UI Exception: Delete User Failed. Reason: " + ex.Message);
                return;
            }

            // Let the user known, modify succeed
            MessageBox.Show(this, Properties.Resources.MSG_SUCCEED, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Reached only when Delete did not throw, so the caller can tell a completed deletion
            // from a cancel.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private int m_iSelectID;
        private Model.User m_oUser;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label lblUserName;
        private System.ComponentModel.IContainer components;

        #region Windows Forms Designer generated code

        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.lblUserName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(264, 63);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(93, 23);
            this.btnCancel.TabIndex = 23;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(264, 22);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(93, 23);
            this.btnOK.TabIndex = 22;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(92, 24);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.ReadOnly = true;
            this.txtUserName.Size = new System.Drawing.Size(139, 20);
            this.txtUserName.TabIndex = 19;
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(19, 26);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new System.Drawing.Size(60, 13);
            this.lblUserName.TabIndex = 18;
            this.lblUserName.Text = "User Name";
            // 
            // DeleteUser
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(388, 116);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblUserName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeleteUser";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Delete User";
            this.Load += new System.EventHandler(this.DeleteUser_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
