/*
 * Lists query priority choices; the first four take values 0 through 3.
 */
using System.Security.Principal;

namespace types_namespace
{
    public enum QUERY_PRIORITY
    {
        SSO_CLIENT_ONLY,
        EVENT_LOG_MONITOR_ONLY,
        SSO_CLIENT_FIRST,
        EVENT_LOG_MONITOR_FIRST,
        /// <summary>
        /// Set explicitly to 8, so values 4 through 7 have no name.
        /// </summary>
        UNSET_PRIORITY = 8
    }
}
