using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// GameLauncher's jobs 2-8 on the example's loading screen, with frames run.
/// </summary>
public class LauncherTests
{
    const string Setting = "[SETTING]\nCONFIG_OF_CHANNEL_TYPE=Android_GooglePlay\nCONFIG_OF_RETRY_DOWNLOAD_VERSION_FILE_SECOND=999\n";
    const string Messages = "[MESSAGE]\nVERSIONUP_MSG_DOWN_VERSION_FILE=checking\nCONFIG_OF_EXIT_GAME_DIALOG_MESSAGE=Quit?\n"
        + "CONFIG_OF_EXIT_GAME_DIALOG_BUTTON_OK=Yes\nCONFIG_OF_EXIT_GAME_DIALOG_BUTTON_CANCEL=No\n";

    static Transform screen { get { return GameObject.Find("DefalutLoad").transform; } }
    static string label(string path) { return screen.Find(path).GetComponent<UILabel>().text; }
    static bool alertShown { get { return screen.Find("Alert").gameObject.activeSelf; } }
    static void click(string path) { GameObject go = screen.Find(path).gameObject; UIEventListener.Get(go).onClick(go); }

    /// <summary>Starts with the given app files and runs until the version check begins.</summary>
    static GameObject launchToVersionCheck(string config, params string[] files)
    {
        TestEnv.writeApp("config.ini", config);
        for (int i = 0; i < files.Length; i += 2)
        {
            TestEnv.writeApp(files[i], files[i + 1]);
        }
        GameObject go = TestEnv.launch();
        Assert.True(runReal(() => go.GetComponent<Version.VersionUpdateWnd>() != null));
        return go;
    }

    /// <summary>Frames with real time between them, for requests to the local server.</summary>
    static bool runReal(Func<bool> until)
    {
        return TestEnv.run(() => { Thread.Sleep(3); return until(); }, 0.02f);
    }

    [Fact]
    public void ConfigLoading_MainThenLanguageFileThenEnglishAndDebugFile()
    {
        TestEnv.start();
        Application.systemLanguage = SystemLanguage.French;
        launchToVersionCheck(Setting + Messages + "[A]\nK=main\nL=main\n", "config_extend_fr.ini", "[A]\nK=fr\n", "config_extend_en.ini", "[A]\nK=en\n");
        Assert.Equal("fr", ConfigFileParser.Instance.getValue("A", "K"));
        Assert.Equal("main", ConfigFileParser.Instance.getValue("A", "L"));
        Assert.Equal("checking", label("par/parBg/LoadingTextLable"));

        TestEnv.start();
        Application.systemLanguage = SystemLanguage.French;
        launchToVersionCheck(Setting + Messages + "[A]\nK=main\n", "config_extend_en.ini", "[A]\nK=en\n");
        Assert.Equal("en", ConfigFileParser.Instance.getValue("A", "K"));

        // Multi-language off: the configured language's file, whatever the device's language.
        TestEnv.start();
        launchToVersionCheck(Setting + "CONFIG_OF_MUTIL_LANGUAGE_OFF=1\nCONFIG_OF_DEFAULT_LANGUAGE=" + (int)ELanguage.KO + "\n" + Messages,
            "config_extend_ko.ini", "[A]\nK=ko\n", "config_extend_en.ini", "[A]\nK=en\n");
        Assert.Equal("ko", ConfigFileParser.Instance.getValue("A", "K"));
        Assert.Equal(ELanguage.KO, AppConfig.Language);

        TestEnv.start();
        DebugUtil.openDebugVersion();
        launchToVersionCheck("[A]\nK=main\n", "debug_config.ini", Setting + Messages + "[A]\nK=debug\n", "config_extend_en.ini", "[B]\nM=en\n");
        Assert.Equal("debug", ConfigFileParser.Instance.getValue("A", "K"));
        Assert.Equal("en", ConfigFileParser.Instance.getValue("B", "M"));
    }

