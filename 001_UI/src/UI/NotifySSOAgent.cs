using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using BLL;
using UserDefine.Security;

namespace UI
{
    /// <summary>
    /// Sends one text command to the SSO Agent on 127.0.0.1 and reads its reply. The agent takes
    /// "get status info" and "get agent log path" only from a signed-on connection, so the user
    /// signed on to this tool is first signed on to the agent with "login name password" (the
    /// agent's users are the tool's Users.xml).
    /// </summary>
    public class NotifySSOAgent
    {
        public const string AGENT_HOST = "127.0.0.1";

        /// <summary>
        /// strCommand ends with "\r\n". strRecv gets every line read (the agent's greeting first),
        /// joined with "\r\n". True once the closing "OK" line ("5  OK" for status and log path)
        /// arrived; false when the agent refused the command or closed the connection without
        /// it. Connection and time-out errors are thrown to the caller.
        /// </summary>
        public bool SendCmdToSSOAgent(string strCommand, out string strRecv)
        {
            strRecv = "";
            StringBuilder sbRecv = new StringBuilder();
            using (TcpClient tcpClient = new TcpClient())
            {
                tcpClient.ReceiveTimeout = Secret.READ_TIME_OUT_MILLI_SECONDS;
                tcpClient.SendTimeout = Secret.READ_TIME_OUT_MILLI_SECONDS;
                tcpClient.Connect(AGENT_HOST, Utils.Constants.SSO_AGENT_SERVER_PORT);

                NetworkStream ns = tcpClient.GetStream();
                StreamReader reader = new StreamReader(ns, Encoding.ASCII);
                string line;

                Session oSession = Authentication.getInstance().getSession();
                if (oSession != null)
                {
                    Model.User oUser = oSession.getUser();
                    WriteCommand(ns, string.Format("login {0} {1}\r\n", Quote(oUser.UserName), Quote(oUser.Password)));
                    // Lines before the answer (the agent's greeting) are kept in the reply.
                    while ((line = reader.ReadLine()) != null)
                    {
                        sbRecv.Append(line).Append("\r\n");
                        // A refused login is only logged: the "load" commands need none, and
                        // the agent refuses the others itself.
                        if (line.StartsWith("ERROR"))
                        {
                            Utils.Log.log("SSO Agent refused the login of user {0}: {1}", oUser.UserName, line);
                            break;
                        }
                        if (line.StartsWith("User "))
                        {
                            break;
                        }
                    }
                }

                WriteCommand(ns, strCommand);
                while ((line = reader.ReadLine()) != null)
                {
                    sbRecv.Append(line).Append("\r\n");
                    if (line == "OK" || line == "5  OK")
                    {
                        strRecv = sbRecv.ToString();
                        return true;
                    }
                    // The agent's refusals end the reply without OK.
                    if (line == "Please login first." || line == "Invalid command" || line.StartsWith("ERROR"))
                    {
                        break;
                    }
                }
            }
            strRecv = sbRecv.ToString();
            Utils.Log.log("SSO Agent gave no OK for the command {0}. Reply: {1}", strCommand.Trim(), strRecv);
            return false;
        }

        private static void WriteCommand(NetworkStream ns, string strCommand)
        {
            byte[] data = Encoding.ASCII.GetBytes(strCommand);
            ns.Write(data, 0, data.Length);
            ns.Flush();
        }

        // The agent reads a quoted text as one word, so a name or password with spaces is quoted.
        private static string Quote(string szText)
        {
            return szText.Contains(" ") ? "\"" + szText + "\"" : szText;
        }
    }
}
