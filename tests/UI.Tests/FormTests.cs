/*
 * Drives three settings dialogs through their private load and save handlers by reflection, then
 * checks what they write to the working folder. The constructor moves each test into the shared
 * test folder first, so saved files land there and a second dialog instance reads back what the
 * first one wrote. Call picks a handler's argument list by its parameter count, and Field fetches
 * a private control so the test can set it as a user would.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace UI.Tests
{
    /// <summary>
    /// Dialogs that save without a message on success. They need a display (xvfb-run).
    /// </summary>
    public class FormTests
    {
        public FormTests()
        {
            // xUnit builds a new instance for every test, so each test re-enters the folder even
            // if something else changed the working directory.
            TestFolder.Enter();
        }

        private static object Call(object form, string method)
        {
            // DeclaredOnly limits the lookup to members the dialog's own class declares; if it
            // declares no such name, mi is null and the Invoke below throws.
            MethodInfo mi = form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            // Methods with two parameters are treated as event handlers and get (null, null);
            // every other method is called with no arguments, so one with one or three parameters
            // makes Invoke throw.
            return mi.Invoke(form, mi.GetParameters().Length == 2 ? new object[] { null, null } : new object[0]);
        }

        private static T Field<T>(object form, string name)
        {
            // Reads instance non-public fields only; the cast throws if the field holds another
            // type.
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Fact]
        public void Contacts_MonitorsAndPriorityOrderAreSavedAndLoaded()
        {
            ClientlessSettingsForm form = new ClientlessSettingsForm();
            Call(form, "OnLoad");
            ListView priority = Field<ListView>(form, "listViewPriority");
            ListView monitors = Field<ListView>(form, "listViewELM");
            // SSO Client (unchecked by default) is enabled and moved first.
            ListViewItem client = priority.Items[1];
            // Removing the item and inserting it at index 0 is what changes the order that gets
            // saved.
            client.Checked = true;
            priority.Items.Remove(client);
            priority.Items.Insert(0, client);
            ListViewItem em = new ListViewItem("example.com");
            em.SubItems.Add("Exchange Monitor");
            em.SubItems.Add("127.0.0.3");
            em.SubItems.Add("40");
            monitors.Items.Add(em);
            // The dialog below is a fresh instance, so what it shows must come from the files just
            // saved in the working folder.
            Assert.True((bool)Call(form, "saveConfiguration"));

            ClientlessSettingsForm again = new ClientlessSettingsForm();
            Call(again, "OnLoad");
            ListView priority2 = Field<ListView>(again, "listViewPriority");
            ListView monitors2 = Field<ListView>(again, "listViewELM");
            Assert.Equal("SSO Client", priority2.Items[0].SubItems[2].Text);
            // After the reload, the moved entry is in row 0 with "1" in its second column.
            Assert.Equal("1", priority2.Items[0].SubItems[1].Text);
            Assert.Single(monitors2.Items);
            // Monitor rows come back with the column layout they were added with: domain, type,
            // address, then the number in column 3.
            Assert.Equal("127.0.0.3", monitors2.Items[0].SubItems[2].Text);
            Assert.Equal("40", monitors2.Items[0].SubItems[3].Text);
        }

        [Fact]
        public void MonitorForm_IPListIsSavedWithoutSpaces_AsTheAgentSplitsIt()
        {
            EventLogMonitorForm form = new EventLogMonitorForm();
            // formParam must be set before the load handler runs; btnOK_Click writes its result
            // into it.
            form.formParam = new EventLogMonitorForm.FormParam();
            form.formParam.IsELM = true;
            form.formParam.parentListView = new ListView();
            Call(form, "EventLogMonitorForm_Load");
            Field<TextBox>(form, "txtDomain").Text = "example.com";
            Field<TextBox>(form, "txtIP").Text = "127.0.0.5; 127.0.0.7";
            Call(form, "btnOK_Click");
            Assert.Equal("127.0.0.5;127.0.0.7", form.formParam.IP);
        }

        [Fact]
        public void AgentInfo_CacheTimeAndApiVersionReachSSOConfigXml()
        {
            SSOAgentInfo form = new SSOAgentInfo();
            Field<TextBox>(form, "cacheDataTextBox").Text = "900";
            Field<RadioButton>(form, "radioButtonAPINew").Checked = true;

            Assert.True(form.saveAgentConfiguration());

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // The relative path resolves against the test folder the constructor entered.
            doc.Load("SSOConfig.xml");
            Assert.Equal("900", doc.SelectSingleNode("SSOConfig/CacheDataTime").InnerText);
            Assert.Equal("1", doc.SelectSingleNode("SSOConfig/EnableAPIV2").InnerText);
        }
    }
}
