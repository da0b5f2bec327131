/*
 * xUnit tests that drive GameLauncher and the loading screen through TestEnv: each case resets the
 * environment with TestEnv.start, writes config files into the app folder, launches, and steps
 * frames with TestEnv.run until a condition holds. Assertions then read screen labels,
 * ConfigFileParser values, alert state, or the urls a local proxy Server was asked for. Server
 * replaces HttpClient.DefaultProxy while it lives, so the http downloads the launcher makes
 * through new HttpClient objects reach it instead of the named hosts. Server must be created
 * before the launch that should use it and disposed before the next TestEnv.start.
 */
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

/// <summary>GameLauncher's jobs 2-8 on the example's loading screen, with frames run.</summary>
public class LauncherTests
{
    /// <summary>
    /// MESSAGE section appended to every config: the loading text "checking" and the quit dialog
    /// texts "Quit?" and "No" that the tests compare labels against.
    /// </summary>
    const string Messages = "[MESSAGE]\nVERSIONUP_MSG_DOWN_VERSION_FILE=checking\nCONFIG_OF_EXIT_GAME_DIALOG_MESSAGE=Quit?\nCONFIG_OF_EXIT_GAME_DIALOG_BUTTON_CANCEL=No\n";
    /// <summary>
    /// Review and CDN urls, all on h1.example, plus the default CDN url that getCDNUrl falls back
    /// to; tests add a [HOST] list to see the requests moved to other hosts.
    /// </summary>
    const string Review = "CONFIG_OF_REVIEW_FLAG_URL=http://h1.example/review\nCONFIG_OF_GET_CDN_URL=http://h1.example/cdn\nCONFIG_OF_DEFAULT_CDN_URL=http://default.example\n";

    /// <summary>
    /// Extra settings go after the fixed SETTING lines and before Messages, so they stay in
    /// [SETTING] unless they open a section themselves, as the [HOST] list in the retry test does.
    /// </summary>
    static string cfg(string settings = "") { return "[SETTING]\nCONFIG_OF_CHANNEL_TYPE=Android_GooglePlay\nCONFIG_OF_RETRY_DOWNLOAD_VERSION_FILE_SECOND=999\n" + settings + Messages; }
    /// <summary>
    /// The loading screen object; only usable while it exists, as
    /// inGameUpdateFlagOnlyWhileTheGameRuns checks that Find gives null once the game has started.
    /// </summary>
    static Transform screen { get { return GameObject.Find("DefalutLoad").transform; } }
    static string label(string path) { return screen.Find(path).GetComponent<UILabel>().text; }
    static bool alertShown { get { return screen.Find("Alert").gameObject.activeSelf; } }
    /// <summary>
    /// Calls the onClick handler directly, times in a row, with no frames in between, so click
    /// counts depend only on the handler.
    /// </summary>
    static void click(string path, int times = 1) { GameObject go = screen.Find(path).gameObject; for (int i = 0; i < times; i++) UIEventListener.Get(go).onClick(go); }
    /// <summary>
    /// One 0.1 s frame after the key press lets the launcher's update see the Escape key.
    /// </summary>
    static void escape() { EngineHost.pressKey(KeyCode.Escape); EngineHost.frame(0.1f); }

    /// <summary>Writes config.ini, an empty English file and the given name/text pairs, launches and
    /// runs (with real time between frames, for the local server) until the version check starts.</summary>
    static GameObject launchToVersionCheck(string config, params string[] files)
    {
        TestEnv.writeApp("config.ini", config);
        TestEnv.writeApp("config_extend_en.ini", "");
        // The extra files come as name, text pairs, so an odd-length list would index past the
        // end; they are written after the empty English file and can replace it.
        for (int i = 0; i < files.Length; i += 2) TestEnv.writeApp(files[i], files[i + 1]);
        GameObject go = TestEnv.launch();
        // TestEnv.run steps 0.02 s of game time per frame; the 3 ms sleep gives background
        // downloads real time to finish, and the assert fails if VersionUpdateWnd never appears
        // within the run's limit.
        Assert.True(TestEnv.run(() => { Thread.Sleep(3); return go.GetComponent<Version.VersionUpdateWnd>() != null; }, 0.02f));
        return go;
    }

