// Stand-in for the Unity engine's player loop, which is not rebuilt: it keeps the live objects,
// sends Awake, OnEnable, Start, Update, OnDisable and OnDestroy as Unity does, runs coroutines
// and destroys objects at the end of a frame. The host's part (the example, the tests) calls
// frame() once a frame; reset(), pressKey() and the kept calls are for that part alone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static List<GameObject> s_objects = new List<GameObject>();
        internal static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> s_coroutines = new List<Coroutine>();
        private static List<KeyValuePair<float, Object>> s_destroyQueue = new List<KeyValuePair<float, Object>>();
        private static List<Action> s_messages = new List<Action>();
        private static Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

        public static void frame(float seconds)
        {
            Time.advance(seconds);
            Input.beginFrame();

            List<Action> messages = new List<Action>(s_messages);
            s_messages.Clear();
            foreach (Action message in messages)
            {
                message();
            }

            MonoBehaviour[] behaviours = s_behaviours.ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.m_started && behaviour && behaviour.isActiveAndEnabled)
                {
                    behaviour.m_started = true;
                    send(behaviour, "Start", null);
                }
            }
            // Only Start and Update are sent each frame. Unity also sends FixedUpdate, LateUpdate
            // and other per-frame messages, and no behaviour receives those here.
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.m_started && behaviour && behaviour.isActiveAndEnabled)
                {
                    send(behaviour, "Update", null);
                }
            }

            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                // Also drops the coroutine when only the behaviour is disabled (enabled = false).
                // Unity keeps running a disabled behaviour's coroutines and stops them only when
                // its GameObject is deactivated or the behaviour is destroyed.
                if (!coroutine.m_owner || !coroutine.m_owner.isActiveAndEnabled)
                {
                    s_coroutines.Remove(coroutine);
                }
                else if (coroutine.ready())
                {
                    coroutine.step();
                }
            }

            foreach (KeyValuePair<float, Object> item in s_destroyQueue.ToArray())
            {
                if (item.Key <= Time.time)
                {
                    s_destroyQueue.Remove(item);
                    destroyNow(item.Value);
                }
            }
            Input.endFrame();
        }

        public static void reset()
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go && go.transform.parent == null)
                {
                    destroyNow(go);
                }
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_messages.Clear();
            Time.reset();
            Input.endFrame();
            Input.pressKey(KeyCode.None);
            Application.quitAsked = false;
            Application.openedUrls.Clear();
            AndroidJavaObject.calls.Clear();
            PlayerPrefs.forget();
        }

        public static void pressKey(KeyCode key)
        {
            Input.pressKey(key);
        }

        /// <summary>Runs on the next frame, as a message from the Java side arrives.</summary>
        internal static void post(Action message)
        {
            s_messages.Add(message);
        }

        internal static object send(Component component, string methodName, object value, bool throwErrors = false)
        {
            MethodInfo method = findMethod(component.GetType(), methodName, value != null);
            if (method == null)
            {
                return null;
            }
            object[] args = method.GetParameters().Length == 0 ? null : new object[] { value };
            try
            {
                return method.Invoke(component, args);
            }
            catch (TargetInvocationException ex)
            {
                if (throwErrors)
                {
                    throw;
                }
                Debug.LogException(ex.InnerException);
                return null;
            }
        }

        private static MethodInfo findMethod(Type type, string methodName, bool withArg)
        {
            string key = type.FullName + ":" + methodName + ":" + withArg;
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int count = method.GetParameters().Length;
                    if (method.Name == methodName && (count == 0 || (withArg && count == 1)))
                    {
                        found = method;
                        if (count == (withArg ? 1 : 0))
                        {
                            break;
                        }
                    }
                }
            }
            s_methods[key] = found;
            return found;
        }

        internal static void wake(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            if (behaviour == null)
            {
                return;
            }
            if (!behaviour.m_awake)
            {
                behaviour.m_awake = true;
                send(behaviour, "Awake", null);
            }
            if (behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
            {
                setEnabledState(behaviour, true);
            }
        }

        internal static void wakeTree(GameObject go)
        {
            foreach (Component component in go.m_components.ToArray())
            {
                wake(component);
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    wakeTree(child.gameObject);
                }
            }
        }

        internal static void setEnabledState(Behaviour behaviour, bool enabled)
        {
            if (behaviour.m_enabledCalled != enabled)
            {
                behaviour.m_enabledCalled = enabled;
                send(behaviour, enabled ? "OnEnable" : "OnDisable", null);
            }
        }

        /// <summary>Makes a change to the tree, then sends OnEnable/OnDisable (and a first Awake)
        /// to what it turned on or off.</summary>
        internal static void changeHierarchy(GameObject root, Action change)
        {
            List<GameObject> tree = new List<GameObject>();
            collectTree(root, tree);
            List<bool> before = tree.ConvertAll(go => go.activeInHierarchy);
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                bool after = tree[i].activeInHierarchy;
                if (after == before[i])
                {
                    continue;
                }
                foreach (Component component in tree[i].m_components.ToArray())
                {
                    Behaviour behaviour = component as Behaviour;
                    if (after)
                    {
                        wake(component);
                    }
                    else if (behaviour != null && behaviour.m_awake)
                    {
                        setEnabledState(behaviour, false);
                    }
                }
            }
        }

        private static void collectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.m_children)
            {
                collectTree(child.gameObject, tree);
            }
        }

        internal static void destroyLater(Object obj, float delay)
        {
            s_destroyQueue.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
        }

        internal static void destroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.m_children.ToArray())
                {
                    destroyNow(child.gameObject);
                }
                foreach (Component component in go.m_components.ToArray())
                {
                    if (!(component is Transform))
                    {
                        destroyNow(component);
                    }
                }
                Transform parent = go.transform.m_parent;
                if (parent != null)
                {
                    parent.m_children.Remove(go.transform);
                }
                go.transform.m_destroyed = true;
                go.m_destroyed = true;
                s_objects.Remove(go);
                return;
            }
            Component comp = obj as Component;
            // Destroying a Transform on its own marks it destroyed here, so it then tests false.
            // Unity refuses to destroy a Transform, logs an error and leaves it alive.
            if (comp == null || comp is Transform)
            {
                obj.m_destroyed = true;
                return;
            }
            Behaviour behaviour = comp as Behaviour;
            if (behaviour != null && behaviour.m_awake)
            {
                setEnabledState(behaviour, false);
                send(behaviour, "OnDestroy", null);
            }
            comp.m_destroyed = true;
            comp.gameObject.m_components.Remove(comp);
            if (comp is MonoBehaviour)
            {
                s_behaviours.Remove((MonoBehaviour)comp);
                s_coroutines.RemoveAll(c => c.m_owner == comp);
            }
        }

        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // Starts and takes the first step even when the owner's GameObject is inactive. Unity
            // does not start a coroutine on an inactive GameObject and logs an error instead.
            Coroutine coroutine = new Coroutine(owner, routine);
            s_coroutines.Add(coroutine);
            coroutine.step();
            return coroutine;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        private IEnumerator m_routine;
        private object m_current;
        private float m_resumeAt;
        private int m_stepFrame;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }

        internal bool ready()
        {
            if (Time.frameCount <= m_stepFrame)
            {
                return false;
            }
            WWW www = m_current as WWW;
            if (www != null)
            {
                return www.isDone;
            }
            Coroutine inner = m_current as Coroutine;
            if (inner != null)
            {
                return inner.m_done;
            }
            return Time.time >= m_resumeAt;
        }

        internal void step()
        {
            bool more;
            try
            {
                more = m_routine.MoveNext();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                more = false;
            }
            if (!more)
            {
                m_done = true;
                EngineHost.s_coroutines.Remove(this);
                return;
            }
            m_current = m_routine.Current;
            m_stepFrame = Time.frameCount;
            WaitForSeconds wait = m_current as WaitForSeconds;
            m_resumeAt = wait != null ? Time.time + wait.m_seconds : Time.time;
            IEnumerator nested = m_current as IEnumerator;
            if (nested != null)
            {
                m_current = EngineHost.startCoroutine(m_owner, nested);
            }
        }
    }
}
