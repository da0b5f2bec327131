using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Version
{
    /// <summary>
    /// One entry of files.xml.
    /// </summary>
    public class VersionFile
    {
        // The file's md5; the CDN keeps the file's zip at cdn/&lt;version&gt;/&lt;path&gt;.
        public string version;
        // Bytes of the file's zip.
        public uint size;
        // Bytes of the unpacked file.
        public uint spaceSize;
        // Checked on storage even when its version has not changed.
        public bool priority;
    }

    /// <summary>
    /// The files list, files.xml:
    /// &lt;files version="1002"&gt;
    ///   &lt;file path="ui/b.txt" version="md5" size="120" spaceSize="300" priority="0" /&gt;
    /// &lt;/files&gt;
    /// version is the small version. Parsing throws on a body that is not such a list.
    /// </summary>
    public class FileXmlParser
    {
        private string m_smallVersion;
        private Dictionary<string, VersionFile> m_fileInfoDict = new Dictionary<string, VersionFile>();

        public void parseFile(byte[] data)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(new MemoryStream(data));
            parseDoc(doc);
        }

        public void parseFile(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            parseDoc(doc);
        }

        private void parseDoc(XmlDocument doc)
        {
            m_smallVersion = doc.DocumentElement.GetAttribute("version");
            m_fileInfoDict.Clear();
            foreach (XmlElement node in doc.DocumentElement.GetElementsByTagName("file"))
            {
                VersionFile vf = new VersionFile();
                vf.version = node.GetAttribute("version");
                vf.size = uint.Parse(node.GetAttribute("size"));
                vf.spaceSize = uint.Parse(node.GetAttribute("spaceSize"));
                vf.priority = node.GetAttribute("priority") == "1";
                m_fileInfoDict[node.GetAttribute("path")] = vf;
            }
        }

        public string smallVersion
        {
            get { return m_smallVersion; }
        }

        public Dictionary<string, VersionFile> fileInfoDict
        {
            get { return m_fileInfoDict; }
        }

        public VersionFile getValue(string path)
        {
            VersionFile vf;
            m_fileInfoDict.TryGetValue(path, out vf);
            return vf;
        }

        public uint fileTotalByte
        {
            get
            {
                uint total = 0;
                foreach (VersionFile vf in m_fileInfoDict.Values)
                {
                    total += vf.size;
                }
                return total;
            }
        }

        public uint fileSpaceUsageByte
        {
            get
            {
                uint total = 0;
                foreach (VersionFile vf in m_fileInfoDict.Values)
                {
                    total += vf.spaceSize;
                }
                return total;
            }
        }

        /// <summary>
        /// Saves to savePath the list made of every entry of first plus each entry of second whose path first lacks
        /// (first's entries win); its small version is second's when keepSecondVersion is true, else first's.
        /// </summary>
        public static void mergeXml(XmlDocument first, XmlDocument second, string savePath, bool keepSecondVersion)
        {
            XmlElement root = first.DocumentElement;
            HashSet<string> paths = new HashSet<string>();
            foreach (XmlElement node in root.GetElementsByTagName("file"))
            {
                paths.Add(node.GetAttribute("path"));
            }

            foreach (XmlElement node in second.DocumentElement.GetElementsByTagName("file"))
            {
                if (!paths.Contains(node.GetAttribute("path")))
                {
                    root.AppendChild(first.ImportNode(node, true));
                }
            }

            if (keepSecondVersion)
            {
                root.SetAttribute("version", second.DocumentElement.GetAttribute("version"));
            }
            first.Save(savePath);
        }

        /// <summary>
        /// The same as the other form, with the two lists read from files.
        /// </summary>
        public static void mergeXml(string firstPath, string secondPath, string savePath, bool keepSecondVersion)
        {
            XmlDocument first = new XmlDocument();
            first.Load(firstPath);
            XmlDocument second = new XmlDocument();
            second.Load(secondPath);
            mergeXml(first, second, savePath, keepSecondVersion);
        }
    }
}
