/*
 * Holds one tool user as plain get/set properties: an ID, name, password, user type and two
 * separate rights, one for domain management and one for user management. Nothing is checked on
 * set.
 */
namespace Model
{
    /// <summary>
    /// One user of the tool, as stored in Users.xml. UserManager.Add assigns the UID.
    /// </summary>
    public class User
    {
        private int m_iUID;
        private string m_strUserName;
        /// <summary>
        /// Holds the password string exactly as set; this class neither hashes nor checks it.
        /// </summary>
        private string m_strPassword;
        private UserType m_eUserType;
        /// <summary>
        /// Session.IsGERight reads this right when asked for the AD right, and UserRight otherwise.
        /// </summary>
        private Right m_eADRight;
        private Right m_eUserRight;

        public int UID
        {
            get { return m_iUID; }
            set { m_iUID = value; }
        }
        public string UserName
        {
            get { return m_strUserName; }
            set { m_strUserName = value; }
        }
        public string Password
        {
            get { return m_strPassword; }
            set { m_strPassword = value; }
        }
        public UserType UserType
        {
            get { return m_eUserType; }
            set { m_eUserType = value; }
        }
        public Right ADRight
        {
            get { return m_eADRight; }
            set { m_eADRight = value; }
        }
        public Right UserRight
        {
            get { return m_eUserRight; }
            set { m_eUserRight = value; }
        }
    }
}
