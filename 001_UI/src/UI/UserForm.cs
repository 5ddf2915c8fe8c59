/*
 * Windows form that lists users from UserManager and opens add, edit, delete and password dialogs
 * for the selected row. After an add, edit or delete dialog returns OK, it reloads the list and
 * sends a load-user command to the SSO agent through the main form. The right passed to
 * SetConfigUserRight decides at load time whether the list and the Add button can be used.
 * Selecting a row then enables the per-user buttons, and each row's Tag carries the UID that the
 * handlers pass to the dialogs.
 */
using System;
using System.Windows.Forms;
using BLL;
using Model;
using System.Configuration;
using System.Globalization;
using UI.Properties;


namespace UI
{
	public partial class UserForm : Form
	{
		private UserManager m_oUserManager = UserManager.getInstance(); 
		private Model.Right m_userRight;

		public UserForm()
		{
			InitializeComponent();
			// A missing or empty SSOToolCulture setting leaves Resources.Culture unchanged; an
			// unknown culture name makes the CultureInfo constructor throw.
			String culture = ConfigurationManager.AppSettings["SSOToolCulture"];
			if((culture != null)&&(culture !=""))
			{
				Resources.Culture = new CultureInfo(culture);
			}
		}


		/// <summary>
		/// Must be called before the form loads, because UserForm_Load reads the right only once.
		/// </summary>
		public  void SetConfigUserRight(Model.Right configureUserRight)
		{
			m_userRight = configureUserRight;			
		}

		private void UserForm_Load(object sender, EventArgs e)
		{
			btnEditUser.Enabled = false;
			btnDeleteUser.Enabled = false;
			btnChangePassword.Enabled = false;
			// Any right other than ReadWrite also disables the list, so no row can be selected and
			// the edit, delete and password buttons stay off.
			if (m_userRight != Model.Right.ReadWrite)
			{
				btnAddUser.Enabled = false;
				m_oUsersListView.Enabled = false;
			}
			RefreshUserList();
		}

		private bool SendLoadUserCmdToSSOAgent()
		{
			bool bLoadSucceed = false;
			MainForm mainForm = MainForm.getMainForm();
			string strSendCmd = "load user\r\n";
			string strReceivedData;
			string strErrorMsg = "";
			if (mainForm != null)
			{
				// With a null main form nothing is sent, the result stays false and the error box
				// still shows.
				bLoadSucceed = mainForm.SendCmdToSSOAgent(strSendCmd, out strReceivedData, out strErrorMsg);
			}
			if (!bLoadSucceed)
			{
				string strPromptMesgs = UI.Properties.Resources.MSG_NOTIFY_LOAD_USER_FAILED;
				MessageBox.Show(this, strPromptMesgs, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				Utils.Log.log("{0}. Detail:{1}", strPromptMesgs, strErrorMsg);
			}
			else
			{
				Utils.Log.log("Notified SSO Agent to load user");
			}
			return bLoadSucceed;
		}

		private void RefreshUserList()
		{
			m_oUserManager.Load();
			m_oUsersListView.Items.Clear();

			for (int i = 0; i < m_oUserManager.UsersCount; i++)
			{
				User userInfo = m_oUserManager[i];
				ListViewItem lvItem = new ListViewItem();
				lvItem.Text = userInfo.UserName;
				lvItem.SubItems.Add(userInfo.ADRight.ToString());
				// The handlers read the UID back from Tag with Convert.ToInt32, so they do not
				// depend on row order.
				lvItem.Tag = userInfo.UID;
				m_oUsersListView.Items.Add(lvItem);
			}
		}

		private void m_oUsersListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_oUsersListView.SelectedItems.Count == 0)
			{
				btnChangePassword.Enabled = false;
				btnDeleteUser.Enabled = false;
				btnEditUser.Enabled = false;
				return;
			}

			// Protects the built-in admin, matched either by trimmed, case-insensitive name ("
			// Admin " becomes "admin") or by UID 0, the uid that XmlDAL.Utils writes for it; only
			// the password button stays enabled.
			if ((m_oUsersListView.SelectedItems[0].Text.Trim().ToLower() == "admin")
				|| (Convert.ToInt32(m_oUsersListView.SelectedItems[0].Tag) == 0))
			{
				btnDeleteUser.Enabled = false;
				btnEditUser.Enabled = false;
				btnChangePassword.Enabled = true;
				return;
			}
			btnChangePassword.Enabled = true;
			btnDeleteUser.Enabled = true;
			btnEditUser.Enabled = true;
		}

		private void btnAddUser_Click(object sender, EventArgs e)
		{
			AddUser addUserDlg = new AddUser();

			if (addUserDlg.ShowDialog() == DialogResult.OK)
			{
				RefreshUserList();
				SendLoadUserCmdToSSOAgent();
			}
			addUserDlg.Dispose();
		}

		private void btnEditUser_Click(object sender, EventArgs e)
		{
			if (m_oUsersListView.SelectedItems.Count == 0)
			{
				MessageBox.Show(this, UI.Properties.Resources.MSG_SEL_USER_FOR_EDIT, Text, MessageBoxButtons.OK,MessageBoxIcon.Information);
				return;
			}

			int iUID = Convert.ToInt32(m_oUsersListView.SelectedItems[0].Tag);
			EditUser editUserDlg = new EditUser();
			editUserDlg.SetSelectUserId(iUID);
			if (editUserDlg.ShowDialog() == DialogResult.OK)
			{
				RefreshUserList();
				SendLoadUserCmdToSSOAgent();
			}
			editUserDlg.Dispose();
		}


		private void btnDeleteUser_Click(object sender, EventArgs e)
		{

			if (m_oUsersListView.SelectedItems.Count == 0)
			{
				MessageBox.Show(this, UI.Properties.Resources.MSG_SEL_USER_FOR_DEL,Text, MessageBoxButtons.OK,MessageBoxIcon.Information);
				return;
			}

			int iUID = Convert.ToInt32(m_oUsersListView.SelectedItems[0].Tag);
			DeleteUser deleteUserDlg = new DeleteUser();
			deleteUserDlg.SetSelectUserId(iUID);
			if (deleteUserDlg.ShowDialog() == DialogResult.OK)
			{
				RefreshUserList();
				SendLoadUserCmdToSSOAgent();
			}
			deleteUserDlg.Dispose();

		}

		private void btnChangePassword_Click(object sender, EventArgs e)
		{
			if (m_oUsersListView.SelectedItems.Count == 0)
			{
				MessageBox.Show(this, UI.Properties.Resources.MSG_SEL_USER_FOR_CHANGE_PWD, Text, MessageBoxButtons.OK,MessageBoxIcon.Information);
				return;
			}

			int iUID = Convert.ToInt32(m_oUsersListView.SelectedItems[0].Tag);
			ChangePassword changePasswordDlg = new ChangePassword();
			changePasswordDlg.SetSelectUserId(iUID);
			// The agent is notified even when this dialog is cancelled, because the ShowDialog
			// result is not checked.
			changePasswordDlg.ShowDialog();
			changePasswordDlg.Dispose();
			SendLoadUserCmdToSSOAgent();
		}
		
	}
}
