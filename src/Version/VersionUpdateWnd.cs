/*
 * Drives the loading screen during a version update. Each frame, Update copies VersionManager's
 * state through the state property, which sets m_stateChanged only on a real change, then reads
 * and clears that flag. As a result, entry actions such as labels, dialogs and starting sound run
 * once per state, while other branches keep polling the manager every frame. Progress is drawn
 * into the launcher bar above a base fraction, oldPercentValue, which is taken from the launcher
 * at start and raised by 0.01 as early steps are entered. Reaching FINISN runs onUpdateComplete,
 * then destroys the manager and this component.
 */
using System;
using Version;
using UnityEngine;

namespace Version {
	public class VersionUpdateWnd:IxleVoMonoBehaviour {
		private VersionUpState m_state;

		private bool m_stateChanged;
		private ConfigFileParser m_cfgFileParser;
		private int m_retrySecond;
		private int m_retryStartTime;

		private float lastWaitUpdateTime = 0f;
		public Action onUpdateComplete = null;
		private float oldPercentValue = 0.04f;
		private float lastUpdateTime = 0f;
		private const string soundFile = "";
		private AudioSource audioSource;
		private AudioListener audio;

		public override void _Awake ()
		{
			m_cfgFileParser = ConfigFileParser.Instance;
		}

		public override void _Start ()
		{
			VersionManager.Instance.runVersionUp ();
			// The launcher's current percent becomes the base that setProcessBarValue scales
			// above.
			this.oldPercentValue = GameLauncher.Instance.getLoadPercent ();
			// The audio objects are found by fixed hierarchy names. If one is missing, the
			// exception is swallowed and the remaining fields stay null, which the sound methods
			// check for.
			try {
				this.audio = GameObject.Find ("DefalutLoad").transform.Find ("Audio").gameObject.GetComponent<AudioListener> ();
				this.audioSource = this.audio.transform.Find ("SceneSoundSource").gameObject.GetComponent<AudioSource> ();
			} catch (Exception ex) {
			}
		}

		public override void _OnDestroy ()
		{
			base._OnDestroy ();
			StopSoundAndDestory ();
		}

		public void StartPlaySound()
		{
			if (this.audio != null) {
				this.audio.enabled = true;
			}
			if (this.audioSource != null && !this.audioSource.isPlaying) {
				this.audioSource.Play ();
			}
		}
		public void StopSoundAndDestory()
		{
			if (this.audioSource != null && this.audioSource.isPlaying) {
				this.audioSource.Stop ();
			}
			if (this.audio != null) {
				// DestroyImmediate removes the AudioListener component itself. Clearing both
				// fields makes any later call do nothing.
				UnityEngine.Object.DestroyImmediate (this.audio);
			}
			this.audio = null;
			this.audioSource = null;
		}

