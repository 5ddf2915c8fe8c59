namespace BLL
{
    /// <summary>
    /// The signed-on user of the tool, kept by Authentication.
    /// </summary>
    public class Session
    {
        private Model.User m_oUser;

        public Session(Model.User oUser)
        {
            m_oUser = oUser;
        }

        public bool IsSameUser(string szUserName)
        {
            // User names are compared as UserManager.FindUser does: any case, trimmed.
            return m_oUser.UserName.ToUpper().Trim() == szUserName.ToUpper().Trim();
        }

        public Model.User getUser()
        {
            return m_oUser;
        }

        /// <summary>
        /// True when the user's right is at least eRight (None &lt; ReadOnly &lt; ReadWrite):
        /// its ADRight when bADRight is set, otherwise its UserRight.
        /// </summary>
        public bool IsGERight(Model.Right eRight, bool bADRight)
        {
            Model.Right eUserRight = bADRight ? m_oUser.ADRight : m_oUser.UserRight;
            return eUserRight >= eRight;
        }
    }
}
