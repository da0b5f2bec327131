/// <summary>
/// The release channels; config.ini names one in SETTING CONFIG_OF_CHANNEL_TYPE.
/// </summary>
public enum PlatformChannelType
{
	Android_GooglePlay,
	Android_Alvenix,
	Android_Alvenix_YYB,
	IOS_Alvenix,
}
