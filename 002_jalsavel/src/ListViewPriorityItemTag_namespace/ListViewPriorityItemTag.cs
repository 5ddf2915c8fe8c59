/*
 * Pairs a contact-priority value with a contact. It converts the priority to and from text, and
 * maps it to the matching contact value. The priority starts as UNSET_PRIORITY until it is
 * assigned directly or through parsePriorityString.
 */
using System;

namespace ListViewPriorityItemTag_namespace
{
    class ListViewPriorityItemTag
    {
        public types_namespace.SSOAgentContactsPriority priority = types_namespace.SSOAgentContactsPriority.UNSET_PRIORITY;
        public types_namespace.SSOAgentContacts contact;

        public string getPriorityString()
        {
            return priority.ToString();
        }

        public void parsePriorityString(string priorityString)
        {
            // The name is matched ignoring case. A string that names no member makes Enum.Parse
            // throw, and priority then keeps its previous value.
            priority = (types_namespace.SSOAgentContactsPriority)Enum.Parse(typeof(types_namespace.SSOAgentContactsPriority), priorityString, true);
        }

        public types_namespace.SSOAgentContacts priorityToContact()
        {
            // Any priority not named in the cases below, UNSET_PRIORITY included, maps to NONE.
            types_namespace.SSOAgentContacts ret = types_namespace.SSOAgentContacts.NONE;

            switch(priority)
            {
                case types_namespace.SSOAgentContactsPriority.SSOCLIENT:
                    ret = types_namespace.SSOAgentContacts.SSOCLIENT;
                    break;
                case types_namespace.SSOAgentContactsPriority.EVENT_LOG_MONITOR:
                    ret = types_namespace.SSOAgentContacts.EVENT_LOG_MONITOR;
                    break;
                case types_namespace.SSOAgentContactsPriority.EXCHANGE_MONITOR:
                    ret = types_namespace.SSOAgentContacts.EXCHANGE_MONITOR;
                    break;
                case types_namespace.SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER:
                    ret = types_namespace.SSOAgentContacts.ACTIVE_DIRECTORY_SERVER;
                    break;
            }

            return ret;
        }
    }
}
