using System;
using UnityEngine;

namespace Version
{
    /// <summary>
    /// Downloads the full bundle zip into the bundle folder. VersionManager calls DownLoadLoop every frame
    /// while the state is DOWN_BUNDLE_UPDATING and goes on to unzip once isComplete() is true.
    /// </summary>
    public static class BundleDownloader
    {
        private const int WaitingTime = 300;

        private static string m_url;
        private static string m_savePath;
        private static byte[] m_data;
        private static bool m_failed;
        private static bool m_complete;

        public static void Init(string url, string saveFolder, string fileName, long size, bool retry)
        {
            m_url = url;
            m_savePath = saveFolder + fileName;
            m_complete = false;
            startLoad();
        }

        private static void startLoad()
        {
            m_data = null;
            m_failed = false;
            WWWLoader.Instance.load(m_url, www =>
            {
                m_data = www.bytes;
                WWWLoader.Instance.dispose(www.url, false);
            }, error =>
            {
                m_failed = true;
            }, WaitingTime);
        }

        // Moves the launcher's bar in 0..0.8 (unzipping fills 0.8..1), saves the zip once it has come,
        // and starts again after a failed request.
        public static void DownLoadLoop()
        {
            if (m_complete)
            {
                return;
            }

            if (m_failed)
            {
                startLoad();
                return;
            }

            if (m_data == null)
            {
                WWW www = WWWLoader.Instance.getWWW(m_url);
                if (www != null)
                {
                    GameLauncher.Instance.setLoadPercent(www.progress * 0.8f);
                }
                return;
            }

            // A failed save leaves no zip, which procBundleFile answers with its retry alert.
            FileUtils.saveFile(m_savePath, m_data);
            m_data = null;
            GameLauncher.Instance.setLoadPercent(0.8f);
            m_complete = true;
        }

        public static bool isComplete()
        {
            return m_complete;
        }

        public static string getString(string key)
        {
            return ConfigFileParser.Instance.getValue("MESSAGE", key);
        }
    }
}
