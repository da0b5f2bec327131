using System;

/// <summary>
/// Holds the platform of the channel that config.ini names (Google Play when none is named).
/// </summary>
public class PlatformManager
{
	private static PlatformManager m_instance;

	private Platform m_curPlatform;

	public static PlatformManager Instance {
		get {
			if (m_instance == null) {
				m_instance = new PlatformManager ();
			}
			return m_instance;
		}
	}

	/// <summary>
	/// Made on first use from the config read so far; initPlatform makes it again once the config
	/// is loaded.
	/// </summary>
	public Platform curPlatform {
		get {
			if (m_curPlatform == null) {
				initPlatform ();
			}
			return m_curPlatform;
		}
	}

	public void initPlatform ()
	{
		PlatformChannelType channelType = PlatformChannelType.Android_GooglePlay;
		string channelName = ConfigFileParser.Instance.getValue ("SETTING", "CONFIG_OF_CHANNEL_TYPE");
		if (!string.IsNullOrEmpty (channelName)) {
			channelType = (PlatformChannelType)Enum.Parse (typeof(PlatformChannelType), channelName);
		}

		if (channelType == PlatformChannelType.Android_GooglePlay) {
			m_curPlatform = new PlatformAndroidGooglePlay ();
		} else {
			m_curPlatform = new Platform (channelType);
		}
	}

	public void initSdk (Action cb)
	{
		curPlatform.initSdk (cb);
	}
}
