/*
 * Fetches a zipped log bundle from a remote SSO client over TCP, saves it into a hidden
 * diagnostics folder and reports success or failure to the DiagFileForm. Init records the form and
 * component name. GetLogFile stores target, port and file count, then starts a worker thread whose
 * ProcessIt connects, runs a challenge-response check, sends the get-log command and streams the
 * length-prefixed reply to disk. Derived classes can override ProcessIt and reuse
 * GetLogZipFileFullPath, SendCmdToSSOAgent and Finish. The worker reads fields set on the calling
 * thread, so Init and GetLogFile must run before the thread starts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

using Utils;
using UserDefine;
using UserDefine.Security;

namespace UI
{
    class GetLogProcessor
    {
        /// <summary>
        /// Receive buffer size of 102400 bytes; it bounds both the first read, which holds the
        /// length prefix, and each later chunk written to the file.
        /// </summary>
        public const int RECV_BUF = 1024 * 100;

        protected DiagFileForm m_dff;   //for transfer complete.

        protected string m_componentname;
        protected string m_targetIP;
        protected int m_port;
        /// <summary>
        /// Sent to the peer as "filecount{n}" in the get-log command; the local agent collector
        /// uses it to keep n - 1 backup logs.
        /// </summary>
        protected int m_filecount; //only for agent log get.

        protected string m_logrootpath;

        /// <summary>
        /// Kept in fields so ClearupSocket can close the connection and output file after ProcessIt
        /// ends, or when Init reuses the processor.
        /// </summary>
        TcpClient m_tcpClient;
        FileStream m_logfileStm;
        public GetLogProcessor()
        {
            m_logrootpath = Utils.Utils.getLogRootPath();
        }

        /// <summary>
        /// Runs on the worker thread with the object passed to Start; because ProcessIt is virtual,
        /// a derived processor's override runs.
        /// </summary>
        public void GetLogFromTargetThread(Object obj)
        {
            GetLogProcessor glp = (GetLogProcessor)obj;
            glp.ProcessIt();
        }

        /// <summary>
        /// Closes the output file before the connection and nulls each field, so repeated calls do
        /// nothing; close errors are logged, not thrown.
        /// </summary>
        private void ClearupSocket()
        {
            try
            {
                if (m_logfileStm != null)
                {
                    m_logfileStm.Close();
                    m_logfileStm = null;
                }

                if (m_tcpClient != null)
                {
                    m_tcpClient.Close();
                    m_tcpClient = null;
                }
            }
            catch (Exception e)
            {
                Log.log("[get log] {0}:{1} close stream or socket error, {2}.", m_targetIP, m_port, e.Message);
            }
        }

        //component name save to result file name.
        public void Init(string componentname, DiagFileForm form)
        {
            // A processor reused for another component drops any connection left from its last
            // run. m_dff must be set here before any transfer, because Finish dereferences it.
            if (m_tcpClient != null)
            {
                ClearupSocket();
            }
            m_dff = form;
            m_componentname = componentname;
        }

        public void GetLogFile(string targetip, int port, int filecount)
        {
            // An empty target returns without starting a thread, so Finish is not called and the
            // form gets no TransferDone for this request.
            if (targetip.Length == 0)
            {
                return;
            }
            m_targetIP = targetip;
            m_port = port;
            m_filecount = filecount;

            // The transfer runs on its own thread; its result arrives later through Finish, not as
            // a return value.
            Thread myThread =
                new Thread(new ParameterizedThreadStart(GetLogFromTargetThread));
            myThread.Start(this);
        }

        protected string GetLogZipFileFullPath(string ip, string compName)
        {
            // Builds {root}\Diagnostics\temp\{ip}-{component}.{timestamp}.zip and creates the
            // folder as hidden on first use. Colons in the address become underscores, so
            // "fe80::1" yields "fe80__1". The timestamp has one-second resolution, so two bundles
            // for the same target and component within one second get the same name.
            string tempLogFilePath = string.Format("{0}\\{1}\\{2}", m_logrootpath, "Diagnostics", "temp");
            if (!Directory.Exists(tempLogFilePath))
            {
                DirectoryInfo tempLogFilePath_info = Directory.CreateDirectory(tempLogFilePath);
                tempLogFilePath_info.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }
            const string timeFormat = "yyyy-MM-dd-HH-mm-ss";
            return string.Format("{0}\\{1}-{2}.{3}.zip", tempLogFilePath, ip.Replace(":", "_"), compName, DateTime.Now.ToString(timeFormat));
        }

        private static byte[] HashWithKeySHA1(byte[] data, byte[] hashKey)
        {
            // Hashes data followed directly by hashKey as one buffer, so an n-byte challenge and a
            // k-byte key give an (n + k)-byte input; the peer must combine them in the same order
            // to match.
            SHA1 sha1 = SHA1.Create();
            byte[] temp = new byte[data.Length + hashKey.Length];
            data.CopyTo(temp, 0);
            hashKey.CopyTo(temp, data.Length);
            return sha1.ComputeHash(temp);
        }

        private static byte[] CryptGenRandom(int length)
        {
            // Fills the challenge with cryptographically random bytes, none of them zero.
            byte[] toReturn = new byte[length];

            //generate non-zero random bytes
            RNGCryptoServiceProvider rngCrypto = new RNGCryptoServiceProvider();
            rngCrypto.GetNonZeroBytes(toReturn);
            return toReturn;
        }

        //Return the target's response hash, or null if it could not be received.
        private static byte[] GetEncryptResponse(NetworkStream netstream, byte[] challenge, string strTargetIP)
        {
            // Stays null on timeout, on a bad echo or on any exception, since it is assigned only
            // after the full hash has arrived.
            byte[] response = null;

            //request command
            string strGetEncryptResponseCmd = "get encrypt ";

            // The request is the command text followed directly by the raw challenge in a fixed
            // 100-byte buffer. The 12-byte command therefore leaves room for a challenge of at
            // most 88 bytes, and only nRequestCount bytes are sent.
            byte[] Request = new byte[100];
            byte[] cmd = System.Text.Encoding.Default.GetBytes(strGetEncryptResponseCmd);
            int nRequestCount = cmd.Length;
            cmd.CopyTo(Request, 0);
            challenge.CopyTo(Request, nRequestCount);
            nRequestCount += challenge.Length;

            try
            {
                netstream.Write(Request, 0, nRequestCount);
                const String responseString = "20 ";
                // The peer first sends the command text plus "20 ", 12 + 3 = 15 bytes, then the
                // raw hash of SHA1_HASH_LEN bytes.
                Int32 nTotalResponseBytes = strGetEncryptResponseCmd.Length + responseString.Length;
                byte[] echoBuffer = new byte[nTotalResponseBytes];
                int HASH_BYTES = Secret.SHA1_HASH_LEN;
                byte[] hash = new byte[HASH_BYTES];
                int nRecvSize = 0;

                // Check If there is data in target 
                // Check every SLEEP_TIME  time interval 
                // find PATIENCE_NUM reading attempts
                int SLEEP_TIME = 500;//milliseconds to suspend the current thread between attempts.
                // Polling DataAvailable every 500 ms bounds the wait to about
                // READ_TIME_OUT_MILLI_SECONDS; once data appears, the reads below block until the
                // header and the hash are complete.
                int PATIENCE_NUM = Secret.READ_TIME_OUT_MILLI_SECONDS / SLEEP_TIME; //try nTimes for suspend 35s.
                int i = 0;
                bool bRecved = false;
                Log.log("{0} Start to get authentication from '{1}' at {2}", "[Connection Process] ", strTargetIP, DateTime.Now.ToString());
                DateTime start = DateTime.Now;
                for (i = 0; i < PATIENCE_NUM; i++)
                {
                    if (netstream.DataAvailable)
                    {
                        // reading until reading back what we send.
                        while (nRecvSize < nTotalResponseBytes)
                        {
                            // Read returns 0 when the peer closes the connection.
                            int nRead = netstream.Read(echoBuffer, nRecvSize, nTotalResponseBytes - nRecvSize);
                            if (0 == nRead)
                                throw new Exception("Could not read from peer.");
                            nRecvSize += nRead;
                        }

                        string strValidationMarkRecv = System.Text.Encoding.Default.GetString(echoBuffer);
                        // The header must begin with the command text; the trailing "20 " part is
                        // not inspected.
                        if (strValidationMarkRecv.IndexOf(strGetEncryptResponseCmd) != 0)
                        {
                            Log.log("{0} The authentication mark string '{1}' from '{2}' is invalid", "[Connection Process] ", strValidationMarkRecv, strTargetIP);
                            return null;
                        }
                        nRecvSize = 0;
                        while (nRecvSize < HASH_BYTES)
                        {
                            int nRead = netstream.Read(hash, nRecvSize, HASH_BYTES - nRecvSize);
                            if (0 == nRead)
                                throw new Exception("Could not read from peer.");
                            nRecvSize += nRead;
                        }
                        response = hash;
                        TimeSpan elapsedspan = DateTime.Now.Subtract(start);
                        Log.log("{0} Got authentication from '{1}' at {2}, elapsed: {3:f3}s", "[Connection Process] ", strTargetIP, DateTime.Now.ToString(), elapsedspan.TotalMilliseconds / 1000.0);
                        bRecved = true;
                        break;
                    }
                    Thread.Sleep(SLEEP_TIME);
                }
                if (!bRecved)
                {
                    // The elapsed time here is estimated from the attempt count rather than
                    // measured.
                    Log.log("{0} Get authentication TIMEOUT for '{1}' at {2}, elapsed: {3:f3}s", "[Connection Process] ", strTargetIP, DateTime.Now.ToString(), i * 1.0 * SLEEP_TIME / 1000.0);
                    return null;
                }
            }
            catch (Exception e)
            {
                Log.log("{0} GetEncryptResponse for '{1}': network stream exception occurred, detail is {2}", "[Connection Process] ", strTargetIP, e.Message);
            }

            return response;
        }

        public virtual void ProcessIt() //get log form target.
        {
            bool bGetLog = false;

            try //connect and get log.
            {
                IPAddress ip;
                // getAddressFamily fills ip from m_targetIP and returns the address family the
                // client is created with, so the socket matches the target's address type.
                m_tcpClient = new TcpClient(Utils.Utils.getAddressFamily(m_targetIP, out ip));  //get SSO agent IPC tcpclient
                
                m_tcpClient.Connect(ip, m_port);    //connect to agent, using [m_port] as param.

                //send get log to active tipc to get log.
                Log.log("[get log thread] connect to sso client {0}/[{1}].", m_targetIP, m_port);
                NetworkStream netstream = m_tcpClient.GetStream();

                //verification in here
                byte[] challenge = CryptGenRandom(Secret.CHALLENGE_LENGTH);
                // The peer must return SHA1 of the challenge followed by Secret.hashKey; a null
                // result, a wrong length or a mismatch all leave bAuthenticated false.
                byte[] targetResponse = GetEncryptResponse(netstream, challenge, m_targetIP);
                bool bAuthenticated = false;
                if (targetResponse == null)
                {
                    Log.log("Cannot get authentication from SSO Client {0}", m_targetIP);
                }
                else if (targetResponse.Length != Secret.SHA1_HASH_LEN)
                {
                    Log.log("Invalid authentication string length {0} from SSO Client {1}", targetResponse.Length, m_targetIP);
                }
                else
                {
                
                    byte[] calculatedLocalResponse = HashWithKeySHA1(challenge, Secret.hashKey);
                    if (targetResponse.SequenceEqual(calculatedLocalResponse))
                    {
                        Log.log("The SSO Client {0} authentication is successful", m_targetIP);
                        bAuthenticated = true;
                    }
                    else
                    {
                        Log.log("The SSO Client {0} authentication is invalid", m_targetIP);
                    }
                }
                // Any authentication failure throws, so the catch below logs it and the get-log
                // command is never sent.
                if (!bAuthenticated)
                    throw new Exception("Authentication with peer failed.");
                //verification ended

                //command: get log filecount*
                string requestString = string.Format("{0} filecount{1}\r\n", "get log", m_filecount);
                byte[] sentBytes = Encoding.UTF8.GetBytes(requestString);
                netstream.Write(sentBytes, 0, sentBytes.Length);
                netstream.Flush();

                byte[] byteBuf = new byte[RECV_BUF];
                // The reply starts with a 4-byte little-endian length prefix, followed by the zip
                // data; reads go on until the prefix is complete.
                int nrecv = 0;
                int nRead;
                // A single read may also carry the start of the zip after the prefix, which is why
                // byteBuf from offset 4 up to nrecv is written below. A Read returning 0 means the
                // peer closed, ending the loop with too few bytes.
                do
                {
                    nRead = netstream.Read(byteBuf, nrecv, RECV_BUF - nrecv);
                    nrecv += nRead;
                } while (nRead > 0 && nrecv < 4);
                if (nrecv < 4)
                    throw new Exception("Could not read from peer.");

                // bytesToReceive counts only the zip data, not the 4 prefix bytes.
                uint bytesToReceive = BitConverter.ToUInt32(byteBuf, 0);

                string strLogFileName = GetLogZipFileFullPath(m_targetIP, m_componentname);
                // An existing file with the same name is replaced.
                m_logfileStm = new FileStream(strLogFileName, FileMode.Create);

                m_logfileStm.Write(byteBuf, 4, nrecv - 4); //write log.

                // Example: a prefix of 250000 with a first read of 102400 bytes writes 102396
                // bytes; further reads of up to 102400 bytes continue until the count reaches
                // 250000 or the peer closes.
                int currentBytesReceived = nrecv - 4;
                while (currentBytesReceived < bytesToReceive)
                {
                    nrecv = netstream.Read(byteBuf, 0, RECV_BUF);
                    if (nrecv == 0)
                        break;

                    if (nrecv > 0)
                    {
                        m_logfileStm.Write(byteBuf, 0, nrecv);
                        currentBytesReceived += nrecv;
                    }
                }

                Log.log("[get log] Receive complete, need to receive={0}, totally received={1}.", bytesToReceive, currentBytesReceived);
                // Success needs the exact count. An early close leaves it short, and a first read
                // carrying more than announced overshoots it; both count as failure.
                if (bytesToReceive == currentBytesReceived)
                {
                    bGetLog = true;
                }
            }
            catch (Exception e)
            {
                Log.log("[get log]Error occur while try to get log from target: {0}:{1}. {2}", m_targetIP, m_port, e.Message);
            }

            //Clear up
            ClearupSocket();
            Log.log("{0}", bGetLog ? "Get log command success." : "Get log command failed, please check logs.");
            // By this point the file and connection are closed, so the saved zip is complete when
            // the form is notified.
            Finish(bGetLog);
        }

        public void Finish(bool result)
        {
            // TransferDone is invoked on whichever worker thread ran ProcessIt.
            m_dff.TransferDone(m_componentname, result);
        }

        #region SEND_GETLOG_TO_SSOAGENT

        /// <summary>
        /// Wraps NotifySSOAgent so callers get false and the exception message in errorstr instead
        /// of an exception; strRecv starts empty and holds whatever the agent returned.
        /// </summary>
        public bool SendCmdToSSOAgent(string strCommand, out string strRecv, out string errorstr)
        {
            strRecv = "";
            errorstr = "";
            NotifySSOAgent nfa = new NotifySSOAgent();
            bool bSended = false;
            try
            {
                bSended = nfa.SendCmdToSSOAgent(strCommand, out strRecv);
            }
            catch (Exception e)
            {
                errorstr = e.Message;
                Log.log("Exception occurred when send command to SSO Agent. msg={0}", e.Message);
            }
            
            return bSended;
        }

        #endregion
    }
}
