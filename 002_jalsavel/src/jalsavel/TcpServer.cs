/*
 * Accepts TCP connections on one port and passes each accepted socket, wrapped in a
 * ConnectionState, to the Connected subscribers. The file also declares event-argument and
 * exception types. StartListening binds the port and starts a background accept thread.
 * StopListening clears isListening and stops the listener, which ends the blocked accept and lets
 * the loop exit. Handlers run on the accept thread, so the next connection is not accepted until
 * they return.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace jalsavel
{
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

    public class TcpLibException: ApplicationException 
    {
        public TcpLibException(string msg) : base(msg)
        {

        }
    }

    /// <summary>
    /// Listens on a TCP port of every local address and raises Connected for each accepted
    /// connection, on its own accept thread.
    /// </summary>
    public class TcpServer
    {
        public delegate void TcpServerEventDlgt(object sender, TcpServerEventArgs e);
        public event TcpServerEventDlgt Connected;

        private int port;
        private TcpListener listener;
        private Thread acceptThread;
        /// <summary>
        /// Volatile so the accept thread sees the value written by StopListening without a lock.
        /// </summary>
        private volatile bool isListening;

        public TcpServer(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// Throws TcpLibException when the port cannot be bound.
        /// </summary>
        public void StartListening()
        {
            try
            {
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
            }
            catch (SocketException e)
            {
                // Wraps the socket error with the port number. In that case isListening stays
                // false and no thread is started.
                throw new TcpLibException(string.Format("Cannot listen on port {0}: {1}", port, e.Message));
            }
            isListening = true;
            acceptThread = new Thread(new ThreadStart(AcceptThread));
            // A background thread does not keep the process alive at exit.
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        public void StopListening()
        {
            // Cleared before Stop, so the exception that Stop causes in the blocked AcceptSocket
            // is treated as shutdown and not logged.
            isListening = false;
            if (listener != null)
            {
                listener.Stop();
            }
        }

        private void AcceptThread()
        {
            while (isListening)
            {
                try
                {
                    Socket s = listener.AcceptSocket();
                    // Copies the delegate so an unsubscribe on another thread cannot make it null
                    // between the check and the call.
                    TcpServerEventDlgt handler = Connected;
                    if (handler != null)
                    {
                        handler(this, new TcpServerEventArgs(new ConnectionState(s)));
                    }
                }
                catch (Exception e)
                {
                    // Failures while listening are logged and the loop retries. After
                    // StopListening, the loop ends silently.
                    if (isListening)
                    {
                        JALSAVEL.log("TcpServer: accept on port {0} failed, exp={1}", port, e.Message);
                    }
                }
            }
        }
    }
}
