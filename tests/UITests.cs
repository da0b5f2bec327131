/*
 * Checks that UI effects and models load their assets through SceneModel.sceneAssetMgr and show,
 * hide or drop their loaded child as their window does. They must also give back their use of the
 * asset, so that it unloads once the test's own hold is released. Each test starts fresh through
 * start, which writes placeholder asset files into the save folder, and frames advances 0.1 s
 * engine frames so loads can complete. The remaining tests cover a custom model's scaling and
 * sorting, the Arabic mirroring of a word sprite, and ActionActor's callback.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The UI parts' jobs 34-37: UIEffect through UIEffectManager, UIModel through the asset manager,
/// ZYWordSprite and ActionActor.
/// </summary>
public class UITests
{
    static void frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineHost.frame(0.1f);
        }
    }

    /// <summary>A fresh start, the effect manager set as GameStart sets it, the assets in the save folder.</summary>
    static void start(params string[] assets)
    {
        TestEnv.start();
        // Set here because no GameStart runs in these tests.
        UIEffect.uiEffectMgr = UIEffectManager.Instance;
        Directory.CreateDirectory(Path.Combine(TestEnv.savePath, "Data"));
        foreach (string asset in assets)
        {
            // Each asset name becomes a file directly under Data, e.g. fx.ab at save/Data/fx.ab.
            File.WriteAllText(Path.Combine(TestEnv.savePath, "Data", asset), "bundle");
        }
    }

    /// <summary>Takes the asset as one more user; it reads null once the asset is unloaded.</summary>
    static Object hold(string path)
    {
        Object asset = null;
        // Two frames let the load finish. The asset then counts this caller as a user until
        // release is called with the same path, and Unity's == reads it as null once it is
        // unloaded.
        SceneModel.sceneAssetMgr.getResource(path, obj => asset = obj, null, false);
        frames(2);
        Assert.True(asset != null);
        return asset;
    }

    static UIEffect addEffect(GameObject wnd, string fxName, bool awakePlay)
    {
        UIEffect effect = wnd.AddComponent<UIEffect>();
        effect.FxName = fxName;
        effect.AwakePlay = awakePlay;
        // This yOffset of 5 shows up as the loaded effect's local position (0, 5, 0).
        effect.yOffset = 5;
        return effect;
    }

    [Fact]
    public void uiEffectIsCreatedOnceHiddenShownAndRemovedOnDestroy()
    {
        start("fx.ab");
        GameObject wnd = new GameObject("wnd");
        UIEffect effect = addEffect(wnd, "fx.ab", true);
        frames(3);
        Assert.Equal(1, wnd.transform.childCount);
        GameObject fx = wnd.transform.GetChild(0).gameObject;
        Assert.Equal(new Vector3(0, 5, 0), fx.transform.localPosition);
        Assert.True(fx.activeSelf);
        wnd.SetActive(false);
        Assert.False(fx.activeSelf);
        wnd.SetActive(true);
        Assert.True(fx.activeSelf);
        effect.playEnd();
        Assert.False(fx.activeSelf);
        // Playing again after playEnd shows the same child; the child count stays 1, so no second
        // copy is made.
        effect.play();
        frames(3);
        Assert.Equal(1, wnd.transform.childCount);
        Assert.True(fx.activeSelf);

        // With the test's own hold in place, the asset can read null after the release below only
        // if the destroyed effect has already given back its use.
        Object asset = hold("fx.ab");
        Object.Destroy(effect);
        frames(2);
        Assert.Equal(0, wnd.transform.childCount);
        SceneModel.sceneAssetMgr.release("fx.ab");
        Assert.True(asset == null);
    }

    [Fact]
    public void uiEffectWithoutAwakePlayIsHiddenUntilPlayAndRemovedOnDisable()
    {
        start("fx.ab");
        GameObject wnd = new GameObject("wnd");
        UIEffect effect = addEffect(wnd, "fx.ab", false);
        frames(3);
        GameObject fx = wnd.transform.GetChild(0).gameObject;
        Assert.False(fx.activeSelf);
        effect.play();
        Assert.True(fx.activeSelf);
        // Disabling the window removes the loaded child within two frames; after the window is
        // enabled again, play loads a fresh one.
        wnd.SetActive(false);
        frames(2);
        Assert.Equal(0, wnd.transform.childCount);
        wnd.SetActive(true);
        effect.play();
        frames(3);
        Assert.Equal(1, wnd.transform.childCount);
        Assert.True(wnd.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void loadsEndingAfterTheirUserIsGoneAreReleasedAndMissingAssetsGiveNothing()
    {
        start("fx.ab", "model.ab");
        Object fxAsset = hold("fx.ab");
        Object modelAsset = hold("model.ab");
        GameObject wnd = new GameObject("wnd");
        UIEffect effect = addEffect(wnd, "fx.ab", true);
        // One frame is fewer than the two that hold waits, so the effect is destroyed while its
        // load is still pending. The UIModel is likewise created, enabled and destroyed before its
        // load can end.
        frames(1);
        Object.DestroyImmediate(effect);
        GameObject ui = new GameObject("ui");
        ui.SetActive(false);
        ui.AddComponent<UIModel>().PrefabPath = "model.ab";
        ui.SetActive(true);
        Object.DestroyImmediate(ui);
        // none.ab has no file in Data, so this effect must leave the window without a child.
        addEffect(wnd, "none.ab", true);
        frames(3);
        Assert.Equal(0, wnd.transform.childCount);
        // Both assets read null after the test's own release, so the loads that ended after their
        // users were gone kept no use of them.
        SceneModel.sceneAssetMgr.release("fx.ab");
        SceneModel.sceneAssetMgr.release("model.ab");
        Assert.True(fxAsset == null);
        Assert.True(modelAsset == null);
    }

    [Fact]
    public void uiModelIsLoadedPlacedHiddenUntilPlayAndReleasedOnDestroy()
    {
        start("model.ab");
        GameObject ui = new GameObject("ui");
        ui.SetActive(false);
        UIModel model = ui.AddComponent<UIModel>();
        model.PrefabPath = "model.ab";
        // The settings are made while the object is inactive and AwakePlay is off, so the loaded
        // child is placed but stays hidden until play.
        model.AwakePlay = false;
        model.Euler = new Vector3(0, 90, 0);
        ui.SetActive(true);
        frames(2);
        Transform loaded = ui.transform.GetChild(0);
        Assert.Equal(new Vector3(0, 90, 0), loaded.localEulerAngles);
        Assert.NotNull(loaded.GetComponent<UISortBehaviour>());
        Assert.False(loaded.gameObject.activeSelf);
        model.play();
        Assert.True(loaded.gameObject.activeSelf);

        Object asset = hold("model.ab");
        // The held use keeps the asset alive past the model's destruction; only the final release
        // unloads it.
        Object.DestroyImmediate(ui);
        Assert.True(asset != null);
        SceneModel.sceneAssetMgr.release("model.ab");
        Assert.True(asset == null);
    }

    [Fact]
    public void uiCustomModelIsScaledSortedAfterTopWidgetAndShownByIsStart()
    {
        start();
        UIWidget top = new GameObject("top").AddComponent<UIWidget>();
        top.renderQueue = 3100;
        foreach (bool isStart in new[] { false, true })
        {
            UIModel model = new GameObject("ui").AddComponent<UIModel>();
            model.AwakePlay = false;
            // Expected values: scale 3 × 2 = 6, start speed doubled, and render queue 3100 from
            // the top widget plus RQAdd 3 = 3103.
            model.Scale = 2;
            model.RQAdd = 3;
            model.topWidget = top;
            GameObject custom = new GameObject("custom");
            custom.transform.localScale = new Vector3(3, 3, 3);
            ParticleSystem particles = custom.AddComponent<ParticleSystem>();
            float speed = particles.startSpeed;
            Renderer mesh = new GameObject("mesh").AddComponent<Renderer>();
            mesh.transform.parent = custom.transform;
            model.setCustomModel(custom, isStart);
            Assert.Same(model.transform, custom.transform.parent);
            Assert.Equal(new Vector3(6, 6, 6), custom.transform.localScale);
            Assert.Equal(speed * 2, particles.startSpeed);
            Assert.Equal(3103, mesh.material.renderQueue);
            Assert.Equal(isStart, custom.activeSelf);
        }
    }

    [Fact]
    public void zyWordSpriteIsMirroredInArabicOnly()
    {
        // Arabic flips the sign of the x scale, so 2 becomes -2; English leaves it at 2.
        foreach (ELanguage language in new[] { ELanguage.AR, ELanguage.EN })
        {
            start();
            AppConfig.Language = language;
            GameObject word = new GameObject("word");
            word.transform.localScale = new Vector3(2, 1, 1);
            word.AddComponent<UISprite>();
            word.AddComponent<ZYWordSprite>();
            Assert.Equal(language == ELanguage.AR ? -2 : 2, word.transform.localScale.x);
        }
    }

    [Fact]
    public void actionActorForwardsOnStateMove()
    {
        ActionActor actor = new ActionActor();
        Animator animator = new GameObject("actor").AddComponent<Animator>();
        // With no p_onStateMove set, the call must pass without error. Once the callback is set,
        // the state's normalizedTime of 0.5 reaches it.
        actor.OnStateMove(animator, new AnimatorStateInfo(), 0);
        float forwarded = -1;
        actor.p_onStateMove = info => forwarded = info.normalizedTime;
        AnimatorStateInfo state = new AnimatorStateInfo();
        state.normalizedTime = 0.5f;
        actor.OnStateMove(animator, state, 0);
        Assert.Equal(0.5f, forwarded);
    }
}
