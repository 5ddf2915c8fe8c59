/*
 * Reduces an array of contact priorities to four flags, one each for SSO client, event log
 * monitor, Exchange monitor and Active Directory server. Each flag says whether that kind of
 * contact appears anywhere in the array. The flags are set once in the constructor and exposed
 * read-only. Order and duplicates in the array make no difference, and values without a case, such
 * as UNSET_PRIORITY, set no flag.
 */
using System.Timers;
using System.Net.Sockets;
using System.Security.Cryptography;

using System.ServiceProcess;
using Microsoft.Win32;
using System.Security.Principal;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;  

namespace jalsavel
{
    class SSOAgentContactsComponents
    {
        // properties
        private bool m_IsWithSSOClient;
        public bool isWithSSOClient
        {
            get{return m_IsWithSSOClient;}
        }

        private bool m_IsWithELM;
        public bool isWithELM
        {
            get{return m_IsWithELM;}
        }

        private bool m_IsWithEM;
        public bool isWithEM
        {
            get{return m_IsWithEM;}
        }

        private bool m_IsWithActiveDirectory;
        public bool isWithActiveDirectory
        {
            get{return m_IsWithActiveDirectory;}
        }

        /// <summary>
        /// A null array throws at the foreach; an empty one leaves every flag false. For example, {
        /// EVENT_LOG_MONITOR, SSOCLIENT } sets only isWithELM and isWithSSOClient.
        /// </summary>
        public SSOAgentContactsComponents(types_namespace.SSOAgentContactsPriority[] priorityArray)
        {
            m_IsWithSSOClient = false;
            m_IsWithELM = false;
            m_IsWithEM = false;
            m_IsWithActiveDirectory = false;

            foreach(types_namespace.SSOAgentContactsPriority priority in priorityArray)
            {
                switch (priority)
                {
                    case types_namespace.SSOAgentContactsPriority.SSOCLIENT: 
                        m_IsWithSSOClient = true; break;
                    case types_namespace.SSOAgentContactsPriority.EVENT_LOG_MONITOR: 
                        m_IsWithELM = true; break;
                    case types_namespace.SSOAgentContactsPriority.EXCHANGE_MONITOR: 
                        m_IsWithEM = true; break;
                    case types_namespace.SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER: 
                        m_IsWithActiveDirectory = true; break;
                }
            }
        }
    }
}
