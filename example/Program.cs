/*
 * Sets the paths and platform that the launcher reads, then ticks EngineHost.frame about every 15
 * ms. After each frame it prints only the loading-screen lines that changed and any newly opened
 * URLs, and it exits with 0 only when GameStart appears.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// Does the engine's part for GameLauncher: sets the app's folders, builds the loading screen,
/// adds the launcher and runs frames until GameStart is added or Quit is asked, printing what
/// the loading screen shows.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        // The first argument names the save folder; without one it is "save" under the current
        // directory, made absolute.
        Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "save");
        Application.platform = RuntimePlatform.Android;

        GameObject launcher = LoadingScreen.launch();
        Transform screen = GameObject.Find("DefalutLoad").transform;
        UILabel text = screen.Find("par/parBg/LoadingTextLable").GetComponent<UILabel>();
        UILabel percent = screen.Find("par/parBg/parTf").GetComponent<UILabel>();
        UILabel version = screen.Find("version").GetComponent<UILabel>();
        GameObject alert = screen.Find("Alert").gameObject;
        string shown = string.Empty;
        int urls = 0;

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        // Wall-clock limit: after 120 seconds the loop stops even if the launcher is still
        // working.
        while (launcher.GetComponent("GameStart") == null && !Application.quitAsked && clock.Elapsed.TotalSeconds < 120)
        {
            Thread.Sleep(15);
            double now = clock.Elapsed.TotalSeconds;
            // Each frame gets the real seconds since the previous one, e.g. 0.016 after a 16 ms
            // sleep.
            EngineHost.frame((float)(now - last));
            last = now;
            // Unity's bool test turns false once the label is destroyed; frames keep running, but
            // nothing more is printed.
            if (!text)
            {
                continue;
            }
            string state = "text: " + text.text + "\npercent: " + percent.text
                + (version.gameObject.activeSelf ? "\nversion: " + version.text : string.Empty)
                + (alert.activeSelf ? "\nalert: " + alert.transform.Find("Label").GetComponent<UILabel>().text : string.Empty);
            foreach (string line in state.Split('\n'))
            {
                // The previous frame's state ends in "\n", so each line is matched together with
                // its terminator; a line is printed only when it is new.
                if (!shown.Contains(line + "\n"))
                {
                    Console.WriteLine(line);
                }
            }
            shown = state + "\n";
            // urls survives across frames, so each opened URL is printed once.
            for (; urls < Application.openedUrls.Count; urls++)
            {
                Console.WriteLine("open url: " + Application.openedUrls[urls]);
            }
        }
        bool started = launcher.GetComponent("GameStart") != null;
        Console.WriteLine(started ? "GameStart added" : (Application.quitAsked ? "quit" : "timed out"));
        // Quit and timeout both give 1.
        return started ? 0 : 1;
    }
}