    [Fact]
    public void configIsMainThenLanguageFileElseEnglishOrDebugFile()
    {
        TestEnv.start();
        Application.systemLanguage = SystemLanguage.French;
        launchToVersionCheck(cfg() + "[A]\nK=main\nL=main\n", "config_extend_fr.ini", "[A]\nK=fr\n");
        // K comes from the French file, L only exists in config.ini, and the loading label shows
        // the MESSAGE text once the version check starts.
        Assert.Equal("fr main checking", ConfigFileParser.Instance.getValue("A", "K") + " " + ConfigFileParser.Instance.getValue("A", "L") + " " + label("par/parBg/LoadingTextLable"));

        TestEnv.start();
        Application.systemLanguage = SystemLanguage.French;
        // No French file exists, so the English one is used; this pair replaces the empty English
        // file written by the helper.
        launchToVersionCheck(cfg() + "[A]\nK=main\n", "config_extend_en.ini", "[A]\nK=en\n");
        Assert.Equal("en", ConfigFileParser.Instance.getValue("A", "K"));

        // Multi-language off: the configured language's file, whatever the device's language.
        TestEnv.start();
        // The language is passed as the enum's number, so the config value matches ELanguage.KO
        // even though the device language stays at its default.
        launchToVersionCheck(cfg("CONFIG_OF_MUTIL_LANGUAGE_OFF=1\nCONFIG_OF_DEFAULT_LANGUAGE=" + (int)ELanguage.KO + "\n"), "config_extend_ko.ini", "[A]\nK=ko\n");
        Assert.Equal("ko", ConfigFileParser.Instance.getValue("A", "K"));
        Assert.Equal(ELanguage.KO, AppConfig.Language);

        TestEnv.start();
        DebugUtil.openDebugVersion();
        // With the debug flag set, debug_config.ini holds the full config and its K wins over the
        // main=K of config.ini.
        launchToVersionCheck("[A]\nK=main\n", "debug_config.ini", cfg() + "[A]\nK=debug\n");
        Assert.Equal("debug", ConfigFileParser.Instance.getValue("A", "K"));
    }

    [Fact]
    public void loadingScreenShowsBarTextVersionAndCrossfades()
    {
        TestEnv.start();
        TestEnv.launch();
        UITexture[] bgs = { screen.Find("BgSp").GetComponent<UITexture>(), screen.Find("BgSp2").GetComponent<UITexture>(), screen.Find("BgSp3").GetComponent<UITexture>() };
        // next wraps around the three backgrounds: with shown 2, next is 0.
        int shown = Array.FindIndex(bgs, t => t.gameObject.activeSelf), next = (shown + 1) % 3;
        Assert.Single(Array.FindAll(bgs, t => t.gameObject.activeSelf));
        TestEnv.run(() => false, 0.1f, 5);
        Assert.Null(screen.Find("BlackSp"));
        // After five 0.1 s frames the black cover is gone and the bar shows its starting value.
        Assert.Equal("3%", label("par/parBg/parTf"));
        GameLauncher.Instance.setLoadPercent(0.5f);
        // 0.5 plus 0.7 gives 1.2, yet the label reads 100%, so the percentage is capped at full.
        GameLauncher.Instance.addLoadPercent(0.7f);
        Assert.Equal("100%", label("par/parBg/parTf"));
        GameLauncher.Instance.setVersion("1.2");
        Assert.Equal("v:1.2", label("version"));
        DebugUtil.openDebugVersion();
        GameLauncher.Instance.setVersion("1.2");
        Assert.Equal("v:1.2 Debug", label("version"));

        // After 7 s the next background fades in over 0.6 s and takes over.
        Assert.True(TestEnv.run(() => bgs[next].gameObject.activeSelf));
        // At the frame the next background turns on it is still transparent and the old one stays
        // visible under it.
        Assert.True(Time.time > 7f && bgs[next].alpha == 0f && bgs[shown].gameObject.activeSelf);
        Assert.True(TestEnv.run(() => !bgs[shown].gameObject.activeSelf));
        // The old background is turned off only once the new one is at, or within rounding of,
        // full alpha.
        Assert.True(bgs[next].alpha >= 0.99f && bgs[next].gameObject.activeSelf);
    }

