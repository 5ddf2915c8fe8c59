using System;
using System.IO;
using System.IO.Compression;

namespace gzip_namespace
{
    /// <summary>
    /// Compresses one file into a gzip file.
    /// </summary>
    class GZip
    {
        /// <summary>
        /// Returns false when the source cannot be read or the target cannot be written.
        /// </summary>
        public bool GZipCompress(string sourceFile, string targetFile)
        {
            bool ret = false;
            try
            {
                using (FileStream source = File.OpenRead(sourceFile))
                using (FileStream target = File.Create(targetFile))
                using (GZipStream gz = new GZipStream(target, CompressionMode.Compress))
                {
                    source.CopyTo(gz);
                }
                ret = true;
            }
            catch (Exception)
            {
            }
            return ret;
        }
    }
}
