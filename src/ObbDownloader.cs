using UnityEngine;

/// <summary>
/// Fetches the main OBB expansion file through GooglePlayDownloader before the config is read.
/// The download runs outside the app, which starts the app again when it is done.
/// </summary>
public static class ObbDownloader
{
	private static bool m_fetching = false;

	/// <summary>
	/// True when the main OBB file is there, or when there is no external storage to fetch it to.
	/// </summary>
	public static bool CheckObbExist ()
	{
		string expPath = GooglePlayDownloader.GetExpansionFilePath ();
		return expPath == null || GooglePlayDownloader.GetMainOBBPath (expPath) != null;
	}

	/// <summary>
	/// Called each frame while the download runs; starts it on the first call.
	/// </summary>
	public static void DownLoadLoop ()
	{
		if (!m_fetching) {
			m_fetching = true;
			GooglePlayDownloader.FetchOBB ();
		}
	}

	/// <summary>
	/// The exit prompt, worded as GameLauncher's; OK quits.
	/// </summary>
	public static void showExitGame ()
	{
		string exitGameMessage = ConfigFileParser.Instance.getValue ("MESSAGE", "CONFIG_OF_EXIT_GAME_DIALOG_MESSAGE");
		string exitGameButtonOK = ConfigFileParser.Instance.getValue ("MESSAGE", "CONFIG_OF_EXIT_GAME_DIALOG_BUTTON_OK");
		string exitGameButtonCancel = ConfigFileParser.Instance.getValue ("MESSAGE", "CONFIG_OF_EXIT_GAME_DIALOG_BUTTON_CANCEL");
		GameLauncher.Instance.showAlert (exitGameMessage, exitGameButtonOK, exitGameButtonCancel, delegate {
			Application.Quit ();
		}, null);
	}
}
