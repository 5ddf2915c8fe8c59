/*
 * Holds a server, port and millisecond timeout for one port test, with two boolean result fields
 * set per test.
 */
using System.Net.Sockets;
using System.Threading;


namespace structs_namespace
{
    struct TestPortInfo
    {
        public string server;
        public int    port;
        // Timeout in milliseconds
        public int    timeout_mille_seconds;
        public bool   bResult_Timeout;
        public bool   bResult_IncreasedTimeout;
    }
}
