using System;

namespace jalsavel
{
    /// <summary>
    /// One user of the tool's Users.xml, who may log in on the command console.
    /// </summary>
    public class UserCredsInfo
    {
        public int uid;
        public string username = "";
        public string password = "";
        public int type;
        public int ad_right;
        public int user_right;

        /// <summary>
        /// User names match ignoring case; the field on this object must be non-null.
        /// </summary>
        public bool findMatchByUsername(UserCredsInfo uci)
        {
            return username.Equals(uci.username, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The user name matches ignoring case and the password must match exactly.
        /// </summary>
        public bool findMatchByCredentials(UserCredsInfo uci)
        {
            return findMatchByUsername(uci) && password.Equals(uci.password);
        }

        /// <summary>
        /// The password is never shown.
        /// </summary>
        public override string ToString()
        {
            return string.Format("uid={0}, name={1}, type={2}, ADRight={3}, UserRight={4}",
                uid, username, type, ad_right, user_right);
        }
    }
}
