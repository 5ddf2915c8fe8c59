using System;
using System.Collections.Generic;
using System.IO;

namespace jalsavel
{
    /// <summary>
    /// Keeps the archive folder of compressed logs within a set number of files, oldest removed
    /// first, and removes raw log copies left behind by an unfinished compression.
    /// </summary>
    class GZipLogFiles
    {
        private string m_folder;
        private string m_fileExtension = "*.gz";
        private int m_maxFiles = 30;
        private List<FileInfo> m_files = new List<FileInfo>();
        private string m_lastError = "";

        public GZipLogFiles(string folder)
        {
            m_folder = folder;
        }

        public void setFileExtension(string fileExtension)
        {
            m_fileExtension = fileExtension;
        }

        public void setMaxFiles(int maxFiles)
        {
            m_maxFiles = maxFiles;
        }

        public string getLastError()
        {
            return m_lastError;
        }

        /// <summary>
        /// Reads the archives of the folder, oldest first. False when the folder cannot be read.
        /// </summary>
        public bool getDirectoryFileList()
        {
            bool ret = false;
            try
            {
                m_files.Clear();
                DirectoryInfo di = new DirectoryInfo(m_folder);
                m_files.AddRange(di.GetFiles(m_fileExtension));
                m_files.Sort(delegate(FileInfo a, FileInfo b) { return a.LastWriteTime.CompareTo(b.LastWriteTime); });
                ret = true;
            }
            catch (Exception e)
            {
                m_lastError = e.Message;
            }
            return ret;
        }

        public bool isHavingMaxFiles()
        {
            return m_files.Count >= m_maxFiles;
        }

        /// <summary>
        /// Deletes the oldest archives until there is room for one more.
        /// </summary>
        public bool filesRotation()
        {
            bool ret = true;
            try
            {
                while (m_files.Count > 0 && m_files.Count >= m_maxFiles)
                {
                    m_files[0].Delete();
                    m_files.RemoveAt(0);
                }
            }
            catch (Exception e)
            {
                m_lastError = e.Message;
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Deletes the uncompressed "*.log" files of the folder. totalFiles counts those found,
        /// deletedFiles those deleted. A missing folder gives 0 and 0.
        /// </summary>
        public void CleanupRawLogFiles(out int totalFiles, out int deletedFiles)
        {
            totalFiles = 0;
            deletedFiles = 0;
            try
            {
                if (!Directory.Exists(m_folder))
                {
                    return;
                }
                string[] rawFiles = Directory.GetFiles(m_folder, "*.log");
                totalFiles = rawFiles.Length;
                foreach (string rawFile in rawFiles)
                {
                    try
                    {
                        File.Delete(rawFile);
                        deletedFiles++;
                    }
                    catch (Exception e)
                    {
                        m_lastError = e.Message;
                    }
                }
            }
            catch (Exception e)
            {
                m_lastError = e.Message;
            }
        }
    }
}
