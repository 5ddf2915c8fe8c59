// STAND-IN (not the maker's code). SSOPortTester.exe replaces the maker's port tester that the tool's
// SSO Agent Contacts Settings form starts with its Test SSO Port button
// (001_UI ClientlessSettingsForm.buttonPort_Click: Application.StartupPath + "\\SSOPortTester.exe").
// It tries a TCP connection to the SSO ports of an address and shows which answer.
// Command line: SSOPortTester.exe [address]   (default: this machine, 127.0.0.1)
using System;
using System.Drawing;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace SSOPortTester
{
    class PortTesterForm : Form
    {
        static readonly int[] ports = { 4114, 4116, 4135, 4136 };
        static readonly string[] names = { "SSO Agent", "SSO Client", "Event Log Monitor", "Exchange Monitor" };

        TextBox address = new TextBox();
        Button test = new Button();
        ListBox results = new ListBox();

        public PortTesterForm(string ip)
        {
            Text = "SSO Port Tester";
            ClientSize = new Size(380, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Label label = new Label();
            label.Text = "Address:";
            label.SetBounds(10, 14, 60, 20);
            address.Text = ip;
            address.SetBounds(75, 10, 200, 22);
            test.Text = "Test";
            test.SetBounds(285, 9, 85, 24);
            test.Click += delegate { RunTest(); };
            results.Font = new Font(FontFamily.GenericMonospace, 9);
            results.SetBounds(10, 45, 360, 115);
            Controls.AddRange(new Control[] { label, address, test, results });
            AcceptButton = test;
            Shown += delegate { RunTest(); };
        }

        void RunTest()
        {
            string ip = address.Text.Trim();
            test.Enabled = false;
            results.Items.Clear();
            Thread t = new Thread(delegate ()
            {
                for (int i = 0; i < ports.Length; i++)
                {
                    string line = string.Format("{0}  {1,-18} {2}", ports[i], names[i], IsOpen(ip, ports[i]) ? "open" : "closed");
                    BeginInvoke((MethodInvoker)delegate { results.Items.Add(line); });
                }
                BeginInvoke((MethodInvoker)delegate { test.Enabled = true; });
            });
            t.IsBackground = true;
            t.Start();
        }

        static bool IsOpen(string ip, int port)
        {
            try
            {
                using (TcpClient c = new TcpClient())
                {
                    IAsyncResult r = c.BeginConnect(ip, port, null, null);
                    if (!r.AsyncWaitHandle.WaitOne(1000))
                        return false;
                    c.EndConnect(r);
                    return c.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new PortTesterForm(args.Length > 0 ? args[0] : "127.0.0.1"));
        }
    }
}