    [Fact]
    public void LoadingScreen_BarVersionAndCrossfade()
    {
        TestEnv.start();
        TestEnv.launch();
        List<UITexture> bgs = new List<UITexture>();
        foreach (string name in new[] { "BgSp", "BgSp2", "BgSp3" })
        {
            bgs.Add(screen.Find(name).GetComponent<UITexture>());
        }
        int shown = bgs.FindIndex(t => t.gameObject.activeSelf);
        Assert.Single(bgs.FindAll(t => t.gameObject.activeSelf));

        TestEnv.run(() => false, 0.1f, 5);
        Assert.Null(screen.Find("BlackSp"));
        UIProgressBar bar = screen.Find("par/parBg/parSp").GetComponent<UIProgressBar>();
        Assert.True(bar.value > 0.02f);
        Assert.Equal((int)(bar.value * 100) + "%", label("par/parBg/parTf"));
        GameLauncher.Instance.setLoadPercent(0.5f);
        GameLauncher.Instance.addLoadPercent(0.7f);
        Assert.Equal("100%", label("par/parBg/parTf"));
        GameLauncher.Instance.setLoadText("hello");
        Assert.Equal("hello", label("par/parBg/LoadingTextLable"));
        GameLauncher.Instance.setVersion("1.2");
        Assert.Equal("v:1.2", label("version"));
        DebugUtil.openDebugVersion();
        GameLauncher.Instance.setVersion("1.2");
        Assert.Equal("v:1.2 Debug", label("version"));

        // After 7 s the next background fades in over 0.6 s and takes over.
        int next = (shown + 1) % 3;
        Assert.True(TestEnv.run(() => bgs[next].gameObject.activeSelf));
        Assert.True(bgs[shown].gameObject.activeSelf);
        Assert.True(Time.time > 7f && bgs[next].alpha < 0.2f);
        Assert.True(TestEnv.run(() => !bgs[shown].gameObject.activeSelf));
        Assert.True(bgs[next].alpha >= 0.99f && bgs[next].gameObject.activeSelf);
    }

    [Fact]
    public void Alerts_ButtonsAndExitPrompt()
    {
        TestEnv.start();
        TestEnv.writeApp("config.ini", Setting + Messages);
        GameObject go = TestEnv.launch();
        EngineHost.pressKey(KeyCode.Escape);
        TestEnv.run(() => false, 0.1f, 1);
        Assert.False(alertShown);
        Assert.True(runReal(() => go.GetComponent<Version.VersionUpdateWnd>() != null));

        EngineHost.pressKey(KeyCode.Escape);
        TestEnv.run(() => false, 0.1f, 1);
        Assert.True(alertShown);
        Assert.Equal("Quit?", label("Alert/Label"));
        Assert.Equal("No", label("Alert/cancelBtn/Label"));
        click("Alert/cancelBtn");
        Assert.False(alertShown || Application.quitAsked);
        EngineHost.pressKey(KeyCode.Escape);
        TestEnv.run(() => false, 0.1f, 1);
        click("Alert/okBtn");
        Assert.True(Application.quitAsked);
        List<string> done = new List<string>();
        GameLauncher.Instance.showAlert("first", "ok", "no", () => done.Add("ok1"), () => done.Add("cancel1"));
        GameLauncher.Instance.showAlert("second", "ok", "no", () => done.Add("ok2"), () => done.Add("cancel2"));
        Assert.Equal(new[] { "cancel1" }, done);
        Assert.Equal("second", label("Alert/Label"));
        click("Alert/okBtn");
        Assert.Equal(new[] { "cancel1", "ok2" }, done);
        Assert.False(alertShown);
        GameLauncher.Instance.showAlertOneBtn("one", "ok", "no", null, () => done.Add("cancel3"));
        Assert.False(screen.Find("Alert/cancelBtn").gameObject.activeSelf);
        Assert.Equal(0f, screen.Find("Alert/okBtn").localPosition.x);
        click("Alert/okBtn");
        Assert.Equal(3, done.Count);

    }

    [Fact]
    public void DebugVersion_TwentyClicksThenStoredFlagOrServer()
    {
        // Stored flag: the 21st click offers to close the debug version.
        TestEnv.start();
        DebugUtil.openDebugVersion();
        launchToVersionCheck("", "debug_config.ini", Setting + Messages);
        for (int i = 0; i < 20; i++) click("BgSp");
        Assert.False(alertShown);
        click("BgSp2");
        Assert.Equal("close debug version?", label("Alert/Label"));
        click("Alert/okBtn");
        Assert.False(DebugUtil.isDebug());
        Assert.True(Application.quitAsked);

        // No flag and a failed request: nothing is offered.
        TestEnv.start();
        launchToVersionCheck(Setting + Messages);
        for (int i = 0; i < 21; i++) click("BgSp3");
        Assert.NotNull(WWWLoader.Instance.getWWW(DebugUtil.getidurl));
        Assert.True(TestEnv.run(() => WWWLoader.Instance.getWWW(DebugUtil.getidurl) == null));
        Assert.False(alertShown);

        // The server's "ok" offers to open it.
        TestEnv.start();
        launchToVersionCheck(Setting + Messages);
        using (Server server = new Server())
        {
            server.pages[DebugUtil.getidurl] = "ok";
            for (int i = 0; i < 21; i++) click("BgSp");
            Assert.True(runReal(() => alertShown));
        }
        Assert.Equal("open debug version?", label("Alert/Label"));
        click("Alert/okBtn");
        Assert.True(DebugUtil.isDebug() && Application.quitAsked);
    }

