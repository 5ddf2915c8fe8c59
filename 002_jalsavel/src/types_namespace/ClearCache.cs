namespace types_namespace
{
    /// <summary>
    /// Unset is 0, the value the agent starts with until the firewall sends "set clear cache".
    /// </summary>
    public enum ClearCache
    {
        On = 1,
        Off = 2,
        Unset = 0
    }
}
