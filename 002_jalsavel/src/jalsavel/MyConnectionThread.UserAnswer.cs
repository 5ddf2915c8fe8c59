using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        public partial class MyConnectionThread
        {
            /// <summary>
            /// The users of si, one line each as formatUsersAndGroups gives them, with the command's
            /// async prefix (and its event type for events); "IP=&lt;ip&gt;" alone when it has none.
            /// </summary>
            public void sendUserAnswer(MyCommand cmd, ServerInfo si)
            {
                string[] lines = parent.formatUsersAndGroups(si);
                if (lines.Length == 0)
                {
                    // no user at the IP (for an event: the user logged off)
                    lines = new string[] { string.Format("IP={0}", si.IP) };
                }
                foreach (string s in lines)
                {
                    if (cmd.EventType != null)
                    {
                        NsWriteLine(cmd, cmd.EventType + " " + s);
                    }
                    else
                    {
                        NsWriteLine(cmd, s);
                    }
                }
            }

            /// <summary>
            /// A full dotted IPv4 address (four parts) or an IPv6 address.
            /// </summary>
            private bool isValidIPstring(string ip)
            {
                IPAddress address;
                AddressFamily family = getAddressFamily(ip, out address);
                if (family == AddressFamily.InterNetwork)
                {
                    return ip.Split('.').Length == 4;
                }
                return family == AddressFamily.InterNetworkV6;
            }
        }
    }
}
