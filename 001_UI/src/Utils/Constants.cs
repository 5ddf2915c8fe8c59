/*
 * Holds compile-time constants shared across the tool: network ports, timing and size limits, XML
 * and INI file names, element names for the event log monitor settings, line-terminated text
 * commands, labels for status output, and configuration defaults. Every member is a const, so
 * callers get the values inlined at compile time and must be recompiled to pick up a change.
 */
using System;

namespace Utils
{
    public class Constants
    {
        public const int DISPLAY_PASSWORD_COUNT = 10;
        /// <summary>
        /// A negative value, so it can never equal a zero-based list index.
        /// </summary>
        public const int INVALID_SELECTED_ID = -1;
        /// <summary>
        /// The agent server, event log monitor, exchange monitor and client ports are four distinct
        /// fixed TCP port numbers.
        /// </summary>
        public const int SSO_AGENT_SERVER_PORT = 4114 ; 
        public const int SSO_ELM_PORT = 4135;
        public const int SSO_EXMON_PORT = 4136;
        public const int SSO_CLIENT_PORT = 4116;
        public const int TIME_MILLI_SECONDS = 500;  //ms
        /// <summary>
        /// 1048576 bytes is 1024 × 1024.
        /// </summary>
        public const int MAX_LOG_FILE_LENGTH = 1048576; //1M

        public const int DEFAULT_UPDATING_INTERVALS = 40;
        public const string LANGUAGE_CULTRUE = "SSOToolCulture";

        public const string USER_XML_NAME = "Users.xml";
        public const string ADINFO_XML_NAME = "AdInfos.xml";
        public const string ELMS_XML_NAME = "EventLogMonitors.xml";
        public const string SSOCONFIG_XML_NAME = "SSOConfig.xml";
        public const string SSOGUITOOL_INI_NAME = "SSOGUITool.ini";
        public const string SSOGUITOOL_INI_CONFIG = "Config";
        public const string SSOGUITOOL_INI_AuthenticationType = "AuthenticationType";

        public const string ELM_SETTINGS_NODE = "Settings";
        public const string ELM_SETTINGS_VERSION = "Version";
        /// <summary>
        /// Numeric value paired with the Version element name above it; the element names
        /// themselves are plain strings.
        /// </summary>
        public const int ELM_SETTINGS_VERSION_NUM = 2;
        public const string ELM_AD_MODE_NODE = "ADMode";
        public const string ELM_PRIORITY_NODE = "Priority";
        public const string ELM_CONTACTS_NODE = "Contacts";
        public const string ELM_ELMS_NODE = "ELMS";
        public const string ELM_ELM_NODE = "ELM";
        public const string ELM_DOMAIN_ENTRY = "Domain";
        public const string ELM_IP_ENTRY = "IP";
        public const string ELM_TYPE_ENTRY = "Type";
        public const string EM_INTERVAL_ENTRY = "Interval";

        public const string DES_KEY_NAME = "SAGTKEYNAME";
        public const string DES_KEY = "CHANGEME";
        public const string DES_IV = "CHANGEIV";

        /// <summary>
        /// Each command ends in CRLF, so it is a complete text line as it stands and needs no
        /// terminator added before sending.
        /// </summary>
        public const string COMMAND_LOAD_CONFIG = "load config\r\n";
        public const string COMMAND_LOAD_USER = "load user\r\n";
        public const string COMMAND_LOAD_ELMS = "load eventlogmonitors\r\n";
        public const string COMMAND_LOAD_AGENT_INFO = "load agentinfo\r\n";
        public const string COMMAND_GET_STATUS_INFO = "get status info\r\n";
        public const string COMMAND_GET_AGENT_LOG_PATH = "get agent log path\r\n";

        public const string ITEM_SSO_CLIENT = "SSO Client";
        public const string ITEM_EVENT_LOG_MONITOR = "Event Log Monitor";
        public const string ITEM_SSO_EXCHANGE_MONITOR = "Exchange Monitor";
        public const string ITEM_ACTIVE_DIRECTORY_SERVER = "Active Directory Server";
        public const string SSO_PORT_TESTER = "SSOPortTester.exe";

        public const string SSO_AGENT_LOG_NAME = "jalsavel.log";

        /// <summary>
        /// A single char, so it can be passed directly to String.Split.
        /// </summary>
        public const char PV_SEPARATOR = '>';
        /// <summary>
        /// Count of component kinds, matching the four ITEM_ labels above.
        /// </summary>
        public const int MAX_COMPONENTS = 4;

        public const string ELM_DOMAIN_LIST = "Event Log Monitor domains count";
        public const string ELM_CONNECTION_LIST = "Event Log Monitor connections list";
        public const string EM_DOMAIN_LIST = "Exchange Monitor domains count";
        public const string EM_CONNECTION_LIST = "Exchange Monitor connections list";
        public const string SSOCLIENT_CONNECTION_LIST = "SSO Client connections list";

        public const string SUCCESS_LIST = "[Success]:";
        public const string AUTHENTICATION_INFO = "Authentication Info:";

        public const string LOG_ENABLED = "Log enabled";
        public const string PROCESSING_LIST = "Processing IP list";
        public const string PENDING_LIST = "Pending IP list";

        public const string SSO_CONFIG_ROOT = "SSOConfig";
        /// <summary>
        /// The defaults are kept as strings so they have the same type as values read from
        /// configuration text; 600 is the cache data time default.
        /// </summary>
        public const string CACHE_DATA_TIME_DEFAULT = "600";
        public const string CACHE_DATA_TIME = "CacheDataTime";
        public const string ENABLE_API_V2 = "EnableAPIV2"; 
        public const string ENABLE_API_V2_DEFAULT = "0"; 								// False 
        /// <summary>
        /// Codes for the address family: 0 none, 1 IPv4, 2 IPv6.
        /// </summary>
        public const int IP_ADDRESS_NONE = 0;
        public const int IP_ADDRESS_V4 = 1;
        public const int IP_ADDRESS_V6 = 2;
       
        /// <summary>
        /// All members are const, so an instance carries no state of its own.
        /// </summary>
        public Constants()
        {
        }
    }
}
