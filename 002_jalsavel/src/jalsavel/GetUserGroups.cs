using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace jalsavel
{
    /// <summary>
    /// Directory reads for the Active Directory lookup: a user's groups from the directory of one
    /// configured domain (memberOf of the user, then of its groups to groupNest levels).
    /// </summary>
    public class GetUserGroups
    {
        private ADInfo adInfo;
        private int groupNest;
        private string groupRule;

        public GetUserGroups(ADInfo adInfo, int groupNest, string groupRule)
        {
            this.adInfo = adInfo;
            this.groupNest = groupNest;
            this.groupRule = groupRule;
        }

        /// <summary>
        /// The first value of the property as text, or "" when the entry does not have it.
        /// </summary>
        public static string ExtractPropValue(DirectoryEntry entry, string name)
        {
            string value = "";
            if (entry.Properties.Contains(name) && entry.Properties[name].Value != null)
            {
                value = entry.Properties[name].Value.ToString();
            }
            return value;
        }

        /// <summary>
        /// LDAP://ip:port/dn of this domain's directory.
        /// </summary>
        private string getPath(string dn)
        {
            string host = adInfo.IP;
            if (host.Contains(":"))
            {
                host = "[" + host + "]";
            }
            return "LDAP://" + host + ":" + adInfo.port.ToString() + "/" + dn.Trim();
        }

        /// <summary>
        /// The domain's searching user and password; the local domain that the tool does not hold
        /// is read as the service itself.
        /// </summary>
        private DirectoryEntry getEntry(string dn)
        {
            if (adInfo.isLocalDomain && !adInfo.isUserConfiguredForLocalDomain)
            {
                return new DirectoryEntry(getPath(dn));
            }
            return new DirectoryEntry(getPath(dn), adInfo.s_dn.user_fullname, adInfo.s_pwd, AuthenticationTypes.Secure);
        }

        /// <summary>
        /// The groups of the user (its sAMAccountName), as groupRule names them; null when the
        /// directory does not hold the user. Throws when the directory cannot be read.
        /// </summary>
        public List<string> getGroups(string username)
        {
            List<string> groupDNs = getMemberOf(adInfo.s_dn.searchBase, System.DirectoryServices.SearchScope.Subtree,
                string.Format("(&(objectCategory=person)(objectClass=user)(sAMAccountName={0}))", username));
            if (groupDNs == null)
            {
                JALSAVEL.log("{0}User {1} is not in the directory of {2} ({3})", "[Get User Command] ", username, adInfo.DomainName, adInfo.IP);
                return null;
            }

            // nested groups: groupNest levels
            List<string> groups = new List<string>();
            List<string> seen = new List<string>(groupDNs);
            List<string> level = groupDNs;
            for (int depth = 0; level.Count > 0; depth++)
            {
                List<string> next = new List<string>();
                foreach (string dn in level)
                {
                    groups.Add(formatGroup(dn));
                    if (depth < groupNest)
                    {
                        foreach (string parentDN in getMemberOf(dn, System.DirectoryServices.SearchScope.Base, "(objectClass=*)") ?? new List<string>())
                        {
                            if (!seen.Exists(delegate (string s) { return s.Equals(parentDN, StringComparison.OrdinalIgnoreCase); }))
                            {
                                seen.Add(parentDN);
                                next.Add(parentDN);
                            }
                        }
                    }
                }
                level = next;
            }
            JALSAVEL.log("{0}User {1} of {2}: {3} group(s), nest {4}, rule {5}", "[Get User Command] ", username, adInfo.DomainName, groups.Count, groupNest, groupRule);
            return groups;
        }

        /// <summary>
        /// The memberOf values of the first entry the search finds under dn, null when it finds
        /// none. Read through a searcher (under Mono, disposing an entry that read its own
        /// properties can break the LDAP reader thread; a searcher's cannot).
        /// </summary>
        private List<string> getMemberOf(string dn, System.DirectoryServices.SearchScope scope, string filter)
        {
            List<string> list = new List<string>();
            DirectoryEntry entry = null;
            DirectorySearcher mySearcher = null;
            SearchResultCollection results = null;
            try
            {
                entry = getEntry(dn);
                mySearcher = new DirectorySearcher(entry);
                mySearcher.SearchScope = scope;
                mySearcher.Filter = filter;
                mySearcher.PropertiesToLoad.Add("memberOf");
                results = mySearcher.FindAll();
                if (results == null || results.Count <= 0)
                {
                    return null;
                }
                // under Mono a missing attribute is null
                if (results[0].Properties["memberOf"] != null)
                {
                    foreach (object o in results[0].Properties["memberOf"])
                    {
                        list.Add(o.ToString());
                    }
                }
            }
            finally
            {
                if (results != null)
                {
                    results.Dispose();
                }
                if (mySearcher != null)
                {
                    mySearcher.Dispose();
                }
                if (entry != null)
                {
                    entry.Dispose();
                }
            }
            return list;
        }

        /// <summary>
        /// groupRule "1": the group's name (its CN); any other rule: the DN as the directory gives it.
        /// </summary>
        private string formatGroup(string dn)
        {
            if (groupRule == "1" && dn.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
            {
                int comma = dn.IndexOf(',');
                return comma < 0 ? dn.Substring(3) : dn.Substring(3, comma - 3);
            }
            return dn;
        }
    }
}
