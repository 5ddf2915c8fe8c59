/*
 * Declares enums for user roles, rights, DN formats, connection and authentication kinds, each
 * numbered from zero in order.
 */
namespace Model
{
    public enum UserType
    {
        admin,
        user
    }

    public enum Right
    {
        None,
        ReadOnly,
        ReadWrite
    }

    public enum DnType
    {
        DnOfSearchingUser,
        UpnPost,
        UpnPre
    }

    public enum ConnectionType
    {
        ELMConnection
        ,EMConnection
        ,SSOClientConnection
    }

    public enum AuthType
    {
        /// <summary>
        /// Zero, so an unset AuthType reads as NONE.
        /// </summary>
        NONE
        ,ELMAuth
        ,EMAuth
        ,SSOClientAuth
        ,AdAuth
    }
}
