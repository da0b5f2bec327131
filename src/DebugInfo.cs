/*
 * Retired logging wrapper. Every member is marked Obsolete with error set, so any use fails to
 * compile and points to LoggerHelper; otherwise each method would just forward to the matching
 * Debug call.
 */
using System;
using UnityEngine;

[Obsolete("只在editor模式下使用，正式运行环境请使用LoggerHelper!!", true)]
public sealed class DebugInfo
{
	private static bool isDebug = true;

	[Obsolete("请使用LoggerHelper.Debug!!", true)]
	public static void log (object message)
	{
		if (DebugInfo.isDebug) {
			Debug.Log (message);
		}
	}

	[Obsolete("请使用LoggerHelper.Error!!", true)]
	public static void logError (object message)
	{
		if (DebugInfo.isDebug) {
			Debug.LogError (message);
		}
	}

	[Obsolete("请使用LoggerHelper.Except!!", true)]
	public static void logException (Exception exception)
	{
		if (DebugInfo.isDebug) {
			Debug.LogException (exception);
		}
	}

	[Obsolete("请使用LoggerHelper.Warning!!", true)]
	public static void logWarning (object message)
	{
		if (DebugInfo.isDebug) {
			Debug.LogWarning (message);
		}
	}
}
