/*
 * Runs the launcher's update against a fake server built by UpdateData. The server holds
 * version.json at its root, one files.xml per small version under cdn/<small>/, and each file
 * zipped under cdn/<md5 of its text>/<path>. UpdateData.installed lays out the save folder, in
 * plain text, as after an earlier update. app lays out a fresh app folder whose config.ini points
 * at that server. Each test launches into the static go and advances frames until GameStart
 * appears, a loading label shows or an alert opens, answering alerts through click. The last test
 * drives AlertWnd directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Version;
using Xunit;

/// <summary>
/// An update server's files in a temp folder, reached by file:// URLs. Files are "path=text"; a leading
/// "!" marks a priority file. The bundle is always version 1001.
/// </summary>
static class UpdateData
{
    /// <summary>
    /// Kept under TestEnv.root but outside the app and save folders, so TestEnv.start leaves it
    /// alone; app deletes it itself.
    /// </summary>
    public static readonly string dir = Path.Combine(TestEnv.root, "server");
    /// <summary>
    /// Ends in a slash so that relative paths such as ui/b.txt are appended directly.
    /// </summary>
    public static readonly string data = Path.Combine(TestEnv.savePath, "Data") + "/";

    public static string url(string rel) { return "file://" + dir + "/" + rel; }
    /// <summary>
    /// Lower-case hex MD5 of the UTF-8 text. It serves both as the file's version in files.xml and
    /// as the name of its CDN folder.
    /// </summary>
    public static string md5(string text) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLower(); }

    public static byte[] zip(params string[] files)
    {
        MemoryStream ms = new MemoryStream();
        // leaveOpen keeps ms usable. Disposing the archive first writes the central directory, so
        // ToArray returns a complete zip.
        using (ZipArchive z = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            foreach (string f in files)
            {
                // The '!' priority mark is dropped, and the split stops at the first '=', so the
                // text may itself contain '='.
                string[] p = f.TrimStart('!').Split('=', 2);
                using (StreamWriter w = new StreamWriter(z.CreateEntry(p[0]).Open())) w.Write(p[1]);
            }
        }
        return ms.ToArray();
    }

    // The first entry's packed data overwritten: the zip opens but that entry cannot be inflated.
    public static byte[] corrupt(byte[] zip)
    {
        // In the first local header, bytes 26 and 28 hold the name and extra-field lengths, and
        // byte 18 holds the compressed size. The data starts after the 30-byte header: for an
        // entry named a.txt with an empty extra field, at 30 + 5 = 35.
        int start = 30 + BitConverter.ToUInt16(zip, 26) + BitConverter.ToUInt16(zip, 28);
        Array.Fill(zip, (byte)0xFF, start, BitConverter.ToInt32(zip, 18));
        return zip;
    }

    public static string list(string small, params string[] files)
    {
        StringBuilder sb = new StringBuilder("<files version=\"" + small + "\">");
        foreach (string f in files)
        {
            string[] p = f.TrimStart('!').Split('=', 2);
            // For "a.txt=file a" this writes path a.txt and version md5("file a"). size is the
            // length of the file's own zip as publish writes it, and spaceSize is the text length
            // in characters (6). priority is 1 only for an entry marked '!'.
            sb.AppendFormat("<file path=\"{0}\" version=\"{1}\" size=\"{2}\" spaceSize=\"{3}\" priority=\"{4}\"/>", p[0], md5(p[1]), zip(f).Length, p[1].Length, f[0] == '!' ? 1 : 0);
        }
        return sb + "</files>";
    }

    public static void write(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
    }

    public static void write(string path, string text) { write(path, Encoding.UTF8.GetBytes(text)); }

    /// <summary>
    /// smallVersion and bundleVersion are fixed; only the big version varies, and the tests set it
    /// above, equal to or below the app's version.txt of 1.0.0.
    /// </summary>
    public static string versionJson(string big) { return "{\"bigVersion\":\"" + big + "\",\"smallVersion\":\"1002\",\"bundleVersion\":\"1001\",\"newPacketUrl\":\"http://store/new\"}"; }
    public static void version(string big) { write(dir + "/version.json", versionJson(big)); }
    public static void server(string small, params string[] files) { write(dir + "/cdn/" + small + "/files.xml", list(small, files)); }
    public static void publish(string file, bool bad = false)
    {
        string[] p = file.TrimStart('!').Split('=', 2);
        // With bad set, the zip is replaced by corrupt's copy, whose entry opens but cannot be
        // inflated.
        write(dir + "/cdn/" + md5(p[1]) + "/" + p[0], bad ? corrupt(zip(file)) : zip(file));
    }
    public static byte[] bundle(string small, params string[] files)
    {
        List<string> all = new List<string>(files);
        // The bundle carries its own files.xml, listing the same files, alongside them.
        all.Add("files.xml=" + list(small, files));
        return zip(all.ToArray());
    }

    // The save folder as after an update to that small version.
    public static void installed(string small, params string[] files)
    {
        // Save files are written unzipped, each under Data at its path, and
        // Bundle/bundle_version.txt records the small version.
        write(data + "files.xml", list(small, files));
        foreach (string f in files)
        {
            string[] p = f.TrimStart('!').Split('=', 2);
            write(data + p[0], p[1]);
        }
        write(TestEnv.savePath + "/Bundle/bundle_version.txt", small);
    }
}

public class UpdaterTests
{
    const string A = "a.txt=file a", B1 = "ui/b.txt=file b 1", B2 = "ui/b.txt=file b 2", C = "c.txt=file c";
    /// <summary>
    /// Shared by the test methods and started(); each launch stores its launcher here.
    /// </summary>
    static GameObject go;

    static void app(string settings = "", string appList = "<files version=\"1000\"/>")
    {
        TestEnv.start();
        if (Directory.Exists(UpdateData.dir)) Directory.Delete(UpdateData.dir, true);
        // A retry setting of 0 seconds lets version-file retries follow at once. Extra lines from
        // settings are appended after [SETTING] and may open a new section, as in the host test.
        TestEnv.writeApp("config.ini", "[SETTING]\nCONFIG_OF_COMPARE_VERSION_URL=" + UpdateData.url("version.json") + "\nCONFIG_OF_DEFAULT_CDN_URL=" + UpdateData.url("cdn") + "\nCONFIG_OF_RETRY_DOWNLOAD_VERSION_FILE_SECOND=0\n" + settings);
        TestEnv.writeApp("config_extend_en.ini", File.ReadAllText(Path.Combine(TestEnv.repoPath, "example/StreamingAssets/config_extend_en.ini")));
        TestEnv.writeApp("version.txt", "1.0.0");
        // The default app list is empty at small version 1000, so the app itself carries no files.
        TestEnv.writeApp("files.xml", appList);
        UpdateData.version("1.0.0");
    }

    static bool started() { return go.GetComponent("GameStart") != null; }
    static Transform screen { get { return GameObject.Find("DefalutLoad").transform; } }
    static string text(string path) { return screen.Find(path).GetComponent<UILabel>().text; }
    static string msg(string key) { return ConfigFileParser.Instance.getValue("MESSAGE", key); }
    /// <summary>
    /// A missing message reads as empty; the first check keeps such a key from matching an empty
    /// label.
    /// </summary>
    static bool label(string key, params string[] args) { return msg(key) != "" && text("par/parBg/LoadingTextLable") == string.Format(msg(key), args); }
    static bool alert(string info) { return screen.Find("Alert").gameObject.activeSelf && text("Alert/Label") == info; }
    static string saved(string path) { return File.ReadAllText(UpdateData.data + path); }

    // The dialog is drawn for a frame before a button can be pressed.
    static void click(string button)
    {
        EngineHost.frame(0.1f);
        GameObject b = screen.Find("Alert/" + button).gameObject;
        UIEventListener.Get(b).onClick(b);
    }

    [Fact]
    public void anInterruptedUpdateResumesFromUpdateTmp()
    {
        app();
        UpdateData.installed("1001", A, B1);
        // Only C is published, not B2. The update can therefore finish only if ui/b.txt is taken
        // as done from update.tmp, whose line is the path, a bar, and the md5 of the saved text.
        UpdateData.server("1002", A, B2, C);
        UpdateData.publish(C);
        UpdateData.write(UpdateData.data + "ui/b.txt", "file b 2");
        UpdateData.write(UpdateData.data + "update.tmp", "ui/b.txt|" + UpdateData.md5("file b 2") + "\n");
        go = TestEnv.launch();
        Assert.True(TestEnv.run(started));
        Assert.Equal("file c", saved("c.txt"));
        Assert.False(File.Exists(UpdateData.data + "update.tmp"));
    }

    [Fact]
    public void aNewerAppListIsMergedOncePerAppVersion()
    {
        // The app's own list is at 1002 with a changed a.txt, newer than the installed 1001.
        app("", UpdateData.list("1002", "a.txt=file a 2"));
        UpdateData.installed("1001", A, B1);
        go = TestEnv.launch();
        Assert.True(TestEnv.run(started));
        // The saved a.txt is removed, and the stored list takes the app list's version for it
        // while keeping 2 entries, a.txt and ui/b.txt.
        Assert.False(File.Exists(UpdateData.data + "a.txt"));
        FileXmlParser stored = new FileXmlParser();
        stored.parseFile(UpdateData.data + "files.xml");
        Assert.Equal("1002 " + UpdateData.md5("file a 2") + " 2", stored.smallVersion + " " + stored.getValue("a.txt").version + " " + stored.fileInfoDict.Count);

        UpdateData.installed("1001", A, B1);
        UpdateData.server("1002", A, B1);
        // A restart at the same app version must not merge again. With the list reset to 1001 and
        // the server at 1002 with the same files, a.txt stays as installed.
        TestEnv.restart();
        go = TestEnv.launch();
        Assert.True(TestEnv.run(started));
        Assert.Equal("file a", saved("a.txt"));
    }

    [Fact]
    public void newBigVersionOpensTheStoreAndAnOlderOneWaitsForTheServer()
    {
        // Here the server's big version 1.0.1 is above the app's 1.0.0, so the update dialog
        // appears. Its cancelBtn carries the OK text, and pressing it opens newPacketUrl.
        app("CONFIG_OF_SUPPORT_MYCARD=1\n");
        UpdateData.version("1.0.1");
        go = TestEnv.launch();
        Assert.True(TestEnv.run(() => alert(msg("VERSION_MSG_UPDATE_GAME_DIALOG_MESSAGE"))));
        Assert.Equal(msg("VERSION_MSG_UPDATE_GAME_DIALOG_BUTTON_OK"), text("Alert/cancelBtn/Label"));
        click("cancelBtn");
        Assert.True(TestEnv.run(() => Application.openedUrls.Contains("http://store/new")));

        app();
        // A server big version below the app's shows the server-updating label. Once the server is
        // set back to 1.0.0, the launcher starts on a later try: with 1 s frames, after more than
        // 55 frames and within 20 more.
        UpdateData.version("0.9.9");
        UpdateData.installed("1002", A);
        go = TestEnv.launch();
        Assert.True(TestEnv.run(() => label("VERSION_MSG_GAME_SERVER_UPDATING")));
        UpdateData.version("1.0.0");
        Assert.False(TestEnv.run(started, 1f, 55));
        Assert.True(TestEnv.run(started, 1f, 20));
    }

    [Fact]
    public void aBadVersionFileIsFetchedAgainFromTheNextHost()
    {
        // A loopback HTTP server on a free port logs each request's Host header. It answers with a
        // valid version.json only when the host starts with localhost, and with other text
        // otherwise.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        List<string> hosts = new List<string>();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    using (TcpClient c = listener.AcceptTcpClient())
                    {
                        NetworkStream s = c.GetStream();
                        StreamReader r = new StreamReader(s);
                        string line, host = "";
                        // Header lines are read up to the empty line; any request body is not
                        // read.
                        while (!string.IsNullOrEmpty(line = r.ReadLine()))
                            if (line.StartsWith("Host:")) host = line.Substring(5).Trim();
                        lock (hosts) hosts.Add(host);
                        byte[] body = Encoding.UTF8.GetBytes(host.StartsWith("localhost") ? UpdateData.versionJson("1.0.0") : "not a version file");
                        // Connection: close and the exact Content-Length let the client read this
                        // one response before the socket closes.
                        s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                        s.Write(body);
                    }
                }
            }
            catch (SocketException) { }
        }) { IsBackground = true }.Start();
        try
        {
            app("[HOST]\nVERSION=127.0.0.1,localhost\n");
            TestEnv.writeApp("config.ini", File.ReadAllText(TestEnv.appPath + "/config.ini").Replace(UpdateData.url("version.json"), "http://127.0.0.1:" + port + "/version.json"));
            UpdateData.installed("1002", A);
            go = TestEnv.launch();
            Assert.True(TestEnv.run(() => label("VERSIONUP_MSG_DOWN_VER_FILE_ERROR", "0"), 0.01f));
            Assert.True(TestEnv.run(started, 0.01f));
            lock (hosts) Assert.Equal(new[] { "127.0.0.1:" + port, "localhost:" + port }, hosts.ToArray());
        }
        finally
        {
            // Stopping the listener makes the blocked AcceptTcpClient throw SocketException, which
            // ends the background thread.
            listener.Stop();
        }
    }

    [Fact]
    public void aFailedSaveOrABadFileZipStopsTheUpdate()
    {
        foreach (bool badZip in new[] { false, true })
        {
            app();
            UpdateData.installed("1001", A, B1);
            UpdateData.server("1002", A, B2);
            UpdateData.publish(B2, badZip);
            // In the first pass, a directory where ui/b.txt.zip would be saved makes writing the
            // download fail. In the second pass, the published zip is corrupt instead.
            if (!badZip) Directory.CreateDirectory(UpdateData.data + "ui/b.txt.zip");
            go = TestEnv.launch();
            string key = badZip ? "VERSION_MSG_VERSION_FILE_NO_UNZIP" : "VERSION_MSG_VERSION_FILE_NO_SAVE";
            Assert.True(TestEnv.run(() => label(key)));
            // Neither failure may lead on to GameStart within 50 frames.
            Assert.False(TestEnv.run(started, 0.1f, 50));
        }
    }

    [Fact]
    public void aBadBundleZipAsksToRetryOrQuit()
    {
        foreach (string button in new[] { "cancelBtn", "okBtn" })
        {
            app();
            // With the empty app list and nothing installed, the launcher fetches the 1001 bundle;
            // a corrupt one leads to the unzip-failed alert.
            UpdateData.write(UpdateData.dir + "/cdn/1001/1001_bundle.zip", UpdateData.corrupt(UpdateData.bundle("1001", A, B1)));
            UpdateData.server("1002", A, B1);
            go = TestEnv.launch();
            Assert.True(TestEnv.run(() => alert(msg("VERSION_MSG_UNZIP_FAILD_TIPS"))));
            // Swapped in before the click, so that a retry downloads this non-zip file.
            UpdateData.write(UpdateData.dir + "/cdn/1001/1001_bundle.zip", "not a zip");
            click(button);
            // cancelBtn asks to quit; okBtn does not.
            Assert.Equal(button == "cancelBtn", Application.quitAsked);
            if (button == "okBtn")
            {
                // The corrupt zip is gone: a fresh download, which brings a file that isn't a zip.
                Assert.True(TestEnv.run(() => alert(msg("VERSION_MSG_FAILD_TIPS"))));
                click("okBtn");
                Assert.True(TestEnv.run(() => alert(msg("VERSION_MSG_FAILD_TIPS"))));
                // Only once a good bundle is served does the next okBtn lead to GameStart, with
                // ui/b.txt taken from the bundle.
                UpdateData.write(UpdateData.dir + "/cdn/1001/1001_bundle.zip", UpdateData.bundle("1001", A, B1));
                click("okBtn");
                Assert.True(TestEnv.run(started));
                Assert.Equal("file b 1", saved("ui/b.txt"));
            }
        }
    }

    [Fact]
    public void aDllInTheUpdateAsksForARestart()
    {
        app();
        UpdateData.installed("1001", A);
        // An update that brings game.dll saves it and asks for a restart. okBtn then calls
        // RestartApp through AndroidJavaObject and quits, and GameStart never appears.
        UpdateData.server("1002", A, "game.dll=dll 2");
        UpdateData.publish("game.dll=dll 2");
        go = TestEnv.launch();
        Assert.True(TestEnv.run(() => alert(msg("CONFIG_OF_EXIT_GAME_RESTART_GAME_DIALOG_MESSAGE"))));
        Assert.Equal("dll 2", saved("game.dll"));
        click("okBtn");
        Assert.Contains("RestartApp()", AndroidJavaObject.calls);
        Assert.True(Application.quitAsked);
        Assert.False(started());
    }

    [Fact]
    public void skipBundleGetsOnlyPriorityFilesAndFullResourceUsesTheAppList()
    {
        app("CONFIG_OF_SKIP_DOWNLOAD_BUNDLE=1\n");
        // Only a.txt is a priority file and only it is published; with the skip setting, the start
        // succeeds without ui/b.txt.
        UpdateData.server("1002", "!" + A, B2);
        UpdateData.publish(A);
        go = TestEnv.launch();
        Assert.True(TestEnv.run(started));
        Assert.Equal("file a", saved("a.txt"));
        Assert.False(File.Exists(UpdateData.data + "ui/b.txt"));

        string appList = UpdateData.list("1002", A, B2);
        // With CONFIG_OF_FULL_RESOURCE, the app's own list is saved verbatim as files.xml, and
        // a.txt is not written to Data even though the server lists it.
        app("CONFIG_OF_FULL_RESOURCE=1\n", appList);
        UpdateData.server("1002", A, B2);
        go = TestEnv.launch();
        Assert.True(TestEnv.run(started));
        Assert.Equal(appList, saved("files.xml"));
        Assert.False(File.Exists(UpdateData.data + "a.txt"));
    }

    [Fact]
    public void onMobileDataTheUpdateWaitsForTheNoWifiDialog()
    {
        foreach (string button in new[] { "cancelBtn", "okBtn" })
        {
            app();
            // On carrier data the update must wait at the dialog, with ui/b.txt still at its old
            // text.
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            UpdateData.installed("1001", A, B1);
            UpdateData.server("1002", A, B2);
            UpdateData.publish(B2);
            go = TestEnv.launch();
            Assert.True(TestEnv.run(() => alert(msg("VERSION_MSG_UPDATE_VERSION_DIALOG_MESSAGE_BEGIN") + " " + msg("VERSION_MSG_UPDATE_VERSION_DIALOG_MESSAGE_END"))));
            Assert.Equal("file b 1", saved("ui/b.txt"));
            click(button);
            Assert.Equal(button == "cancelBtn", Application.quitAsked);
            // cancelBtn quits and GameStart never comes within 300 frames; okBtn lets the download
            // of B2 go on and the launcher start.
            Assert.Equal(button == "okBtn", TestEnv.run(started, 0.1f, 300));
        }

        // A newer list whose files are all up to date, on mobile data: nothing to download, so no dialog.
        app();
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        UpdateData.installed("1001", A);
        UpdateData.server("1002", A);
        go = TestEnv.launch();
        // The start must finish with no button pressed.
        Assert.True(TestEnv.run(started, 0.1f, 300));
    }

    [Fact]
    public void alertWndShowsAndRunsTheChosenAction()
    {
        TestEnv.start();
        AlertWnd wnd = new GameObject("alert").AddComponent<AlertWnd>();
        wnd.lblTitle = new GameObject().AddComponent<UILabel>();
        wnd.lblInfo = new GameObject().AddComponent<UILabel>();
        wnd.lblOk = new GameObject().AddComponent<UILabel>();
        wnd.lblCancel = new GameObject().AddComponent<UILabel>();
        string chosen = "";
        // Both shows take both actions. After onOk and then onCancel the string reads okcancel, so
        // each button ran its own action once and hid the window.
        wnd.show("title", "info", "ok", "cancel", () => chosen += "ok", () => chosen += "cancel");
        Assert.True(wnd.gameObject.activeSelf);
        Assert.Equal("title info ok cancel", string.Join(" ", wnd.lblTitle.text, wnd.lblInfo.text, wnd.lblOk.text, wnd.lblCancel.text));
        wnd.onOk();
        Assert.False(wnd.gameObject.activeSelf);
        wnd.show("title", "info", "ok", "cancel", () => chosen += "ok", () => chosen += "cancel");
        wnd.onCancel();
        Assert.Equal("okcancel", chosen);
        Assert.False(wnd.gameObject.activeSelf);
    }
}