		public void Update ()
		{
			if (VersionManager.Instance != null) {
				state = VersionManager.Instance.state;
			}
			// The flag is copied and cleared before the switch so one-shot actions fire only on
			// the first frame in a state. A state set on the manager inside the switch, as
			// DOWN_VER_FILE_ERR does, is picked up on the next frame.
			bool stateChanged = m_stateChanged;
			m_stateChanged = false;
			switch (m_state) {
			case VersionUpState.WAIT:
				setProcessBarValue (0);
				break;
			case VersionUpState.UPDATING:
				if (stateChanged) {
					// start play sound
					StartPlaySound();
				}
				// The manager is driven every frame, while the bar and label refresh at most once
				// every 2 seconds of real time.
				VersionManager.Instance.onUpdating ();
				float now = Time.realtimeSinceStartup;
				if (now - lastUpdateTime > 2) {
					lastUpdateTime = now;
					float loadedSize = VersionManager.Instance.getSize ();
					float totalSize = VersionManager.Instance.totalSize;
					float percent = System.Math.Min (loadedSize / totalSize, 1.0f);
					setProcessBarValue (percent);
					if (VersionManager.Instance.isUnziping ()) {
						setLabelText ("VERSION_MSG_UNZIP_BUNDLE_TIPS");
					} else {
						// 1048576 bytes make one megabyte. For example, 5242880 loaded out of
						// 20971520 shows "5.00" and "20.00", with the bar at 0.25 of its remaining
						// range.
						loadedSize = loadedSize / 1048576.0f;
						totalSize = totalSize / 1048576.0f;
						setLabelText ("VERSION_MSG_VERSION_LOADING", new string[] { loadedSize.ToString ("0.00"), totalSize.ToString ("0.00") });
					}
				}
				break;
			case VersionUpState.FINISN:
				if (stateChanged) {
					// Order: the sound stops and the bar fills before onUpdateComplete runs, then
					// the manager and this component are destroyed. Destroy(this) removes only the
					// component, not its GameObject.
					StopSoundAndDestory();
					setProcessBarValue (1);
					setLabelText ("VERSIONUP_MSG_VERSIONUP_FINISH");
					if (this.onUpdateComplete != null) {
						this.onUpdateComplete ();
					}
					VersionManager.Instance.Destroy ();
					UnityEngine.Object.Destroy (this);
				}
				break;
			case VersionUpState.DOWN_VER_FILE:
				if (stateChanged) {
					// Each of these entry steps adds 0.01 to both the base and the launcher, so
					// later bar values start from the advanced point.
					this.oldPercentValue += 0.01f;
					GameLauncher.Instance.addLoadPercent (0.01f);
					setLabelText ("VERSIONUP_MSG_DOWN_VERSION_FILE");
				}
				break;
			case VersionUpState.DOWN_VER_FILE_FINSIH:
				if (stateChanged) {
					this.oldPercentValue += 0.01f;
						GameLauncher.Instance.addLoadPercent (0.01f);
					setLabelText ("VERSIONUP_MSG_DOWN_VER_FILE_FINISH");
				}
				break;
			case VersionUpState.DOWN_VER_FILE_RETRY:
				// Compares two TimeUtils.GetTime readings against the configured retry delay; once
				// the delay is exceeded, the version-file download is requested again.
				int elapsed = TimeUtils.GetTime () - m_retryStartTime;
				if (elapsed > m_retrySecond) {
					VersionManager.Instance.runDownLoadVersion ();
				}
				break;
			case VersionUpState.DOWN_VER_FILE_ERR:
				// The delay comes from the SETTING section of the config; int.Parse throws if that
				// value is not an integer.
				m_retrySecond = int.Parse (m_cfgFileParser.getValue ("SETTING", "CONFIG_OF_RETRY_DOWNLOAD_VERSION_FILE_SECOND"));
				m_retryStartTime = TimeUtils.GetTime ();
				setLabelText ("VERSIONUP_MSG_DOWN_VER_FILE_ERROR", new string[] {
						m_retrySecond.ToString ()
				});
				// Handing DOWN_VER_FILE_RETRY back to the manager means this method reads it on
				// the next frame and starts waiting.
				VersionManager.Instance.state = VersionUpState.DOWN_VER_FILE_RETRY;
				break;
			case VersionUpState.ENTER_GAME_STONE_UPDATE_GAME:
				if (stateChanged) {
					setLabelText ("VERSION_MSG_ENTER_GAME_STORE_UPDATE_GAME");
					this.showDownloadNewPacketDialog ();
				}
				break;
			case VersionUpState.NO_WIFI:
				if (stateChanged) {
					this.showNotWifiDownloadDialog ();
				}
				break;
			case VersionUpState.GAME_SERVER_UPDATING:
				if (stateChanged) {
					// Entering this state records the time; after 60 seconds in it, the manager is
					// destroyed and the version check starts again.
					this.lastWaitUpdateTime = Time.realtimeSinceStartup;
					setLabelText ("VERSION_MSG_GAME_SERVER_UPDATING");
				} else {
					if (Time.realtimeSinceStartup - this.lastWaitUpdateTime > 60) {
						VersionManager.Instance.Destroy ();
						VersionManager.Instance.runVersionUp ();
					}
				}
			break;
			case VersionUpState.DOWN_FILES_XML:
				if (stateChanged) {
					this.oldPercentValue += 0.01f;
						GameLauncher.Instance.addLoadPercent (0.01f);
					setLabelText ("VERSION_MSG_VERSION_XML_START");
				}
				break;
			case VersionUpState.DOWN_FILES_XML_FINISH:
				if (stateChanged) {
					this.oldPercentValue += 0.01f;
						GameLauncher.Instance.addLoadPercent (0.01f);
					// The local version comparison is triggered once, on entry.
					VersionManager.Instance.compareLocalVersion ();
				}
				break;
			case VersionUpState.DOWN_FILES_XML_RETRY:
				if (stateChanged) {
					setLabelText ("VERSION_MSG_VERSION_LOADING_RETRY");
				}
				break;
			case VersionUpState.FAILED_ON_SAVE:
				if (stateChanged) {
					setLabelText ("VERSION_MSG_VERSION_FILE_NO_SAVE");
				}
				break;
			case VersionUpState.FAILED_ON_UNZIP:
				if (stateChanged) {
					setLabelText ("VERSION_MSG_VERSION_FILE_NO_UNZIP");
				}
				break;
			case VersionUpState.RELEASE_RES:
				if (stateChanged) {
					this.StartPlaySound ();
					setLabelText ("VERSION_MSG_UNZIP_BUNDLE_TIPS");
				}
				break;
			case VersionUpState.RESTART_DEL_OLD_FILE:
				if (stateChanged) {
					string message = m_cfgFileParser.getValue ("MESSAGE", "CONFIG_OF_EXIT_GAME_DELETE_OLD_VERSION_DIALOG_MESSAGE");
					showRestartAppDialog (message);
				}
				break;
			case VersionUpState.RESTART_VERSIONUP_COMPLETE:
				if (stateChanged) {
					string message = m_cfgFileParser.getValue ("MESSAGE", "CONFIG_OF_EXIT_GAME_RESTART_GAME_DIALOG_MESSAGE");
					showRestartAppDialog (message);
				}
				break;
			case VersionUpState.DOWN_BUNDLE_UPDATING:
				if (stateChanged) {
					this.StartPlaySound();
				}
				// The bundle download advances by one call per frame for as long as this state
				// lasts.
				VersionManager.Instance.downloadBundleUpdate ();
				break;
			case VersionUpState.DOWN_BUNDLE_FINISH:
				if (stateChanged) {
					// The first frame prepares the bundle with procBundleFile; every later frame
					// in this state calls unZipBundleFile.
					setLabelText ("VERSION_MSG_UNZIP_BUNDLE_TIPS");
					VersionManager.Instance.procBundleFile ();
					this.StartPlaySound ();
				} else {
					VersionManager.Instance.unZipBundleFile ();
				}
				break;
			case VersionUpState.UNZIP_BUNDLE_FINISH:
				if (stateChanged) {
					// Sets the launcher bar back to the base value reached before the download.
					GameLauncher.Instance.setLoadPercent (oldPercentValue);
				}
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Looks messages up in the config's MESSAGE section. When args are given they fill {0},
		/// {1} placeholders, for example the loaded and total megabytes in the loading text.
		/// </summary>
		private void setLabelText(string key, string[] args = null)
		{
			string message = this.m_cfgFileParser.getValue ("MESSAGE", key);
			if (args != null) {
				message = string.Format (message, args);
			}
			GameLauncher.Instance.setLoadText (message);
		}

		private VersionUpState state {
			get {
				return this.m_state;
			}
			// Assigning the current value leaves the flag unset, so a state only counts as entered
			// when it differs from the last one seen.
			set {
				if (this.m_state != value) {
					this.m_state = value;
					this.m_stateChanged = true;
				}
			}
		}

		public void showRestartAppDialog (string message)
		{
			string title = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_UPDATE_VERSION_DIALOG_TITLE");
			string strOk = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_RESTART_GAME");
			string strCancel = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_QUIT_BUTTON");
			// Both actions passed to the alert call RestartApp, so either choice restarts the app.
			Action func = delegate {
				RestartApp ();
			};
			GameLauncher.Instance.showAlertOneBtn (message, strOk, strCancel, delegate {
				RestartApp();
			}, func);
		}

		private void showNotWifiDownloadDialog ()
		{
			string title = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_UPDATE_VERSION_DIALOG_TITLE");
			string messageBegin = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_UPDATE_VERSION_DIALOG_MESSAGE_BEGIN");
			string messageEnd = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_UPDATE_VERSION_DIALOG_MESSAGE_END");
			string strOk = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_UPDATE_VERSION_DIALOG_BUTTON_OK");
			string strCancel = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_UPDATE_VERSION_DIALOG_BUTTON_CANCEL");
			string message = string.Format ("{0} {1}", messageBegin, messageEnd);
			// Confirming runs the small version update; cancelling quits the app.
			this.showAlertDialog (title, message, strOk, strCancel, delegate {
				VersionManager.Instance.doSmallVersionUpdate ();
			}, () => {
				UnityEngine.Application.Quit ();
			});
		}

		private void showDownloadNewPacketDialog ()
		{
			string title = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_UPDATE_GAME_DIALOG_TITLE");
			string message = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_UPDATE_GAME_DIALOG_MESSAGE");
			string strOk = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_UPDATE_GAME_DIALOG_BUTTON_OK");
			string strCancel = m_cfgFileParser.getValue ("MESSAGE", "VERSION_MSG_UPDATE_GAME_DIALOG_BUTTON_CANCEL");
			// The cancel label goes in the first slot together with Quit, and the ok label in the
			// second together with the download, so each label stays with its action. The download
			// starts after a 0.1 delay through DelayCall.
			this.showAlertDialog (title, message, strCancel, strOk, () => {
				UnityEngine.Application.Quit ();
			}, delegate {
				this.DelayCall (0.1f, () => {
						VersionManager.Instance.downloadNewPacket ();
					});
			});
		}

		private void showAlertDialog (string title, string message, string strOk, string strCancel, Action okFunc = null, Action cancelFunc = null)
		{
			GameLauncher.Instance.showAlert (message, strOk, strCancel, okFunc, cancelFunc);
		}

		private void setProcessBarValue (float value)
		{
			// Maps a value from 0 to 1 onto the bar's remaining range. With base 0.04, a value of
			// 0.5 gives 0.04 + 0.5 × 0.96 = 0.52, and 1 gives a full bar.
			GameLauncher.Instance.setLoadPercent (oldPercentValue + value * (1.0f - oldPercentValue));
		}

		private void RestartApp()
		{
			// The Java activity is asked to restart before Unity quits.
			AndroidBridge.activityObj.Call("RestartApp");
			Application.Quit ();
		}
	}

}
