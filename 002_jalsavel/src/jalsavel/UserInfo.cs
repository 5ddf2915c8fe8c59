using System;
using System.Collections.Generic;

namespace jalsavel
{
    /// <summary>
    /// One user logged on at an IP, with the groups the answer gave for the user.
    /// </summary>
    public class UserInfo
    {
        public string username = "";
        public string logon_domain = "";
        public string logon_server = "";
        public string oth_domains = "";
        public string servername = "";
        public string device = null;
        public List<string> groups = new List<string>();

        /// <summary>
        /// The same user: user name and logon domain match, ignoring case.
        /// </summary>
        public bool findMatch(UserInfo ui)
        {
            return username.Equals(ui.username, StringComparison.OrdinalIgnoreCase)
                && logon_domain.Equals(ui.logon_domain, StringComparison.OrdinalIgnoreCase);
        }
    }
}
