namespace UI
{
    partial class Edit_Domain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtSearchingPwd = new System.Windows.Forms.TextBox();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtIP = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDomainName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtCfmPwd = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtNetbiosDomain = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbtnUpnPre = new System.Windows.Forms.RadioButton();
            this.rbtnUpnPost = new System.Windows.Forms.RadioButton();
            this.rbtnDn = new System.Windows.Forms.RadioButton();
            this.txtUpnPre = new System.Windows.Forms.TextBox();
            this.txtUpnPost = new System.Windows.Forms.TextBox();
            this.txtSearchingDN = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(471, 66);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(93, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(471, 28);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(93, 23);
            this.btnOK.TabIndex = 7;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // txtSearchingPwd
            // 
            this.txtSearchingPwd.Location = new System.Drawing.Point(178, 342);
            this.txtSearchingPwd.Name = "txtSearchingPwd";
            this.txtSearchingPwd.PasswordChar = '*';
            this.txtSearchingPwd.Size = new System.Drawing.Size(241, 20);
            this.txtSearchingPwd.TabIndex = 5;
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(197, 134);
            this.txtPort.MaxLength = 5;
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(88, 20);
            this.txtPort.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(27, 136);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 13);
            this.label3.TabIndex = 20;
            this.label3.Text = "Port:";
            // 
            // txtIP
            // 
            this.txtIP.Location = new System.Drawing.Point(197, 108);
            this.txtIP.Name = "txtIP";
            this.txtIP.Size = new System.Drawing.Size(241, 20);
            this.txtIP.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(27, 84);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(419, 13);
            this.label2.TabIndex = 18;
            this.label2.Text = "IP Addresses of Domain Controller (using semicolon between IP, e.g.,10.0.0.1;10.0" +
                ".0.2):";
            // 
            // txtDomainName
            // 
            this.txtDomainName.Location = new System.Drawing.Point(197, 26);
            this.txtDomainName.Name = "txtDomainName";
            this.txtDomainName.ReadOnly = true;
            this.txtDomainName.Size = new System.Drawing.Size(241, 20);
            this.txtDomainName.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 13);
            this.label1.TabIndex = 16;
            this.label1.Text = "Domain Name:";
            // 
            // txtCfmPwd
            // 
            this.txtCfmPwd.Location = new System.Drawing.Point(178, 375);
            this.txtCfmPwd.MaxLength = 255;
            this.txtCfmPwd.Name = "txtCfmPwd";
            this.txtCfmPwd.PasswordChar = '*';
            this.txtCfmPwd.Size = new System.Drawing.Size(241, 20);
            this.txtCfmPwd.TabIndex = 6;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(26, 376);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(93, 13);
            this.label6.TabIndex = 33;
            this.label6.Text = "Confirm password:";
            // 
            // txtNetbiosDomain
            // 
            this.txtNetbiosDomain.Location = new System.Drawing.Point(197, 52);
            this.txtNetbiosDomain.MaxLength = 255;
            this.txtNetbiosDomain.Name = "txtNetbiosDomain";
            this.txtNetbiosDomain.Size = new System.Drawing.Size(241, 20);
            this.txtNetbiosDomain.TabIndex = 35;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(27, 55);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(122, 13);
            this.label7.TabIndex = 34;
            this.label7.Text = "NetBIOS Domain Name:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(26, 344);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(144, 13);
            this.label5.TabIndex = 37;
            this.label5.Text = "Password of Searching User:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbtnUpnPre);
            this.groupBox1.Controls.Add(this.rbtnUpnPost);
            this.groupBox1.Controls.Add(this.rbtnDn);
            this.groupBox1.Controls.Add(this.txtUpnPre);
            this.groupBox1.Controls.Add(this.txtUpnPost);
            this.groupBox1.Controls.Add(this.txtSearchingDN);
            this.groupBox1.Location = new System.Drawing.Point(20, 159);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(432, 178);
            this.groupBox1.TabIndex = 38;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Searching User (not case sensitive)";
            // 
            // rbtnUpnPre
            // 
            this.rbtnUpnPre.AutoSize = true;
            this.rbtnUpnPre.Location = new System.Drawing.Point(12, 121);
            this.rbtnUpnPre.Name = "rbtnUpnPre";
            this.rbtnUpnPre.Size = new System.Drawing.Size(235, 17);
            this.rbtnUpnPre.TabIndex = 10;
            this.rbtnUpnPre.Text = "Pre-Windows 2000 (netbiosDomain\\ssouser)";
            this.rbtnUpnPre.UseVisualStyleBackColor = true;
            this.rbtnUpnPre.CheckedChanged += new System.EventHandler(this.rbtn_CheckedChanged);
            // 
            // rbtnUpnPost
            // 
            this.rbtnUpnPost.AutoSize = true;
            this.rbtnUpnPost.Location = new System.Drawing.Point(12, 71);
            this.rbtnUpnPost.Name = "rbtnUpnPost";
            this.rbtnUpnPost.Size = new System.Drawing.Size(266, 17);
            this.rbtnUpnPost.TabIndex = 8;
            this.rbtnUpnPost.Text = "User Principal Name (UPN) (ssouser@domain.com)";
            this.rbtnUpnPost.UseVisualStyleBackColor = true;
            this.rbtnUpnPost.CheckedChanged += new System.EventHandler(this.rbtn_CheckedChanged);
            // 
            // rbtnDn
            // 
            this.rbtnDn.AutoSize = true;
            this.rbtnDn.Location = new System.Drawing.Point(12, 20);
            this.rbtnDn.Name = "rbtnDn";
            this.rbtnDn.Size = new System.Drawing.Size(349, 17);
            this.rbtnDn.TabIndex = 6;
            this.rbtnDn.Text = "Distinguished Name (DN) (cn=ssouser,cn=users,dc=domain,dc=com)";
            this.rbtnDn.UseVisualStyleBackColor = true;
            this.rbtnDn.CheckedChanged += new System.EventHandler(this.rbtn_CheckedChanged);
            // 
            // txtUpnPre
            // 
            this.txtUpnPre.Location = new System.Drawing.Point(158, 144);
            this.txtUpnPre.Name = "txtUpnPre";
            this.txtUpnPre.Size = new System.Drawing.Size(240, 20);
            this.txtUpnPre.TabIndex = 11;
            // 
            // txtUpnPost
            // 
            this.txtUpnPost.Location = new System.Drawing.Point(158, 98);
            this.txtUpnPost.Name = "txtUpnPost";
            this.txtUpnPost.Size = new System.Drawing.Size(240, 20);
            this.txtUpnPost.TabIndex = 9;
            // 
            // txtSearchingDN
            // 
            this.txtSearchingDN.Location = new System.Drawing.Point(158, 45);
            this.txtSearchingDN.Name = "txtSearchingDN";
            this.txtSearchingDN.Size = new System.Drawing.Size(240, 20);
            this.txtSearchingDN.TabIndex = 7;
            // 
            // Edit_Domain
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(584, 421);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtNetbiosDomain);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtCfmPwd);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtSearchingPwd);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtIP);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtDomainName);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Edit_Domain";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Domain";
            this.Load += new System.EventHandler(this.EditDomain_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnCancel;

        protected System.Windows.Forms.Button btnOK;
        protected System.Windows.Forms.TextBox txtSearchingPwd;
        protected System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.Label label3;
        protected System.Windows.Forms.TextBox txtIP;
        private System.Windows.Forms.Label label2;
        protected System.Windows.Forms.TextBox txtDomainName;
        private System.Windows.Forms.Label label1;
        protected System.Windows.Forms.TextBox txtCfmPwd;
        private System.Windows.Forms.Label label6;
        protected System.Windows.Forms.TextBox txtNetbiosDomain;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbtnUpnPre;
        protected System.Windows.Forms.RadioButton rbtnUpnPost;
        protected System.Windows.Forms.RadioButton rbtnDn;
        protected System.Windows.Forms.TextBox txtUpnPre;
        protected System.Windows.Forms.TextBox txtUpnPost;
        protected System.Windows.Forms.TextBox txtSearchingDN;

    }
}
