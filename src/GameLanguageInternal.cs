/*
 * Chooses the game language and publishes it to AppConfig.Language. A choice saved under
 * LanguageSettingKey wins; otherwise the device language is mapped to ELanguage, using the Android
 * locale's ISO3 code when Unity cannot name the language. getLanShort turns a language into the
 * short code that FileUtils uses in per-language config file names. The single instance is created
 * lazily on first access.
 */
using System;
using UnityEngine;

public class GameLanguageInternal
{
	private readonly string LanguageSettingKey = "LanguageSettingKey";

	private readonly bool isOpen = true;

	private static GameLanguageInternal m_instance;

	private ELanguage m_currentLan = ELanguage.EN;

	public static GameLanguageInternal Instance {
		get {
			if (GameLanguageInternal.m_instance == null) {
				GameLanguageInternal.m_instance = new GameLanguageInternal ();
			}
			return GameLanguageInternal.m_instance;
		}
	}

	public void init ()
	{
		// The stored int is cast straight to ELanguage. With no stored value, and isOpen fixed at
		// true, the system language decides.
		if (PlayerPrefs.HasKey (this.LanguageSettingKey)) {
			this.m_currentLan = (ELanguage)PlayerPrefs.GetInt (this.LanguageSettingKey);

		} else if (this.isOpen) {
			SystemLanguage systemLanguage = this.getSystemLanguage ();
			switch (systemLanguage) {
			case SystemLanguage.Chinese:
			case SystemLanguage.ChineseSimplified:
				this.m_currentLan = ELanguage.ZH_CN;
				break;
			case SystemLanguage.ChineseTraditional:
				this.m_currentLan = ELanguage.ZH_TW;
				break;
			case SystemLanguage.Korean:
				this.m_currentLan = ELanguage.KO;
				break;
			case SystemLanguage.Japanese:
				this.m_currentLan = ELanguage.JA;
				break;
			case SystemLanguage.Arabic:
				this.m_currentLan = ELanguage.AR;
				break;
			case SystemLanguage.French:
				this.m_currentLan = ELanguage.FR;
				break;
			case SystemLanguage.Russian:
				this.m_currentLan = ELanguage.RU;
				break;
			case SystemLanguage.German:
				this.m_currentLan = ELanguage.DE;
				break;
			case SystemLanguage.Turkish:
				this.m_currentLan = ELanguage.TR;
				break;
			case SystemLanguage.Spanish:
				this.m_currentLan = ELanguage.ES;
				break;
			case SystemLanguage.Portuguese:
				this.m_currentLan = ELanguage.PT;
				break;
			case SystemLanguage.Indonesian:
				this.m_currentLan = ELanguage.INA;
				break;
			case SystemLanguage.Vietnamese:
				this.m_currentLan = ELanguage.VN;
				break;
			case SystemLanguage.Thai:
				this.m_currentLan = ELanguage.TH;
				break;
			case SystemLanguage.Italian:
				this.m_currentLan = ELanguage.IT;
				break;
			case SystemLanguage.Dutch:
				this.m_currentLan = ELanguage.DU;
				break;
			case SystemLanguage.Polish:
				this.m_currentLan = ELanguage.PO;
				break;
			// Languages outside this list go to getUnknownLanguage. For example, an Android device
			// that reports Unknown with ISO3 code "heb" becomes Hebrew in getSystemLanguage,
			// matches no case here, and ends up as EN.
			default:
				this.m_currentLan = getUnknownLanguage ();
				break;
			}
		}
		AppConfig.Language = this.m_currentLan;
	}

	/// <summary>
	/// Updates the current language only when it differs, but always saves the raw int, so this
	/// choice overrides detection on every later init.
	/// </summary>
	public void forceSetLan (int lan)
	{
		ELanguage eLanguage = (ELanguage)lan;
		if (AppConfig.Language != eLanguage) {
			AppConfig.Language = eLanguage;
			this.m_currentLan = eLanguage;
		}
		PlayerPrefs.SetInt (this.LanguageSettingKey, lan);
		PlayerPrefs.Save ();
	}

	public string getLanShort (ELanguage lan)
	{
		// Any unlisted value, including EN, falls through to "en"; note that ZH_CN maps to "zh"
		// and ZH_TW to "tw".
		switch (lan) {
		case ELanguage.AR:
			return "ar";
		case ELanguage.KO:
			return "ko";
		case ELanguage.JA:
			return "ja";
		case ELanguage.FR:
			return "fr";
		case ELanguage.RU:
			return "ru";
		case ELanguage.DE:
			return "de";
		case ELanguage.TR:
			return "tr";
		case ELanguage.ES:
			return "es";
		case ELanguage.PT:
			return "pt";
		case ELanguage.ZH_CN:
			return "zh";
		case ELanguage.ZH_TW:
			return "tw";
		case ELanguage.INA:
			return "in";
		case ELanguage.TH:
			return "th";
		case ELanguage.VN:
			return "vn";
		case ELanguage.IT:
			return "it";
		case ELanguage.DU:
			return "du";
		case ELanguage.PO:
			return "po";
		case ELanguage.MA:
			return "ma";
		default:
			return "en";
		}
	}

	public ELanguage getUnknownLanguage ()
	{
		string iso3Language = getISO3Language ();
		// Only the Malay ISO3 codes "may" and "msa" map to MA. Anything else, including the empty
		// string returned off Android, gives EN.
		if (iso3Language.StartsWith ("may") || iso3Language.StartsWith ("msa")) {
			return ELanguage.MA;
		}
		return ELanguage.EN;
	}

	public SystemLanguage getSystemLanguage ()
	{
		SystemLanguage systemLanguage = Application.systemLanguage;

		// ISO3 codes are checked only on Android and only when Unity reports Unknown: "ind" gives
		// Indonesian, "heb" gives Hebrew, and anything else stays Unknown.
		if (Application.platform == RuntimePlatform.Android
			&& systemLanguage == SystemLanguage.Unknown) {
			string iso3Language = getISO3Language ();
			if (iso3Language.StartsWith ("ind")) {
				return SystemLanguage.Indonesian;
			} else if (iso3Language.StartsWith ("heb")) {
				return SystemLanguage.Hebrew;
			}
		}
		return systemLanguage;
	}

	/// <summary>
	/// Reads java.util.Locale.getDefault().getISO3Language() through the Android Java bridge; other
	/// platforms get an empty string.
	/// </summary>
	public static string getISO3Language ()
	{
		if (Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass localeClass = new AndroidJavaClass ("java/util/Locale");
			AndroidJavaObject defaultLocale = localeClass.CallStatic<AndroidJavaObject> ("getDefault", new object[0]);
			return defaultLocale.Call<string> ("getISO3Language", new object[0]);
		}
		return string.Empty;
	}
}
