/*
 * Keeps a debug flag in PlayerPrefs, where only the key's presence counts, never its value. It can
 * also check a remote endpoint before a debug window is opened.
 */
using System;
using UnityEngine;

public class DebugUtil
{
    public static readonly string debughost = "vpn.studio.example";

    public static readonly string getidurl = "http://account.studio.example/ip/show";

    public static readonly string key = "DebugFlagKey";

    /// <summary>
    /// If the flag is already set, the callback gets true at once. Otherwise a response body of
    /// exactly "ok" gives true, a load error gives false, and any other body never calls back.
    /// </summary>
    public static void openDebugWnd (Action<bool> result)
    {
        bool hasKey = PlayerPrefs.HasKey (key);
        if (hasKey) {
            result (true);
        } else {
            WWWLoader.Instance.load (getidurl, delegate (WWW www)
            {
                if (www.text == "ok") {
                    result (true);
                }
            }, delegate (string error)
            {
                result (false);
            }, 10f);
        }
    }

    public static bool isDebug ()
    {
        return PlayerPrefs.HasKey (key);
    }

    public static void closeDebugVersion ()
    {
        PlayerPrefs.DeleteKey (key);
        PlayerPrefs.Save ();
    }

    public static void openDebugVersion ()
    {
        PlayerPrefs.SetInt (key, 1);
        PlayerPrefs.Save ();
    }
}
