/*
 * Runs the tool's dialogs modally and feeds them input from a WinForms timer whose ticks are
 * dispatched by the dialog's own message loop while ShowDialog blocks. On each tick Drive first
 * closes any open message box and records its text in m_messages; otherwise it tries the next
 * step. A step from Step succeeds only once a visible form of its type exists. Field and Call
 * reach private controls and methods by reflection. The tests then assert on the returned
 * DialogResult, on the recorded messages and on what reached Users.xml, AdInfos.xml or MainForm's
 * lists.
 */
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

        /// <summary>
        /// Reads a private instance field of the form's runtime type. A wrong name makes GetField
        /// return null, and the call then throws NullReferenceException.
        /// </summary>
        private static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>
        /// Looks a private method up by name alone, which throws AmbiguousMatchException when
        /// overloads share that name. That is why OnKeyDown below is looked up with its parameter
        /// types.
        /// </summary>
        private static object Call(object form, string method, params object[] args)
        {
            return form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        /// <summary>
        /// Returns false while no visible T is open, so the same step is retried on the next tick.
        /// </summary>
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

        /// <summary>
        /// The steps run in order, at most one per tick. show blocks in a modal loop that
        /// dispatches the ticks.
        /// </summary>
        private DialogResult Drive(Func<DialogResult> show, params Func<bool>[] steps)
        {
            int next = 0, ticks = 0;
            bool busy = false;
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                // ToList copies OpenForms, because closing a form changes the collection during
                // the enumeration.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Closing a box ends the tick, so steps wait until no box is open.
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        m_messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                        f.Close();
                        return;
                    }
                }
                // busy stops a step from starting while another is still inside a nested message
                // loop, for example a box opened by PerformClick. Box closing sits above this
                // check, so such a box is still closed by the nested ticks.
                if (busy)
                    return;
                busy = true;
                // ticks is never reset, so the 200-tick limit covers the whole drive, about ten
                // seconds of ticks that did not advance. Ticks after the last step count toward it
                // too.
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
                // Disposing the timer once show returns keeps it from acting on forms in later
                // tests.
                return show();
            }
            finally
            {
                timer.Dispose();
            }
        }

        /// <summary>
        /// OK is clicked inside the step, so the dialog's save path, and any box it opens, runs
        /// while busy holds off later steps.
        /// </summary>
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

        /// <summary>
        /// MainForm is one shared instance, so its domain list is cleared and reseeded with a
        /// single domain, ID 3, at 127.0.0.9.
        /// </summary>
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
            // OnAddDomain is the menu handler and gets null sender and args. It opens AddDomain
            // itself and blocks until that closes, so show returns None.
            Drive(() => { Call(main, "OnAddDomain", null, null); return DialogResult.None; },
                Step<AddDomain>(d => FillDomain(d, "example.com", "EXAMPLE", "Admin123")));

            ADInfo added = main.m_listViewAdinfos.Last();
            // With only ID 3 in use, the new domain gets 4, not 1: the id is chosen above the ones
            // in use.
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
            // The dialog is pointed at ID 3, the domain MainWithDomain seeded.
            dlg.SetSelectAdInfoId(3);
            DialogResult result = Drive(dlg.ShowDialog, Step<Edit_Domain>(d =>
            {
                Field<TextBox>(d, "txtNetbiosDomain").Text = "EXAMPLE";
                Field<Button>(d, "btnOK").PerformClick();
            }));

            Assert.Equal(DialogResult.OK, result);
            // No box opened, and the searching password is unchanged: only the NetBIOS name
            // changed in the shared list.
            Assert.Empty(m_messages);
            Assert.Equal("EXAMPLE", main.m_listViewAdinfos[0].NetbiosDomain);
            Assert.Equal("Admin123", main.m_listViewAdinfos[0].SearchingPwd);
        }

        [Fact]
        public void DeleteKey_ReadOnlyRightDeletesNothing_ConfirmClosedUnansweredKeepsTheDomain()
        {
            MainForm main = MainWithDomain("example.com", "EXAMPLE");
            // m_rightModifyConfig is a public field, so the test sets the right directly instead
            // of signing on.
            main.m_rightModifyConfig = Right.ReadOnly;
            FieldInfo listField = typeof(MainForm).GetField("m_ADInfoslistView", BindingFlags.Instance | BindingFlags.NonPublic);
            object shown = listField.GetValue(main);
            // FocusedListView is swapped into m_ADInfoslistView and the shown list is put back in
            // finally. The assertion checks that the selection took hold before the key is sent.
            FocusedListView list = new FocusedListView();
            list.CreateControl();
            list.Items.Add(new ListViewItem("example.com")).Selected = true;
            Assert.Equal(1, list.SelectedItems.Count);
            listField.SetValue(main, list);
            try
            {
                // The (object, KeyEventArgs) signature is given because Form also inherits a
                // non-public OnKeyDown(KeyEventArgs) that a lookup by name would match.
                MethodInfo onKeyDown = typeof(MainForm).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new[] { typeof(object), typeof(KeyEventArgs) }, null);
                // With ReadOnly the key deletes nothing and opens no box.
                Drive(() => { onKeyDown.Invoke(main, new object[] { list, new KeyEventArgs(Keys.Delete) }); return DialogResult.None; });
                Assert.Empty(m_messages);
                // With the right, the key asks first; the box closed without Yes deletes nothing.
                main.m_rightModifyConfig = Right.ReadWrite;
                // The timer closes the confirmation without pressing a button, which counts as not
                // answering Yes.
                Drive(() => { onKeyDown.Invoke(main, new object[] { list, new KeyEventArgs(Keys.Delete) }); return DialogResult.None; });
            }
            finally
            {
                listField.SetValue(main, shown);
            }

            // Only the confirmation text was recorded, and the one domain remains.
            Assert.Equal(new[] { UI.Properties.Resources.MSG_DEL_CONFIRM }, m_messages);
            Assert.Single(main.m_listViewAdinfos);
        }

        private class FocusedListView : ListView
        {
            /// <summary>
            /// Focused is read-only on ListView, so the override makes the list report focus
            /// without holding it.
            /// </summary>
            public override bool Focused { get { return true; } }
        }

        [Fact]
        public void UserDialogs_UserGoneBeforeLoad_OKDoesNothing()
        {
            // 999 matches no loaded user, so both dialogs open for a user that does not exist.
            UserManager.getInstance().Load();
            ChangePassword pwd = new ChangePassword();
            pwd.SetSelectUserId(999);
            EditUser edit = new EditUser();
            edit.SetSelectUserId(999);
            Exception error = null;
            // Each dialog gets its own Drive with an inline step, because the step must act on
            // this exact dialog object.
            foreach (Form dlg in new Form[] { pwd, edit })
            {
                Drive(dlg.ShowDialog, () =>
                {
                    // Waits until ShowDialog has made the dialog visible.
                    if (!dlg.Visible)
                        return false;
                    if (dlg == pwd)
                        Field<TextBox>(dlg, "txtPwd").Text = Field<TextBox>(dlg, "txtCfmPwd").Text = "new";
                    // An exception from OK is kept instead of escaping the timer tick into the
                    // message loop, and it is asserted null afterwards.
                    try
                    {
                        Field<Button>(dlg, "btnOK").PerformClick();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    // Closing here ends ShowDialog whether or not OK already closed it.
                    dlg.Close();
                    return true;
                });
            }
            Assert.Null(error);
            // Each dialog reported the missing user once.
            Assert.Equal(new[] { UI.Properties.Resources.MSG_USER_NOT_FOUND, UI.Properties.Resources.MSG_USER_NOT_FOUND }, m_messages);
        }

        [Fact]
        public void EditUser_SaveFailsOnce_FailureShownAndOKAgainSaves()
        {
            UserManager mgr = UserManager.getInstance();
            mgr.Load();
            // Adding only when absent lets the test run again on a Users.xml that already holds
            // the user.
            if (mgr.FindUser("dave") == null)
                mgr.Add("dave", "pw", UserType.user, Right.ReadOnly, Right.None);
            EditUser dlg = new EditUser();
            dlg.SetSelectUserId(mgr.FindUser("dave").UID);
            // Users.xml cannot be written while a folder stands in its place.
            System.IO.File.Move("Users.xml", "Users.xml.bak");
            System.IO.Directory.CreateDirectory("Users.xml");
            // restore acts only while the directory stands in place, so both the call from the
            // second step and the one in finally are harmless.
            Action restore = () =>
            {
                if (System.IO.Directory.Exists("Users.xml"))
                {
                    System.IO.Directory.Delete("Users.xml");
                    System.IO.File.Move("Users.xml.bak", "Users.xml");
                }
            };
            DialogResult result;
            try
            {
                // The clicks are queued, so their message boxes open outside the timer's tick.
                result = Drive(dlg.ShowDialog, Step<EditUser>(d =>
                {
                    // Selecting rBtnRW is what the final check expects to find as ReadWrite in
                    // Users.xml.
                    Field<RadioButton>(d, "rBtnRW").Checked = true;
                    d.BeginInvoke(new Action(Field<Button>(d, "btnOK").PerformClick));
                }), () =>
                {
                    // The second step waits for the failure box, then puts Users.xml back so the
                    // next OK can write it.
                    if (m_messages.Count == 0)
                        return false;
                    restore();
                    return true;
                }, Step<EditUser>(d => d.BeginInvoke(new Action(Field<Button>(d, "btnOK").PerformClick))));
            }
            finally
            {
                restore();
            }

            // The first box is a failure text and the second is MSG_SUCCEED, after which the
            // dialog ends with OK.
            Assert.Equal(2, m_messages.Count);
            Assert.NotEqual(UI.Properties.Resources.MSG_SUCCEED, m_messages[0]);
            Assert.Equal(UI.Properties.Resources.MSG_SUCCEED, m_messages[1]);
            Assert.Equal(DialogResult.OK, result);
            Assert.Contains(new XmlDAL.UserDAL().Load(), u => u.UserName == "dave" && u.ADRight == Right.ReadWrite);
        }

        [Fact]
        public void Diagnostics_RunAfterAFailedRun_ReportsSuccess()
        {
            // A file where the processors' temp folder goes makes the agent's part fail once.
            DiagFileForm form = new DiagFileForm();
            string temp = System.IO.Path.Combine(Utils.Utils.getLogRootPath(), "Diagnostics", "temp");
            if (System.IO.Directory.Exists(temp))
                System.IO.Directory.Delete(temp, true);
            System.IO.File.WriteAllText(temp, "");
            Environment.SetEnvironmentVariable("TEMP", System.IO.Path.GetTempPath());
            // Clearing the other three component boxes leaves the agent as the only part
            // retrieved.
            Action retrieveAgentLogs = () =>
            {
                Field<CheckBox>(form, "checkBoxELM").Checked = false;
                Field<CheckBox>(form, "checkBoxEXMON").Checked = false;
                Field<CheckBox>(form, "checkBoxClient").Checked = false;
                Field<Button>(form, "BtnRetrieve").PerformClick();
            };
            try
            {
                // The steps start a run, wait for its summary box, remove the blocking file and
                // run again, then wait for the second box and close the form, which ends
                // ShowDialog.
                Drive(form.ShowDialog, Step<DiagFileForm>(d => retrieveAgentLogs()), () =>
                {
                    if (m_messages.Count == 0)
                        return false;
                    System.IO.File.Delete(temp);
                    retrieveAgentLogs();
                    return true;
                }, () =>
                {
                    if (m_messages.Count < 2)
                        return false;
                    form.Close();
                    return true;
                });
            }
            finally
            {
                // File.Delete does not throw when the file is already gone, so this repeats the
                // second step's delete without harm.
                System.IO.File.Delete(temp);
            }

            // A failed run followed by a successful one: the failure leaves nothing that spoils
            // the next run.
            Assert.Equal(new[] { UI.Properties.Resources.MSG_DIAG_FILE_SOMEFAIL, UI.Properties.Resources.MSG_DIAG_FILE_SUCCESS }, m_messages);
        }

        // A Status window whose poller has stopped, so the test alone feeds its parsers.
        private static StatusForm StoppedStatusForm()
        {
            StatusForm form = new StatusForm();
            // running is the poller's loop flag; once it is cleared, no new pass starts.
            form.GetType().GetField("running", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, false);
            System.Threading.Thread.Sleep(500); // the poller's pass under way ends
            return form;
        }

        [Fact]
        public void Status_AgentReplyFillsTheLists()
        {
            // "get status info" as NotifySSOAgent returned it from the agent (greeting, login answer,
            // reply), with an SSO client, an Event Log Monitor and an Exchange Monitor stand-in and six
            // PCs whose SSO client never answers (processing).
            string reply = System.IO.File.ReadAllText(System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(new Uri(typeof(DialogTests).Assembly.CodeBase).LocalPath), "status-info.txt"));
            StatusForm form = StoppedStatusForm();
            // The reply is split on CRLF only, so status-info.txt must keep CRLF line ends.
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
            // refreshConnection fills the connection list view from what the parsers gathered.
            Call(form, "refreshConnection");

            // The version line gives version 1.0.0 and build 0.
            Assert.Equal(new object[] { "1.0.0", "0" }, version.Skip(1));
            Func<ListViewItem, string> row = i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text.Trim()));
            Assert.Equal(new[] { "example.com|127.0.0.5|ELM|connected|1.0.0|1", "example.com|127.0.0.6|EM|connected|1.0.0|1",
                "EXAMPLE|127.0.0.2|SSOClient|connected|1.0.0|1" }, Field<ListView>(form, "m_connectionListView").Items.Cast<ListViewItem>().Select(row));
            Assert.Contains("example.com|127.0.0.7|ELM|bob|", Field<ListView>(form, "m_authListView").Items.Cast<ListViewItem>().Select(row).First(r => r.Contains("bob")));
            // The six PCs that never answered give the count in the label.
            Assert.Equal("Processing IP list: 6", Field<Label>(form, "m_processingLabel").Text);
            Assert.Contains("127.0.0.9|SSOClient", Field<ListView>(form, "m_processinglistView").Items.Cast<ListViewItem>().Select(row));
            form.Dispose();
        }

        [Fact]
        public void Status_ReplyCutShort_IsReadWithoutThrowing()
        {
            StatusForm form = StoppedStatusForm();
            // Each section is the last of its reply; versions lack their build.
            object[] version = { "Agent Version 1.0.0", null, null };
            Call(form, "parseSSOagentVersion", version);
            // This ELM input has its domains count but no connections list section.
            Call(form, "parseConnectionResult", new[] { "## Event Log Monitor domains count: 1", "example.com: IP=127.0.0.5(Local)" },
                ConnectionType.ELMConnection, "Event Log Monitor domains count", "Event Log Monitor connections list");
            Call(form, "parseConnectionResult", new[] { "## Exchange Monitor domains count: 1", "example.com: IP=127.0.0.6(Local)", "", "## Exchange Monitor connections list: 1", "127.0.0.6 Version:1.0.0" },
                ConnectionType.EMConnection, "Exchange Monitor domains count", "Exchange Monitor connections list");
            Call(form, "parseClientConnectionResult", new[] { "## SSO Client connections list: 1", "127.0.0.2 Version:1.0.0" }, "SSO Client connections list", "[Success]:");
            object[] info = { new[] { "## Authentication Info:" }, "Authentication Info:", null };
            Call(form, "parseAuthInfoResult", info);
            Call(form, "parseAuthUsersResult", new[] { "[Success]:", "127.0.0.7       - \"bob\"       , example.com" }, "[Success]:");

            // With the build missing, the second value is the empty string, not null.
            Assert.Equal(new object[] { "1.0.0", "" }, version.Skip(1));
            Assert.Equal("Authentication Info: ", info[2]);
            form.Dispose();
        }
    }
}
