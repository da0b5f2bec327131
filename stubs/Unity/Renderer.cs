// Stand-in for Unity's Renderer and Material, the engine's drawing: only a renderer's material and
// its render queue. As in Unity, material gives the renderer its own copy of the shared material.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_ownMaterial;

        public Material sharedMaterial = new Material();

        public Material material
        {
            get
            {
                if (!m_ownMaterial)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    m_ownMaterial = true;
                }
                return sharedMaterial;
            }
        }

        internal override Component cloneComponent()
        {
            Renderer clone = (Renderer)base.cloneComponent();
            clone.m_ownMaterial = false;
            return clone;
        }
    }

    public class Material : Object
    {
        public int renderQueue = 2000;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
        }
    }
}
