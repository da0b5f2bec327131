using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The utilities' jobs 19-25 through their public calls.</summary>
public class UtilsTests
{
    /// <summary>
    /// init reads Application.systemLanguage, so that is set first; the detected result is read
    /// back from AppConfig.Language.
    /// </summary>
    static ELanguage detect(SystemLanguage system)
    {
        Application.systemLanguage = system;
        GameLanguageInternal.Instance.init();
        return AppConfig.Language;
    }

    [Fact]
    public void languageFromSavedChoiceDeviceOrLocale()
    {
        TestEnv.start();
        Assert.Equal(ELanguage.JA, detect(SystemLanguage.Japanese));
        GameLanguageInternal.Instance.forceSetLan((int)ELanguage.KO);
        Assert.Equal(ELanguage.KO, AppConfig.Language);
        // restart keeps PlayerPrefs, since only start clears them, so the choice forced to KO wins
        // over a French device.
        TestEnv.restart();
        Assert.Equal(ELanguage.KO, detect(SystemLanguage.French));
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // With the device language Unknown, the locale decides. On Android, Indonesian gives
            // INA and Malay gives MA, while Hebrew falls back to EN; Malay on iPhone also gives
            // EN.
            foreach (var (locale, android, expected) in new[] { ("id-ID", true, ELanguage.INA), ("ms-MY", true, ELanguage.MA),
                ("he-IL", true, ELanguage.EN), ("ms-MY", false, ELanguage.EN) })
            {
                TestEnv.start();
                Application.platform = android ? RuntimePlatform.Android : RuntimePlatform.IPhonePlayer;
                CultureInfo.CurrentCulture = new CultureInfo(locale);
                Assert.Equal(expected, detect(SystemLanguage.Unknown));
            }
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        // Short codes: ZH_TW gives tw, INA gives in, and EN gives en.
        Assert.Equal("tw in en", GameLanguageInternal.Instance.getLanShort(ELanguage.ZH_TW) + " " + GameLanguageInternal.Instance.getLanShort(ELanguage.INA) + " " + GameLanguageInternal.Instance.getLanShort(ELanguage.EN));
    }

    [Fact]
    public void performanceLevelSettingsCallbackAndParticles()
    {
        float dpi = Screen.dpi;
        Resolution resolution = Screen.currentResolution;
        try
        {
            TestEnv.start();
            Screen.dpi = 200f;
            Screen.currentResolution = new Resolution { width = 2560, height = 1280 };
            TestEnv.launch();
            // At 200 dpi and 2560x1280, the launch leaves LOD 200, quality level 0 and a screen
            // halved to 1280x640.
            Assert.Equal("200 0 1280x640", Shader.globalMaximumLOD + " " + QualitySettings.GetQualityLevel() + " " + Screen.width + "x" + Screen.height);

            TestEnv.start();
            int calls = 0;
            GamePerformance.Instance.OnPerformanceChangeCall = () => calls++;
            // With performancekey set to 1, setLevel(MAX_LEVEL, true) keeps LOD 200 and does not
            // call back.
            PlayerPrefs.SetInt("performancekey", 1);
            GamePerformance.Instance.setLevel(GamePerformance.MAX_LEVEL, true);
            Assert.True(Shader.globalMaximumLOD == 200 && calls == 0);
            // Level 2 sets LOD 300 and quality 1. A second setLevel(2) leaves the hand-set LOD of
            // 5 alone yet still calls back, so calls reaches 2.
            GamePerformance.Instance.setLevel(2);
            Assert.True(Shader.globalMaximumLOD == 300 && QualitySettings.GetQualityLevel() == 1);
            Shader.globalMaximumLOD = 5;
            GamePerformance.Instance.setLevel(2);
            Assert.True(Shader.globalMaximumLOD == 5 && calls == 2);

            ParticleSystem particles = new GameObject().AddComponent<ParticleSystem>();
            // At this level restrictParticles caps maxParticles at LOW_LEVEL_PARTICLE_NUM; after
            // reset, it leaves the 100 in place and LOD is 900.
            GamePerformance.Instance.restrictParticles(particles.gameObject);
            Assert.Equal(GamePerformance.LOW_LEVEL_PARTICLE_NUM, particles.maxParticles);
            particles.maxParticles = 100;
            GamePerformance.Instance.reset();
            GamePerformance.Instance.restrictParticles(particles.gameObject);
            Assert.True(Shader.globalMaximumLOD == 900 && particles.maxParticles == 100);
        }
        finally
        {
            Screen.dpi = dpi;
            Screen.currentResolution = resolution;
            // The launch halved Screen.width and height; SetResolution puts the saved size back
            // for later tests.
            Screen.SetResolution(resolution.width, resolution.height, true);
        }
    }

