using System;
using System.Net.Sockets;

namespace jalsavel
{
    /// <summary>
    /// The socket of one accepted connection.
    /// </summary>
    public class ConnectionState
    {
        protected Socket connection;
        public Socket Connection
        {
            get { return connection; }
        }

        public ConnectionState(Socket connection)
        {
            this.connection = connection;
        }
    }
}
