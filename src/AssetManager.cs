using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the assets that the updater keeps in the save folder, one asset bundle per path. It counts
/// the users of each path and unloads the bundle when the last one releases it. A load finishes on a
/// later frame; a missing file calls nothing back.
/// </summary>
public class AssetManager : MonoBehaviour
{
    private class BundleEntry
    {
        public AssetBundle bundle;
        public int users;
    }

    private Dictionary<string, BundleEntry> m_bundles = new Dictionary<string, BundleEntry>();

    public void getResource(string path, Action<UnityEngine.Object> onLoaded, object arg3, bool arg4)
    {
        StartCoroutine(load(path, onLoaded));
    }

    private IEnumerator load(string path, Action<UnityEngine.Object> onLoaded)
    {
        yield return null;
        BundleEntry entry;
        if (!m_bundles.TryGetValue(path, out entry))
        {
            AssetBundle bundle = AssetBundle.LoadFromFile(FileUtils.getSaveFilePath() + path);
            if (bundle == null)
            {
                LoggerHelper.Error("AssetManager: no asset at " + path);
                yield break;
            }
            entry = new BundleEntry();
            entry.bundle = bundle;
            m_bundles[path] = entry;
        }
        entry.users++;
        onLoaded(entry.bundle.mainAsset);
    }

    public void release(string path)
    {
        BundleEntry entry;
        if (m_bundles.TryGetValue(path, out entry) && --entry.users == 0)
        {
            m_bundles.Remove(path);
            entry.bundle.Unload(true);
        }
    }
}
