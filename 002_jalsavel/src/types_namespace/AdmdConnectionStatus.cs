namespace types_namespace
{
    /// <summary>
    /// State of the firewall (ADMD) connection; a new agent starts with no firewall connected.
    /// </summary>
    public enum AdmdConnectionStatus
    {
        Disconnected = 0,
        Connected = 1
    }
}
