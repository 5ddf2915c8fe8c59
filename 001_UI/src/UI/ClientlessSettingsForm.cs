/*
 * Lets the user edit two related settings kept together in EventLogMonitors.xml: which SSO agent
 * contacts are enabled and in what order, and the list of Event Log Monitor and Exchange Monitor
 * domains. OnLoad seeds a default priority array and contact flags, lets loadConfiguration
 * overwrite them along with the AD mode flag and the domain rows, then builds the three-row
 * priority list and orders it from that array. The check boxes and the Up and Down buttons change
 * that list, and ReArrangeItemPriority renumbers the checked rows after each change. OK calls
 * saveConfiguration, which rebuilds the whole XML document from the two list views and the check
 * box, encrypts it through DesClass and overwrites the file; Cancel just closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using des_namespace;
using priority_settings_namespace;
using ListViewPriorityItemTag_namespace;

namespace UI
{
    public partial class ClientlessSettingsForm : Form
    {
        public ClientlessSettingsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the ELM settings (domain/priority).
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            /*
             * Event Log Monitors
             */
            buttonEdit.Enabled = false;
            // Edit and Delete start disabled because no domain row is selected yet;
            // OnItemSelectChanged enables them as rows are selected.
            buttonDelete.Enabled = false;

            /*
             * Configure Contacts and priorities
             */

            // default values
            types_namespace.SSOAgentContactsPriority[] priorityArray =
                new types_namespace.SSOAgentContactsPriority[4]
            {
                types_namespace.SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER,
		                types_namespace.SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER,
		                types_namespace.SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER,
		                types_namespace.SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER
	};
            // The priority array and contact flags are filled from DEFAULT_PRIORITY before the
            // file is read, so a missing file, which loadConfiguration reports as success, leaves
            // these defaults on screen; the four slots start as ACTIVE_DIRECTORY_SERVER, which the
            // reorder loop below skips.
            PrioritySettings prioritySettings = new PrioritySettings();
            string priorityString = prioritySettings.DEFAULT_PRIORITY;
            prioritySettings.setPriorityArrayFromPriorityString(priorityString, ref priorityArray);
            int contactsValue = (int)prioritySettings.getContactsFromPriorityString(priorityString);
            bool adModeValue = false;

            // A failed load only warns; the dialog still opens with whatever values
            // loadConfiguration had assigned through its ref parameters before failing, and any
            // domain rows it had already added stay in the list.
            if (!loadConfiguration(ref priorityArray, ref contactsValue, ref adModeValue))
            {
                Utils.Log.log(UI.Properties.Resources.MSG_FAILED_LOAD_ELM_SETTINGS);

                MessageBox.Show(this, UI.Properties.Resources.MSG_FAILED_LOAD_ELM_SETTINGS,
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
            //ELM configuration is loaded, so AD mode setting can also be loaded
            chkbxEnableAD.Checked = adModeValue;

            //Add the contacts at the beginning
            ListViewPriorityItemTag clientTag = new ListViewPriorityItemTag();
            // Each priority row carries its contact flag and priority value in a
            // ListViewPriorityItemTag, so saveConfiguration can read them back wherever the row
            // has been moved.
            clientTag.contact = types_namespace.SSOAgentContacts.SSOCLIENT;
            clientTag.priority = types_namespace.SSOAgentContactsPriority.SSOCLIENT;
            ListViewItem client = new ListViewItem();

            // Layout shared by all three rows: Text stays empty for the check box column,
            // SubItems[1] holds the number written by ReArrangeItemPriority, and SubItems[2] holds
            // the display name that OnPriorityItemSelectionChanged compares against.
            client.SubItems.Add("");
            client.SubItems.Add("SSO Client");
            client.Tag = clientTag;

            //We want to display the checkbox for the SSOCLIENT contact
            if ((contactsValue & (int)types_namespace.SSOAgentContacts.SSOCLIENT) == (int)types_namespace.SSOAgentContacts.SSOCLIENT)
            {
                // A row starts checked only when all bits of its contact flag are present in
                // contactsValue; the same mask test is applied to the other two rows.
                client.Checked = true;
            }

            // Rows are first added in a fixed order, client, Event Log Monitor, Exchange Monitor,
            // and then moved by the loop below.
            listViewPriority.Items.Add(client);

            ListViewPriorityItemTag eventLogmonitorTag = new ListViewPriorityItemTag();
		    eventLogmonitorTag.contact = types_namespace.SSOAgentContacts.EVENT_LOG_MONITOR;
		    eventLogmonitorTag.priority = types_namespace.SSOAgentContactsPriority.EVENT_LOG_MONITOR;
		    ListViewItem eventLogMonitor = new ListViewItem();
		
		    eventLogMonitor.SubItems.Add("");
		    eventLogMonitor.SubItems.Add("Event Log Monitor");
		    eventLogMonitor.Tag = eventLogmonitorTag;
		    if ((contactsValue & (int) types_namespace.SSOAgentContacts.EVENT_LOG_MONITOR) == (int) types_namespace.SSOAgentContacts.EVENT_LOG_MONITOR)
		    {
		        eventLogMonitor.Checked = true;
		    }
		    listViewPriority.Items.Add(eventLogMonitor);

            ListViewPriorityItemTag exchangeMonitorTag = new ListViewPriorityItemTag();
            exchangeMonitorTag.contact = types_namespace.SSOAgentContacts.EXCHANGE_MONITOR;
            exchangeMonitorTag.priority = types_namespace.SSOAgentContactsPriority.EXCHANGE_MONITOR;
            ListViewItem exchangeMonitor = new ListViewItem();

            exchangeMonitor.SubItems.Add("");
            exchangeMonitor.SubItems.Add("Exchange Monitor");
            exchangeMonitor.Tag = exchangeMonitorTag;
            if ((contactsValue & (int)types_namespace.SSOAgentContacts.EXCHANGE_MONITOR) == (int)types_namespace.SSOAgentContacts.EXCHANGE_MONITOR)
            {
                exchangeMonitor.Checked = true;
            }
            listViewPriority.Items.Add(exchangeMonitor);


            // Moves the client and Event Log Monitor rows to the index of the slot naming them,
            // skipping Exchange and Active Directory slots. For [EVENT_LOG_MONITOR, SSOCLIENT,
            // EXCHANGE_MONITOR, ACTIVE_DIRECTORY_SERVER], slot 0 moves the monitor row from index
            // 1 to 0 and slot 1 re-inserts the client at 1, giving monitor, client, Exchange.
            for (int i = 0; i < priorityArray.Length; ++i)
            {
                switch (priorityArray[i])
                {
                    case types_namespace.SSOAgentContactsPriority.EXCHANGE_MONITOR:
                        break;
                    case types_namespace.SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER:
                        break;
                    case types_namespace.SSOAgentContactsPriority.EVENT_LOG_MONITOR:
                        listViewPriority.Items.Remove(eventLogMonitor);
			            // Remove comes before Insert because a ListViewItem that still belongs to
			            // a list cannot be inserted into a list again.
			            listViewPriority.Items.Insert(i,eventLogMonitor);
                        break;
                    case types_namespace.SSOAgentContactsPriority.SSOCLIENT:
                        listViewPriority.Items.Remove(client);
                        listViewPriority.Items.Insert(i, client);
                        break;
                    default:
                        break;
                }


            }

            // The Exchange Monitor row always ends at index 2, the bottom, whatever the stored
            // order; OnPriorityItemSelectionChanged relies on this when it disables Down for row 1
            // and all moves for this row.
            listViewPriority.Items.Remove(exchangeMonitor);
		    listViewPriority.Items.Insert(2,exchangeMonitor);



            // Numbers are written once the rows are in their final order, so the column reads 1,
            // 2, … for the checked rows from top to bottom.
            ReArrangeItemPriority();

            // With read-only rights OK and Add are disabled, so the dialog can still be browsed
            // but nothing in it can be saved.
            if (MainForm.getMainForm().m_rightModifyConfig == Model.Right.ReadOnly)
            {
                this.buttonOK.Enabled = false;
                this.buttonAdd.Enabled = false;
            }
        }


        /// <summary>
        /// Handles the 'double-click' on item in the ELM list.
        /// It opens an "edit window".
        /// </summary>
        private void OnELMDoubleClick(object sender, EventArgs e)
        {
            // Opens the editor only for exactly one selected row, matching buttonEdit_Click's use
            // of SelectedIndices[0].
            if (listViewELM.SelectedIndices.Count == 1)
            {
                buttonEdit_Click(sender, e);
            }
        }


        /// <summary>
        /// Handles the change of selection in the list.
        /// Buttons 'Edit' and 'Delete' are active only when there is a selection.
        /// </summary>
        private void OnItemSelectChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Edit works on a single item, so it needs exactly one selected row; Delete accepts
            // any nonzero number.
            int nbSelected = listViewELM.SelectedItems.Count;
            buttonEdit.Enabled = (nbSelected == 1);
            buttonDelete.Enabled = (nbSelected > 0);
        }


        /// <summary>
        /// Handles the 'Add' button.
        /// It opens the "add window", and adds the new element if the user effectively makes a new ELM entry.
        /// </summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            EventLogMonitorForm form = new EventLogMonitorForm();

            // In add mode the editor gets the list view, INVALID_SELECTED_ID as the row index and
            // DEFAULT_UPDATING_INTERVALS as the starting interval.
            form.formParam = new EventLogMonitorForm.FormParam();
            form.formParam.formMode = EventLogMonitorForm.FormMode.ADD_MODE;
            form.formParam.selectedItemIndex = Utils.Constants.INVALID_SELECTED_ID; //no item to edit
            form.formParam.parentListView = listViewELM;
            form.formParam.updatingIntervals = Utils.Constants.DEFAULT_UPDATING_INTERVALS;

            if (form.ShowDialog() == DialogResult.OK)
            {
                // A row is added only on OK. Event Log Monitor rows get three columns (domain,
                // type, IP) and Exchange Monitor rows a fourth with the interval; buttonEdit_Click
                // and saveConfiguration read the columns by these indices.
                ListViewItem item = new ListViewItem();
                item.Text = form.formParam.domainName;
                if (form.formParam.IsELM)
                {
                    item.SubItems.Add("Event Log Monitor");
                    item.SubItems.Add(form.formParam.IP);
                }
                else
                {
                    item.SubItems.Add("Exchange Monitor");
                    item.SubItems.Add(form.formParam.IP);
                    item.SubItems.Add(Convert.ToString(form.formParam.updatingIntervals));
                }
                listViewELM.Items.Add(item);
            }
        }


        /// <summary>
        /// Handles the 'Edit' button.
        /// It opens the "edit window", and then replaces the selected item with the changes made by the user.
        /// </summary>
        private void buttonEdit_Click(object sender, EventArgs e)
        {
            // Assumes one selected row; the Edit button and the double-click handler reach this
            // method only in that case.
            int index = listViewELM.SelectedIndices[0];
            ListViewItem item = listViewELM.Items[index];
            EventLogMonitorForm form = new EventLogMonitorForm();
            form.formParam = new EventLogMonitorForm.FormParam();
            form.formParam.formMode = EventLogMonitorForm.FormMode.EDIT_MODE;
            form.formParam.domainName = item.Text;
            // The row type is taken from the text of column 1, so it must read exactly "Event Log
            // Monitor" for a monitor row. The interval column is parsed only for Exchange rows,
            // and Convert.ToInt32 throws if its text is not a number.
            form.formParam.IsELM = (item.SubItems[1].Text.Equals("Event Log Monitor"));
            form.formParam.IP = item.SubItems[2].Text;
            if (!form.formParam.IsELM)
            {
                form.formParam.updatingIntervals = System.Convert.ToInt32(item.SubItems[3].Text);
            }
            form.formParam.selectedItemIndex = index;
            form.formParam.parentListView = listViewELM;

            if (form.ShowDialog() == DialogResult.OK)
            {
                item.Text = form.formParam.domainName;
                // Changing the type reshapes the row: a four-column Event Log Monitor row loses
                // the interval column and a three-column Exchange row gains one, keeping the
                // layout buttonAdd_Click creates.
                if (form.formParam.IsELM)
                {
                    item.SubItems[1].Text = "Event Log Monitor";
                    if(item.SubItems.Count==4){
                    	item.SubItems.RemoveAt(3);
                    }
                }
                else
                {
                    item.SubItems[1].Text = "Exchange Monitor";
                    if (item.SubItems.Count == 3)
                    {
                        item.SubItems.Add(Convert.ToString(form.formParam.updatingIntervals));
                    }
                    else
                    {
                        item.SubItems[3].Text = Convert.ToString(form.formParam.updatingIntervals);
                    }
                }
                item.SubItems[2].Text = form.formParam.IP;
            }
        }


        /// <summary>
        /// Handles the 'Delete' button.
        /// It simply removes the selected items.
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // Remove items in reverse order so that removing an item does not affect the indices of others yet to be processed
            for (int i = listViewELM.SelectedIndices.Count; i > 0; --i)
            {
                // With SelectedIndices [1, 3], the loop removes index 3 first and then index 1.
                int index = listViewELM.SelectedIndices[i - 1];
                listViewELM.Items.RemoveAt(index);
            }
        }


        /// <summary>
        /// Closes the "ELM windows" without change.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Closes the "ELM windows" and then saves the parameters.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // On save failure the dialog stays open with the user's edits intact, so the user can
            // retry or cancel.
            if (!saveConfiguration())
            {
                Utils.Log.log(UI.Properties.Resources.MSG_FAILED_SAVE_ELM_SETTINGS);

                MessageBox.Show(this, UI.Properties.Resources.MSG_FAILED_SAVE_ELM_SETTINGS, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // DialogResult is set before closing so the caller of ShowDialog can tell a saved
            // close from a cancelled one.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }


        /// <summary>
        /// Loads the configuration from disk.
        /// It reads domains name and associated IP addresses and fills the list view.
        /// </summary>
        /// <returns>true on success</returns>
        private bool loadConfiguration(ref types_namespace.SSOAgentContactsPriority[] priorityArray, ref int contactsValue, ref bool adModeValue)
        {
            bool ok = false;

            // A missing file counts as success, so the OnLoad defaults are shown. The path is
            // relative, so it resolves against the process's current directory, the same place
            // saveConfiguration writes.
            if (!File.Exists("EventLogMonitors.xml"))
            {
                // no file => no info to display
                return true;
            }

            XmlDocument xmlDoc = new XmlDocument();
            // With no XmlResolver, loading does not fetch external DTDs or entities the file
            // refers to.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load("EventLogMonitors.xml");

                DesClass theDES = DesClass.getInstance();
                // The content is decrypted in place before any node is queried, matching the
                // Encrypt call in saveConfiguration.
                theDES.Decrypt(xmlDoc, theDES.decryptor, "SAGTKEYNAME");


                XmlNode root = xmlDoc.SelectSingleNode("Settings");

                if (root == null)
                {
                    Utils.Log.log("Did not find the Event Log Monitor root info");
                    return false;
                }

                XmlNode contactsNode = root.SelectSingleNode("Contacts");
                // Contacts is required: if the node is missing, reading InnerText on null throws,
                // and so does non-numeric text; either way the catch returns false.
                contactsValue = Convert.ToInt32(contactsNode.InnerText);

                // ADMode is optional; only the exact text "1" enables it, and any other text or a
                // missing node means disabled.
                XmlNode adModeNode = root.SelectSingleNode("ADMode");
                if (adModeNode != null)
                {
                    adModeValue = "1".Equals(adModeNode.InnerText);
                    Utils.Log.log("AD Mode is {0} in ELM configuration", adModeNode.InnerText);
                }
                else
                {
                    adModeValue = false;
                    Utils.Log.log("AD Mode does not exist in ELM configuration (default=disabled)");
                }

                XmlNode version = root.SelectSingleNode("Version");

                // A missing Version element marks the older format, where Priority is a number
                // instead of an ordered string and the entries carry only Domain and IP.
                if (version == null)
                {//Old Config version
                    Utils.Log.log("Found SSO v1 configuration file");

                    //Remove ForefrontExchange Bit if it has been set already.
                    if ((contactsValue & (int)types_namespace.SSOAgentContacts.EXCHANGE_MONITOR) == (int)types_namespace.SSOAgentContacts.EXCHANGE_MONITOR)
                    {
                        // For old files the Exchange Monitor bit is cleared, so the Exchange row
                        // always starts unchecked after loading one.
                        contactsValue = contactsValue & (~(int)types_namespace.SSOAgentContacts.EXCHANGE_MONITOR);
                    }

                    XmlNode priorityNode = root.SelectSingleNode("Priority");
                    int priorityValue = Convert.ToInt32(priorityNode.InnerText);
                    // priorityArray is an array reference, so this call fills the caller's array
                    // even though it is not passed by ref.
                    GetPriorityFromSSOV1Configuration(priorityArray, contactsValue, priorityValue);
                    DisplayELMsOfSSOv1(root);
                }
                else
                {
                    int versionNb = Convert.ToInt32(version.InnerText);
                    // A Version below ELM_SETTINGS_VERSION_NUM keeps the default priority array
                    // from OnLoad, but its domain rows are still displayed.
                    if (versionNb >= Utils.Constants.ELM_SETTINGS_VERSION_NUM)
                    {
                        XmlNode priorityNode = root.SelectSingleNode("Priority");
                        string priorityString = priorityNode.InnerText;
                        PrioritySettings prioritySettings = new PrioritySettings();
                        prioritySettings.setPriorityArrayFromPriorityString(priorityString, ref priorityArray);
                    }
                    DisplayELMs(root);
                }

                ok = true;
            }
            catch (Exception ex)
            {
                // Any exception during parsing ends here, including a missing Priority or ELMS
                // node; domain rows already added to listViewELM are not removed.
                Utils.Log.log("Exception occurred while loading Event Log Monitor configurations. Detailed:{0}", ex.Message);
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Displays the monitored domains.
        /// </summary>
        /// <param name="root">XML root element ("Settings" element).</param>
        private void DisplayELMs(XmlNode root)
        {
            // Domain sets the row text wherever it appears, but Type, IP and Interval are appended
            // as columns in document order, so they line up with columns 1 to 3 only in the order
            // saveConfiguration writes them. Unknown elements are ignored, and a child of ELMS
            // that is not an element makes the cast below throw.
            XmlNode ELMS = root.SelectSingleNode("ELMS");
            XmlNodeList elmList = ELMS.ChildNodes;

            foreach (XmlNode node in elmList)
            {

                ListViewItem item = new ListViewItem();
                XmlElement ELMElem = (XmlElement)node;

                XmlNodeList nodes = ELMElem.ChildNodes;
                foreach (XmlNode subNode in nodes)
                {
                    switch (subNode.Name)
                    {
                        case "Domain":
                            item.Text = subNode.InnerText;
                            break;

                        case "Type":
                            item.SubItems.Add(subNode.InnerText);
                            break;

                        case "IP":
                            item.SubItems.Add(subNode.InnerText);
                            break;
                        case "Interval":
                            item.SubItems.Add(subNode.InnerText);
                            break;

                        default:
                            break;
                    }
                }
                listViewELM.Items.Add(item);
            }

        }
        /// <summary>
        /// Reads old-format entries: four empty columns are created first so IP can be written to
        /// column 2 by index, and every row is labelled Event Log Monitor, since these entries
        /// carry no Type.
        /// </summary>
        private void DisplayELMsOfSSOv1(XmlNode root)
        {
            XmlNode ELMS = root.SelectSingleNode("ELMS");
            XmlNodeList elmList = ELMS.ChildNodes;

            foreach (XmlNode node in elmList)
            {

                ListViewItem item = new ListViewItem();
                item.SubItems.Add("");//Type
                item.SubItems.Add("");//IP
                item.SubItems.Add("");//check interval
                item.SubItems.Add("");
                XmlElement ELMElem = (XmlElement)node;

                XmlNodeList nodes = ELMElem.ChildNodes;
                foreach (XmlNode subNode in nodes)
                {
                    switch (subNode.Name)
                    {
                        case "Domain":
                            item.Text = subNode.InnerText;
                            break;

                        case "IP":
                            item.SubItems[2].Text = subNode.InnerText;
                            break;

                        default:
                            break;
                    }
                }
                item.SubItems[1].Text = "Event Log Monitor";
                listViewELM.Items.Add(item);

            }
        }

        /// <summary>
        /// Turns the old numeric Priority into the slot order OnLoad uses: 0 puts the client first
        /// and then the Event Log Monitor if its bit is set, 1 does the reverse using the client
        /// bit, and any other value keeps only the client; Exchange Monitor takes the next slot.
        /// Value 1 with the client bit set gives [EVENT_LOG_MONITOR, SSOCLIENT, EXCHANGE_MONITOR,
        /// ACTIVE_DIRECTORY_SERVER], the last slot keeping its default. At most three slots are
        /// written, so the four-slot array cannot overflow.
        /// </summary>
        private void GetPriorityFromSSOV1Configuration(types_namespace.SSOAgentContactsPriority[] priorityArray, int contactsValue, int priorityValue)
        {
            int j = 0;
            switch (priorityValue)
            {
                case 0:
                    priorityArray[j++] = types_namespace.SSOAgentContactsPriority.SSOCLIENT;
                    if ((contactsValue & (int)types_namespace.SSOAgentContacts.EVENT_LOG_MONITOR) == (int)types_namespace.SSOAgentContacts.EVENT_LOG_MONITOR)
                    {
                        priorityArray[j++] = types_namespace.SSOAgentContactsPriority.EVENT_LOG_MONITOR;
                    }
                    break;
                case 1:
                    priorityArray[j++] = types_namespace.SSOAgentContactsPriority.EVENT_LOG_MONITOR;
                    if ((contactsValue & (int)types_namespace.SSOAgentContacts.SSOCLIENT) == (int)types_namespace.SSOAgentContacts.SSOCLIENT)
                    {
                        priorityArray[j++] = types_namespace.SSOAgentContactsPriority.SSOCLIENT;
                    }
                    break;
                default:
                    priorityArray[j++] = types_namespace.SSOAgentContactsPriority.SSOCLIENT;
                    break;
            }
            priorityArray[j++] = types_namespace.SSOAgentContactsPriority.EXCHANGE_MONITOR; //Always set to lowest priority

        }
        /// <summary>
        /// Saves the configuration to disk.
        /// </summary>
        /// <returns>true on success</returns>
        private bool saveConfiguration()
        {
            bool ok = false;
            try
            {
                // The document is rebuilt from the controls on every save, so content of the old
                // file that the form does not show is not carried over; the Version written here
                // makes the next load take the new-format path.
                XmlDocument xmlDoc = new XmlDocument();
                XmlNode declaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                xmlDoc.AppendChild(declaration);
                XmlNode root = xmlDoc.CreateElement("Settings");
                xmlDoc.AppendChild(root);
                XmlNode version = xmlDoc.CreateElement("Version");
                version.InnerText = Utils.Constants.ELM_SETTINGS_VERSION_NUM.ToString();
                root.AppendChild(version);

                //Set Priority string in configuration
                ListViewItem checkedItem = null;
                ListViewPriorityItemTag tag = null;
                string priorityString = "";

                // The Priority text is each checked row's priority string, joined with '>' in the
                // order CheckedIndices yields them, so unchecked contacts are left out.
                if (listViewPriority.CheckedIndices.Count > 0)
                {
                    foreach (int itemIndex in listViewPriority.CheckedIndices)
                    {
                        checkedItem = listViewPriority.Items[itemIndex];
                        tag = (ListViewPriorityItemTag)checkedItem.Tag;
                        if (priorityString.Length > 0)
                        {
                            priorityString = priorityString + '>';
                        }
                        priorityString = priorityString + tag.getPriorityString();
                    }
                }

                //Active Directory server is always added with the lowest priority
                ListViewPriorityItemTag activeDirectoryTag = new ListViewPriorityItemTag();
                activeDirectoryTag.contact = types_namespace.SSOAgentContacts.ACTIVE_DIRECTORY_SERVER;
                activeDirectoryTag.priority = types_namespace.SSOAgentContactsPriority.ACTIVE_DIRECTORY_SERVER;
                // The Active Directory entry is appended after a '>' unconditionally, so it is
                // always the last entry.
                priorityString = priorityString + '>';
                priorityString = priorityString + activeDirectoryTag.getPriorityString();

                XmlNode priority = xmlDoc.CreateElement("Priority");

                priority.InnerText = priorityString;
                root.AppendChild(priority);

                //Set contacts value in configuration
                ListViewItem contactItem = null;
                ListViewPriorityItemTag itemTag = null;
                // Contacts is the sum of the checked rows' contact values; OnLoad later tests each
                // contact against it with a bitwise AND.
                int contactsValue = 0;
                for (int i = 0; i < listViewPriority.CheckedIndices.Count; ++i)
                {
                    int index = listViewPriority.CheckedIndices[i];
                    contactItem = listViewPriority.Items[index];
                    itemTag = (ListViewPriorityItemTag)contactItem.Tag;
                    if (contactItem.Checked)//Get the contacts checked
                    {
                        contactsValue = contactsValue + (int)itemTag.contact;
                    }
                }
                XmlNode contacts = xmlDoc.CreateElement("Contacts");
                contacts.InnerText = contactsValue.ToString();
                root.AppendChild(contacts);

                XmlNode adMode = xmlDoc.CreateElement("ADMode");
                // Written as "1" or "0", the form loadConfiguration reads back.
                adMode.InnerText = chkbxEnableAD.Checked ? "1" : "0";
                root.AppendChild(adMode);

                // ELMS
                XmlNode ELMS = xmlDoc.CreateElement("ELMS");
                root.AppendChild(ELMS);


                int elmNb = listViewELM.Items.Count;

                for (int i = 0; i < elmNb; i += 1)
                {
                    ListViewItem item = listViewELM.Items[i];

                    // ELM item
                    XmlElement ELMElem = xmlDoc.CreateElement("ELM");
                    XmlElement Domain = xmlDoc.CreateElement("Domain");
                    Domain.InnerText = item.Text;
                    ELMElem.AppendChild(Domain);
                    XmlElement Type = xmlDoc.CreateElement("Type");
                    Type.InnerText = item.SubItems[1].Text;
                    ELMElem.AppendChild(Type);
                    XmlElement IP = xmlDoc.CreateElement("IP");
                    IP.InnerText = item.SubItems[2].Text;
                    ELMElem.AppendChild(IP);
                    // Interval is written only for Exchange rows that have a fourth column, so
                    // Event Log Monitor entries hold Domain, Type and IP only.
                    if (Type.InnerText == "Exchange Monitor" && item.SubItems.Count > 3)
                    {
                        XmlElement Interval = xmlDoc.CreateElement("Interval");
                        Interval.InnerText = item.SubItems[3].Text;
                        ELMElem.AppendChild(Interval);
                    }

                    ELMS.AppendChild(ELMElem);
                }

                // Encrypt the Settings element
                DesClass theDES = DesClass.getInstance();
                // Encryption runs on the finished tree just before saving, with the same name
                // string that loadConfiguration passes to Decrypt.
                theDES.Encrypt(xmlDoc, "Settings", "EntryElemId", theDES.encryptor, "SAGTKEYNAME");


                // Overwrites the file at the same relative path that loadConfiguration reads.
                xmlDoc.Save("EventLogMonitors.xml");


                ok = true;
            }
            catch (Exception ex)
            {
                Utils.Log.log("Exception occurred while saving Event Log Monitor configurations. Detailed:{0}", ex.Message);
                ok = false;
            }

            return ok;
        }
        

        


        /// <summary>
        /// Blocks unchecking the last checked contact: when an item is about to be unchecked while
        /// only one index is checked, its new state is reset to the current one, so at least one
        /// contact stays enabled, as the form's label asks.
        /// </summary>
        private void OnPriorityItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Unchecked)
            {
                if (this.listViewPriority.CheckedIndices.Count == 1)
                {
                    e.NewValue = e.CurrentValue;

                }               
            }
        }
        /// <summary>
        /// ItemChecked fires after the state has changed, so renumbering here sees the new check
        /// state.
        /// </summary>
        private void OnPriorityItemChecked(object sender, ItemCheckedEventArgs e)
        {
            ReArrangeItemPriority();
        }


        private void OnPriorityItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            int nbSelected = this.listViewPriority.SelectedItems.Count;
            int listViewItemNb = this.listViewPriority.Items.Count;

            // Up is allowed for a single selected row below the top; Down for one above the
            // bottom, except row 1, because row 2 is where OnLoad puts the Exchange Monitor. The
            // event also fires for a row losing selection, and the counts then reflect what
            // remains selected.
            bool selectedUpPriority = (nbSelected == 1 && (e.ItemIndex > 0 && e.ItemIndex < listViewItemNb));
            bool selectedDownPriority = (nbSelected == 1 && e.ItemIndex < (listViewItemNb - 1));
            if (nbSelected == 1 && e.ItemIndex == 1)
            {
                selectedDownPriority = false;
            }

            // Finds the Exchange row by its display name in column 2 and locks it so it stays
            // last.
            ListViewItem item = listViewPriority.Items[e.ItemIndex];
            if (item.SubItems[2].Text.Equals("Exchange Monitor"))
            {
                selectedUpPriority = false;
                selectedDownPriority = false;
            }
            buttonUp.Enabled = selectedUpPriority;
            buttonDown.Enabled = selectedDownPriority;
        }



        private void ReArrangeItemPriority()
        {
            // Numbers checked rows from 1 in list order and blanks unchecked ones; rows [checked,
            // unchecked, checked] read 1, blank, 2.
            int priority = 1;
            int listViewItemNb = listViewPriority.Items.Count;

            for (int i = 0; i < listViewItemNb; ++i)
            {
                ListViewItem item = listViewPriority.Items[i];

                if (item.Checked)
                {
                    item.SubItems[1].Text = priority.ToString();
                    ++priority;
                }
                else
                {
                    item.SubItems[1].Text = "";
                }


            }
        }

        private void buttonUp_Click(object sender, EventArgs e)
        {

            if (listViewPriority.SelectedItems.Count == 0)
            {
                return;
            }
            // Relies on Up being enabled only below the top row, so index - 1 is a valid position;
            // the item is removed before it is inserted again.
            ListViewItem item = listViewPriority.SelectedItems[0];
            int index = item.Index;

            listViewPriority.Items.RemoveAt(index);
            listViewPriority.Items.Insert(index - 1, item);
            ReArrangeItemPriority();
        }

        private void buttonDown_Click(object sender, EventArgs e)
        {
            if (listViewPriority.SelectedItems.Count == 0)
            {
                return;
            }
            // Down is enabled only when index + 1 stays within the rows, so the insert position is
            // valid.
            ListViewItem item = listViewPriority.SelectedItems[0];
            int index = item.Index;

            listViewPriority.Items.RemoveAt(index);
            listViewPriority.Items.Insert(index + 1, item);
            ReArrangeItemPriority();
        }

        private void buttonPort_Click(object sender, EventArgs e)
        {
            // The tester is looked for next to the application's own executable, whatever the
            // current directory is; if it fails to start, the path and error message are shown
            // instead of the exception propagating.
            string cmd = Application.StartupPath + "\\SSOPortTester.exe";

            try
            {
                System.Diagnostics.Process.Start(cmd);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Could not start:\n" +
                                "{0}\nError: {1}.", cmd, ex.Message), this.Text,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
