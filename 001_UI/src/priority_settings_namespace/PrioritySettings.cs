using System;
using System.Linq;
using System.Windows.Forms;
using ListViewPriorityItemTag_namespace;
using types_namespace;
using BLL;

namespace priority_settings_namespace
{
    /// <summary>
    /// Turns "A&gt;B&gt;C" priority strings into an ordered array or a combined contact flag set.
    /// </summary>
    class PrioritySettings
    {
		// The default priority
		public string DEFAULT_PRIORITY = "EVENT_LOG_MONITOR>EXCHANGE_MONITOR>ACTIVE_DIRECTORY_SERVER";
		

		// @Function: setPriorityArrayFromPriorityString()
		// @Purpose: Set the measure array by priority string. (eg. "FILE_MONITOR>EVENT_LOG_MONITOR>EXCHANGE_MONITOR")
		// @Parameter:
		//	string priority: the priority string.
		//	int[] priorityArray: the measure array to be filled.
		// @Return: If the priority string or the array is empty just return false.
		public bool setPriorityArrayFromPriorityString(string priority, ref SSOAgentContactsPriority[] priorityArray)
		{
			// A null string or array throws here instead of returning false.
			if (priority.Length == 0 || priorityArray.Length == 0 )
				return false;
			
			// Slots the string does not fill keep ACTIVE_DIRECTORY_SERVER. "FILE_MONITOR" in a
			// 3-slot array gives FILE_MONITOR followed by two ACTIVE_DIRECTORY_SERVER.
			for(int i = 0; i < priorityArray.Length; i++)
			priorityArray[i] = SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER;
			
			ListViewPriorityItemTag_namespace.ListViewPriorityItemTag priorityItemTag = new ListViewPriorityItemTag_namespace.ListViewPriorityItemTag();
			
			String[] sArray = priority.Split(new Char[]{'>'});
			int index = 0;
			foreach(String name in sArray)
			{
				// Empty segments from ">>" or a trailing '>' take no slot. More named segments
				// than slots throws IndexOutOfRangeException.
				if( name.Length != 0 )
				{
					priorityItemTag.parsePriorityString(name);
					priorityArray[index++] = priorityItemTag.priority;
				}
			}
			
			return true;
		}
		
		
		// @Function: getContactsFromPriorityString()
		// @Purpose: Get the Contacts to monitor from priority String, Contact is flag logic, and priority string contains at least 1 contact waiting to monitor.
		// @Parameter:
		//	string priority: the priority string. (i.e. "FILE_MONITOR>EVENT_LOG_MONITOR")
		// @Return: SSOAgentContacts.
		public SSOAgentContacts getContactsFromPriorityString(string priority)
		{
			SSOAgentContacts contacts = SSOAgentContacts.NONE;
			if( priority.Length == 0 )
			{
				return contacts;
			}
			
			ListViewPriorityItemTag_namespace.ListViewPriorityItemTag priorityItemTag = new ListViewPriorityItemTag_namespace.ListViewPriorityItemTag();
			
			String[] sArray = priority.Split(new Char[]{'>'});
			foreach(String name in sArray)
			{
				if( name.Length != 0 )
				{
					priorityItemTag.parsePriorityString(name);
					// Order is lost here, and a repeated contact sets the same flag once.
					contacts |= priorityItemTag.priorityToContact();
				}
			}
			
			return contacts;
		}
    }
}
