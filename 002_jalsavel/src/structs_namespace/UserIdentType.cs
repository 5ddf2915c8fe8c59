namespace structs_namespace
{
    /// <summary>
    /// The values ParseCmdGetUser returns for a GET_USER answer.
    /// </summary>
    public enum UserIdentType
    {
        eUseridentTypeValid = 1,
        eUseridentTypeErrorRead = 2,
        eUseridentTypeErrorIP = 3
    }
}
