using UnityEngine;

/// <summary>
/// Holds the asset manager. It runs its loads as coroutines, so it lives on an object of its own
/// that is kept between scenes.
/// </summary>
public class SceneModel
{
    private static AssetManager m_sceneAssetMgr;

    public static AssetManager sceneAssetMgr
    {
        get
        {
            if (m_sceneAssetMgr == null)
            {
                GameObject go = new GameObject("AssetManager");
                Object.DontDestroyOnLoad(go);
                m_sceneAssetMgr = go.AddComponent<AssetManager>();
            }
            return m_sceneAssetMgr;
        }
    }
}
