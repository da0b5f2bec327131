using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The program's effect manager: loads each effect through SceneModel.sceneAssetMgr and puts a copy
/// under its parent. The load finishes later, so hide and show are kept on the entry and applied to
/// the copy once it is there.
/// </summary>
public class UIEffectManager : IUIEffectManager
{
    private class FxEntry
    {
        public string path;
        public GameObject fx;
        public bool loaded;
        public bool hidden;
    }

    private static UIEffectManager m_instance;
    private Dictionary<int, FxEntry> m_fxs = new Dictionary<int, FxEntry>();
    private int m_lastKey = 0;

    public static UIEffectManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new UIEffectManager();
            }
            return m_instance;
        }
    }

    public int addUIParticleFX(string wndName, string tagName, string fxName, GameObject parent, int arg5, float xOffset, float yOffset, float zOffset, bool arg9, object arg10, UIWidget topWidget, int rqAdd, float scale, bool arg14, bool arg15)
    {
        int key = ++m_lastKey;
        FxEntry entry = new FxEntry();
        entry.path = fxName;
        m_fxs[key] = entry;
        SceneModel.sceneAssetMgr.getResource(fxName, (Object obj) =>
        {
            // Removed before the load finished.
            if (!m_fxs.ContainsKey(key))
            {
                SceneModel.sceneAssetMgr.release(fxName);
                return;
            }
            // Scaled and restricted while the copy is still active, so that its particles are found.
            GameObject fx = Object.Instantiate(obj as GameObject) as GameObject;
            if (scale != 1)
            {
                UtilsGame.setParticelScale(fx, scale);
            }
            GamePerformance.Instance.restrictParticles(fx);
            fx.transform.parent = parent.transform;
            fx.transform.localPosition = new Vector3(xOffset, yOffset, zOffset);
            UISortBehaviour sortBehaviour = fx.GetComponent<UISortBehaviour>();
            if (sortBehaviour == null)
            {
                sortBehaviour = fx.AddComponent<UISortBehaviour>();
            }
            sortBehaviour.init(topWidget, rqAdd);
            fx.SetActive(!entry.hidden);
            entry.fx = fx;
            entry.loaded = true;
        }, null, false);
        return key;
    }

    public void hideByKey(int key)
    {
        setHidden(key, true);
    }

    public void showByKey(int key)
    {
        setHidden(key, false);
    }

    private void setHidden(int key, bool hidden)
    {
        FxEntry entry;
        if (m_fxs.TryGetValue(key, out entry))
        {
            entry.hidden = hidden;
            if (entry.fx != null)
            {
                entry.fx.SetActive(!hidden);
            }
        }
    }

    public void removeFXByKey(int key)
    {
        FxEntry entry;
        if (m_fxs.TryGetValue(key, out entry))
        {
            m_fxs.Remove(key);
            // Until the load finishes there is no copy; the load itself then releases the asset. The copy
            // may already be gone with its parent, and the asset is released all the same.
            if (entry.loaded)
            {
                Object.Destroy(entry.fx);
                SceneModel.sceneAssetMgr.release(entry.path);
            }
        }
    }
}
