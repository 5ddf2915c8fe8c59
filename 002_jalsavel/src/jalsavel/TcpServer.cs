using System;

namespace jalsavel
{
    /// <summary>
    /// Carries the connection state an event refers to. It is fixed at creation.
    /// </summary>
    public class TcpServerEventArgs : EventArgs
    {
        protected ConnectionState connectionState;
        public ConnectionState ConnectionState
        {
            get { return connectionState; }
        }
        public TcpServerEventArgs(ConnectionState cs)
        {
            connectionState = cs;
        }
    }

    /// <summary>
    /// Wraps an exception so it can be passed to event handlers. It is fixed at creation.
    /// </summary>
    public class TcpLibApplicationExceptionEventArgs : EventArgs
    {
        protected Exception e;
        public Exception Exception
        {
            get { return e; }
        }

        public TcpLibApplicationExceptionEventArgs(Exception e)
        {
            this.e = e;
        }

    }

    /// <summary>
    /// Carries only a message.
    /// </summary>
    public class TcpLibException: ApplicationException 
    {
        public TcpLibException(string msg) : base(msg)
        {

        }
    }
}
