/*
 * Drives a full launch twice on the example's files. startWithServer lays out the app folder and
 * points config.ini at stub server folders. TestEnv.run then advances frames, sampling the loading
 * screen's label, progress bar and version label, until GameStart is added to the launcher. The
 * first start fills the save folder. The second start comes after TestEnv.restart, keeps that
 * folder, and is given a CDN path that does not exist.
 */
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Xunit;

/// <summary>Jobs 1, 11 and 12: from Awake to GameStart on the example's app files and update server data,
/// a fresh install and then an up-to-date second start.</summary>
public class StartTests
{
    private static void startWithServer(string cdn)
    {
        string app = Path.Combine(TestEnv.repoPath, "example", "StreamingAssets");
        string server = "file://" + Path.Combine(TestEnv.repoPath, "stubs", "server");
        foreach (string file in new[] { "config_extend_en.ini", "version.txt", "files.xml" })
        {
            File.Copy(Path.Combine(app, file), Path.Combine(TestEnv.appPath, file), true);
        }
        // The /cdn URL is replaced first; otherwise the second Replace would turn it into the
        // server URL plus /cdn, and the cdn argument would never be used.
        TestEnv.writeApp("config.ini", File.ReadAllText(Path.Combine(app, "config.ini"))
            .Replace("http://127.0.0.1:8765/cdn", cdn).Replace("http://127.0.0.1:8765", server));
    }

    [Fact]
    public void freshStartUpdatesAndSecondStartDownloadsNothing()
    {
        TestEnv.start();
        startWithServer("file://" + Path.Combine(TestEnv.repoPath, "stubs", "server", "cdn"));
        GameObject launcher = TestEnv.launch();
        Transform screen = GameObject.Find("DefalutLoad").transform;
        UILabel text = screen.Find("par/parBg/LoadingTextLable").GetComponent<UILabel>();
        UIProgressBar bar = screen.Find("par/parBg/parSp").GetComponent<UIProgressBar>();
        UILabel version = screen.Find("version").GetComponent<UILabel>();
        List<string> texts = new List<string>();
        float maxPercent = 0f;
        string shownVersion = null;
        Assert.True(TestEnv.run(delegate
        {
            maxPercent = Mathf.Max(maxPercent, bar.value);
            // Each distinct label text is recorded once, in order of first sight. The version
            // label is read only at those moments and keeps its last shown value while it is
            // hidden. The check on text uses Unity's bool conversion, which is false once the
            // label is destroyed.
            if (text && !texts.Contains(text.text))
            {
                texts.Add(text.text);
                shownVersion = version.gameObject.activeSelf ? version.text : shownVersion;
            }
            return launcher.GetComponent("GameStart") != null;
        }));
        Assert.Equal(new[] { string.Empty, "Checking the version...", "Version checked.", "Getting the file list...",
            "Unpacking resources (no data used)...", "Downloading 0.00 MB of 0.00 MB...", "Update finished." }, texts.ToArray());
        Assert.True(maxPercent > 0.8f);
        Assert.Equal("v:1.0.0", shownVersion);
        // One more frame gives the loading screen time to go after GameStart appears.
        EngineHost.frame(0.1f);
        Assert.Null(GameObject.Find("DefalutLoad"));
        string data = Path.Combine(TestEnv.savePath, "Data");
        Assert.Equal("file a\n", File.ReadAllText(Path.Combine(data, "a.txt")));
        // The saved ui/b.txt is compared with the entry inside the zip the stub CDN serves, not
        // with a fixed string.
        using (ZipFile zip = new ZipFile(Path.Combine(TestEnv.repoPath, "stubs", "server", "cdn", "a6f6cb6230f044e62e3e97a42a087480", "ui", "b.txt")))
        using (StreamReader changed = new StreamReader(zip.GetInputStream(zip.GetEntry("ui/b.txt"))))
        {
            Assert.Equal(changed.ReadToEnd(), File.ReadAllText(Path.Combine(data, "ui", "b.txt")));
        }
        Assert.Equal("file c\n", File.ReadAllText(Path.Combine(data, "newdir", "c.bytes")));
        Assert.Contains("version=\"1002\"", File.ReadAllText(Path.Combine(data, "files.xml")));

        // A second start on the same save folder, with the CDN gone: nothing is downloaded.
        TestEnv.restart();
        startWithServer("file:///nonexistent/cdn");
        launcher = TestEnv.launch();
        // With the CDN unreachable, GameStart can appear within 300 frames only if the saved files
        // already match and nothing has to be fetched.
        Assert.True(TestEnv.run(() => launcher.GetComponent("GameStart") != null, 0.1f, 300));
    }
}
