/*
 * Holds one authenticated user's record as plain get/set properties: auth type, domain, IP, user
 * name and time of authentication. Nothing is checked or converted, so each property reads back
 * exactly what was last set.
 */
namespace Model
{
    /// <summary>
    /// One authenticated user of the agent, as the Status window lists it.
    /// </summary>
    public class AuthUser
    {
        private AuthType m_authType;
        private string m_strDomain;
        private string m_strIP;
        private string m_strUsername;
        /// <summary>
        /// The time is kept as text and returned in whatever format the caller supplied.
        /// </summary>
        private string m_strAuthTime;

        public AuthType AuthType
        {
            get { return m_authType; }
            set { m_authType = value; }
        }

        public string Domain
        {
            get { return m_strDomain; }
            set { m_strDomain = value; }
        }

        public string IP
        {
            get { return m_strIP; }
            set { m_strIP = value; }
        }

        public string Username
        {
            get { return m_strUsername; }
            set { m_strUsername = value; }
        }

        public string AuthTime
        {
            get { return m_strAuthTime; }
            set { m_strAuthTime = value; }
        }
    }
}
