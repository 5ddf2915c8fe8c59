namespace UI
{
	partial class UserForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ListView m_oUsersListView;
		private System.Windows.Forms.ColumnHeader chUserName;
		private System.Windows.Forms.ColumnHeader chADRights;
		private System.Windows.Forms.Button btnAddUser;
		private System.Windows.Forms.Button btnEditUser;
		private System.Windows.Forms.Button btnDeleteUser;
		private System.Windows.Forms.Button btnChangePassword;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserForm));
			this.m_oUsersListView = new System.Windows.Forms.ListView();
			this.chUserName = new System.Windows.Forms.ColumnHeader();
			this.chADRights = new System.Windows.Forms.ColumnHeader();
			this.btnAddUser = new System.Windows.Forms.Button();
			this.btnEditUser = new System.Windows.Forms.Button();
			this.btnDeleteUser = new System.Windows.Forms.Button();
			this.btnChangePassword = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_oUsersListView
			// 
			this.m_oUsersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chUserName,
            this.chADRights});
			this.m_oUsersListView.FullRowSelect = true;
			this.m_oUsersListView.GridLines = true;
			this.m_oUsersListView.HideSelection = false;
			this.m_oUsersListView.Location = new System.Drawing.Point(2, 2);
			this.m_oUsersListView.MultiSelect = false;
			this.m_oUsersListView.Name = "m_oUsersListView";
			this.m_oUsersListView.Size = new System.Drawing.Size(259, 224);
			this.m_oUsersListView.TabIndex = 0;
			this.m_oUsersListView.UseCompatibleStateImageBehavior = false;
			this.m_oUsersListView.View = System.Windows.Forms.View.Details;
			this.m_oUsersListView.SelectedIndexChanged += new System.EventHandler(this.m_oUsersListView_SelectedIndexChanged);
			// 
			// chUserName
			// 
			this.chUserName.Text = "User";
			this.chUserName.Width = 110;
			// 
			// chADRights
			// 
			this.chADRights.Text = "AD Managing Rights";
			this.chADRights.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.chADRights.Width = 145;
			// 
			// btnAddUser
			// 
			this.btnAddUser.Location = new System.Drawing.Point(279, 20);
			this.btnAddUser.Name = "btnAddUser";
			this.btnAddUser.Size = new System.Drawing.Size(127, 23);
			this.btnAddUser.TabIndex = 1;
			this.btnAddUser.Text = "Add User";
			this.btnAddUser.UseVisualStyleBackColor = true;
			this.btnAddUser.Click += new System.EventHandler(this.btnAddUser_Click);
			// 
			// btnEditUser
			// 
			this.btnEditUser.Location = new System.Drawing.Point(279, 69);
			this.btnEditUser.Name = "btnEditUser";
			this.btnEditUser.Size = new System.Drawing.Size(127, 23);
			this.btnEditUser.TabIndex = 2;
			this.btnEditUser.Text = "Edit User";
			this.btnEditUser.UseVisualStyleBackColor = true;
			this.btnEditUser.Click += new System.EventHandler(this.btnEditUser_Click);
			// 
			// btnDeleteUser
			// 
			this.btnDeleteUser.Location = new System.Drawing.Point(279, 117);
			this.btnDeleteUser.Name = "btnDeleteUser";
			this.btnDeleteUser.Size = new System.Drawing.Size(127, 23);
			this.btnDeleteUser.TabIndex = 3;
			this.btnDeleteUser.Text = "Delete User";
			this.btnDeleteUser.UseVisualStyleBackColor = true;
			this.btnDeleteUser.Click += new System.EventHandler(this.btnDeleteUser_Click);
			// 
			// btnChangePassword
			// 
			this.btnChangePassword.Location = new System.Drawing.Point(279, 165);
			this.btnChangePassword.Name = "btnChangePassword";
			this.btnChangePassword.Size = new System.Drawing.Size(127, 23);
			this.btnChangePassword.TabIndex = 4;
			this.btnChangePassword.Text = "Change Password";
			this.btnChangePassword.UseVisualStyleBackColor = true;
			this.btnChangePassword.Click += new System.EventHandler(this.btnChangePassword_Click);
			// 
			// UserForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(418, 228);
			this.Controls.Add(this.btnChangePassword);
			this.Controls.Add(this.btnDeleteUser);
			this.Controls.Add(this.btnEditUser);
			this.Controls.Add(this.btnAddUser);
			this.Controls.Add(this.m_oUsersListView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UserForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "User Managment Form";
			this.Load += new System.EventHandler(this.UserForm_Load);
			this.ResumeLayout(false);

		}

		#endregion
		
	}
}
