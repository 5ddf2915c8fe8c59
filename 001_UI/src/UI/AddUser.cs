/*
 * Collects a new user's name, password twice, user type and two rights, checks them, and on OK
 * hands the trimmed values to UserManager.Add. Checks run in a fixed order and stop at the first
 * failure, which shows a message and moves focus to the field at fault. If Add throws, the message
 * is shown and logged and the dialog stays open; only a successful add closes it with
 * DialogResult.OK.
 */
using System;
using System.Windows.Forms;

namespace UI
{
    /// <summary>
    /// The Add User dialog of User Management. It adds the user through UserManager.Add, which
    /// writes Users.xml; UserForm then tells the agent to reload the users.
    /// </summary>
    public class AddUser : System.Windows.Forms.Form
    {
        public AddUser()
        {
            InitializeComponent();
            // An SSOToolCulture app setting, when present and non-empty, switches the shared
            // resource culture that the message texts come from; the texts set in
            // InitializeComponent are literal and stay as they are.
            string szCulture = System.Configuration.ConfigurationManager.AppSettings["SSOToolCulture"];
            if (szCulture != null && szCulture != "")
            {
                UI.Properties.Resources.Culture = new System.Globalization.CultureInfo(szCulture);
            }
            // Each combo box lists every value of its enum, so SelectedItem holds an enum value
            // that btnOK_Click casts back directly.
            cbUserType.DataSource = Enum.GetValues(typeof(Model.UserType));
            cbADRight.DataSource = Enum.GetValues(typeof(Model.Right));
            cbUserRight.DataSource = Enum.GetValues(typeof(Model.Right));
        }

        private void AddUser_Load(object sender, EventArgs e)
        {
            // New users start as type user, with read-only domain management rights and no user
            // management rights.
            cbUserType.SelectedItem = Model.UserType.user;
            cbADRight.SelectedItem = Model.Right.ReadOnly;
            cbUserRight.SelectedItem = Model.Right.None;
        }

