/*
 * Drives diagnostic log retrieval against a local TCP peer. The peer answers the processor's
 * challenge and, once it is accepted, receives a "get log" line and replies with a length prefix
 * and a zip. GetLog starts a GetLogProcessor on the peer's port, and WaitFor polls the form's
 * result label until it leaves AVAILABLE. The tests then check the lines the peer recorded in
 * m_peerReceived and the files that landed in Diagnostics/temp, which the constructor and Dispose
 * clear so that each test sees only its own output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using UserDefine.Security;
using Xunit;

namespace UI.Tests
{
    /// <summary>
    /// Diagnostic Log Files: the processors report to a DiagFileForm (needs a display, xvfb-run).
    /// Two placeholder processors in its list keep the form from packing and showing its message;
    /// the form's shared finish count is zeroed first, as Download does.
    /// </summary>
    public class DiagnosticsTests : IDisposable
    {
        private readonly string m_tempDir = Path.Combine(Utils.Utils.getLogRootPath(), "Diagnostics", "temp");
        private readonly DiagFileForm m_form = new DiagFileForm();
        private readonly List<string> m_peerReceived = new List<string>();

        public DiagnosticsTests()
        {
            TestFolder.Enter();
            if (Directory.Exists(m_tempDir))
                Directory.Delete(m_tempDir, true);
            // Reflection is needed because m_glpList and targetFinishCount are private.
            // targetFinishCount is static and shared by every DiagFileForm, hence SetValue with a
            // null target.
            List<GetLogProcessor> list = (List<GetLogProcessor>)typeof(DiagFileForm).GetField("m_glpList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_form);
            list.Add(new GetLogProcessor());
            list.Add(new GetLogProcessor());
            typeof(DiagFileForm).GetField("targetFinishCount", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
        }

        public void Dispose()
        {
            if (Directory.Exists(m_tempDir))
                Directory.Delete(m_tempDir, true);
        }

        /// <summary>
        /// Polls at most 200 times at 50 ms, about ten seconds. It returns the text whether or not
        /// it changed, so a timeout shows up as AVAILABLE and fails the caller's assertion.
        /// </summary>
        private string WaitFor(string label)
        {
            Label l = (Label)typeof(DiagFileForm).GetField(label, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_form);
            for (int i = 0; i < 200 && l.Text == DiagFileForm.AVAILABLE; i++)
                Thread.Sleep(50);
            return l.Text;
        }

        // A monitor or client: answers "get encrypt" with echo + hash(challenge, key), then sends the payload for "get log".
        private int StartPeer(string echo, byte[] key, byte[] payload, uint announced, int answerBytes = int.MaxValue)
        {
            // Port 0 lets the OS pick a free port, which LocalEndpoint reports once Start has
            // bound it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (TcpClient c = listener.AcceptTcpClient())
                {
                    NetworkStream ns = c.GetStream();
                    // The peer skips the 12 leading bytes of the request and keeps the
                    // CHALLENGE_LENGTH bytes after them. The loop reads until all bytes are in,
                    // because one Read may return fewer.
                    byte[] request = new byte[12 + Secret.CHALLENGE_LENGTH];
                    for (int n = 0; n < request.Length; n += ns.Read(request, n, request.Length - n)) { }
                    byte[] challenge = request.Skip(12).ToArray();
                    // The answer is the echo text followed by the SHA-1 of the challenge with the
                    // key appended. A wrong key gives a hash the processor must reject.
                    byte[] hash = SHA1.Create().ComputeHash(challenge.Concat(key).ToArray());
                    byte[] answer = Encoding.ASCII.GetBytes(echo).Concat(hash).ToArray();
                    // An answerBytes below the full length cuts the answer short. With 25, the
                    // 15-byte echo "get encrypt 20 " goes out with only 10 of the 20 hash bytes.
                    ns.Write(answer, 0, Math.Min(answerBytes, answer.Length));
                    // A cut answer records null without reading. Otherwise ReadLine waits for the
                    // processor's command and gives null if the processor closes without sending
                    // one.
                    string line = answerBytes < answer.Length ? null : new StreamReader(ns).ReadLine();
                    lock (m_peerReceived)
                        m_peerReceived.Add(line);
                    if (line != null)
                    {
                        // The reply is the announced length as a 4-byte uint in the machine's byte
                        // order, then the payload. Announcing more than is sent makes the
                        // processor meet the stream's end early.
                        byte[] reply = BitConverter.GetBytes(announced).Concat(payload).ToArray();
                        ns.Write(reply, 0, reply.Length);
                    }
                }
                // The listener serves one connection only and then stops.
                listener.Stop();
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Builds a small valid zip in memory, so the saved file can be compared with it byte for
        /// byte.
        /// </summary>
        private static byte[] Zip()
        {
            MemoryStream ms = new MemoryStream();
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("StandIn.log", "a log line");
                zip.Save(ms);
            }
            return ms.ToArray();
        }

        private string GetLog(int port)
        {
            GetLogProcessor lp = new GetLogProcessor();
            lp.Init(DiagFileForm.ComponentName.SSOClient.ToString(), m_form);
            // The last argument, 3, reaches the peer as the file count in "get log filecount3".
            // The result appears on labelClient.
            lp.GetLogFile("127.0.0.1", port, 3);
            return WaitFor("labelClient");
        }

        [Fact]
        public void GetLog_PeerAnswersChallengeWithKey_ZipIsSavedInDiagnosticsTemp()
        {
            byte[] zip = Zip();
            Assert.Equal(DiagFileForm.RET_OK, GetLog(StartPeer("get encrypt 20 ", Secret.hashKey, zip, (uint)zip.Length)));

            // Exactly one line reached the peer: the log request with its file count.
            Assert.Equal(new[] { "get log filecount3" }, m_peerReceived);
            string saved = Directory.GetFiles(m_tempDir, "127.0.0.1-SSOClient.*.zip").Single();
            Assert.Equal(zip, File.ReadAllBytes(saved));
        }

        [Fact]
        public void GetLog_PeerWithoutTheKey_IsAskedForNothing()
        {
            // Flipping the low bit of every key byte changes each byte, so the hash cannot match.
            byte[] wrongKey = Secret.hashKey.Select(b => (byte)(b ^ 1)).ToArray();
            Assert.Equal(DiagFileForm.RET_FAIL, GetLog(StartPeer("get encrypt 20 ", wrongKey, Zip(), 0)));

            // The processor may report failure before the peer thread has recorded its line, so
            // the test waits briefly.
            Thread.Sleep(200);
            // The recorded null shows the processor closed without asking for logs, and no temp
            // folder was made.
            Assert.Equal(new string[] { null }, m_peerReceived);
            Assert.False(Directory.Exists(m_tempDir));
        }

        [Fact]
        public void GetLog_AnswerWithoutTheCommandEcho_IsRefused()
        {
            // The key is right and the echo differs by one character, so the refusal comes from
            // the echo check alone.
            Assert.Equal(DiagFileForm.RET_FAIL, GetLog(StartPeer("get encryp! 20 ", Secret.hashKey, Zip(), 0)));
        }

        [Fact]
        public void GetLog_PeerClosingBeforeTheAnnouncedLength_Fails()
        {
            // The peer announces 1000 bytes but sends 10 and closes.
            Assert.Equal(DiagFileForm.RET_FAIL, GetLog(StartPeer("get encrypt 20 ", Secret.hashKey, new byte[10], 1000)));
        }

        [Fact]
        public void GetLog_PeerClosingInsideTheHash_Fails()
        {
            // 25 answer bytes end inside the hash, as traced in StartPeer.
            Assert.Equal(DiagFileForm.RET_FAIL, GetLog(StartPeer("get encrypt 20 ", Secret.hashKey, Zip(), 0, 25)));
        }

        [Fact]
        public void AgentLog_PacksLogConfigurationAndNewestArchives()
        {
            // No signed-on user: the agent (if one runs) refuses "get agent log path", so the
            // files are taken from the log root, as when no agent answers.
            string root = Utils.Utils.getLogRootPath();
            string archives = Path.Combine(root, "agent_logs");
            Directory.CreateDirectory(archives);
            // Write times rise by a minute per file in array order, so old < mid < new. The zip is
            // expected to hold the two root files and the two newest archives, leaving old.log.gz
            // out.
            string[] created = { Path.Combine(root, "jalsavel.log"), Path.Combine(root, "SSOConfig.xml"),
                Path.Combine(archives, "old.log.gz"), Path.Combine(archives, "mid.log.gz"), Path.Combine(archives, "new.log.gz") };
            for (int i = 0; i < created.Length; i++)
            {
                File.WriteAllText(created[i], "x");
                File.SetLastWriteTime(created[i], DateTime.Now.AddMinutes(i));
            }
            Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
            try
            {
                AgentGetLogProcessor lp = new AgentGetLogProcessor();
                lp.Init(DiagFileForm.ComponentName.SSOAgent.ToString(), m_form);
                // Host and port play no part in the result: the saved name is localhost-SSOAgent.
                lp.GetLogFile("unused", 0, 3);
                Assert.Equal(DiagFileForm.RET_OK, WaitFor("labelAgent"));

                string saved = Directory.GetFiles(m_tempDir, "localhost-SSOAgent.*.zip").Single();
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(saved))
                {
                    // An ordinal sort puts upper-case SSOConfig.xml before the lower-case names,
                    // matching the expected order.
                    Assert.Equal(new[] { "SSOConfig.xml", "jalsavel.log", "mid.log.gz", "new.log.gz" }, zip.EntryFileNames.OrderBy(n => n, StringComparer.Ordinal));
                }
            }
            finally
            {
                // The created files are removed even on failure. The agent_logs folder itself
                // stays.
                foreach (string f in created)
                    File.Delete(f);
            }
        }
    }
}
