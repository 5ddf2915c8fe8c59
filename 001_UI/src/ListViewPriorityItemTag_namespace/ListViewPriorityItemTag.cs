/*
 * Tag object for a list view item that holds a priority and a contact value. Its helpers turn the
 * priority into text, parse it back, and map it to the matching contact value.
 */
using System;
using System.Windows.Forms;


namespace ListViewPriorityItemTag_namespace
{   
    class ListViewPriorityItemTag
    {
        /// <summary>
        /// Stays UNSET_PRIORITY until it is assigned directly or through parsePriorityString.
        /// </summary>
        public types_namespace.SSOAgentContactsPriority priority = types_namespace.SSOAgentContactsPriority.UNSET_PRIORITY;
        public types_namespace.SSOAgentContacts contact;
        
        public ListViewPriorityItemTag()
        {
            

        }

        public string getPriorityString()
        {
            return priority.ToString();
        }

        public void parsePriorityString(string priorityString)
        {
            // Parsing ignores case, so "ssoclient" and "SSOCLIENT" give the same value; an unknown
            // name makes Enum.Parse throw ArgumentException and leaves priority unchanged.
            this.priority = (types_namespace.SSOAgentContactsPriority)Enum.Parse(typeof(types_namespace.SSOAgentContactsPriority), priorityString, true);
        }

        public types_namespace.SSOAgentContacts priorityToContact()
        {

            // Any priority without a case below, such as UNSET_PRIORITY, yields NONE.
            types_namespace.SSOAgentContacts retContact = types_namespace.SSOAgentContacts.NONE;
            switch (this.priority)
            {
                case types_namespace.SSOAgentContactsPriority.SSOCLIENT:
                    {
                        retContact = types_namespace.SSOAgentContacts.SSOCLIENT;
                        break;
                    }
                case types_namespace.SSOAgentContactsPriority.EVENT_LOG_MONITOR:
                    {
                        retContact = types_namespace.SSOAgentContacts.EVENT_LOG_MONITOR;
                        break;
                    }
                case types_namespace.SSOAgentContactsPriority.EXCHANGE_MONITOR:
                    {
                        retContact = types_namespace.SSOAgentContacts.EXCHANGE_MONITOR;
                        break;
                    }
                case types_namespace.SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER:
                    {
                        retContact = types_namespace.SSOAgentContacts.ACTIVE_DIRECTORY_SERVER;
                        break;
                    }
            }

            return retContact;
        }
    }

}