    [Fact]
    public void alertsRunTheirActionsAndEscapeAsksToQuit()
    {
        TestEnv.start();
        TestEnv.writeApp("config.ini", cfg());
        TestEnv.writeApp("config_extend_en.ini", "");
        GameObject go = TestEnv.launch();
        // Escape before the version check starts shows nothing.
        escape();
        Assert.False(alertShown);
        Assert.True(TestEnv.run(() => go.GetComponent<Version.VersionUpdateWnd>() != null));
        escape();
        Assert.Equal("Quit? No", label("Alert/Label") + " " + label("Alert/cancelBtn/Label"));
        click("Alert/cancelBtn");
        // Cancel closes the dialog without asking to quit.
        Assert.False(alertShown || Application.quitAsked);
        escape();
        click("Alert/okBtn");
        Assert.True(Application.quitAsked);

        List<string> done = new List<string>();
        GameLauncher.Instance.showAlert("first", "ok", "no", () => done.Add("ok1"), () => done.Add("cancel1"));
        GameLauncher.Instance.showAlert("second", "ok", "no", () => done.Add("ok2"), () => done.Add("cancel2"));
        click("Alert/okBtn");
        // Opening a second alert replaces the first, whose cancel action runs; ok then runs only
        // the second alert's ok action.
        Assert.Equal(new[] { "cancel1", "ok2" }, done);
        GameLauncher.Instance.showAlertOneBtn("one", "ok", "no", null, () => done.Add("cancel3"));
        Assert.False(screen.Find("Alert/cancelBtn").gameObject.activeSelf);
        // A one-button alert hides cancel and centres ok at x 0.
        Assert.Equal(0f, screen.Find("Alert/okBtn").localPosition.x);
        click("Alert/okBtn");
        // The null ok action is skipped, the alert closes, and the cancel action is not run, so
        // done still holds two entries.
        Assert.False(alertShown || done.Count > 2);
        GameLauncher.Instance.showAlert("two", "ok", "no");
        // A two-button alert restores the cancel button and moves ok back to x -100.
        Assert.True(screen.Find("Alert/cancelBtn").gameObject.activeSelf && screen.Find("Alert/okBtn").localPosition.x == -100f);
    }

    [Fact]
    public void twentyOneBackgroundClicksOfferTheDebugVersion()
    {
        // Stored flag: offers to close it, on the 21st click only.
        TestEnv.start();
        DebugUtil.openDebugVersion();
        launchToVersionCheck("", "debug_config.ini", cfg());
        click("BgSp", 20);
        Assert.False(alertShown);
        // The 21st click lands on another background, so the count is kept across all three
        // backgrounds.
        click("BgSp2");
        Assert.Equal("close debug version?", label("Alert/Label"));
        click("Alert/okBtn");
        Assert.True(!DebugUtil.isDebug() && Application.quitAsked);

        // No flag and a failed request (the local proxy has no page): nothing is offered.
        TestEnv.start();
        launchToVersionCheck(cfg());
        using (new Server())
        {
            click("BgSp3", 21);
            // The 21st click registers a request for getidurl with WWWLoader; once the proxy's 404
            // arrives the loader drops it.
            Assert.NotNull(WWWLoader.Instance.getWWW(DebugUtil.getidurl));
            Assert.True(TestEnv.run(() => { Thread.Sleep(3); return WWWLoader.Instance.getWWW(DebugUtil.getidurl) == null; }, 0.02f));
        }
        Assert.False(alertShown);

        // The server's "ok" offers to open it.
        TestEnv.start();
        launchToVersionCheck(cfg());
        using (Server server = new Server())
        {
            // Pages are keyed by the absolute url, because a proxied request line carries the full
            // url.
            server.pages[DebugUtil.getidurl] = "ok";
            click("BgSp", 21);
            Assert.True(TestEnv.run(() => { Thread.Sleep(3); return alertShown; }, 0.02f));
        }
        Assert.Equal("open debug version?", label("Alert/Label"));
        click("Alert/okBtn");
        Assert.True(DebugUtil.isDebug() && Application.quitAsked);
    }

