// Stand-in for the Unity engine's static services and value types (Time, Application, Screen,
// SystemInfo, QualitySettings, Shader, Input, Debug, Mathf, Random, Vector3, Resolution) and the
// enums the project names. What a device would report is set by the host's part (the example,
// the tests); Quit and OpenURL keep what was asked for that part to read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
        LinuxPlayer,
        LinuxEditor
    }

    public enum SystemLanguage
    {
        Arabic,
        Chinese,
        Dutch,
        English,
        French,
        German,
        Hebrew,
        Indonesian,
        Italian,
        Japanese,
        Korean,
        Polish,
        Portuguese,
        Russian,
        Spanish,
        Thai,
        Turkish,
        Vietnamese,
        ChineseSimplified,
        ChineseTraditional,
        Unknown
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum KeyCode
    {
        None,
        Escape
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float realtimeSinceStartup;
        public static int frameCount;

        internal static void advance(float seconds)
        {
            deltaTime = seconds;
            time += seconds;
            // realtimeSinceStartup moves only through advance, by the same step as time, while
            // Unity's follows the real clock whatever the frame steps are.
            realtimeSinceStartup += seconds;
            frameCount++;
        }

        internal static void reset()
        {
            time = 0f;
            deltaTime = 0f;
            realtimeSinceStartup = 0f;
            frameCount = 0;
        }
    }

    public static class Application
    {
        public static string streamingAssetsPath = string.Empty;
        public static string persistentDataPath = string.Empty;
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool runInBackground;
        public static int targetFrameRate;

        /// <summary>Kept for the host's part: Quit was asked, and each URL asked to be opened.</summary>
        public static bool quitAsked;
        public static List<string> openedUrls = new List<string>();

        public static void Quit()
        {
            quitAsked = true;
        }

        public static void OpenURL(string url)
        {
            openedUrls.Add(url);
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width = 1136;
        public static int height = 640;
        public static float dpi = 320f;
        public static int sleepTimeout;
        public static Resolution currentResolution = new Resolution { width = 1136, height = 640 };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // fullscreen is ignored and the size changes at once, while Unity switches the
            // resolution only once the current frame has ended.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Megabytes of the memory the .NET garbage collector may use, which a container or heap
        /// limit can make smaller than the device RAM that Unity reports.
        /// </summary>
        public static int systemMemorySize = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        /// <summary>A hash of this machine's id, as a device gives one id for itself.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                StringBuilder sb = new StringBuilder();
                foreach (byte b in SHA1.HashData(Encoding.UTF8.GetBytes(id)))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }

    public static class QualitySettings
    {
        private static int s_level;

        public static void SetQualityLevel(int index)
        {
            s_level = index;
        }

        public static int GetQualityLevel()
        {
            return s_level;
        }
    }

    public sealed class Shader
    {
        public static int globalMaximumLOD = int.MaxValue;
    }

    public static class Input
    {
        private static KeyCode s_pressed = KeyCode.None;
        private static KeyCode s_down = KeyCode.None;

        public static bool GetKeyDown(KeyCode key)
        {
            return key != KeyCode.None && s_down == key;
        }

        internal static void pressKey(KeyCode key)
        {
            s_pressed = key;
        }

        internal static void beginFrame()
        {
            s_down = s_pressed;
            s_pressed = KeyCode.None;
        }

        internal static void endFrame()
        {
            s_down = KeyCode.None;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }
    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static int Range(int min, int max)
        {
            return max <= min ? min : s_random.Next(min, max);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
        public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1E-05f ? this / m : zero;
            }
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        /// <summary>The angle in degrees between two directions, 0 to 180.</summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            float d = (float)Math.Sqrt(from.magnitude * from.magnitude * to.magnitude * to.magnitude);
            if (d < 1E-15f)
            {
                return 0f;
            }
            float cos = Mathf.Clamp(Dot(from, to) / d, -1f, 1f);
            return (float)(Math.Acos(cos) * 180.0 / Math.PI);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 operator /(Vector3 a, float d)
        {
            return new Vector3(a.x / d, a.y / d, a.z / d);
        }

        public override string ToString()
        {
            return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }
}
