/*
 * Receives string messages sent from the Android side. _Awake renames the host GameObject to
 * "NativeAndUnityBridge" so native code can address it by name, stores the instance, and passes
 * the save-data path to the Java activity. SDK init, login and purchase messages go to whichever
 * platform PlatformManager currently holds. Facebook share, invite and page-like results go to
 * static callbacks that other code registers beforehand. AppsFlyerUtils and VersionUpdateWnd reuse
 * the static activityObj for their own Java calls.
 */
using System;
using UnityEngine;

public class AndroidBridge : IxleVoMonoBehaviour
{
	public const string str_Success = "1";

	public const string str_Faild = "0";

	public const string str_ObjName = "NativeAndUnityBridge";

	public static AndroidJavaClass unityActivityClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");

	public static AndroidJavaObject activityObj = unityActivityClass.GetStatic<AndroidJavaObject> ("currentActivity");

	private static AndroidBridge m_instance;

	private static Action<string> m_shareCallBack = null;
	private static Action<string> m_inviteCallBack = null;
	private static Action<string> m_pagelikeCallBack = null;

	public static AndroidBridge instance {
		get { return m_instance; }
	}

	public override void _Awake ()
	{
		base._Awake ();
		this.gameObject.name = AndroidBridge.str_ObjName;
		m_instance = this;

		// If the Java call fails, the exception is swallowed so startup can continue without it.
		try {
			activityObj.Call ("initUnityDataPath", FileUtils.getSaveFilePath ());
		}
		catch (Exception ex)
		{
		}
	}

	public void sdk_init (string str)
	{
		PlatformManager.Instance.curPlatform.initCb (str);
	}

	public void login_callback (string str)
	{
		PlatformManager.Instance.curPlatform.login_cb (str);
	}

	/// <summary>
	/// The incoming string is ignored; the platform is only told that the purchase failed.
	/// </summary>
	public void purchase_faild (string str)
	{
		PlatformManager.Instance.curPlatform.charge_faild ();
	}

	public void purchase (string str)
	{
		PlatformManager.Instance.curPlatform.charge_cb (str);
	}

	public void faild_orders (string str)
	{
		// Failed orders reach the platform only on the Google Play channel; on any other channel
		// the message is dropped.
		if (PlatformManager.Instance.curPlatform.channelType == PlatformChannelType.Android_GooglePlay) {
			(PlatformManager.Instance.curPlatform as PlatformAndroidGooglePlay).faild_orders (str);
		}
	}

	public void fb_login_callback (string param)
	{
		PlatformManager.Instance.curPlatform.fb_login_cb(param);
	}

	/// <summary>
	/// Each setter replaces the previous callback. None is cleared after it fires, so a later
	/// native message reuses it.
	/// </summary>
	public static void setShareCallBack(Action<string> cb)
	{
		m_shareCallBack = cb;
	}

	public static void setInviteCallBack (Action<string> cb)
	{
		m_inviteCallBack = cb;
	}

	public static void setPageLikeCallBack (Action<string> cb)
	{
		m_pagelikeCallBack = cb;
	}

	/// <summary>
	/// A message that arrives before its callback is registered is dropped.
	/// </summary>
	public void fb_share_callback (string param)
	{
		if (m_shareCallBack != null) {
			m_shareCallBack (param);
		}
	}

	public void fb_invit_callback (string param)
	{
		if (m_inviteCallBack != null) {
			m_inviteCallBack (param);
		}
	}

	public void fb_check_pagelike(string param)
	{
		if (m_pagelikeCallBack != null) {
			m_pagelikeCallBack (param);
		}
	}
}
