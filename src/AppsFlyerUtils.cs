/*
 * Sends analytics event names to the Java activity's appsflyer_log method. Milestone events such
 * as first launch and resource download or unzip go through log_once, so each is reported only
 * while its PlayerPrefs flag is absent.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class AppsFlyerUtils
{
	static readonly string FIRST_LAUNCH_KEY = "app_first_launch";
	static readonly string DOWNLOAD_RES_KEY = "app_download_res";
	static readonly string DOWNLOAD_RES_COMPLETE_KEY = "app_download_res_complete";
	static readonly string UNZIP_RES_START_KEY = "app_unzip_res_start";
	static readonly string UNZIP_RES_COMPLETE_KEY = "app_unzip_res_complete";

	static Dictionary<string, bool> key_dict = new Dictionary<string, bool> ();

	public static void log (string logevent)
	{
		AndroidBridge.activityObj.Call ("appsflyer_log", logevent);
	}
	
	public static void log_first_launch ()
	{
		log_once (FIRST_LAUNCH_KEY);
	}
	
	public static void log_download_bundle ()
	{
		log_once (DOWNLOAD_RES_KEY);
	}
	
	public static void log_download_complete ()
	{
		log_once (DOWNLOAD_RES_COMPLETE_KEY);
	}
	
	public static void log_unzip_bundle_start ()
	{
		log_once (UNZIP_RES_START_KEY);
	}
	
	public static void log_unzip_bundle_end ()
	{
		log_once (UNZIP_RES_COMPLETE_KEY);
	}

	public static void log_game_start()
	{
	}

	/// <summary>
	/// Uses two guards: the dictionary skips repeats within this run, and the PlayerPrefs flag
	/// skips them across launches. On a later launch the flag already exists, so nothing is logged,
	/// but the name is still added to the dictionary so PlayerPrefs is not checked again.
	/// </summary>
	public static void log_once (string eventName)
	{
		if (!key_dict.ContainsKey (eventName)) {
			if (!PlayerPrefs.HasKey (eventName)) {
				AppsFlyerUtils.log (eventName);
				PlayerPrefs.SetString (eventName, "1");
				PlayerPrefs.Save ();
			}
			key_dict.Add (eventName, true);
		}
	}

	public static void log_repeate (string eventName)
	{
		AppsFlyerUtils.log (eventName);
	}

}
