using UnityEngine;

/// <summary>
/// The loading screen's objects, as the scene would hold them: blank, with the NGUI components
/// that GameLauncher.InitCompotents and VersionUpdateWnd._Start look up.
/// </summary>
public static class LoadingScreen
{
    public static GameObject create()
    {
        GameObject root = new GameObject("DefalutLoad");
        add<UITexture>(root, "logotexture");
        add<UITexture>(root, "BgSp");
        add<UITexture>(root, "BgSp2");
        add<UITexture>(root, "BgSp3");
        GameObject parBg = add<Transform>(add<Transform>(root, "par"), "parBg");
        add<UILabel>(parBg, "LoadingTextLable");
        add<UILabel>(parBg, "CNTips").SetActive(false);
        add<UIProgressBar>(parBg, "parSp");
        add<UILabel>(parBg, "parTf");
        GameObject alert = add<Transform>(root, "Alert");
        add<UILabel>(add<UIButton>(alert, "okBtn"), "Label");
        add<UILabel>(add<UIButton>(alert, "cancelBtn"), "Label");
        alert.transform.Find("okBtn").localPosition = new Vector3(-100f, 0f, 0f);
        add<UILabel>(alert, "Label");
        add<UILabel>(root, "version");
        add<UISprite>(root, "BlackSp");
        add<UITexture>(root, "Texture");
        add<AudioSource>(add<AudioListener>(root, "Audio"), "SceneSoundSource");
        return root;
    }

    /// <summary>Builds the screen and adds GameLauncher to an object of its own, as the scene does.</summary>
    public static GameObject launch()
    {
        create();
        GameObject launcher = new GameObject("GameLauncher");
        launcher.AddComponent<GameLauncher>();
        return launcher;
    }

    private static GameObject add<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        if (typeof(T) != typeof(Transform))
        {
            go.AddComponent<T>();
        }
        return go;
    }
}
