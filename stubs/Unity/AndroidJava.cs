// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass) and so for the app's
// Java side on a device, which can't be had here. Every call is kept in `calls` for the host's
// part to read. What it is asked for comes from this machine: the activity, its package name
// (a setting), a new random id for getUUID, the free blocks of a path's drive for
// android.os.StatFs, and the ISO 639-2 code of the current culture for java/util/Locale. A
// value it has no answer for throws, as a missing Java method does. The SDK init request is
// answered as the Java side does, with UnitySendMessage(bridge, "sdk_init", "1") a frame later.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        private const int BlockSize = 4096;
        private const string BridgeObjectName = "NativeAndUnityBridge";

        public static List<string> calls = new List<string>();
        public static string packageName = "com.example.game";

        private readonly string m_className;
        private readonly object[] m_args;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_className = className;
            m_args = args;
        }

        public void Call(string methodName, params object[] args)
        {
            keep(methodName, args);
            if (methodName == "initSdk")
            {
                EngineHost.post(delegate
                {
                    GameObject bridge = GameObject.Find(BridgeObjectName);
                    if (bridge != null)
                    {
                        bridge.SendMessage("sdk_init", "1");
                    }
                });
            }
        }

        public T Call<T>(string methodName, params object[] args)
        {
            keep(methodName, args);
            return answer<T>(methodName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            keep(methodName, args);
            return answer<T>(methodName);
        }

        public T GetStatic<T>(string fieldName)
        {
            return answer<T>(fieldName);
        }

        private void keep(string methodName, object[] args)
        {
            calls.Add(methodName + "(" + string.Join(",", args ?? new object[0]) + ")");
        }

        private T answer<T>(string name)
        {
            object value = null;
            if (m_className == "com.unity3d.player.UnityPlayer" && name == "currentActivity")
            {
                value = new AndroidJavaObject("android.app.Activity");
            }
            else if (m_className == "android.app.Activity" && name == "getPackageName")
            {
                value = packageName;
            }
            else if (m_className == "android.app.Activity" && name == "getUUID")
            {
                value = Guid.NewGuid().ToString();
            }
            else if (m_className == "android.os.StatFs" && name == "getBlockSize")
            {
                value = BlockSize;
            }
            else if (m_className == "android.os.StatFs" && name == "getAvailableBlocks")
            {
                long blocks = new DriveInfo(Path.GetFullPath((string)m_args[0])).AvailableFreeSpace / BlockSize;
                value = (int)Math.Min(blocks, int.MaxValue);
            }
            else if (m_className == "java/util/Locale" && name == "getDefault")
            {
                value = new AndroidJavaObject("java.util.Locale", CultureInfo.CurrentCulture);
            }
            else if (m_className == "java.util.Locale" && name == "getISO3Language")
            {
                value = ((CultureInfo)m_args[0]).ThreeLetterISOLanguageName;
            }
            if (!(value is T))
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + m_className + "." + name);
            }
            return (T)value;
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