        private bool IsValidFields()
        {
            if (txtUserName.Text.Trim() == "")
            {
                MessageBox.Show(this, Properties.Resources.MSG_UNAME_CANNOT_EMPTY, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                txtUserName.Text = "";
                txtUserName.Focus();
                return false;
            }

            // Whitespace-only passwords count as empty, since the text is trimmed first.
            if (txtPwd.Text.Trim() == "" || txtCfmPwd.Text.Trim() == "")
            {
                MessageBox.Show(this, Properties.Resources.MSG_USER_INFO_CANNOT_EMPTY, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                txtPwd.Focus();
                return false;
            }

            // Both entries are compared after trimming, so "abc " and "abc" match, and the trimmed
            // text is what Add receives.
            if (txtPwd.Text.Trim() != txtCfmPwd.Text.Trim())
            {
                MessageBox.Show(this, Properties.Resources.MSG_PWD_NOT_MATCH, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                txtCfmPwd.SelectAll();
                txtCfmPwd.Focus();
                return false;
            }

            // Names are compared as UserManager.FindUser does: any case, trimmed.
            if (null != BLL.UserManager.getInstance().FindUser(txtUserName.Text.Trim()))
            {
                MessageBox.Show(this, Properties.Resources.MSG_UNAME_EXISTS, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                txtUserName.SelectAll();
                txtUserName.Focus();
                return false;
            }
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!IsValidFields())
            {
                return;
            }

            // Any exception from getInstance or Add is shown, logged and leaves the dialog open so
            // the entry can be retried.
            try
            {
                BLL.UserManager oUserManager = BLL.UserManager.getInstance();
                oUserManager.Add(txtUserName.Text.Trim(), txtPwd.Text.Trim(), (Model.UserType)cbUserType.SelectedItem,
                                 (Model.Right)cbADRight.SelectedItem, (Model.Right)cbUserRight.SelectedItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Utils.Log.log("UI Exception: Add User Failed. Reason: " + ex.Message);
                return;
            }

            MessageBox.Show(this, Properties.Resources.MSG_SUCCEED, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Only this path returns OK; Cancel returns Cancel, and a failed check or add leaves
            // the form open.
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
        private System.Windows.Forms.TextBox txtPwd;
        private System.Windows.Forms.Label lblPwd;
        private System.Windows.Forms.TextBox txtCfmPwd;
        private System.Windows.Forms.Label lblCfmPwd;
        private System.Windows.Forms.ComboBox cbUserType;
        private System.Windows.Forms.Label lblUserType;
        private System.Windows.Forms.ComboBox cbADRight;
        private System.Windows.Forms.Label lblADRight;
        private System.Windows.Forms.ComboBox cbUserRight;
        private System.Windows.Forms.Label lblUserRight;
        private System.ComponentModel.IContainer components = null;

        #region Windows Forms Designer generated code

        /// <summary>
        /// Tab order runs through the six inputs, then OK and Cancel; Enter triggers OK through
        /// AcceptButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtPwd = new System.Windows.Forms.TextBox();
            this.lblPwd = new System.Windows.Forms.Label();
            this.txtCfmPwd = new System.Windows.Forms.TextBox();
            this.lblCfmPwd = new System.Windows.Forms.Label();
            this.cbUserType = new System.Windows.Forms.ComboBox();
            this.lblUserType = new System.Windows.Forms.Label();
            this.cbADRight = new System.Windows.Forms.ComboBox();
            this.lblADRight = new System.Windows.Forms.Label();
            this.cbUserRight = new System.Windows.Forms.ComboBox();
            this.lblUserRight = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(351, 69);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(93, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(351, 28);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(93, 23);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(24, 33);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Text = "User Name";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(190, 31);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(139, 20);
            this.txtUserName.TabIndex = 0;
            // 
            // lblPwd
            // 
            this.lblPwd.AutoSize = true;
            this.lblPwd.Location = new System.Drawing.Point(24, 63);
            this.lblPwd.Name = "lblPwd";
            this.lblPwd.Text = "Password";
            // 
            // txtPwd
            // 
            this.txtPwd.Location = new System.Drawing.Point(190, 61);
            this.txtPwd.Name = "txtPwd";
            this.txtPwd.PasswordChar = '*';
            this.txtPwd.Size = new System.Drawing.Size(139, 20);
            this.txtPwd.TabIndex = 1;
            // 
            // lblCfmPwd
            // 
            this.lblCfmPwd.AutoSize = true;
            this.lblCfmPwd.Location = new System.Drawing.Point(24, 93);
            this.lblCfmPwd.Name = "lblCfmPwd";
            this.lblCfmPwd.Text = "Confirm Password";
            // 
            // txtCfmPwd
            // 
            this.txtCfmPwd.Location = new System.Drawing.Point(190, 91);
            this.txtCfmPwd.Name = "txtCfmPwd";
            this.txtCfmPwd.PasswordChar = '*';
            this.txtCfmPwd.Size = new System.Drawing.Size(139, 20);
            this.txtCfmPwd.TabIndex = 2;
            // 
            // lblUserType
            // 
            this.lblUserType.AutoSize = true;
            this.lblUserType.Location = new System.Drawing.Point(24, 123);
            this.lblUserType.Name = "lblUserType";
            this.lblUserType.Text = "User Type";
            // 
            // cbUserType
            // 
            this.cbUserType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUserType.Location = new System.Drawing.Point(190, 121);
            this.cbUserType.Name = "cbUserType";
            this.cbUserType.Size = new System.Drawing.Size(139, 21);
            this.cbUserType.TabIndex = 3;
            // 
            // lblADRight
            // 
            this.lblADRight.AutoSize = true;
            this.lblADRight.Location = new System.Drawing.Point(24, 153);
            this.lblADRight.Name = "lblADRight";
            this.lblADRight.Text = "Domain Management Rights";
            // 
            // cbADRight
            // 
            this.cbADRight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbADRight.Location = new System.Drawing.Point(190, 151);
            this.cbADRight.Name = "cbADRight";
            this.cbADRight.Size = new System.Drawing.Size(139, 21);
            this.cbADRight.TabIndex = 4;
            // 
            // lblUserRight
            // 
            this.lblUserRight.AutoSize = true;
            this.lblUserRight.Location = new System.Drawing.Point(24, 183);
            this.lblUserRight.Name = "lblUserRight";
            this.lblUserRight.Text = "User Management Rights";
            // 
            // cbUserRight
            // 
            this.cbUserRight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUserRight.Location = new System.Drawing.Point(190, 181);
            this.cbUserRight.Name = "cbUserRight";
            this.cbUserRight.Size = new System.Drawing.Size(139, 21);
            this.cbUserRight.TabIndex = 5;
            // 
            // AddUser
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(474, 225);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblPwd);
            this.Controls.Add(this.txtPwd);
            this.Controls.Add(this.lblCfmPwd);
            this.Controls.Add(this.txtCfmPwd);
            this.Controls.Add(this.lblUserType);
            this.Controls.Add(this.cbUserType);
            this.Controls.Add(this.lblADRight);
            this.Controls.Add(this.cbADRight);
            this.Controls.Add(this.lblUserRight);
            this.Controls.Add(this.cbUserRight);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddUser";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Add User";
            this.Load += new System.EventHandler(this.AddUser_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
