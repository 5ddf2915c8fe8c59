/*
 * Describes one Active Directory server: its domain, NetBIOS name, IP, port and account
 * credentials. The nested SearchDN parses the configured account string into a bare user name, a
 * full user name and an LDAP search base, using s_dn_type to pick the format. SearchDN reads
 * s_dn_string, s_dn_type and the domain names from its parent only when it is constructed, so
 * those fields must be set first. Clone repoints the copied SearchDN at the new ADInfo. The match
 * helpers compare one field case-insensitively.
 */
using System;
using System.Globalization;

namespace jalsavel
{
    [Serializable]
    public class ADInfo : ICloneable
    {
        public int id;
        public string DomainName;
        public string NetbiosDomain;
        public string IP;
        public int port;
        /// <summary>
        /// Account string parsed by SearchDN, in the format selected by s_dn_type.
        /// </summary>
        public string s_dn_string;
        /// <summary>
        /// SearchDN casts this to Constants.Constant.DN_TYPE. A value matching none of its cases
        /// leaves user, user_fullname and searchBase null.
        /// </summary>
        public int s_dn_type;

        [Serializable]
        public class SearchDN
        {
            /// <summary>
            /// Back-reference read by the constructor and by ToString; CloneFor repoints it.
            /// </summary>
            private ADInfo parent;
            public string user_fullname;
            public string user;
            public string searchBase;

            public SearchDN(ADInfo s_parent)
            {
                parent        = s_parent;
                string dn_string            = parent.s_dn_string;
                Constants.Constant.DN_TYPE dn_type   = (Constants.Constant.DN_TYPE) parent.s_dn_type;
                 
                // Parsing errors, including a null s_dn_string, are logged and not rethrown.
                // Fields already assigned keep their values.
                try{
                    // An empty string leaves user, user_fullname and searchBase all null.
                    if(dn_string.Length == 0)
                        return;        

                    switch(dn_type)
                    {
                        case Constants.Constant.DN_TYPE.DN: // DN - cn=joe smith, dc=example, dc=com

                            string userDN = "";
                            // Splits at the first comma. For example, "cn=joe smith, dc=example,
                            // dc=com" gives userDN "cn=joe smith" and searchBase " dc=example,
                            // dc=com". Without a comma, userDN stays empty and searchBase null, so
                            // no user is found.
                            int index_first_comma = dn_string.IndexOf(",");
                            if(index_first_comma > -1)
                            {
                                userDN = dn_string.Substring(0, index_first_comma);

                                searchBase = dn_string.Substring(index_first_comma+1);
                            }
                            
                            // userDN holds no comma, so this yields just the first RDN.
                            string[] rdns = userDN.Split(new char[]{','});
                            foreach(string item in rdns)
                            {
                                string[] pair = item.Split(new char[]{'='});

                                CultureInfo enUsCulture = new CultureInfo("en-US"); 
                                // Accepts the RDN only when its attribute is CN and its value is
                                // not USERS, comparing upper-cased in en-US. For example,
                                // "cn=Users" is skipped.
                                if(pair.Length > 1 && pair[0].Trim().ToUpper(enUsCulture) == "CN" && pair[1].Trim().ToUpper(enUsCulture) != "USERS")
                                {
                                    user = pair[1].Trim();                                // "joe.smith"
                                    user_fullname = user + "@" + JALSAVEL.convertDomainFormatFromDCToAD(searchBase);        // "joe.smith@example.com"
                                    break;
                                }
                            }

                            break;
                        case Constants.Constant.DN_TYPE.UPN: // UPN -  joe.smith@example.com 

                            int pos_at = dn_string.LastIndexOf('@');
                            if(pos_at != -1)
                            {
                                user = dn_string.Substring(0, pos_at).Trim();        // "joe.smith"
                                // The suffix keeps its '@', so user_fullname is the trimmed user
                                // plus the trimmed "@domain" part.
                                user_fullname = user + dn_string.Substring(pos_at).Trim();  // "joe.smith@example.com"

                                string domainName = dn_string.Substring(pos_at+1).Trim();
                                searchBase = JALSAVEL.convertDomainFormatFromADToDC(domainName).Trim();    // "dc=example, dc=com"
                            }

                            break;
                        case Constants.Constant.DN_TYPE.UPN_PRE2000: // pre-Windows 2000 -  EXAMPLE\joe.smith

                            // Splits at the last backslash. "EXAMPLE\joe.smith" gives user
                            // "joe.smith" and NetBIOS name "EXAMPLE". With no backslash, the
                            // fields stay null.
                            int pos_slash = dn_string.LastIndexOf('\\');
                            if(pos_slash != -1)
                            {
                                user = dn_string.Substring(pos_slash+1).Trim();    // user should be "joe.smith"
                                // Stored exactly as configured, without trimming.
                                user_fullname = dn_string;                    // user_fullname should be "EXAMPLE\joe.smith"

                                string netbiosName = dn_string.Substring(0, pos_slash).Trim();        // "EXAMPLE"
                                // Only a prefix equal to this server's NetbiosDomain, ignoring
                                // case, is replaced by DomainName. Any other prefix is converted
                                // as written.
                                if(netbiosName.Equals(parent.NetbiosDomain, StringComparison.OrdinalIgnoreCase))
                                    netbiosName = parent.DomainName;    // "Example.com"

                                searchBase = JALSAVEL.convertDomainFormatFromADToDC(netbiosName).Trim();  // "dc=example,dc=com"
                            }
                            break;
                    }
                }
                catch(Exception exp)
                {
                    JALSAVEL.log("Exception occurred in resolve s_dn, exp={0}", exp.Message);
                }
            }

