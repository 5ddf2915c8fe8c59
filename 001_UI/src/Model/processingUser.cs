/*
 * Holds a user's authentication type and IP address as two plain settable properties; the
 * constructor sets neither, leaving both at their defaults.
 */
namespace Model
{
    internal class processingUser
    {
        private AuthType m_authType;
        private string m_strIP;

        public AuthType AuthType
        {
            get { return m_authType; }
            set { m_authType = value; }
        }

        public string IP
        {
            get { return m_strIP; }
            set { m_strIP = value; }
        }

        public processingUser()
        {
        }
    }
}
