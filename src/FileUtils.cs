/*
 * Path and disk helpers. Read-only assets are addressed under StreamingAssets, while the writable
 * data and bundle folders sit under persistentDataPath and are computed once, then cached in
 * static fields. The save helpers normalise backslashes, create the parent folder, replace any
 * existing file and turn every exception into a logged false result. Config file names are built
 * from the language short code supplied by GameLanguageInternal.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public sealed class FileUtils
{
	public static readonly string ASSET_ROOT_PATH = Application.streamingAssetsPath + "/";

	private static string m_savePath = null;

	private static string m_bundlePath = null;

	private static byte[] m_buffer = new byte[102400];

	public static string[] customSDcardPath = new string[] {
		"/storage/sdcard1",
		"/storage/sdcard2",
		"/storage/sdcard0",
		"/mnt/sdcard",
		"/mnt/sdcard2",
		"/sdcard"
	};

	private static int load_unity_res (byte[] input, int inputLens, byte[] output, string fileName)
	{
		return inputLens;
	}

	/// <summary>
	/// Cuts at the last dot, so "a/b.c.txt" gives "a/b.c". A path with no dot passes -1 to
	/// Substring, which throws.
	/// </summary>
	public static string getFilePathWithoutExtention (string path)
	{
		return path.Substring (0, path.LastIndexOf ("."));
	}

	/// <summary>
	/// Keeps the text after the last forward slash, so "x/y/z.png" gives "z.png". With no slash, -1
	/// + 1 = 0 and the whole string is returned.
	/// </summary>
	public static string getFileName (string path)
	{
		return path.Substring (path.LastIndexOf ("/") + 1);
	}

	public static string getAppFilePath (string relativePath)
	{
		return FileUtils.ASSET_ROOT_PATH + relativePath;
	}

	/// <summary>
	/// Computed on the first call and reused for the rest of the run; the result always resolves to
	/// persistentDataPath + "/Data/".
	/// </summary>
	public static string getSaveFilePath ()
	{
		if (string.IsNullOrEmpty (FileUtils.m_savePath)) {
			string sdCardPath = FileUtils.getSDCardPath ();
			if (Directory.Exists (sdCardPath)) {
				FileUtils.m_savePath = Application.persistentDataPath + "/Data/";
			} else {
				FileUtils.m_savePath = Application.persistentDataPath + "/Data/";
			}
		}
		return FileUtils.m_savePath;
	}

	/// <summary>
	/// Cached the same way as getSaveFilePath; resolves to persistentDataPath + "/Bundle/".
	/// </summary>
	public static string getBundleFilePath ()
	{
		if (string.IsNullOrEmpty (FileUtils.m_bundlePath)) {
			string sdCardPath = FileUtils.getSDCardPath ();
			if (Directory.Exists (sdCardPath)) {
				FileUtils.m_bundlePath = Application.persistentDataPath + "/Bundle/";
			} else {
				FileUtils.m_bundlePath = Application.persistentDataPath + "/Bundle/";
			}
		}
		return FileUtils.m_bundlePath;
	}

	public static string getSDCardPath ()
	{
		return Application.persistentDataPath + "/";
	}


	/// <summary>
	/// Recurses into child folders first so each folder is empty before Directory.Delete runs. A
	/// file that fails to delete is logged and skipped, and the final non-empty folder delete then
	/// fails and is logged too.
	/// </summary>
	public static void deleteDirectory (string rootPath)
	{
		if (Directory.Exists (rootPath)) {
			DirectoryInfo directoryInfo = new DirectoryInfo (rootPath);
			DirectoryInfo[] directories = directoryInfo.GetDirectories ();
			for (int i = 0; i < directories.Length; i++) {
				DirectoryInfo subDirectory = directories [i];
				FileUtils.deleteDirectory (subDirectory.FullName);
			}
			FileInfo[] files = directoryInfo.GetFiles ();
			for (int j = 0; j < files.Length; j++) {
				FileInfo fileInfo = files [j];
				try {
					File.Delete (fileInfo.FullName);
				} catch (Exception ex) {
					LoggerHelper.Except (ex);
				}
			}
			try {
				Directory.Delete (rootPath);
			} catch (Exception ex) {
				LoggerHelper.Except (ex);
			}
		}
	}

	public static bool saveFile (string filePath, string content)
	{
		bool result = false;
		try {
			// Null content is written as an empty file instead of failing.
			if (content == null) {
				content = string.Empty;
			}
			LoggerHelper.Debug ("saveFile.." + filePath);
			// For example, "dir\sub\f.txt" becomes "dir/sub/f.txt", giving the folder "dir/sub/".
			// A bare file name gives an empty folder string, whose creation throws, so the call
			// returns false.
			filePath = filePath.Replace ("\\", "/");
			int slashIndex = filePath.LastIndexOf ("/");
			string path = filePath.Substring (0, slashIndex + 1);
			if (!Directory.Exists (path)) {
				Directory.CreateDirectory (path);
			}
			// The old file has to be removed first because FileMode.CreateNew throws if the file
			// still exists.
			if (File.Exists (filePath)) {
				File.Delete (filePath);
			}
			using (FileStream fileStream = new FileStream (filePath, FileMode.CreateNew)) {
				StreamWriter streamWriter = new StreamWriter (fileStream);
				streamWriter.Write (content);
				streamWriter.Flush ();
				streamWriter.Close ();
				fileStream.Close ();
			}
			result = true;
		} catch (Exception ex) {
			LoggerHelper.Except (ex);
			result = false;
		}
		return result;
	}

	public static void delFile (string path)
	{
		path = path.Replace ("\\", "/");
		if (File.Exists (path)) {
			File.Delete (path);
		}
	}

	public static bool saveFile (string filePath, byte[] buffer)
	{
		bool result = false;
		try {
			LoggerHelper.Debug ("saveFile.." + filePath);
			filePath = filePath.Replace ("\\", "/");
			int slashIndex = filePath.LastIndexOf ("/");
			string path = filePath.Substring (0, slashIndex + 1);
			if (!Directory.Exists (path)) {
				Directory.CreateDirectory (path);
			}
			if (File.Exists (filePath)) {
				File.Delete (filePath);
			}
			using (FileStream fileStream = new FileStream (filePath, FileMode.Create)) {
				BinaryWriter binaryWriter = new BinaryWriter (fileStream);
				binaryWriter.Write (buffer);
				binaryWriter.Flush ();
				binaryWriter.Close ();
				fileStream.Close ();
			}
			result = true;
		} catch (Exception ex) {
			LoggerHelper.Except (ex);
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Multiplies the block size by the available block count from Android StatFs; a negative
	/// product is reported as long.MaxValue.
	/// </summary>
	public static long getFreeSpace (string path)
	{
		using (AndroidJavaObject statFs = new AndroidJavaObject ("android.os.StatFs", new object[] {path
			})) {
			long blockSize = statFs.Call<int> ("getBlockSize", new object[0]);
			long availableBlocks = statFs.Call<int> ("getAvailableBlocks", new object[0]);
			long freeBytes = blockSize * availableBlocks;
			if (freeBytes < 0L) {
				freeBytes = long.MaxValue;
			}
			return freeBytes;
		}
	}

	public static byte[] loadRes (byte[] input, string fileName)
	{
		return input;
	}

	public static string getConfigPath ()
	{
		return FileUtils.getAppFilePath ("config.ini");
	}

	public static string getDefaultConfigExtPath ()
	{
		// For example, EN gives "config_extend_en.ini" under the StreamingAssets root. The
		// parameterless getConfigExtPath does the same with AppConfig.Language, so ZH_TW gives
		// "config_extend_tw.ini".
		string configExtPath = FileUtils.getConfigExtPath (ELanguage.EN);
		return FileUtils.getAppFilePath (configExtPath);
	}

	public static string getConfigExtPath ()
	{
		string configExtPath = FileUtils.getConfigExtPath (AppConfig.Language);
		return FileUtils.getAppFilePath (configExtPath);
	}

	public static string getConfigExtPath (ELanguage lan)
	{
		string lanShort = GameLanguageInternal.Instance.getLanShort (lan);
		return string.Format ("config_extend_{0}.ini", lanShort);
	}
}
