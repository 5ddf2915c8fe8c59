using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BLL;
using Model;
using Xunit;

namespace UI.Tests
{
    /// <summary>
    /// The dialogs as the tool shows them (ShowDialog), driven from a timer on their message loop:
    /// each step waits for its form to be open; message boxes are closed and their texts kept.
    /// They need a display (xvfb-run); the domain dialogs need the AD stand-in (stubs/ldap).
    /// </summary>
    public class DialogTests
    {
        private const string ADMIN_DN = "CN=Administrator,CN=Users,DC=example,DC=com";
        private readonly List<string> m_messages = new List<string>();

        public DialogTests()
        {
            TestFolder.Enter();
        }

        private static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static object Call(object form, string method, params object[] args)
        {
            return form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        private static Func<bool> Step<T>(Action<T> act) where T : Form
        {
            return () =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null)
                    act(form);
                return form != null;
            };
        }

        private DialogResult Drive(Func<DialogResult> show, params Func<bool>[] steps)
        {
            int next = 0, ticks = 0;
            bool busy = false;
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        m_messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                        f.Close();
                        return;
                    }
                }
                if (busy)
                    return;
                busy = true;
                if (next < steps.Length && steps[next]())
                    next++;
                else if (++ticks > 200) // a dialog left open fails the test instead of hanging it
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        f.Close();
                busy = false;
            };
            timer.Start();
            try
            {
                return show();
            }
            finally
            {
                timer.Dispose();
            }
        }

        private static void FillDomain(Form dlg, string name, string netbios, string pwd)
        {
            Field<TextBox>(dlg, "txtDomainName").Text = name;
            Field<TextBox>(dlg, "txtNetbiosDomain").Text = netbios;
            Field<TextBox>(dlg, "txtIP").Text = "127.0.0.1";
            Field<TextBox>(dlg, "txtSearchingDN").Text = ADMIN_DN;
            Field<TextBox>(dlg, "txtSearchingPwd").Text = pwd;
            Field<TextBox>(dlg, "txtCfmPwd").Text = pwd;
            Field<Button>(dlg, "btnOK").PerformClick();
        }

        private static MainForm MainWithDomain(string name, string netbios)
        {
            MainForm main = MainForm.getMainForm();
            main.m_listViewAdinfos.Clear();
            ADInfo ad = new ADInfo();
            ad.ID = 3;
            ad.DomainName = name;
            ad.NetbiosDomain = netbios;
            ad.IP = "127.0.0.9";
            ad.Port = "389";
            ad.DnType = DnType.DnOfSearchingUser;
            ad.SearchingDN = ADMIN_DN;
            ad.SearchingPwd = "Admin123";
            main.m_listViewAdinfos.Add(ad);
            return main;
        }

        [Fact]
        public void AddDomain_FromTheMenu_AddsWithFreeIdAndSaves()
        {
            MainForm main = MainWithDomain("other.com", "OTHER");
            Drive(() => { Call(main, "OnAddDomain", null, null); return DialogResult.None; },
                Step<AddDomain>(d => FillDomain(d, "example.com", "EXAMPLE", "Admin123")));

            ADInfo added = main.m_listViewAdinfos.Last();
            Assert.Equal(4, added.ID);
            Assert.Equal("EXAMPLE", added.NetbiosDomain);
            Assert.Equal(DnType.DnOfSearchingUser, added.DnType);
            Assert.Equal(ADMIN_DN, added.SearchingDN);
            // Saved to AdInfos.xml; no agent runs, so the tool says it was not notified.
            Assert.Contains(new XmlDAL.ADInfoDAL().Load(), a => a.DomainName == "example.com" && a.ID == 4);
            Assert.Single(m_messages);
        }

        [Fact]
        public void EditDomain_ChangedNetbiosNameIsSavedBack()
        {
            MainForm main = MainWithDomain("example.com", "EXMPL");
            main.m_listViewAdinfos[0].IP = "127.0.0.1";
            Edit_Domain dlg = new Edit_Domain();
            dlg.SetSelectAdInfoId(3);
            DialogResult result = Drive(dlg.ShowDialog, Step<Edit_Domain>(d =>
            {
                Field<TextBox>(d, "txtNetbiosDomain").Text = "EXAMPLE";
                Field<Button>(d, "btnOK").PerformClick();
            }));

            Assert.Equal(DialogResult.OK, result);
            Assert.Empty(m_messages);
            Assert.Equal("EXAMPLE", main.m_listViewAdinfos[0].NetbiosDomain);
            Assert.Equal("Admin123", main.m_listViewAdinfos[0].SearchingPwd);
        }

        [Fact]
        public void Status_AgentReplyFillsTheLists()
        {
            // "get status info" as NotifySSOAgent returned it from the agent (greeting, login answer,
            // reply), with an SSO client, an Event Log Monitor and an Exchange Monitor stand-in and six
            // PCs whose SSO client never answers (processing).
            string reply = System.IO.File.ReadAllText(System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(new Uri(typeof(DialogTests).Assembly.CodeBase).LocalPath), "status-info.txt"));
            StatusForm form = new StatusForm();
            form.GetType().GetField("running", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, false);
            System.Threading.Thread.Sleep(500); // the poller's pass under way ends
            string[] lines = reply.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            // getStatusInfo's parsers, in its order.
            object[] version = { lines[0], null, null };
            Call(form, "parseSSOagentVersion", version);
            Call(form, "parseConnectionResult", lines, ConnectionType.ELMConnection, "Event Log Monitor domains count", "Event Log Monitor connections list");
            Call(form, "parseConnectionResult", lines, ConnectionType.EMConnection, "Exchange Monitor domains count", "Exchange Monitor connections list");
            Call(form, "parseClientConnectionResult", lines, "SSO Client connections list", "[Success]:");
            Call(form, "parseAuthUsersResult", lines, "[Success]:");
            Call(form, "parseProcessingUser", lines, "Processing IP list");
            Call(form, "parsePendingUser", lines, "Pending IP list");
            Call(form, "refreshConnection");

            Assert.Equal(new object[] { "1.0.0", "0" }, version.Skip(1));
            Func<ListViewItem, string> row = i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text.Trim()));
            Assert.Equal(new[] { "example.com|127.0.0.5|ELM|connected|1.0.0|1", "example.com|127.0.0.6|EM|connected|1.0.0|1",
                "EXAMPLE|127.0.0.2|SSOClient|connected|1.0.0|1" }, Field<ListView>(form, "m_connectionListView").Items.Cast<ListViewItem>().Select(row));
            Assert.Contains("example.com|127.0.0.7|ELM|bob|", Field<ListView>(form, "m_authListView").Items.Cast<ListViewItem>().Select(row).First(r => r.Contains("bob")));
            Assert.Equal("Processing IP list: 6", Field<Label>(form, "m_processingLabel").Text);
            Assert.Contains("127.0.0.9|SSOClient", Field<ListView>(form, "m_processinglistView").Items.Cast<ListViewItem>().Select(row));
            form.Dispose();
        }
    }
}
