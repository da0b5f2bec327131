/*
 * xUnit tests of the platform layer: the OBB expansion file and its downloader, channel SDK init
 * through PlatformManager, the Android and iOS bridges, Facebook, the support chat, AppsFlyer and
 * Bugly wrappers, the stored device id and the market lookup. The native side is the stubbed
 * AndroidJavaObject, FB, GooglePlayDownloader and similar classes, which record each call in lists
 * such as AndroidJavaObject.calls, FB.events and Application.openedUrls, so most assertions
 * compare those lists. Every test starts from TestEnv.start, directly or through launchToSdk, and
 * several run frames with TestEnv.run until a recorded call or a component appears. Market tests
 * add a WWWLoader by hand, since they do not launch the game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Facebook.Unity;
using UnityEngine;
using Xunit;

/// <summary>
/// The channel platform, the bridges and SDK wrappers, the OBB file, device id and market (jobs 9,
/// 10, 26-33).
/// </summary>
public class PlatformTests
{
    /// <summary>
    /// The loading screen object; only usable between a launch and the start of the game.
    /// </summary>
    static Transform screen { get { return GameObject.Find("DefalutLoad").transform; } }

    /// <summary>Starts with these SETTING lines and runs until the SDK init has completed.</summary>
    static GameLauncher launchToSdk(string settings, string messages = "")
    {
        TestEnv.start();
        // Settings go into [SETTING], and the MESSAGE section holds the loading text that signals
        // the SDK init is done.
        TestEnv.writeApp("config.ini", "[SETTING]\n" + settings + "\n[MESSAGE]\nVERSIONUP_MSG_DOWN_VERSION_FILE=checking\n" + messages);
        TestEnv.writeApp("config_extend_en.ini", "");
        GameObject go = TestEnv.launch();
        UILabel text = screen.Find("par/parBg/LoadingTextLable").GetComponent<UILabel>();
        // Up to 100 frames of 0.1 s; the label turns to "checking" only after the SDK init
        // completes.
        Assert.True(TestEnv.run(() => text.text == "checking", 0.1f, 100));
        // The launcher sits on the same GameObject that TestEnv.launch returns.
        return go.GetComponent<GameLauncher>();
    }

    static void layObb()
    {
        string dir = GooglePlayDownloader.GetExpansionFilePath();
        Directory.CreateDirectory(dir);
        // The file's name, built from version 3 and the package name, is what counts; its content
        // is not read by these tests.
        File.WriteAllText(Path.Combine(dir, "main.3." + AndroidJavaObject.packageName + ".obb"), "obb");
    }

    [Fact]
    public void obbFetchedWhenMissingThenLoadedBeforeTheVersionCheck()
    {
        TestEnv.start();
        GameLauncher launcher = TestEnv.launch().GetComponent<GameLauncher>();
        // 25 frames of 0.1 s, 2.5 s of game time, with no config written.
        TestEnv.run(() => false, 0.1f, 25); // no config.ini: the launcher waits for it
        launcher.ObbFetchInit();
        TestEnv.run(() => false, 0.1f, 3);
        // One fetch is started while the OBB file is missing, and the version check waits.
        Assert.Equal(1, GooglePlayDownloader.fetchCount);
        Assert.Null(launcher.GetComponent<Version.VersionUpdateWnd>());
        layObb();
        // Once the OBB file exists the version check starts within ten frames.
        Assert.True(TestEnv.run(() => launcher.GetComponent<Version.VersionUpdateWnd>() != null, 0.1f, 10));

        // Without external storage there is nothing to fetch.
        TestEnv.start();
        launcher = TestEnv.launch().GetComponent<GameLauncher>();
        TestEnv.run(() => false, 0.1f, 25);
        // Without external storage the fetch is skipped and the version check goes ahead at once.
        GooglePlayDownloader.externalStorage = false;
        launcher.ObbFetchInit();
        Assert.True(TestEnv.run(() => launcher.GetComponent<Version.VersionUpdateWnd>() != null, 0.1f, 3));
        Assert.Equal(0, GooglePlayDownloader.fetchCount);
    }

    [Fact]
    public void obbDownloaderChecksFetchesOnceAndPromptsExit()
    {
        TestEnv.start();
        TestEnv.launch();
        ConfigFileParser.Instance.parseWithFileContent("[MESSAGE]\nCONFIG_OF_EXIT_GAME_DIALOG_MESSAGE=Quit?\nCONFIG_OF_EXIT_GAME_DIALOG_BUTTON_OK=Yes");
        Assert.False(ObbDownloader.CheckObbExist());
        ObbDownloader.DownLoadLoop();
        ObbDownloader.DownLoadLoop();
        // Two loops while the file is missing still start only one fetch.
        Assert.Equal(1, GooglePlayDownloader.fetchCount);
        layObb();
        Assert.True(ObbDownloader.CheckObbExist());

        ObbDownloader.showExitGame();
        Assert.Equal("Quit?", screen.Find("Alert/Label").GetComponent<UILabel>().text);
        Assert.Equal("Yes", screen.Find("Alert/okBtn/Label").GetComponent<UILabel>().text);
        GameObject ok = screen.Find("Alert/okBtn").gameObject;
        // The ok button of the exit dialog asks the application to quit.
        UIEventListener.Get(ok).onClick(ok);
        Assert.True(Application.quitAsked);
    }

    [Fact]
    public void cnTipsShownWhenTheSdkInitsOnAlvenixOnly()
    {
        foreach (string channel in new[] { "Android_Alvenix", "Android_GooglePlay" })
        {
            launchToSdk("CONFIG_OF_CHANNEL_TYPE=" + channel, "CONFIG_OF_CN_TIPS_MSG=tips");
            UILabel tips = screen.Find("par/parBg/CNTips").GetComponent<UILabel>();
            Assert.Equal(channel == "Android_Alvenix", tips.gameObject.activeSelf);
            // The label's text may be null when never set, so both sides are compared as empty
            // strings.
            Assert.Equal(channel == "Android_Alvenix" ? "tips" : string.Empty, tips.text ?? string.Empty);
        }
    }

    [Fact]
    public void sdkWaitsForSuccessFromJavaOnAndroidAndCompletesAtOnceElsewhere()
    {
        TestEnv.start();
        bool done = false;
        // On the default Android platform initSdk calls Java's initSdk and waits for its answer.
        PlatformManager.Instance.initSdk(() => done = true);
        Assert.Equal(new[] { "initSdk()" }, AndroidJavaObject.calls);
        PlatformManager.Instance.curPlatform.initCb(AndroidBridge.str_Faild);
        // A failed answer from Java leaves the completion callback uncalled.
        Assert.False(done);

        TestEnv.start();
        Application.platform = RuntimePlatform.IPhonePlayer;
        ConfigFileParser.Instance.parseWithFileContent("[SETTING]\nCONFIG_OF_CHANNEL_TYPE=IOS_Alvenix");
        PlatformManager.Instance.initPlatform();
        PlatformManager.Instance.initSdk(() => done = true);
        // On iOS the callback runs inside initSdk and nothing is called on the Java side.
        Assert.True(done);
        Assert.Equal(PlatformChannelType.IOS_Alvenix, PlatformManager.Instance.curPlatform.channelType);
        Assert.Empty(AndroidJavaObject.calls);
    }

    [Fact]
    public void deviceIdKeptAcrossStartsRenewedWhenBlacklistedOrDebug()
    {
        TestEnv.start();
        string id = UtilsGame.DeviceId();
        TestEnv.restart();
        Assert.Equal(id, UtilsGame.DeviceId());

        // Stores a blacklisted id under the key the device id is kept in.
        PlayerPrefs.SetString("lorronia_uuid_key", "96f2cbfab1b962d5721757202247f467");
        PlayerPrefs.Save();
        TestEnv.restart();
        string renewed = UtilsGame.DeviceId();
        // On the next start the blacklisted id is replaced by a new one asked from Java's getUUID.
        Assert.Contains("getUUID()", AndroidJavaObject.calls);
        Assert.Matches("^[0-9a-f]{32}$", renewed);
        TestEnv.restart();
        Assert.Equal(renewed, UtilsGame.DeviceId());

        TestEnv.restart();
        ConfigFileParser.Instance.parseWithFileContent("[SETTING]\nIS_DEBUG=1");
        // With IS_DEBUG set the stored id is not returned.
        Assert.NotEqual(renewed, UtilsGame.DeviceId());
    }

    [Fact]
    public void marketServerAnswerThroughTheStoreAppPerChannelReviewAndFacebookPage()
    {
        TestEnv.start();
        new GameObject().AddComponent<WWWLoader>();
        TestEnv.writeApp("market?g=1&url=pkg", "{\"type\":\"1\",\"url\":\"http://store/pkg\"}");
        ConfigFileParser.Instance.parseWithFileContent("[SETTING]\nCONFIG_OF_MARKET_URL=file://" + TestEnv.appPath + "/market?g=1\n"
            + "CONFIG_OF_FACEBOOK_LINK_URL=http://fb/page\nCONFIG_OF_FACEBOOK_LINK_ID=77\nCONFIG_OF_IOS_REVIEW_URL=http://review");
        UtilsGame.openMarket("pkg");
        Assert.True(TestEnv.run(() => AndroidJavaObject.calls.Contains("OpenMarket()"), 0.1f, 10));
        UtilsGame.openFacebookFunsUrl();
        // The Facebook page url and id are handed to Java together.
        Assert.Contains("OpenFacebookIntent(http://fb/page,77)", AndroidJavaObject.calls);
        UtilsGame.writeReview();
        Assert.Equal(new[] { "http://review" }, Application.openedUrls);

        // Other channels, MyCard and BluePay open the url itself.
        foreach (string setting in new[] { "CONFIG_OF_CHANNEL_TYPE=Android_Alvenix", "CONFIG_OF_SUPPORT_MYCARD=1", "CONFIG_OF_SUPPORT_BLUEPAY=1" })
        {
            TestEnv.start();
            ConfigFileParser.Instance.parseWithFileContent("[SETTING]\n" + setting);
            UtilsGame.openMarketCore("http://store/pkg");
            // For these settings the url goes to Application.OpenURL instead of Java.
            Assert.Equal(new[] { "http://store/pkg" }, Application.openedUrls);
            Assert.Empty(AndroidJavaObject.calls);
        }
    }

    [Fact]
    public void marketFailedRequestMovesToTheNextHost()
    {
        TestEnv.start();
        new GameObject().AddComponent<WWWLoader>();
        List<string> hosts = new List<string>();
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = server.AcceptTcpClient())
                    {
                        StreamReader reader = new StreamReader(client.GetStream());
                        string host = string.Empty;
                        for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        {
                            host = line.StartsWith("Host:") ? line.Substring(5).Trim().Split(':')[0] : host;
                        }
                        lock (hosts) { hosts.Add(host); }
                        string body = host == "127.0.0.1" ? string.Empty : "{\"type\":0,\"url\":\"http://page\"}";
                        byte[] reply = Encoding.UTF8.GetBytes((body.Length == 0 ? "HTTP/1.1 503 Busy" : "HTTP/1.1 200 OK")
                            + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                        client.GetStream().Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception)
            {
            }
        }) { IsBackground = true }.Start();
        int port = ((IPEndPoint)server.LocalEndpoint).Port;
        ConfigFileParser.Instance.parseWithFileContent("[SETTING]\nCONFIG_OF_MARKET_URL=http://127.0.0.1:" + port + "/market?g=1\n[HOST]\nM=127.0.0.1,localhost");
        HostUtilInternal.parserHost();

        UtilsGame.openMarket("pkg");
        // Up to 800 frames with 2 ms of real time each, giving both requests time to be answered.
        bool opened = TestEnv.run(() => { Thread.Sleep(2); return Application.openedUrls.Count > 0; }, 0.01f, 800);
        server.Stop();
        Assert.True(opened);
        Assert.Equal(new[] { "http://page" }, Application.openedUrls);
        Assert.Equal(new[] { "127.0.0.1", "localhost" }, hosts);

        // No market server answers: asked once, then the url goes to the store as without one.
        TestEnv.start();
        new GameObject().AddComponent<WWWLoader>();
        // The file does not exist, so the request fails.
        ConfigFileParser.Instance.parseWithFileContent("[SETTING]\nCONFIG_OF_MARKET_URL=file://" + TestEnv.appPath + "/none?g=1");
        UtilsGame.openMarket("pkg");
        Assert.True(TestEnv.run(() => AndroidJavaObject.calls.Contains("OpenMarket()"), 0.1f, 10));
    }

    [Fact]
    public void androidBridgeBringsSdkInitAndHandsResultsToTheGamesCallbacks()
    {
        launchToSdk(string.Empty); // no channel named: Google Play
        Assert.Contains("initSdk()", AndroidJavaObject.calls);
        GameObject bridge = GameObject.Find(AndroidBridge.str_ObjName);
        // A message that arrives before any login callback is set is dropped, so it does not
        // appear in got.
        bridge.SendMessage("login_callback", "dropped");
        List<string> got = new List<string>();
        PlatformAndroidGooglePlay platform = (PlatformAndroidGooglePlay)PlatformManager.Instance.curPlatform;
        platform.setLoginCallBack(s => got.Add("login " + s));
        platform.setChargeCallBack(s => got.Add("charge " + s));
        platform.setChargeFaildCallBack(() => got.Add("charge failed"));
        platform.setFaildOrdersCallBack(s => got.Add("orders " + s));
        platform.setFbLoginCallBack(s => got.Add("fb " + s));
        AndroidBridge.setShareCallBack(s => got.Add("share " + s));
        AndroidBridge.setInviteCallBack(s => got.Add("invite " + s));
        AndroidBridge.setPageLikeCallBack(s => got.Add("like " + s));
        foreach (string message in new[] { "login_callback", "purchase", "purchase_faild", "faild_orders", "fb_login_callback", "fb_share_callback", "fb_invit_callback", "fb_check_pagelike" })
        {
            bridge.SendMessage(message, "x");
        }
        // Each bridge message reaches its own callback, in the order sent.
        Assert.Equal(new[] { "login x", "charge x", "charge failed", "orders x", "fb x", "share x", "invite x", "like x" }, got);
    }

    [Fact]
    public void facebookInitAtSdkInitThenLoginShareAndEvents()
    {
        launchToSdk("CONFIG_OF_FACEBOOK_APP_ID=fb1");
        Assert.Equal(new[] { "Init(fb1)" }, FB.events);
        FacebookHelper fb = FacebookHelper.instance;
        string user = null;
        fb.login(s => user = s);
        // With no account id the login gives an empty string.
        Assert.Equal(string.Empty, user);
        FB.accountId = "42";
        FB.accountName = "Ann";
        fb.login(s => user = s);
        Assert.Equal("42#Ann", user);
        FB.graphError = "down";
        fb.login(s => user = s);
        // When the profile request fails the name becomes "unknown" but the id is kept.
        Assert.Equal("42#unknown", user);

        bool shared = true;
        fb.shareLink("http://game", "t", "c", string.Empty, r => shared = r);
        // The share reports false while FB.shareResult holds no result.
        Assert.False(shared);
        FB.shareResult = new Result();
        fb.shareLink("http://game", "t", "c", "http://img", r => shared = r);
        Assert.True(shared);

        fb.OnApplicationPause(false);
        fb.appEvent("lv");
        fb.payEvent(2.5f);
        fb.logout();
        // Only the last four FB events are compared, leaving out the init and login events.
        Assert.Equal(new[] { "ActivateApp()", "LogAppEvent(lv)", "LogPurchase(2.5,USD)", "LogOut()" }, FB.events.Skip(FB.events.Count - 4));
        Assert.False(FB.IsLoggedIn);
    }

    [Fact]
    public void facebookOffOnAlvenixChannels()
    {
        TestEnv.start();
        // The YYB variant still counts as an Alvenix channel, for which Facebook is turned off.
        ConfigFileParser.Instance.parseWithFileContent("[SETTING]\nCONFIG_OF_CHANNEL_TYPE=Android_Alvenix_YYB");
        FB.accountId = "42";
        bool ran = false, shared = true;
        string user = null;
        FacebookHelper.instance.initFB(() => ran = true);
        FacebookHelper.instance.login(s => user = s);
        FacebookHelper.instance.shareLink("http://game", "t", "c", null, r => shared = r);
        FacebookHelper.instance.appEvent("lv");
        Assert.True(ran);
        Assert.Equal(string.Empty, user);
        Assert.False(shared);
        // The init callback still runs, login gives an empty string, sharing fails and nothing
        // reaches FB.
        Assert.Empty(FB.events);
    }

    [Fact]
    public void supportChatInitFromConfigShowsAndLogsIn()
    {
        TestEnv.start();
        List<string> calls = ElvaChatServiceSDKAndroid.getInstance().calls;
        ElvaChatUtil.login("r1", "Ann", "1001");
        // Without CONFIG_OF_HS_DOMAIN login neither initialises the chat nor calls it.
        Assert.False(ElvaChatUtil.IsInit()); // no domain: no support chat
        ConfigFileParser.Instance.parseWithFileContent("[SETTING]\nCONFIG_OF_HS_DOMAIN=dom\nCONFIG_OF_HS_KEY=key\nCONFIG_OF_HS_PLATFROM=plat");
        ElvaChatUtil.showCS("acc", "dev", "Ann", "r1", "1001", "3", "10");
        ElvaChatUtil.showCS("dev");
        ElvaChatUtil.showFAQ("acc", "dev", "Ann", "r1", "1001", "3", "10");
        ElvaChatUtil.showFAQ("dev");
        ElvaChatUtil.showFAQSection("f1");
        ElvaChatUtil.login("r1", "Ann", "1001");
        // The chat is initialised once, at the first call after the config is set; the full calls
        // carry the vip level as the tag "vip3" beside the server id, and login sets user id, name
        // and server id in that order.
        Assert.Equal(new[]
        {
            "init(key,dom,plat)",
            "showElva(Ann,r1,1001,,1,{account=acc;deviceId=dev;level=10;hs-tags=[vip3,1001]})",
            "showElva(,,,,1,{deviceId=dev})",
            "showFAQList({account=acc;deviceId=dev;level=10;hs-tags=[vip3,1001]})",
            "showFAQList({deviceId=dev})",
            "showFAQSection(f1)",
            "setUserId(r1)", "setUserName(Ann)", "setServerId(1001)",
        }, calls);
    }

    [Fact]
    public void appsFlyerOneTimeEventsOncePerInstallRepeatedEveryTime()
    {
        TestEnv.start();
        TestEnv.launch();
        AppsFlyerUtils.log_first_launch();
        Assert.Equal(new[] { "appsflyer_log(app_first_launch)" }, AndroidJavaObject.calls.Where(c => c.StartsWith("appsflyer")));
        TestEnv.restart();
        TestEnv.launch();
        AppsFlyerUtils.log_repeate("buy");
        AppsFlyerUtils.log_repeate("buy");
        // Repeated events are logged on every call; the calls list starts empty after the restart.
        Assert.Equal(new[] { "appsflyer_log(buy)", "appsflyer_log(buy)" }, AndroidJavaObject.calls.Where(c => c.StartsWith("appsflyer")));
    }

    [Fact]
    public void buglyInitsWithTheConfiguredIdAndReportsCaughtExceptions()
    {
        launchToSdk(string.Empty);
        // Without CONFIG_OF_BUGLY_ID no app id is set.
        Assert.Null(BuglyAgent.appId);
        launchToSdk("CONFIG_OF_BUGLY_ID=bug1");
        Assert.Equal("bug1", BuglyAgent.appId);
        Assert.False(FileUtils.saveFile(TestEnv.savePath, "x"));
        // The failed save returns false, and its report's second field holds the path.
        Assert.Contains(TestEnv.savePath, BuglyAgent.reports.Last()[1]);
    }

    [Fact]
    public void iosBridgeNamesItsObjectAndSetsTheInstance()
    {
        TestEnv.start();
        IOSBridge bridge = new GameObject().AddComponent<IOSBridge>();
        // Adding the component is enough for it to rename its GameObject and set the shared
        // instance.
        Assert.Equal(IOSBridge.str_ObjName, bridge.gameObject.name);
        Assert.Same(bridge, IOSBridge.instance);
    }
}