    [Fact]
    public void reviewAndCdnRequestsAreRetriedOnTheNextHost()
    {
        TestEnv.start();
        using (Server server = new Server())
        {
            server.pages["http://h2.example/review"] = "1";
            server.pages["http://h3.example/cdnreview"] = "http://cdn.example/res";
            launchToVersionCheck(cfg(Review + "CONFIG_OF_DEFAULT_CDN_PATH=/p\n[HOST]\nH=h1.example,h2.example,h3.example\n"));
            // Each host answers 404 unless a page is set: review fails on h1 and succeeds on h2
            // with "1", which turns review on, so the CDN is asked on the cdnreview path and only
            // h3 answers. Replace shortens the urls for comparison.
            Assert.Equal("h1/review h2/review h1/cdnreview h2/cdnreview h3/cdnreview", string.Join(" ", server.asked).Replace("http://", "").Replace(".example", ""));
            Assert.True(GameLauncher.isIOSReview);
            // The CDN answer is joined with CONFIG_OF_DEFAULT_CDN_PATH.
            Assert.Equal("http://cdn.example/res/p", GameLauncher.getCDNUrl());
        }

        // No review host answers: at most 5 retries, then the start goes on out of review.
        TestEnv.start();
        using (Server server = new Server())
        {
            launchToVersionCheck(cfg(Review));
            // Six requests: the first one plus five retries, all 404.
            Assert.Equal(6, server.asked.FindAll(u => u.EndsWith("/review")).Count);
            Assert.False(GameLauncher.isIOSReview);
        }
    }

    [Fact]
    public void cdnLookupOnlyForSimplifiedChineseAtMostFiveRetries()
    {
        string cdn = "http://cdn.example/res";
        // Each case is a device language and what the cdn page answers; null means no page, so the
        // proxy gives 404.
        foreach (var (lan, answer) in new[] { (SystemLanguage.English, cdn), (SystemLanguage.ChineseSimplified, null), (SystemLanguage.ChineseSimplified, "none") })
        {
            TestEnv.start();
            Application.systemLanguage = lan;
            using (Server server = new Server())
            {
                // Review answers "0", so the start is out of review and the plain /cdn path is
                // asked.
                server.pages["http://h1.example/review"] = "0";
                if (answer != null) server.pages["http://h1.example/cdn"] = answer;
                launchToVersionCheck(cfg(Review));
                // English asks nothing, Chinese with no page asks 1 + 5 retries = 6 times, and
                // Chinese with the answer "none" asks once; in all three cases the default CDN url
                // is kept.
                Assert.Equal(answer == cdn ? 0 : answer == null ? 6 : 1, server.asked.FindAll(u => u.EndsWith("/cdn")).Count);
                Assert.Equal("http://default.example", GameLauncher.getCDNUrl());
            }
        }
    }

    [Fact]
    public void inGameUpdateFlagOnlyWhileTheGameRuns()
    {
        TestEnv.start();
        GameObject go = launchToVersionCheck(cfg());
        GameLauncher.Instance.startVersionUpInternal();
        // Before the game starts the in-game update flag is not set.
        Assert.False(GameLauncher.Instance.isVersionUpInternal());
        GameLauncher.Instance.CheckVersionComplete();
        // CheckVersionComplete leads to GameStart being added and the loading screen being
        // removed.
        Assert.True(TestEnv.run(() => go.GetComponent<GameStart>() != null && GameObject.Find("DefalutLoad") == null));
        GameLauncher.Instance.startVersionUpInternal();
        Assert.True(GameLauncher.Instance.isVersionUpInternal());
        GameLauncher.Instance.finishVersionUpInternal();
        Assert.False(GameLauncher.Instance.isVersionUpInternal());
    }

    /// <summary>A proxy on 127.0.0.1 (set as HttpClient.DefaultProxy until disposed) that answers each
    /// url from pages, else 404, and keeps the urls asked.</summary>
    class Server : IDisposable
    {
        public Dictionary<string, string> pages = new Dictionary<string, string>();
        public List<string> asked = new List<string>();
        readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The previous default proxy is kept so Dispose can restore it for later tests.
        /// </summary>
        readonly IWebProxy m_oldProxy = HttpClient.DefaultProxy;

        public Server()
        {
            m_listener.Start();
            // Port 0 lets the system pick a free port; the proxy url points at that port.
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
                    string url = reader.ReadLine().Split(' ')[1], body;
                    // Skips the request headers up to the blank line that ends them.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    bool found = pages.TryGetValue(url, out body);
                    // asked is filled from the background task, so tests read it only after the
                    // launcher has waited for the answers.
                    asked.Add(url);
                    byte[] data = Encoding.UTF8.GetBytes(body ?? "");
                    // Content-Length and Connection: close let the client read exactly the body
                    // and end the connection.
                    stream.Write(Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n"));
                    stream.Write(data);
                }
            }
        }

        public void Dispose()
        {
            HttpClient.DefaultProxy = m_oldProxy;
            // Stopping the listener makes the pending accept fail, which ends serve.
            m_listener.Stop();
        }
    }
}
