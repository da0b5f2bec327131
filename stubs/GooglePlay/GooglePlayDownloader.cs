// Stand-in for Google Play's OBB (APK expansion file) downloader plugin (GooglePlayDownloader),
// which can't be had here. The external storage is a folder under Application.persistentDataPath
// (none while externalStorage is false); the obb folder in it is named by the package. FetchOBB
// would start the download outside the app: here it is only counted in fetchCount, and the host's
// part (a test) lays the file as the download would.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
    public static bool externalStorage = true;
    public static int fetchCount;

    /// <summary>The obb folder, or null without external storage.</summary>
    public static string GetExpansionFilePath()
    {
        if (!externalStorage)
        {
            return null;
        }
        return Path.Combine(Application.persistentDataPath, "external", "Android", "obb", AndroidJavaObject.packageName);
    }

    /// <summary>The main .obb file (main.&lt;version&gt;.&lt;package&gt;.obb) in that folder, or null when absent.</summary>
    public static string GetMainOBBPath(string expansionFilePath)
    {
        if (expansionFilePath == null || !Directory.Exists(expansionFilePath))
        {
            return null;
        }
        string[] files = Directory.GetFiles(expansionFilePath, "main.*." + AndroidJavaObject.packageName + ".obb");
        return files.Length > 0 ? files[0] : null;
    }

    public static void FetchOBB()
    {
        fetchCount++;
    }
}
