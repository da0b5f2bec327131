using System;

/// <summary>
/// The Google Play channel: its data comes in an OBB expansion file, and the Java side reports
/// the orders that failed.
/// </summary>
public class PlatformAndroidGooglePlay : Platform
{
	private Action<string> m_faildOrdersCallBack = null;

	public PlatformAndroidGooglePlay () : base (PlatformChannelType.Android_GooglePlay)
	{
	}

	public override bool NeedFetchObb {
		get { return true; }
	}

	public void setFaildOrdersCallBack (Action<string> cb)
	{
		m_faildOrdersCallBack = cb;
	}

	public void faild_orders (string str)
	{
		if (m_faildOrdersCallBack != null) {
			m_faildOrdersCallBack (str);
		}
	}
}
