/*
 * Turns a '>'-separated priority string into either an ordered priority array or a combined
 * contacts flag value. Each non-empty segment is parsed by one reused ListViewPriorityItemTag.
 */
using System;

using types_namespace;
using ListViewPriorityItemTag_namespace;

namespace priority_settings_namespace
{
	class PrioritySettings
	{
		public string DEFAULT_PRIORITY = "EVENT_LOG_MONITOR>EXCHANGE_MONITOR>ACTIVE_DIRECTORY_SERVER";
		public bool setPriorityArrayFromPriorityString(string priority, ref SSOAgentContactsPriority[] priorityArray) {

			// Returns false and leaves the array untouched on an empty string or array.
			if (priority.Length == 0 || priorityArray.Length == 0) {
				return false;
			}
			for (int i = 0; i < priorityArray.Length; i++)
			{
				// Clears every slot first, so slots after the parsed tags remain UNSET_PRIORITY.
				priorityArray[i] = SSOAgentContactsPriority.UNSET_PRIORITY;
			}

			ListViewPriorityItemTag priorityItemTag = new ListViewPriorityItemTag();

			string[] tags = priority.Split(new char[]{'>'});
			int nExistedTags = 0;
			// Empty segments from "A>>B" or a trailing '>' are skipped and take no slot.
			foreach (string tag in tags) {
				if (tag.Length == 0) {
					continue;
				}

				priorityItemTag.parsePriorityString(tag);

				priorityArray[nExistedTags++] = priorityItemTag.priority;
			}


			return true;
		}

		public SSOAgentContacts getContactsFromPriorityString(string priority)
		{
			SSOAgentContacts retval = SSOAgentContacts.NONE;

			if (priority.Length == 0)
			{
				return retval;
			}

			ListViewPriorityItemTag priorityItemTag = new ListViewPriorityItemTag();

			string[] tags = priority.Split(new char[] { '>' });
			foreach (string tag in tags)
			{
				if (tag.Length == 0)
				{
					continue;
				}

				priorityItemTag.parsePriorityString(tag);

				// ORs each segment's contact flag, so order and duplicates don't affect the
				// result.
				retval |= priorityItemTag.priorityToContact();
			}

			return retval;
		}
	}
}
