// Stand-in for Unity's AssetBundle, the packed art that the updater keeps in the save folder. The
// art can't be had here: a bundle file that is there gives a blank GameObject as its asset (missing
// art is a blank placeholder), a missing file gives no bundle.
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private GameObject m_mainAsset;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileNameWithoutExtension(path);
            bundle.m_mainAsset = new GameObject(bundle.name);
            // An asset, not an object of the scene.
            EngineHost.s_objects.Remove(bundle.m_mainAsset);
            return bundle;
        }

        public Object mainAsset
        {
            get { return m_mainAsset; }
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                DestroyImmediate(m_mainAsset);
            }
            m_destroyed = true;
        }
    }
}
