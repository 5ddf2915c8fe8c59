using System;
using System.DirectoryServices;

namespace jalsavel
{
    /// <summary>
    /// Directory reads for the Active Directory lookup.
    /// </summary>
    public class GetUserGroups
    {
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
    }
}
