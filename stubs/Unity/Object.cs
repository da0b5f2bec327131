// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform). Unity hosts this code and is not rebuilt: this keeps
// objects, their components and children, and sends Unity's messages through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        private string m_name = string.Empty;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a;
            bool bLive = b;
            if (!aLive || !bLive)
            {
                return aLive == bLive;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj)
            {
                EngineHost.destroyLater(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineHost.destroyNow(obj);
        }

        /// <summary>
        /// Does nothing in this stub. In Unity it keeps the root object from being destroyed when a
        /// new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject;
            if (go != null)
            {
                return go.cloneTree(null);
            }
            Component component = original as Component;
            if (component != null)
            {
                GameObject copy = component.gameObject.cloneTree(null);
                return copy.GetComponent(component.GetType());
            }
            // Any other object, such as a Material, comes back as the same instance here. Unity's
            // Instantiate returns a new copy.
            return original;
        }

        public override string ToString()
        {
            // Gives the bare name. Unity's ToString adds the type in parentheses, as in "Player
            // (UnityEngine.GameObject)".
            return name;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        private readonly Transform m_transform;

        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineHost.s_objects.Add(this);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf || m_destroyed)
                {
                    return false;
                }
                Transform parent = m_transform.m_parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            EngineHost.changeHierarchy(this, delegate { m_activeSelf = value; });
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineHost.s_objects.ToArray())
            {
                // Compares the whole argument with each name, so "Parent/Child" matches only an
                // object named exactly that. Unity treats a name containing '/' as a path through
                // the hierarchy.
                if (go.activeInHierarchy && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            attach(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal void attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                EngineHost.s_behaviours.Add(behaviour);
            }
            if (activeInHierarchy)
            {
                EngineHost.wake(component);
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T && component)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_components)
            {
                if (type.IsInstanceOfType(component) && component)
                {
                    return component;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component component in m_components)
            {
                if (component.GetType().Name == type && component)
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            collect(list, true, includeInactive);
            return list.ToArray();
        }

        private void collect<T>(List<T> list, bool children, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component component in m_components)
            {
                if (component is T && component)
                {
                    list.Add((T)(object)component);
                }
            }
            if (children)
            {
                foreach (Transform child in m_transform.m_children)
                {
                    child.gameObject.collect(list, true, includeInactive);
                }
            }
        }

        public void SendMessage(string methodName, object value = null)
        {
            // Stays silent when no component has the method. In that case Unity's default
            // SendMessageOptions.RequireReceiver logs an error.
            foreach (Component component in m_components.ToArray())
            {
                EngineHost.send(component, methodName, value);
            }
        }

        internal GameObject cloneTree(Transform parent)
        {
            GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name);
            copy.layer = layer;
            copy.m_activeSelf = m_activeSelf;
            copy.m_transform.m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(copy.m_transform);
            }
            copy.m_transform.localPosition = m_transform.localPosition;
            copy.m_transform.localEulerAngles = m_transform.localEulerAngles;
            copy.m_transform.localScale = m_transform.localScale;
            foreach (Component component in m_components)
            {
                if (!(component is Transform) && component)
                {
                    Component clone = component.cloneComponent();
                    clone.m_gameObject = copy;
                    copy.m_components.Add(clone);
                    if (clone is MonoBehaviour)
                    {
                        EngineHost.s_behaviours.Add((MonoBehaviour)clone);
                    }
                }
            }
            foreach (Transform child in m_transform.m_children.ToArray())
            {
                child.gameObject.cloneTree(copy.m_transform);
            }
            if (parent == null && copy.activeInHierarchy)
            {
                EngineHost.wakeTree(copy);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.transform; }
        }

        public override string name
        {
            get { return m_gameObject.name; }
            set { m_gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal virtual Component cloneComponent()
        {
            // Copies every field as it stands, including private and non-serialized ones, and
            // references into the copied hierarchy still point at the originals. Unity copies only
            // serialized fields and remaps references within the hierarchy to the new copies.
            Component clone = (Component)MemberwiseClone();
            Behaviour behaviour = clone as Behaviour;
            if (behaviour != null)
            {
                behaviour.m_awake = false;
                behaviour.m_enabledCalled = false;
            }
            MonoBehaviour mono = clone as MonoBehaviour;
            if (mono != null)
            {
                mono.m_started = false;
            }
            return clone;
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;
        internal bool m_awake;
        internal bool m_enabledCalled;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                if (m_awake && gameObject.activeInHierarchy)
                {
                    EngineHost.setEnabledState(this, value);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_enabled && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineHost.startCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            IEnumerator routine = (IEnumerator)EngineHost.send(this, methodName, null, true);
            return EngineHost.startCoroutine(this, routine);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Vector3 localEulerAngles = Vector3.zero;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value); }
        }

        public void SetParent(Transform newParent)
        {
            if (newParent == m_parent)
            {
                return;
            }
            // Keeps localPosition, localEulerAngles and localScale unchanged. Unity's SetParent(p)
            // and the parent setter keep the world position instead and recompute the local
            // values.
            EngineHost.changeHierarchy(gameObject, delegate
            {
                if (m_parent != null)
                {
                    m_parent.m_children.Remove(this);
                }
                m_parent = newParent;
                if (newParent != null)
                {
                    newParent.m_children.Add(this);
                }
            });
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Transform FindChild(string path)
        {
            return Find(path);
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }
    }
}
