using System;
using UnityEngine;

/// <summary>
/// A channel's SDK. On Android the Java side answers the init request through AndroidBridge.sdk_init;
/// elsewhere there is no Java side and init completes at once. The results that AndroidBridge
/// brings are handed on to the callback the game set for each, one per kind; with none set they
/// are dropped.
/// </summary>
public class Platform
{
	private PlatformChannelType m_channelType;

	private Action m_initCallBack = null;
	private Action<string> m_loginCallBack = null;
	private Action<string> m_chargeCallBack = null;
	private Action m_chargeFaildCallBack = null;
	private Action<string> m_fbLoginCallBack = null;

	public Platform (PlatformChannelType channelType)
	{
		m_channelType = channelType;
	}

	public PlatformChannelType channelType {
		get { return m_channelType; }
	}

	/// <summary>
	/// Whether the game's data comes in an OBB expansion file.
	/// </summary>
	public virtual bool NeedFetchObb {
		get { return false; }
	}

	public void initSdk (Action cb)
	{
		m_initCallBack = cb;
		if (Application.platform == RuntimePlatform.Android) {
			AndroidBridge.activityObj.Call ("initSdk");
		} else {
			initCb (AndroidBridge.str_Success);
		}
	}

	public void initCb (string str)
	{
		if (str == AndroidBridge.str_Success && m_initCallBack != null) {
			m_initCallBack ();
		}
	}

	public void setLoginCallBack (Action<string> cb)
	{
		m_loginCallBack = cb;
	}

	public void setChargeCallBack (Action<string> cb)
	{
		m_chargeCallBack = cb;
	}

	public void setChargeFaildCallBack (Action cb)
	{
		m_chargeFaildCallBack = cb;
	}

	public void setFbLoginCallBack (Action<string> cb)
	{
		m_fbLoginCallBack = cb;
	}

	public void login_cb (string str)
	{
		if (m_loginCallBack != null) {
			m_loginCallBack (str);
		}
	}

	public void charge_cb (string str)
	{
		if (m_chargeCallBack != null) {
			m_chargeCallBack (str);
		}
	}

	public void charge_faild ()
	{
		if (m_chargeFaildCallBack != null) {
			m_chargeFaildCallBack ();
		}
	}

	public void fb_login_cb (string str)
	{
		if (m_fbLoginCallBack != null) {
			m_fbLoginCallBack (str);
		}
	}
}