    [Fact]
    public void timeFormatsUnixTimeLeftTimeAndCost()
    {
        TestEnv.start();
        // 3661 s is 1 h 1 min 1 s and gives 01:01:01; 125 s gives 02:05 as minutes and seconds.
        Assert.Equal("01:01:01 02:05", TimeUtils.formatTime(3661) + " " + TimeUtils.formatShotTime(125));
        // 90005 s = 86400 + 3600 + 5, i.e. one day, one hour and five seconds after the Unix
        // epoch, in UTC.
        Assert.Equal("1970-01-02 01:00:05", TimeUtils.formatTime("yyyy-MM-dd HH:mm:ss", 90005));
        Assert.Equal(new DateTime(1970, 1, 2, 1, 0, 5, DateTimeKind.Utc), TimeUtils.getDateTime(90005));
        int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        Assert.InRange(TimeUtils.GetTime(), now - 2, now + 2);
        Assert.InRange(TimeUtils.getUnixTimeInt(DateTime.Now), now - 2, now + 2);
        // Ten seconds into a 100-second span leaves about 90; the range allows for the clock
        // ticking between calls.
        Assert.InRange(TimeUtils.getLeftTime(now - 10, 100), 88, 92);
        // A span already 200 s into its 100 s length gives 0. GetCostByTime(100, 10, t) gives 50
        // for 5 hours and 20 for 3601 s, one second past an hour.
        Assert.Equal("0 50 20", TimeUtils.getLeftTime(now - 200, 100) + " " + TimeUtils.GetCostByTime(100, 10, 5 * 3600) + " " + TimeUtils.GetCostByTime(100, 10, 3601));
        EngineHost.frame(1.5f);
        // GetTimeStampMS follows the engine clock: one 1.5 s frame gives 1500 ms with either
        // argument.
        Assert.True(TimeUtils.GetTimeStampMS() == 1500 && TimeUtils.GetTimeStampMS(false) == 1500);
    }

    [Fact]
    public void filesSavedDeletedAndPathsGiven()
    {
        TestEnv.start();
        string data = FileUtils.getSaveFilePath();
        // Both folders end in a slash, so file paths are joined by plain concatenation.
        Assert.Equal(TestEnv.savePath + "/Data/ " + TestEnv.savePath + "/Bundle/", data + " " + FileUtils.getBundleFilePath());
        // A backslashed path names the same file as the slashed one, so the second save overwrites
        // it with two.
        Assert.True(FileUtils.saveFile(data + "a\\b\\c.txt", "one") && FileUtils.saveFile(data + "a/b/c.txt", "two"));
        Assert.Equal("two", File.ReadAllText(data + "a/b/c.txt"));
        // A null string saves an empty file.
        Assert.True(FileUtils.saveFile(data + "a/n.txt", (string)null) && File.ReadAllText(data + "a/n.txt") == "");
        Assert.True(FileUtils.saveFile(data + "x/d.bin", new byte[] { 1, 2 }) && FileUtils.saveFile(data + "x/d.bin", new byte[] { 3 }));
        Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(data + "x/d.bin"));
        // A path below an existing file cannot be created, so saveFile answers false.
        Assert.False(FileUtils.saveFile(data + "x/d.bin/e.txt", "no"));
        FileUtils.delFile(data + "x/d.bin");
        FileUtils.deleteDirectory(data + "a");
        Assert.False(File.Exists(data + "x/d.bin") || Directory.Exists(data + "a"));

