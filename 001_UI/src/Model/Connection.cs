/*
 * Carries one connection's record as plain get/set properties: its type, a true/false status,
 * domain, IP, and version and build as separate strings. No value is checked or derived; every
 * property reads back exactly what was last set.
 */
namespace Model
{
    /// <summary>
    /// One monitor or client connection of the agent, as the Status window lists it.
    /// </summary>
    public class Connection
    {
        private ConnectionType m_connectionType;
        /// <summary>
        /// A single flag that stays false until set.
        /// </summary>
        private bool m_bConnectionStatus;
        private string m_strDomain;
        private string m_strIP;
        /// <summary>
        /// Version and build stay separate strings; nothing here parses or compares them.
        /// </summary>
        private string m_strVersion;
        private string m_strBuild;

        public ConnectionType ConnectionType
        {
            get { return m_connectionType; }
            set { m_connectionType = value; }
        }

        public bool ConnectionStatus
        {
            get { return m_bConnectionStatus; }
            set { m_bConnectionStatus = value; }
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

        public string Version
        {
            get { return m_strVersion; }
            set { m_strVersion = value; }
        }

        public string Build
        {
            get { return m_strBuild; }
            set { m_strBuild = value; }
        }
    }
}
