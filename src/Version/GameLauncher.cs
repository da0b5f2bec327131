/*
 * Drives app startup as a per-frame state machine. Update advances m_curState through a short
 * wait, then config loading, the review-flag and CDN lookups, SDK init, the version update and the
 * assembly lookup. At the end it adds the GameStart component, found by reflection. Asynchronous
 * steps first switch to a waiting state that has no case in Update's switch, and a loader or SDK
 * callback later sets the next state. The class also runs the loading screen: progress bar,
 * cross-fading backgrounds, a two-button alert with stored callbacks, and a hidden tap counter
 * that toggles debug mode. The Version namespace adds a standalone alert window and a download job
 * whose progress combines its download and unzip phases.
 */
using System;
using System.IO;
using UnityEngine;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib;

public class GameLauncher : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last launcher to awaken is the one reachable from other code.
	/// </summary>
	public static GameLauncher Instance;
	/// <summary>
	/// Filled by LoadAssemblyCommon with the loaded assembly named Assembly-CSharp. GameStart
	/// resolves its component type from it, so it must be set before the EGameStart step runs.
	/// </summary>
	private Assembly assembly;

	public Assembly Assembly{
		get{ return assembly; }
		set{ assembly = value; }
	}

	private UILabel m_loadLabel;
    private UILabel m_cnTips;
    /// <summary>
    /// Backgrounds the loading screen cycles through. InitCompotents fills the list with three
    /// entries.
    /// </summary>
    private List<UITexture> m_loadingtextures;
    /// <summary>
    /// Seconds a background stays fully shown before loadingUpdate starts fading to the next one.
    /// </summary>
    private float m_changeloadingtime = 7f;
    private float m_changeloadingcurrenttime;
    private int m_currentshowindex;
    private int m_nextshowindex;
    /// <summary>
    /// True while a cross-fade runs. In any one frame loadingUpdate either counts the display time
    /// or advances the fade, never both.
    /// </summary>
    private bool m_ismoving = false;
    /// <summary>
    /// Length of one cross-fade in seconds.
    /// </summary>
    private float m_movetotaltime = 0.6f;
    private float m_movecurrenttime;

	private UIProgressBar m_loadSp;
	private UILabel m_loadSpLabel;
	private GameObject m_defaultLoad;

	private GameObject m_alert;
	private UIButton m_okButton;
	/// <summary>
	/// Two-button position of the ok button, captured once so showAlert can restore it after
	/// showAlertOneBtn has centred the button.
	/// </summary>
	private Vector3 m_okButtonPos;
	private UILabel m_okBtnLb;
	private UIButton m_cancelButton;
	private UILabel m_cancelBtnLb;
	private UILabel m_alertInfo;
	private UILabel m_versionLb;

	/// <summary>
	/// Real time of the last accepted ObbCheckComplete call. It starts at 0.
	/// </summary>
	private float lastCheckTime;

	/// <summary>
	/// Current launcher step. Update compares it with &lt; ECfgFileParser, so the declaration order
	/// of the enum matters.
	/// </summary>
	private LauncherState m_curState = LauncherState.WaitInit;
	/// <summary>
	/// Time accumulated in WaitInit. Once it passes 0.2 s, the cover objects are destroyed and the
	/// launcher goes idle.
	/// </summary>
	private float waitTime=0f;

	/// <summary>
	/// CDN base. GetCDNUrl starts it from the config default and may replace it with a server
	/// reply, and FileDownloadJob builds its download URLs from it.
	/// </summary>
	public static string cdnUrl = string.Empty;

	/// <summary>
	/// Set only when the review-flag URL answers with exactly "1". It makes GetCDNUrl query the
	/// review variant of the lookup URL.
	/// </summary>
	public static bool isIOSReview;
	public static bool isBundleDownload;

	/// <summary>
	/// Callbacks of the alert now shown. Both are cleared after either button is pressed.
	/// </summary>
	private System.Action m_okFunc;
	private System.Action m_cancelFunc;

    /// <summary>
    /// True while the exit confirmation is open, so further Escape presses do not open it again.
    /// </summary>
    private bool m_isExitShow = false;

	/// <summary>
	/// Reference resolution. Its 1136:640 aspect ratio sets the loading panel scale in
	/// InitCompotents.
	/// </summary>
	public float SCREEN_MANUAL_WIDTH = 1136;
	public float SCREEN_MANUAL_HEIGHT = 640;
	
	#region Unity Func

	/// <summary>
	/// Order matters here. InitCompotents must run before addLoadPercent, because it fetches the
	/// progress bar that addLoadPercent writes. Each addLoadPercent call adds one percent to the
	/// bar.
	/// </summary>
	private void Awake()
	{
		initFromNative();
		Instance = this;
		DontDestroyOnLoad (this);
		Application.runInBackground = false;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		initLogger();
        GameLanguageInternal.Instance.init();

		InitCompotents ();
		addLoadPercent(0.01f);

		initGamePerformance();
		addLoadPercent(0.01f);
		initBridge();

        initDataAnalysis();

    }

    void initUWA()
    {
    }

    void initDataAnalysis() {
    }

	private void initLogger() {
        LoggerHelper.Init();
		LoggerHelper.Mask(LogLevel.DEBUG);
        LoggerHelper.Mask(LogLevel.ERROR);
    }

    /// <summary>
    /// Reads the crash-reporting app id from the parsed config and returns early if none is set. It
    /// therefore has to run after config parsing, and SdkInit calls it. It also links the agent's
    /// log callback and exception reporting with LoggerHelper.
    /// </summary>
    private void initBugly() {
        string BuglyAppId = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_BUGLY_ID");
        if (string.IsNullOrEmpty(BuglyAppId))
        {
            return;
        } 
        BuglyAgent.InitWithAppId(BuglyAppId);
        BuglyAgent.EnableExceptionHandler();
        BuglyAgent.RegisterLogCallback(LoggerHelper.ProcessExceptionReport);
        LoggerHelper.registReport(BuglyAgent.ReportException);
    }

	/// <summary>
	/// Picks the starting performance level from the device. Android below 300 dpi gets 1, and
	/// Android at 300 dpi or more with under 900 MB of memory gets 2. iPhone with 512 MB or less
	/// gets 1, and everything else keeps MAX_LEVEL. Example: an Android device at 320 dpi with 768
	/// MB gets level 2.
	/// </summary>
	private void initGamePerformance() {
		int defaultLevel = GamePerformance.MAX_LEVEL;
		if (Application.platform == RuntimePlatform.Android) {
			if (Screen.dpi < 300) {
				defaultLevel = 1;
			}
			else {
				if (SystemInfo.systemMemorySize < 900 ) // 视乎使用的不同设备，我只是粗糙的作了下分区
				{  
					defaultLevel = 2;  
				}
			}
			
		}
		else {
			if (Application.platform == RuntimePlatform.IPhonePlayer && SystemInfo.systemMemorySize <= 512)    {    
                defaultLevel = 1;
			}
        }

		GamePerformance.Instance.setLevel( defaultLevel, true );
	}

	private void initBridge() {
		createBridge ().AddComponent<AndroidBridge> ();
	}

	/// <summary>
	/// Unnamed object that persists across scene loads, like the launcher itself.
	/// </summary>
	private GameObject createBridge() {
		GameObject bridge = new GameObject ();	
		DontDestroyOnLoad (bridge);
		return bridge;
	}
	
	/// <summary>
	/// Binds the loading-screen widgets by fixed child paths under the scene object "DefalutLoad",
	/// so these paths must match the scene hierarchy. Only CNTips is looked up as optional.
	/// </summary>
	public void InitCompotents (bool needBlack = true)
	{
		// Width the screen would need at the reference ratio, divided by the real height. Example:
		// 1024×768 gives 1024 / 1.775 ≈ 576.9, then / 768 ≈ 0.75, which shrinks the panel to fit a
		// narrower screen. 1920×1080 gives ≈ 1.0.
		float newfitWidth = Screen.width / (SCREEN_MANUAL_WIDTH/SCREEN_MANUAL_HEIGHT);
        float scale = newfitWidth / Screen.height;
		
		m_defaultLoad = GameObject.Find ("DefalutLoad");
		UITexture logoTex = m_defaultLoad.transform.FindChild ("logotexture").GetComponent<UITexture> ();
		logoTex.gameObject.SetActive (false);
        m_loadingtextures = new List<UITexture>();
        UITexture load1 = m_defaultLoad.transform.FindChild("BgSp").GetComponent<UITexture>();
        UITexture load2 = m_defaultLoad.transform.FindChild("BgSp2").GetComponent<UITexture>();
        UITexture load3 = m_defaultLoad.transform.FindChild("BgSp3").GetComponent<UITexture>();
        m_loadingtextures.Add(load1);
        m_loadingtextures.Add(load2);
        m_loadingtextures.Add(load3);

        // Starts on a random background and activates only that one. Every background also counts
        // taps toward the debug toggle.
        m_currentshowindex = UnityEngine.Random.Range(0, m_loadingtextures.Count);
        for (int i = 0; i < m_loadingtextures.Count; i++)
        {
            UIEventListener.Get(m_loadingtextures[i].gameObject).onClick = onClickBgForDebug;
            if (i == m_currentshowindex)
            {
                m_loadingtextures[i].gameObject.SetActive(true);
            }
            else
            {
                m_loadingtextures[i].gameObject.SetActive(false);
            }
        }

        GameLanguageInternal.Instance.init();

        m_defaultLoad.transform.FindChild ("par").transform.localScale = new Vector3 (scale, scale , scale);
		m_loadLabel = m_defaultLoad.transform.FindChild ("par/parBg/LoadingTextLable").GetComponent<UILabel> ();

        Transform cnTipsTransform = m_defaultLoad.transform.FindChild("par/parBg/CNTips");
        if (cnTipsTransform != null) {
            m_cnTips = cnTipsTransform.GetComponent<UILabel>();
        }
        m_loadSp = m_defaultLoad.transform.FindChild ("par/parBg/parSp").GetComponent<UIProgressBar> ();
		m_loadSpLabel = m_defaultLoad.transform.FindChild ("par/parBg/parTf").GetComponent<UILabel> ();
		// Resets the bar to 0%. Awake's first addLoadPercent then shows 1%.
		setLoadPercent (0f);

		m_loadLabel.text = string.Empty;
		
		m_alert = m_defaultLoad.transform.FindChild ("Alert").gameObject;
		m_okButton = m_alert.transform.FindChild ("okBtn").GetComponent<UIButton> ();
		m_okButtonPos = m_okButton.transform.localPosition;
		m_okBtnLb = m_alert.transform.FindChild ("okBtn/Label").GetComponent<UILabel> ();
		m_cancelButton = m_alert.transform.FindChild ("cancelBtn").GetComponent<UIButton> ();
		m_cancelBtnLb = m_alert.transform.FindChild ("cancelBtn/Label").GetComponent<UILabel> ();
		m_alertInfo = m_alert.transform.FindChild ("Label").GetComponent<UILabel> ();
		m_alert.SetActive (false);

		m_versionLb = m_defaultLoad.transform.FindChild ("version").GetComponent<UILabel> ();
		m_versionLb.gameObject.SetActive (false);

		// Shows the black cover, which Update's WaitInit step destroys after 0.2 s.
		if (needBlack) {
			m_defaultLoad.transform.FindChild ("BlackSp").gameObject.SetActive (true);
		}

		// Drops any earlier alert's callbacks, so a rebuilt screen starts with none pending.
		m_okFunc = null;
		m_cancelFunc = null;
        m_isExitShow = false;
    }

	/// <summary>
	/// The label stays hidden until this is called. It shows "v:" plus the version, with " Debug"
	/// appended in debug mode.
	/// </summary>
	public void setVersion(string ver) {
		m_versionLb.text = "v:" + ver;
		if (DebugUtil.isDebug ()) {
			m_versionLb.text += " Debug";
		}
		m_versionLb.gameObject.SetActive (true);
	}

	/// <summary>
	/// The label shows the truncated whole percentage. Example: 0.057 shows "5%".
	/// </summary>
	public void setLoadPercent(float percent) {
		m_loadSp.value = percent;
		m_loadSpLabel.text = ((int)(percent * 100)).ToString() + "%";
	}

	public float getLoadPercent() {
		return m_loadSp.value;
	}

	/// <summary>
	/// The sum is capped at 1, so repeated one-percent steps never pass 100%. Example: 0.995 + 0.01
	/// becomes 1.0 and shows "100%".
	/// </summary>
	public void addLoadPercent(float addPercent = 0.01f) {
		float percent = m_loadSp.value + addPercent;
        percent = Mathf.Min(1f, percent);
		m_loadSp.value = percent;
		m_loadSpLabel.text = ((int)(percent * 100)).ToString() + "%";
		
	}

	public void setLoadText(string text) {
		m_loadLabel.text = text;
	}

	/// <summary>
	/// If an earlier alert's cancel callback is still set, it runs first, so replacing an open
	/// alert acts like cancelling it. The method then restores the two-button layout and stores the
	/// new callbacks.
	/// </summary>
	public void showAlert(string info, string okBtnTxt, string cancelBtnTxt, System.Action okFunc = null, System.Action cancelFunc = null) {
		if (m_cancelFunc != null) {
			m_cancelFunc ();
		}
		m_alertInfo.text = info;
		m_okBtnLb.text = okBtnTxt;
		m_cancelBtnLb.text = cancelBtnTxt;
		m_cancelButton.gameObject.SetActive (true);
		m_okButton.transform.localPosition = m_okButtonPos;
		m_okFunc = okFunc;
		m_cancelFunc = cancelFunc;
		UIEventListener.Get (m_okButton.gameObject).onClick = onClickOk;
		UIEventListener.Get (m_cancelButton.gameObject).onClick = onClickCancel;
		m_alert.SetActive (true);
	}

    /// <summary>
    /// Same flow as showAlert, but it hides the cancel button and moves the ok button to x = 0 at
    /// its current height. showAlert restores the saved position.
    /// </summary>
    public void showAlertOneBtn(string info, string okBtnTxt, string cancelBtnTxt, System.Action okFunc = null, System.Action cancelFunc = null)
    {
        if (m_cancelFunc != null)
        {
            m_cancelFunc();
        }
        m_alertInfo.text = info;
        m_okBtnLb.text = okBtnTxt;
        m_cancelButton.gameObject.SetActive(false);
        m_okButton.transform.localPosition = new Vector3( 0, m_okButton.transform.localPosition.y, 0 );
        m_okFunc = okFunc;
        m_cancelFunc = cancelFunc;
        UIEventListener.Get(m_okButton.gameObject).onClick = onClickOk;
        UIEventListener.Get(m_cancelButton.gameObject).onClick = onClickCancel;
        m_alert.SetActive(true);
    }

    /// <summary>
    /// Hides the alert, runs the ok callback if one is set, then clears both callbacks so a later
    /// showAlert will not fire this alert's cancel.
    /// </summary>
    private void onClickOk(GameObject go) {
		m_alert.SetActive (false);
		if (m_okFunc != null) {
			m_okFunc ();
		}
		m_okFunc = null;
		m_cancelFunc = null;
	}

	private void onClickCancel(GameObject go) {
		m_alert.SetActive (false);
		if (m_cancelFunc != null) {
			m_cancelFunc ();
		}
		m_okFunc = null;
		m_cancelFunc = null;
	}

    /// <summary>
    /// Counts taps on any loading background. The 21st tap resets the count and asks DebugUtil
    /// whether the debug window may open.
    /// </summary>
    private int clickNum_Debug = 0;
	private void onClickBgForDebug(GameObject go) {
		clickNum_Debug++;
		if (clickNum_Debug > 20) {
			clickNum_Debug = 0;
			// If allowed, it offers to switch debug mode to the opposite of its current setting.
			// Confirming switches the mode and quits the application.
			DebugUtil.openDebugWnd (delegate(bool canShow) {
				if (canShow) {
					if (DebugUtil.isDebug ()) {
						showAlert ("close debug version?", "ok", "cancel", delegate {
							DebugUtil.closeDebugVersion ();
							Application.Quit ();
						}, null);
					} else {
						showAlert ("open debug version?", "ok", "cancel", delegate {
                            DebugUtil.openDebugVersion ();
							Application.Quit ();
						}, null);
					}
				}
			});
		}
	}

	/// <summary>
	/// Nulls the widget references, destroys the loading root and resets the tap counter. After
	/// this, setLoadPercent, showAlert, setLoadText and isAlertShow must not be called.
	/// loadingUpdate stops by itself because m_defaultLoad is null.
	/// </summary>
	public void destroyLoadWnd() {
		m_loadLabel = null;
		m_loadSp = null;
		m_loadSpLabel = null;
		m_alert = null;
		m_okButton = null;
		m_okBtnLb = null;
		m_cancelButton = null;
		m_cancelBtnLb = null;
		m_alertInfo = null;
		m_versionLb = null;
		Destroy (m_defaultLoad);
		m_defaultLoad = null;

		clickNum_Debug = 0;
	}

    /// <summary>
    /// On the Android_Alvenix channel type, the native activity's exitGame is called instead of
    /// showing a dialog. Otherwise a confirmation built from config texts is shown. Confirming
    /// quits unless the game is already running, and either button clears m_isExitShow.
    /// </summary>
    private void showExitGameTips() {
        if (PlatformManager.Instance.curPlatform.channelType == PlatformChannelType.Android_Alvenix)
        {
            AndroidBridge.activityObj.Call("exitGame");
            return;
        }
        string exitGameMessage = ConfigFileParser.Instance.getValue("MESSAGE", "CONFIG_OF_EXIT_GAME_DIALOG_MESSAGE");
        string exitGameButtonOK = ConfigFileParser.Instance.getValue("MESSAGE", "CONFIG_OF_EXIT_GAME_DIALOG_BUTTON_OK");
        string exitGameButtonCancel = ConfigFileParser.Instance.getValue("MESSAGE", "CONFIG_OF_EXIT_GAME_DIALOG_BUTTON_CANCEL");
        showAlert(exitGameMessage, exitGameButtonOK, exitGameButtonCancel, delegate {
            m_isExitShow = false;
            if (m_curState != LauncherState.EGameRunning)
            {
                Application.Quit();
            }
        }, delegate {
            m_isExitShow = false;
        });
        // Set after showAlert, because showAlert may run an earlier exit dialog's cancel callback,
        // which clears this flag.
        m_isExitShow = true;
    }

    public bool isAlertShow() {
        return m_alert.activeSelf;
    }

    private void showExitGameInObbDownload()
    {
        ObbDownloader.showExitGame();
    }

    /// <summary>
    /// Escape does nothing on iPhone, while the exit dialog is open, once the game runs, and in
    /// states declared before ECfgFileParser. That matters because showExitGameTips reads its texts
    /// from the config. During the expansion download, the downloader's own exit handling is used.
    /// </summary>
    void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape)) {
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return;
			}
			if (m_isExitShow) {
				return;
			}
			if (m_curState == LauncherState.EGameRunning) {
				return;
			}
            if (m_curState == LauncherState.EDownLoadObbIng)
            {
                showExitGameInObbDownload();
                return;
            }
			if (m_curState < LauncherState.ECfgFileParser) {
				return;
			}

            showExitGameTips();
		}

        // The background fade runs every frame whatever the state. Only one switch case runs per
        // frame, so the launcher advances at most one step per frame.
        loadingUpdate();
        switch (m_curState) {
		case LauncherState.WaitInit:
			waitTime += Time.deltaTime;

			if (waitTime > 0.2f) {
				m_curState = LauncherState.EIdle;
				DestroyImmediate(m_defaultLoad.transform.FindChild("BlackSp").gameObject);
				DestroyImmediate(m_defaultLoad.transform.FindChild("Texture").gameObject);
			}
			break;
		case LauncherState.EIdle:
			IdleState();
			break;
        case LauncherState.EDownLoadObb:
            PreDownLoadObb();
            break;
        case LauncherState.EDownLoadObbIng:
            DownLoadObbIng();
            break;
        // Switches to a waiting state before starting the load, so later frames do not start a
        // second config request while this one is in flight.
        case LauncherState.ECfgFileParser:
			m_curState = LauncherState.EWaitCfgParser;
			CfgFileParser();
			break;
		case LauncherState.ESdkInit:
			SdkInit();
			break;
		case LauncherState.EObbCheck:
			ObbFetching();
			break;
		case LauncherState.EObbFatch:	
			ObbFetchInit();
			break;
		case LauncherState.ECheckVersion:
			CheckVersion();
			break;
		case LauncherState.ELoadAssembly:
			LoadAssembly();
			break;
		case LauncherState.EGameStart:
			GameStart();
			break;
		}
	}

    private void loadingUpdate()
    {
        // Fading runs only while the loading root exists.
        if (m_defaultLoad != null && m_loadingtextures.Count > 0)
        {
            if (!m_ismoving)
            {
                m_changeloadingcurrenttime += Time.deltaTime;
                if (m_changeloadingcurrenttime > m_changeloadingtime)
                {
                    m_changeloadingcurrenttime = 0f;
                    // Wraps around the list. Example with three textures: index 2 is followed by
                    // 0.
                    m_nextshowindex = (m_currentshowindex + 1) % m_loadingtextures.Count;
                    m_ismoving = true;

                    for (int i = 0; i < m_loadingtextures.Count; i++)
                    {
                        if (i == m_currentshowindex || i == m_nextshowindex)
                        {
                            m_loadingtextures[i].gameObject.SetActive(true);
                            if (i == m_nextshowindex)
                            {
                                // The incoming texture starts invisible and is revealed by the
                                // fade branch below.
                                m_loadingtextures[i].alpha = 0;
                            }
                        }
                        else
                        {
                            m_loadingtextures[i].gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                m_movecurrenttime += Time.deltaTime;
                // The fade fraction from EaseFuntion.Linear over m_movetotaltime sets the outgoing
                // alpha to 1 - p and the incoming alpha to p.
                float movepercent = EaseFuntion.Linear(m_movecurrenttime, 0f, 1f, m_movetotaltime);
                m_loadingtextures[m_currentshowindex].alpha = 1 - movepercent;
                m_loadingtextures[m_nextshowindex].alpha = movepercent;
                // When the fade ends, the next texture becomes current and all others are
                // deactivated, so only one stays active between fades.
                if (m_movecurrenttime >= m_movetotaltime)
                {
                    m_movecurrenttime = 0f;
                    m_ismoving = false;
                    m_currentshowindex = m_nextshowindex;
                    for(int i = 0; i < m_loadingtextures.Count; i++)
                    {
                        if (i == m_currentshowindex)
                        {
                            m_loadingtextures[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            m_loadingtextures[i].gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }
	
	/// <summary>
	/// Adds one percent and moves straight to config parsing. The expansion-download states are not
	/// entered from here.
	/// </summary>
	private void IdleState()
    {
        addLoadPercent(0.01f);
        m_curState = LauncherState.ECfgFileParser;	
    }

    /// <summary>
    /// Skips the download when the expansion file already exists.
    /// </summary>
    private void PreDownLoadObb()
    {
        if (ObbDownloader.CheckObbExist())
        {
            m_curState = LauncherState.ECfgFileParser;
        }
        else
        {
            m_curState = LauncherState.EDownLoadObbIng;
        }
    }

    private void DownLoadObbIng()
    {
        ObbDownloader.DownLoadLoop();
    }

	/// <summary>
	/// Loads config in two stages. The main file, or debug_config.ini in debug builds, is parsed
	/// first, and then the extension config is loaded. If the extension path fails, the default
	/// extension path is tried once. Only onFinish continues to CfgFileParserComplete.
	/// </summary>
	private void CfgFileParser()
	{
        // Adds the loader component to this object before WWWLoader.Instance is used below.
        UtilsGame.addComponent<WWWLoader>(gameObject);

        Action<WWW> onFinish = delegate(WWW www){
            ConfigFileParser.Instance.parseWithFileContent(www.text);
			WWWLoader.Instance.dispose(www.url);
			addLoadPercent(0.01f);
			CfgFileParserComplete();
		};

		Action<WWW> onExtFinish = delegate(WWW www){
			ConfigFileParser.Instance.parseWithFileContent(www.text);
			WWWLoader.Instance.dispose(www.url);
			addLoadPercent(0.01f);
            // The language override is checked after the main file and again after the extension
            // file, in CfgFileParserComplete.
            checkMutilLanguage();

            string configExtPath = FileUtils.getConfigExtPath();
            WWWLoader.Instance.load(configExtPath, onFinish, delegate(string error) {
                WWWLoader.Instance.load(FileUtils.getDefaultConfigExtPath(), onFinish, null, 10f);
                }, 10f);
		};

        string configPath = FileUtils.getConfigPath ();
        if (DebugUtil.isDebug()) {
            configPath = FileUtils.getAppFilePath("debug_config.ini");
        }

        WWWLoader.Instance.load(configPath, onExtFinish, null, 10f);
	}

	/// <summary>
	/// Runs after both config files. It parses hosts, re-applies the language override, then starts
	/// the review check, which leads on to the CDN lookup and SDK init.
	/// </summary>
	private void CfgFileParserComplete()
	{
		HostUtilInternal.parserHost ();
        checkMutilLanguage();
        checkiOSReview();
    }

    private void checkMutilLanguage()
    {
        // The language is forced only when this value is exactly "1" and a default language is
        // set. Convert.ToInt32 throws FormatException if that value is not numeric.
        string mutilOff = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_MUTIL_LANGUAGE_OFF");
        if (!string.IsNullOrEmpty(mutilOff) && mutilOff.Equals("1"))
        {
            string defaultLan = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_DEFAULT_LANGUAGE");
            if (!string.IsNullOrEmpty(defaultLan))
            {
                GameLanguageInternal.Instance.forceSetLan(Convert.ToInt32(defaultLan));
            }
        }
    }

	/// <summary>
	/// Enters EWaitSdk, so Update idles until SdkInitComplete, passed as the callback, moves to
	/// ECheckVersion. Crash reporting starts here because config is available by now. The tips
	/// label appears for three channel types, if the scene has it.
	/// </summary>
	private void SdkInit()
	{
		m_curState = LauncherState.EWaitSdk;
		PlatformManager.Instance.initPlatform();
		PlatformManager.Instance.initSdk(SdkInitComplete);
        FacebookHelper.instance.initFB(null);

        initBugly();

        if (PlatformManager.Instance.curPlatform.channelType == PlatformChannelType.Android_Alvenix || PlatformManager.Instance.curPlatform.channelType == PlatformChannelType.IOS_Alvenix || PlatformManager.Instance.curPlatform.channelType == PlatformChannelType.Android_Alvenix_YYB)
        {
            if (m_cnTips != null)
            {
                m_cnTips.text = ConfigFileParser.Instance.getValue("MESSAGE", "CONFIG_OF_CN_TIPS_MSG");
                m_cnTips.gameObject.SetActive(true);
            }
        }
    }
    public void SdkInitComplete() {
        addLoadPercent(0.01f);
        m_loadLabel.text = ConfigFileParser.Instance.getValue("MESSAGE", "VERSIONUP_MSG_DOWN_VERSION_FILE");
        m_curState = LauncherState.ECheckVersion;
    }

	/// <summary>
	/// Completes at once when the platform needs no expansion file, when the expansion path is
	/// null, or when the main file is found. Otherwise it starts the fetch and switches to
	/// EObbCheck, where ObbFetching polls.
	/// </summary>
	public void ObbFetchInit() {
		if (PlatformManager.Instance.curPlatform.NeedFetchObb) {
			string expPath = GooglePlayDownloader.GetExpansionFilePath();
			if (expPath == null) {
				ObbCheckComplete();
				return;
			}
			
			string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			if (mainPath != null) {
				ObbCheckComplete();
				return;
			}
			GooglePlayDownloader.FetchOBB();
			m_curState = LauncherState.EObbCheck;
		} else {
			ObbCheckComplete();
		}
	}

	/// <summary>
	/// Polled every frame. Once the main file path exists, it switches to EObbLoad, which has no
	/// case in Update, so the coroutine is started only once.
	/// </summary>
	public void ObbFetching() {
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		if (mainPath != null) {
			m_curState = LauncherState.EObbLoad;
			StartCoroutine ("loadObb");
        }
    }

	IEnumerator loadObb() {

		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		string uri = "file://" + mainPath;
		WWW www = WWW.LoadFromCacheOrDownload(uri, 0);
		yield return www;
		if (www.error != null) {
			m_loadLabel.text = www.error;
		} else {
			ObbCheckComplete();
		}
	}

	/// <summary>
	/// Accepts at most one call per two seconds of real time. Example: after a call accepted at
	/// 10.0 s, a call at 11.5 s is ignored. Because lastCheckTime starts at 0, a call in the first
	/// two seconds after startup is also ignored.
	/// </summary>
	public void ObbCheckComplete() {
		if (Time.realtimeSinceStartup - lastCheckTime > 2) {
			m_loadLabel.text = ConfigFileParser.Instance.getValue("MESSAGE", "VERSIONUP_MSG_DOWN_VERSION_FILE");
			m_curState = LauncherState.ECheckVersion;
			lastCheckTime = Time.realtimeSinceStartup;
		}
	}
	
	/// <summary>
	/// Adds the version-update component, wires its completion callback, then waits in
	/// EVersionUpdate until CheckVersionComplete sets ELoadAssembly.
	/// </summary>
	private void CheckVersion()
	{
        Version.VersionUpdateWnd versionUpdata = gameObject.AddComponent<Version.VersionUpdateWnd>();
        versionUpdata.onUpdateComplete = this.CheckVersionComplete;
        m_curState = LauncherState.EVersionUpdate;
    }

	public void CheckVersionComplete() {
		m_curState = LauncherState.ELoadAssembly;
		m_loadLabel.text = ConfigFileParser.Instance.getValue("MESSAGE", "VERSIONUP_MSG_VERSIONUP_FINISH");
		addLoadPercent(0.01f);
	}
	
	private void LoadAssembly()
	{	
		addLoadPercent (0.01f);

        LoadAssemblyCommon();
    }

	/// <summary>
	/// Sets EGameStart first, then scans the loaded assemblies by name. If none matches, assembly
	/// keeps its previous value.
	/// </summary>
	void LoadAssemblyCommon() {
		m_curState = LauncherState.EGameStart;
		
		var assemblyName = "Assembly-CSharp";
		AppDomain domain = AppDomain.CurrentDomain;
		Assembly[] assemblies = domain.GetAssemblies();
		foreach (Assembly tmp in assemblies) {
			if (tmp.GetName ().Name.Equals (assemblyName)) {
				assembly = tmp;
				break;
			}
		}
	}
	
	/// <summary>
	/// Destroys the loading root immediately, unlike destroyLoadWnd, and leaves the widget fields
	/// as they are.
	/// </summary>
	public void DestoryUI()
	{
		if (m_defaultLoad != null) {
			DestroyImmediate (m_defaultLoad);
		}
		
		m_defaultLoad = null;
	}
	/// <summary>
	/// Adds the GameStart type from the found assembly as a component, then enters EGameRunning,
	/// which has no case in the switch.
	/// </summary>
	private void GameStart()
	{
		addLoadPercent (0.01f);
        gameObject.AddComponent(assembly.GetType("GameStart"));
        m_curState = LauncherState.EGameRunning;
    }
	
	/// <summary>
	/// Switches only from running to the internal update. Calls in any other state are ignored.
	/// </summary>
	public void startVersionUpInternal() {
		if (m_curState == LauncherState.EGameRunning) {
			m_curState = LauncherState.EGameVersionUpdateInternal;
		}
	}
	
	/// <summary>
	/// Returns to running only from the internal-update state.
	/// </summary>
	public void finishVersionUpInternal() {
		if (m_curState == LauncherState.EGameVersionUpdateInternal) {
			m_curState = LauncherState.EGameRunning;
		}
	}
	
	public bool isVersionUpInternal() {
		return m_curState == LauncherState.EGameVersionUpdateInternal;
	}
	#endregion

	private void initHelpShift() {
    }

    public void OnApplicationPause(bool pause) {
		FacebookHelper.instance.OnApplicationPause (pause);
	}

    private void initFromNative()
    {
        AppsFlyerUtils.log_first_launch();
    }

    /// <summary>
    /// Fetches the review flag. On a load error it retries with HostUtilInternal.fetchUrl(url,
    /// lastUrl) until loop exceeds 5, so up to six requests are made. A missing URL or exhausted
    /// retries go straight to bundleDownloadCheck.
    /// </summary>
    private void checkiOSReview(string lastReviewUrl = "", int loop = 0)
    {
        m_curState = LauncherState.EWaitReviewCheck;
        string url = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_REVIEW_FLAG_URL");
        if (string.IsNullOrEmpty(url))
        {
            bundleDownloadCheck();
            return;
        }
        if ( loop > 5 )
        {
            bundleDownloadCheck();
            return;
        }
        if (!string.IsNullOrEmpty (lastReviewUrl))
		{
			url = HostUtilInternal.fetchUrl(url, lastReviewUrl);
		}
        WWWLoader.Instance.load(url, delegate (WWW www){
            if (www.isDone && www.text.Equals("1")) {
                isIOSReview = true;
            }
            WWWLoader.Instance.dispose(www.url);
            bundleDownloadCheck();
        }, delegate (string error){
            checkiOSReview(url, loop + 1);
        }, 10f);
    }

    private void bundleDownloadCheck() {
        GetCDNUrl(string.Empty, 0);
    }

    /// <summary>
    /// Always resets cdnUrl to the config default first. A remote lookup happens only when a lookup
    /// URL is configured and the device is in review or its system language is Simplified Chinese.
    /// Otherwise the launcher moves straight to ESdkInit.
    /// </summary>
    private void GetCDNUrl(string lastUrl = "", int loop = 0)
    {
        cdnUrl = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_DEFAULT_CDN_URL");
        string getCdnUrl = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_GET_CDN_URL");
        if (string.IsNullOrEmpty(getCdnUrl))
        {
            m_curState = LauncherState.ESdkInit;
            return;
        }

        if (isIOSReview)
        {
            loop = 0;
            getCdnUrl += "review";
        }
        else if (GameLanguageInternal.Instance.getSystemLanguage() != SystemLanguage.ChineseSimplified)
        {
            m_curState = LauncherState.ESdkInit;
            return;
        }

        if ( loop > 5 )
        {
            m_curState = LauncherState.ESdkInit;
            return;
        }
        if (!string.IsNullOrEmpty(lastUrl))
        {
            getCdnUrl = HostUtilInternal.fetchUrl(getCdnUrl, lastUrl);
        }
        if (string.IsNullOrEmpty(getCdnUrl))
        {
            m_curState = LauncherState.ESdkInit;
        }
        else {
            WWWLoader.Instance.load(getCdnUrl, delegate (WWW www) {
                if (www.isDone)
                {
                    // The reply is used only if it starts with "http". The configured CDN path is
                    // then appended to it.
                    if (www.text.StartsWith("http"))
                    {
                        cdnUrl = www.text + ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_DEFAULT_CDN_PATH");
                    }
                }
                WWWLoader.Instance.dispose(www.url);
                // Every completed request moves on to ESdkInit. A reply that does not start with
                // "http" leaves the default CDN in place.
                m_curState = LauncherState.ESdkInit;
            }, delegate (string error) {
                GetCDNUrl(getCdnUrl, loop + 1);
            }, 10f);
        }
    }

    public static string getCDNUrl()
    {
        return cdnUrl;
    }

    public static void setCDNUrl(string url) {
        cdnUrl = url;
    }
}

namespace Version
{
    /// <summary>
    /// Standalone alert. show fills the labels, stores the callbacks and activates the window. onOk
    /// and onCancel hide the window, then run their callback. The callbacks are not cleared, so
    /// they remain until the next show.
    /// </summary>
    public class AlertWnd : IxleVoMonoBehaviour
    {

        public UILabel lblTitle;
        public UILabel lblOk;
        public UILabel lblCancel;
        public UILabel lblInfo;

        private System.Action m_okFunc;
        private System.Action m_cancelFunc;

        public void show(string title, string message, string strOk, string strCancel, System.Action okFunc = null, System.Action cancelFunc = null)
        {
            lblTitle.text = title;
            lblInfo.text = message;
            lblOk.text = strOk;
            lblCancel.text = strCancel;

            m_okFunc = okFunc;
            m_cancelFunc = cancelFunc;
            this.gameObject.SetActive(true);
        }

        public void onOk()
        {
            close();
            if (m_okFunc != null)
            {
                m_okFunc();
            }
        }

        public void onCancel()
        {
            close();
            if (m_cancelFunc != null)
            {
                m_cancelFunc();
            }
        }

        void close()
        {
            this.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Downloads one file from the CDN under its vmd5 folder, keeps the bytes in memory, and can
    /// unzip through ZipHelper in repeated steps. Reported progress weights the download at 0.8 and
    /// the unzip at 0.2, so the two sum to 1.
    /// </summary>
    public class FileDownloadJob
    {

        /// <summary>
        /// Timeout passed to WWWLoader.load, far longer than the 10 used for config requests.
        /// </summary>
        const int WaitingTime = 300;

        /// <summary>
        /// In this class only LOADING, FINISHED and WRITE_ERROR are assigned. The other values are
        /// reached only through the state setter.
        /// </summary>
        public enum LoadingState
        {
            WAITLOAD,
            LOADING,
            WAITWRITE,
            WRITING,
            WRITE_FINISHED,
            UNZIP,
            FINISHED,
            WRITE_ERROR,
        }

    // 数据成员
        private LoadingState m_state;
        private string m_filePath;
        private byte[] m_data;
        private ulong m_size;
        private string m_vmd5;

        string url;
        float lastProcess;
        int downLoadSize;

        private ZipHelper m_zipHelper;
        int zipLoop;

        /// <summary>
        /// Builds the URL as CDN base / vmd5 / filePath, and deletes the local copy first,
        /// reporting an exception if the file is still there. On a load error, run is called again
        /// with the same callback. On success the bytes are stored, progress is set to 1, and
        /// loaded runs before the loader is disposed.
        /// </summary>
        public void run(System.Action<FileDownloadJob> loaded)
        {
            System.Action<WWW> onFinish = delegate(WWW loader)
            {
                m_data = loader.bytes;
                lastProcess = 1;
                downLoadSize = m_data.Length;
                if (loaded != null)
                {
                    loaded(this);
                }
                WWWLoader.Instance.dispose(loader.url);
            };
            System.Action<string> onErorr = delegate(string error)
            {
                this.run(loaded);
            };

            url = GameLauncher.getCDNUrl() + "/" + m_vmd5 + "/" + m_filePath;
            string localFile = FileUtils.getSaveFilePath() + m_filePath;
            FileUtils.delFile(localFile);
            if (File.Exists(localFile))
            {
                BuglyAgent.ReportException("file cannot remove", m_filePath + "can't be remove!!!!!", string.Empty);
            }

            WWWLoader.Instance.load(url, onFinish, onErorr, WaitingTime);
            m_state = LoadingState.LOADING;

        }

        /// <summary>
        /// While the loader still holds the request, its progress is read. After disposal, the last
        /// value is kept. Example: half downloaded gives 0.5 × 0.8 = 0.4.
        /// </summary>
        public float getProcess()
        {
            WWW www = WWWLoader.Instance.getWWW(url);
            if (www != null)
            {
                lastProcess = www.progress;
            }

            return lastProcess * 0.8f;
        }

        /// <summary>
        /// Expected size times the download fraction, truncated. Example: a size of 2000 at 0.25
        /// progress gives 500.
        /// </summary>
        public int getDownloadSize()
        {
            return (int)(m_size * lastProcess);
        }

        /// <summary>
        /// Frees the downloaded bytes. After this, data returns null.
        /// </summary>
        public void clear()
        {
            m_data = null;
        }

        public string vmd5
        {
            get
            {
                return m_vmd5;
            }
            set
            {
                m_vmd5 = value;
            }
        }

        public string filePath
        {
            get
            {
                return m_filePath;
            }
            set
            {
                m_filePath = value;
            }
        }

        public LoadingState state
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
            }
        }

        public ulong size
        {
            get
            {
                return m_size;
            }
            set
            {
                m_size = value;
            }
        }

        public int downloadsize
        {
            get
            {
                return downLoadSize;
            }
        }

        public byte[] data
        {
            get
            {
                return m_data;
            }
        }

    /// <summary>
    /// Note the argument order: ZipHelper.init receives target first.
    /// </summary>
    public bool initZip(string source, string target)
        {
            m_zipHelper = new ZipHelper();
            return m_zipHelper.init(target, source);
        }

        /// <summary>
        /// Runs one decompression step per call. A true result means FINISHED, false means UNZIP is
        /// still in progress, and any exception is discarded and turned into WRITE_ERROR.
        /// </summary>
        public LoadingState unZipLoop()
        {
            try
            {
                bool _ret = m_zipHelper.DecompressLoop();
                if (_ret == true)
                {
                    m_state = LoadingState.FINISHED;
                    return LoadingState.FINISHED;
                }
                else
                {
                    return LoadingState.UNZIP;
                }
            }
            catch (Exception)
            {
                m_state = LoadingState.WRITE_ERROR;
                return LoadingState.WRITE_ERROR;
            }
        }

        /// <summary>
        /// Does nothing if initZip was never called.
        /// </summary>
        public void destoryUnZip()
        {
            if (m_zipHelper != null)
            {
                m_zipHelper.uninit();
            }
        }

        /// <summary>
        /// Returns 0 before initZip.
        /// </summary>
        public float getunZipProcess()
        {
            if (m_zipHelper != null)
            {
                return m_zipHelper.getProcess() * 0.2f;
            }

            return 0;
        }

    }
}
