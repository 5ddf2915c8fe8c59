/*
 * Lists five generated event kinds: logon, logoff, new or changed error messages, and unknown.
 */
using System.Xml.Serialization;

namespace structs_namespace
{
	public enum GENERATE_EVENT_TYPE {
		GENERATE_EVENT_LOGON,
		GENERATE_EVENT_LOGOFF,
		GENERATE_EVENT_ERROR_MSG_CHANGED,
		GENERATE_EVENT_ERROR_MSG_NEW,
		GENERATE_EVENT_UNKNOWN,
	}
}
