using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Version
{
    /// <summary>
    /// Unpacks a zip into a folder one entry per call, so a large zip is spread over frames.
    /// </summary>
    public class ZipHelper
    {
        private ZipFile m_zipFile;
        private string m_targetFolder;
        private int m_count;
        private int m_index;

        // False when the zip is missing or cannot be read as a zip; one that cannot be read is
        // deleted, so that a retry downloads it again.
        public bool init(string targetFolder, string zipPath)
        {
            try
            {
                m_zipFile = new ZipFile(zipPath);
            }
            catch (Exception)
            {
                FileUtils.delFile(zipPath);
                return false;
            }
            m_targetFolder = targetFolder;
            m_count = (int)m_zipFile.Count;
            m_index = 0;
            return true;
        }

        // Unpacks the next entry; true once all are out (the zip is then closed). Throws when an entry
        // cannot be read or written, or would land outside the target folder.
        public bool DecompressLoop()
        {
            if (m_index < m_count)
            {
                ZipEntry entry = m_zipFile[m_index];
                if (!VersionManager.isPathUnderFolder(m_targetFolder, entry.Name))
                {
                    throw new IOException("Zip entry outside the target folder: " + entry.Name);
                }
                string path = Path.Combine(m_targetFolder, entry.Name);
                if (entry.IsDirectory)
                {
                    Directory.CreateDirectory(path);
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (Stream input = m_zipFile.GetInputStream(entry))
                    using (FileStream output = File.Create(path))
                    {
                        input.CopyTo(output);
                    }
                }
                m_index++;
            }

            if (m_index >= m_count)
            {
                uninit();
                return true;
            }
            return false;
        }

        public float getProcess()
        {
            return m_count == 0 ? 1f : (float)m_index / m_count;
        }

        public void uninit()
        {
            if (m_zipFile != null)
            {
                m_zipFile.Close();
                m_zipFile = null;
            }
        }
    }
}
