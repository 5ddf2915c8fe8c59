/*
 * Declares the same four SSO agent contact kinds as priorities and as bits.
 */
namespace types_namespace
{
    public enum SSOAgentContactsPriority
    {
        SSOCLIENT = 0,
        EVENT_LOG_MONITOR = 1,
        EXCHANGE_MONITOR = 2,
        ACTIVE_DIRECTORY_SERVER = 3,
        UNSET_PRIORITY = 255,

    }
    /// <summary>
    /// Powers of two combine with |: SSOCLIENT | EXCHANGE_MONITOR is 9.
    /// </summary>
    public enum SSOAgentContacts
    {
        NONE = 0,
        SSOCLIENT = 1,
        EVENT_LOG_MONITOR = 2,
        ACTIVE_DIRECTORY_SERVER = 4,
        EXCHANGE_MONITOR = 8,
    }
}
