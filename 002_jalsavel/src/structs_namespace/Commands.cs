namespace structs_namespace
{
    /// <summary>
    /// Text received from a client or monitor connection, with the address and port it came from.
    /// </summary>
    public struct Commands
    {
        public string strCommand;
        public string strIP;
        public int port;
    }
}