            /// <summary>
            /// The parsed strings are shared with the original, and only parent changes. The copy's
            /// ToString therefore reads the new owner's s_dn_string.
            /// </summary>
            internal SearchDN CloneFor(ADInfo newParent)
            {
                SearchDN copy = (SearchDN)MemberwiseClone();
                copy.parent = newParent;
                return copy;
            }

            /// <summary>
            /// Reads parent.s_dn_string at call time, which may differ from the string parsed at
            /// construction.
            /// </summary>
            public override string ToString()
            {
                return string.Format("dn string={0} (user={1}, user_fullname={2}, searchBase={3})",
                    parent.s_dn_string, user, user_fullname, searchBase);
            }
        }
        /// <summary>
        /// Not created by ADInfo's constructor. ToString calls s_dn.ToString(), so s_dn must be
        /// assigned before ToString is used.
        /// </summary>
        public SearchDN s_dn;
        /// <summary>
        /// ToString prints this as *** rather than its value.
        /// </summary>
        public string s_pwd;

        private bool isLocalDomain_;
        public bool isLocalDomain
        {
            get { return isLocalDomain_; }
            set { isLocalDomain_ = value; }
        }

        private bool isUserConfiguredForLocalDomain_;
        public bool isUserConfiguredForLocalDomain
        {
            get { return isUserConfiguredForLocalDomain_; }
            set { isUserConfiguredForLocalDomain_ = value; }
        }


        public Object Clone()
        {
            // copy all fields, then give the copy its own search DN pointing back to it
            ADInfo copy = (ADInfo)MemberwiseClone();
            // A null s_dn stays null in the copy.
            if (s_dn != null)
                copy.s_dn = s_dn.CloneFor(copy);
            return copy;
        }

        public ADInfo()
        {
            isLocalDomain_ = false;
        }

        public override string ToString()
        {
            return string.Format(
                "local={0}, userConfiguredForLocalDomain={1}, id={2}, domain={3}, netbios={4}, IP={5}, port={6}, s_dn=[{7}], s_pwd=***",
                isLocalDomain ? "yes" : "no",
                isUserConfiguredForLocalDomain ? "yes" : "no",
                id, DomainName, NetbiosDomain, IP, port, s_dn.ToString());
        }

        /// <summary>
        /// Ignores case. This instance's NetbiosDomain must be non-null; a null in the argument's
        /// field just gives false.
        /// </summary>
        public bool findMatchByNetbiosDomain(ADInfo adInfo)
        {
            return NetbiosDomain.Equals(adInfo.NetbiosDomain, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same rule as the NetBIOS match, applied to DomainName.
        /// </summary>
        public bool findMatchByADDomain(ADInfo adInfo)
        {
            return DomainName.Equals(adInfo.DomainName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// IPs are also compared ignoring case; this instance's IP must be non-null.
        /// </summary>
        public bool findMatchByIP(ADInfo adInfo)
        {
            return IP.Equals(adInfo.IP, StringComparison.OrdinalIgnoreCase);
        }
    }
}
