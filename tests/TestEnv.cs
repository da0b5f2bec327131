using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh program start for each test, in one app folder and one save folder (FileUtils keeps
/// the first it sees): the engine stand-in emptied, both folders laid anew, PlayerPrefs cleared,
/// and the static state of the project and the SDK stand-ins as in a new process.
/// </summary>
public static class TestEnv
{
    public static readonly string root = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Environment.ProcessId);
    public static readonly string appPath = Path.Combine(root, "app");
    public static readonly string savePath = Path.Combine(root, "save");

    public static void start()
    {
        EngineHost.reset();
        foreach (string path in new[] { appPath, savePath })
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
        }
        restart();
        PlayerPrefs.DeleteAll();
    }

    /// <summary>A new start of the program on the folders as they are.</summary>
    public static void restart()
    {
        EngineHost.reset();
        Application.streamingAssetsPath = appPath;
        Application.persistentDataPath = savePath;
        Application.platform = RuntimePlatform.Android;
        Application.systemLanguage = SystemLanguage.English;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        List<Type> types = new List<Type>(typeof(GameLauncher).Assembly.GetTypes());
        foreach (Type type in typeof(EngineHost).Assembly.GetTypes())
        {
            if (type.Namespace != "UnityEngine")
            {
                types.Add(type);
            }
        }
        types.RemoveAll(t => t.ContainsGenericParameters);
        foreach (Type type in types)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                {
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }
        }
        foreach (Type type in types)
        {
            rerunTypeInitializer(type);
        }
        // Static fields that hold another type's instance (VersionManager keeps ConfigFileParser's)
        // take it again now that every type has its new one.
        foreach (Type type in types)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (field.FieldType != type && types.Contains(field.FieldType))
                {
                    rerunTypeInitializer(type);
                    break;
                }
            }
        }
    }

    /// <summary>Runs the type's static initializer once more (reflection would only check that
    /// it has run).</summary>
    private static unsafe void rerunTypeInitializer(Type type)
    {
        if (type.TypeInitializer != null)
        {
            ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
        }
    }

    public static void writeApp(string name, string text)
    {
        File.WriteAllText(Path.Combine(appPath, name), text);
    }

    /// <summary>The example's loading screen with GameLauncher added to an object of its own.</summary>
    public static GameObject launch()
    {
        return LoadingScreen.launch();
    }

    /// <summary>Runs frames until the condition holds; answers its last value.</summary>
    public static bool run(Func<bool> until, float step = 0.1f, int maxFrames = 5000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (until())
            {
                return true;
            }
            EngineHost.frame(step);
            Thread.Sleep(1);
        }
        return until();
    }

    /// <summary>The folder that holds Game.slnx.</summary>
    public static string repoPath
    {
        get
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }
}