    [Fact]
    public void HostFailover_ReviewFlagAndCdnLookupRetriedOnTheNextHost()
    {
        TestEnv.start();
        using (Server server = new Server())
        {
            server.pages["http://h2.example/review"] = "1";
            server.pages["http://h1.example/cdnreview"] = "http://cdn.example/res";
            launchToVersionCheck(Setting + "CONFIG_OF_REVIEW_FLAG_URL=http://h1.example/review\nCONFIG_OF_GET_CDN_URL=http://h2.example/cdn\n"
                + "CONFIG_OF_DEFAULT_CDN_PATH=/p\n[HOST]\nH=h1.example,h2.example,h3.example\n" + Messages);
            Assert.Equal(new[] { "http://h1.example/review", "http://h2.example/review", "http://h2.example/cdnreview",
                "http://h3.example/cdnreview", "http://h1.example/cdnreview" }, server.asked.ToArray());
            Assert.True(GameLauncher.isIOSReview);
            Assert.Equal("http://cdn.example/res/p", GameLauncher.getCDNUrl());
        }
    }

    [Fact]
    public void CdnLookup_SimplifiedChineseOnlyAtMostFiveRetries()
    {
        string cdn = "http://cdn.example/res";
        foreach (var (lan, answer) in new[] { (SystemLanguage.English, cdn), (SystemLanguage.ChineseSimplified, null),
            (SystemLanguage.ChineseSimplified, cdn), (SystemLanguage.ChineseSimplified, "none") })
        {
            TestEnv.start();
            Application.systemLanguage = lan;
            using (Server server = new Server())
            {
                server.pages["http://h1.example/review"] = "0";
                if (answer != null) server.pages["http://h1.example/cdn"] = answer;
                launchToVersionCheck(Setting + "CONFIG_OF_REVIEW_FLAG_URL=http://h1.example/review\nCONFIG_OF_GET_CDN_URL=http://h1.example/cdn\n"
                    + "CONFIG_OF_DEFAULT_CDN_URL=http://default.example\n" + Messages);
                bool asked = lan == SystemLanguage.ChineseSimplified;
                Assert.False(GameLauncher.isIOSReview);
                Assert.Equal(!asked ? 0 : answer == null ? 6 : 1, server.asked.FindAll(u => u.EndsWith("/cdn")).Count);
                Assert.Equal(asked && answer == cdn ? answer : "http://default.example", GameLauncher.getCDNUrl());
            }
        }
    }

    [Fact]
    public void InGameUpdateFlags()
    {
        TestEnv.start();
        GameObject go = launchToVersionCheck(Setting + Messages);
        GameLauncher.Instance.startVersionUpInternal();
        Assert.False(GameLauncher.Instance.isVersionUpInternal());
        GameLauncher.Instance.CheckVersionComplete();
        Assert.True(TestEnv.run(() => go.GetComponent<GameStart>() != null));
        TestEnv.run(() => false, 0.1f, 2);
        Assert.Null(GameObject.Find("DefalutLoad"));
        GameLauncher.Instance.startVersionUpInternal();
        Assert.True(GameLauncher.Instance.isVersionUpInternal());
        GameLauncher.Instance.finishVersionUpInternal();
        Assert.False(GameLauncher.Instance.isVersionUpInternal());
        GameLauncher.setCDNUrl("http://other.example");
        Assert.Equal("http://other.example", GameLauncher.getCDNUrl());
    }

    /// <summary>
    /// A proxy on 127.0.0.1 (through HttpClient.DefaultProxy) that answers each asked url from
    /// pages, 404 otherwise, and keeps the urls asked.
    /// </summary>
    class Server : IDisposable
    {
        public Dictionary<string, string> pages = new Dictionary<string, string>();
        public List<string> asked = new List<string>();
        readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        readonly IWebProxy m_oldProxy = HttpClient.DefaultProxy;

        public Server()
        {
            m_listener.Start();
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port);
            Task.Run(serve);
        }

        async Task serve()
        {
            while (true)
            {
                using (TcpClient client = await m_listener.AcceptTcpClientAsync())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream);
                    string url = reader.ReadLine().Split(' ')[1];
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    string body;
                    bool found;
                    lock (this)
                    {
                        asked.Add(url);
                        found = pages.TryGetValue(url, out body);
                    }
                    byte[] data = Encoding.UTF8.GetBytes(body ?? string.Empty);
                    byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found")
                        + "\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head);
                    stream.Write(data);
                }
            }
        }

        public void Dispose()
        {
            HttpClient.DefaultProxy = m_oldProxy;
            m_listener.Stop();
        }
    }
}
