/*
 * Takes a user name and password and passes them to Authentication.Logon, reporting the outcome
 * through DialogResult. The user list is loaded from UserManager when the form loads, before any
 * sign-on attempt. Only a non-blank name reaches Logon, and any exception from Logon is treated as
 * a wrong name or password. The process keeps one form object, reached through getInstance.
 */
using System;
using System.Windows.Forms;
using BLL;

namespace UI
{
    /// <summary>
    /// The sign-on dialog MainForm shows first. It closes as OK once Authentication.Logon has
    /// accepted the name and password; a refused sign-on keeps it open, Cancel ends the tool.
    /// </summary>
    public class LogOnForm : System.Windows.Forms.Form
    {
        private static LogOnForm m_Instance;

        /// <summary>
        /// Creates the form on the first call and returns that same object afterwards; the private
        /// constructor makes this the only way to get one.
        /// </summary>
        public static LogOnForm getInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new LogOnForm();
            }
            return m_Instance;
        }

        private LogOnForm()
        {
            InitializeComponent();
        }

        private void LogOnForm_Load(object sender, EventArgs e)
        {
            // The users are loaded before any sign-on; on a first run XmlDAL creates the built-in
            // users here.
            try
            {
                UserManager.getInstance().Load();
            }
            catch (Exception ex)
            {
                // A load failure is shown and logged, but the dialog stays open, so a sign-on can
                // still be tried.
                MessageBox.Show(this, Properties.Resources.MSG_LOAD_DATA_FAILED + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Utils.Log.log("UI Error: Load users for logon failed. Reason: " + ex.Message);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Trim makes a name of only spaces count as empty; the same trimmed name is passed to
            // Logon and logged, while the password is passed exactly as typed.
            if (txtUserName.Text.Trim() == "")
            {
                MessageBox.Show(this, Properties.Resources.MSG_INPUT_TIP, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                txtUserName.Focus();
                return;
            }

            try
            {
                Authentication.getInstance().Logon(txtUserName.Text.Trim(), txtPassword.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Properties.Resources.MSG_USER_OR_PWD_WRONG, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Utils.Log.log("UI Error: User {0} failed to logon. Reason: {1}", txtUserName.Text.Trim(), ex.Message);
                // Only the password is cleared, so the user can retype it without entering the
                // name again.
                txtPassword.Text = "";
                txtPassword.Focus();
                return;
            }

            Utils.Log.log("User {0} logged on.", txtUserName.Text.Trim());
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblPassword;
        private System.ComponentModel.IContainer components = null;

        #region Windows Forms Designer generated code

        /// <summary>
        /// AcceptButton and CancelButton set here make Enter act as OK and Escape act as Cancel;
        /// the password box masks its text with '*'.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(264, 63);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(93, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(264, 22);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(93, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(92, 24);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(139, 20);
            this.txtUserName.TabIndex = 0;
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(19, 26);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new System.Drawing.Size(60, 13);
            this.lblUserName.Text = "User Name";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(92, 65);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(139, 20);
            this.txtPassword.TabIndex = 1;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(19, 67);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(53, 13);
            this.lblPassword.Text = "Password";
            // 
            // LogOnForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(388, 116);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPassword);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LogOnForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Log On";
            this.Load += new System.EventHandler(this.LogOnForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
