using System;
using LitJson;

namespace Version
{
    /// <summary>
    /// A version of the game. The server's version file is JSON:
    /// {"bigVersion":"1.0.0","smallVersion":"1002","bundleVersion":"1001","newPacketUrl":"http://..."}
    /// bundleSize and bundleDownloadSize (bytes unpacked / bytes of the zip) are set by the manager from files.xml.
    /// </summary>
    public class VerionInfo
    {
        public string bigVersion;
        public string smallVersion;
        public string newPacketUrl;
        public string bundleVersion;
        public long bundleSize;
        public long bundleDownloadSize;

        public bool parseVersionContent(string content)
        {
            try
            {
                JsonData data = JsonMapper.ToObject(content);
                bigVersion = data["bigVersion"].ToString();
                smallVersion = data["smallVersion"].ToString();
                bundleVersion = data["bundleVersion"].ToString();
                newPacketUrl = data["newPacketUrl"].ToString();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
