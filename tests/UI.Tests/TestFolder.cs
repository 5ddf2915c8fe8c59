using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UI.Tests
{
    /// <summary>
    /// The tool keeps its files in its working folder and its managers are process-wide
    /// singletons, so every test runs in one fresh folder, with the key MainForm sets.
    /// </summary>
    static class TestFolder
    {
        private static string m_path;

        public static string Enter()
        {
            if (m_path == null)
            {
                m_path = Path.Combine(Path.GetTempPath(), "ui-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(m_path);
                Environment.CurrentDirectory = m_path;
                // MainForm.CreateXmlFile writes this empty list before anything loads it.
                File.WriteAllText("AdInfos.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><ADInfos />");
                des_namespace.DesClass.initKeyInfo(Utils.Constants.DES_KEY, Utils.Constants.DES_IV);
            }
            Environment.CurrentDirectory = m_path;
            return m_path;
        }
    }
}