        // Only the last extension is dropped: a/b.c.txt gives a/b.c.
        Assert.Equal("c.txt a/b.c", FileUtils.getFileName("a/b/c.txt") + " " + FileUtils.getFilePathWithoutExtention("a/b.c.txt"));
        Assert.InRange(FileUtils.getFreeSpace(TestEnv.savePath), 1, new DriveInfo(TestEnv.savePath).AvailableFreeSpace);
        AppConfig.Language = ELanguage.ZH_TW;
        string app = TestEnv.appPath + "/";
        // With ZH_TW, the extension config takes the tw suffix, while the default one is the en
        // file.
        Assert.Equal(app + "config.ini " + app + "config_extend_tw.ini " + app + "config_extend_en.ini", FileUtils.getConfigPath() + " " + FileUtils.getConfigExtPath() + " " + FileUtils.getDefaultConfigExtPath());
    }

    [Fact]
    public void hashesCipherAndUrlEncoding()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", UtilsGame.MD5Encrypt("abc"));
        // The 16-character form is the middle of the 32-character digest, characters 8 to 23, in
        // upper case.
        Assert.Equal("3CD24FB0D6963F7D", UtilsGame.MD5Encrypt16("abc"));
        string secret = UtilsGame.EncryptDES("hello 中", "12345678xyz");
        Assert.NotEqual("hello 中", secret);
        // Decrypting with only the first 8 characters of the encryption key succeeds, so the key
        // is cut to 8 characters.
        Assert.Equal("hello 中", UtilsGame.DecryptDES(secret, "12345678"));
        // A key shorter than 8 leaves the text unchanged, and DecryptDES returns text that is not
        // Base64 as it is.
        Assert.Equal("hello", UtilsGame.EncryptDES("hello", "short"));
        Assert.Equal("no base64!", UtilsGame.DecryptDES("no base64!", "12345678"));
        // UrlEncode writes every UTF-8 byte, letters included, as % and two lower-case hex digits.
        // UrlEncode2 writes the same hex without %, and UrlDecode reads that form back.
        Assert.Equal("%41%09%e4%b8%ad 4109e4b8ad", UtilsGame.UrlEncode("A\t中") + " " + UtilsGame.UrlEncode2("A\t中"));
        Assert.Equal("A\t中", UtilsGame.UrlDecode(UtilsGame.UrlEncode2("A\t中")));
        // Bracketed indices are removed from each path segment.
        Assert.Equal("root/arm", UtilsGame.GetOrigionStr("root[1]/arm[2]"));
        // When there is no match, the string stays as it was.
        Assert.Equal("a+b-c a-b+c abc", UtilsGame.ReplaceFirst("a-b-c", "-", "+") + " " + UtilsGame.ReplaceFirst("a-b-c", "-", "+", 2) + " " + UtilsGame.ReplaceFirst("abc", "-", "+"));
    }

    [Fact]
    public void zipRoundTripGivesTheSameTree()
    {
        TestEnv.start();
        string source = Path.Combine(TestEnv.savePath, "src"), zip = Path.Combine(TestEnv.savePath, "out.zip"), target = Path.Combine(TestEnv.savePath, "target");
        Directory.CreateDirectory(Path.Combine(source, "sub", "deeper"));
        Directory.CreateDirectory(Path.Combine(source, "empty"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "A");
        File.WriteAllText(Path.Combine(source, "sub", "deeper", "b.txt"), "B");
        // The empty folder must survive the round trip, and exactly the two files must come back.
        UtilsGame.CompressDirectory(source, zip);
        UtilsGame.DecompressToDirectory(target, zip);
        Assert.Equal("A", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Equal("B", File.ReadAllText(Path.Combine(target, "sub", "deeper", "b.txt")));
        Assert.True(Directory.Exists(Path.Combine(target, "empty")));
        Assert.Equal(2, Directory.GetFiles(target, "*", SearchOption.AllDirectories).Length);
    }

    [Fact]
    public void objectTreesParticlesAndMaths()
    {
        TestEnv.start();
        // All three points lie at distance 2 from (1, 0, 1), so the result is the centre of the
        // circle through them, not their average (5/3, 0, 1).
        Vector3 center = UtilsGame.GetCenter(new Vector3(3, 0, 1), new Vector3(1, 2, 1), new Vector3(1, -2, 1));
        Assert.True(Vector3.Distance(new Vector3(1, 0, 1), center) < 0.001f);
        // +x gives 90 and -x gives 270, so results stay between 0 and 360 rather than going
        // negative.
        Assert.Equal(90f, UtilsGame.caclLookAtAngleY(Vector3.zero, new Vector3(2, 0, 0)), 3);
        Assert.Equal(270f, UtilsGame.caclLookAtAngleY(Vector3.zero, new Vector3(-2, 0, 0)), 3);
        // The tolerances lie between the tested values: 0.00005 counts as zero and 0.001 does not;
        // 1.002 is bigger than 1 and 1.0005 is not.
        Assert.True(UtilsGame.floatZero(0.00005f) && !UtilsGame.floatZero(0.001f) && UtilsGame.floatBigger(1.002f, 1f) && !UtilsGame.floatBigger(1.0005f, 1f));
        Assert.True(UtilsGame.floatEqual(1f, 1.00005f) && !UtilsGame.floatEqual(1f, 1.01f));
        List<int> list = new List<int> { 3, 1, 2, 1 };
        // The predicate says when to swap, so a > b yields ascending order.
        UtilsGame.bubblesort(list, (a, b) => a > b);
        Assert.Equal(new[] { 1, 1, 2, 3 }, list);

        GameObject root = new GameObject("root"), child = new GameObject("child"), deep = new GameObject("deep");
        child.transform.parent = root.transform;
        deep.transform.parent = child.transform;
        Assert.True(UtilsGame.GetChild(root.transform, "deep") == deep.transform && UtilsGame.GetChild(root.transform, "none") == null);
        deep.SetActive(false);
        // SetActive turns on the whole tree, deep included though it was off. SetChildActive then
        // turns off child but leaves deep's own flag on.
        UtilsGame.SetChildActive(root.transform, false);
        UtilsGame.SetActive(root.transform);
        Assert.True(child.activeSelf && deep.activeSelf);
        UtilsGame.SetChildActive(root.transform, false);
        Assert.True(!child.activeSelf && deep.activeSelf);
        // The layer reaches the grandchild too.
        UtilsGame.SetObjectLayer(5, root);
        Assert.Equal(5, deep.layer);
        UtilsGame.SetActive(root.transform);

        ParticleSystem particles = UtilsGame.addComponent<ParticleSystem>(deep);
        // addComponent returns the existing component instead of adding a second.
        Assert.Same(particles, UtilsGame.addComponent<ParticleSystem>(deep));
        ParticleEmitter emitter = deep.AddComponent<ParticleEmitter>();
        ParticleAnimator animator = child.AddComponent<ParticleAnimator>();
        animator.force = new Vector3(1, 0, 0);
        TrailRenderer trail = root.AddComponent<TrailRenderer>();
        // One call reaches components on root, child and deep: the particle system, emitter,
        // animator force and trail width all change, with force x going from 1 to 2.
        UtilsGame.setParticelScale(root, 2f);
        Assert.Equal("10 2 0.2 2 2", particles.startSpeed + " " + particles.startSize + " " + emitter.maxSize + " " + animator.force.x + " " + trail.endWidth);
        // localhost resolves to the IPv4 loopback address.
        Assert.Equal("127.0.0.1", UtilsGame.GetIPAddress("localhost").ToString());
    }
}
