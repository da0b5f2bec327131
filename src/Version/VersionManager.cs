/*
 * Runs the startup content update as a state machine. It fetches the server version file and
 * compares the big version with the one shipped in the app. It then prepares storage by copying or
 * downloading a resource bundle zip and unpacking it. Last, it diffs the stored files.xml against
 * the new one and downloads and unzips each changed file. Most steps end inside asynchronous load
 * callbacks by setting m_state, and public methods such as doSmallVersionUpdate, procBundleFile,
 * unZipBundleFile, downloadBundleUpdate and onUpdating pick up from the states they leave. Shared
 * data lives in one lazily created instance plus static flags, and per-file progress survives a
 * restart through update.tmp in the save folder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;
using ICSharpCode.SharpZipLib;

namespace Version
{
    public class VersionManager
    {
        /// <summary>
        /// Upper bound on files downloaded at the same time in onUpdating; with 1, files are
        /// fetched strictly one after another.
        /// </summary>
        private const int MAX_WORK_JOB_NUM = 1;
        /// <summary>
        /// Suffix of the bundle zip name; the full name is the bundle version followed by this,
        /// e.g. version 12 gives "12_bundle.zip".
        /// </summary>
        private const string bundle_name = "_bundle.zip";
        /// <summary>
        /// Name of the bundle zip shipped inside the app, copied out by releaseBundleZipToSdCard.
        /// </summary>
        private const string Internal_Bundle_Name = "internal_bundle.zip";
    
        /// <summary>
        /// PlayerPrefs key that writeBundleVerFile sets each time it records a bundle version.
        /// </summary>
        private const string bundle_release_key = "bundle_release_key_0001";
        private const string ios_res_release_key = "ios_res_release_key_0001";

        /// <summary>
        /// Backing field of Instance; Destroy clears it so the next access builds a new manager.
        /// </summary>
        private static VersionManager m_instance;
        /// <summary>
        /// Shared config reader used for every SETTING lookup (version URLs, skip-bundle and
        /// full-resource switches).
        /// </summary>
        private static ConfigFileParser m_cfgFileParser = ConfigFileParser.Instance;
        /// <summary>
        /// File names below are joined onto the app, save or bundle folder paths by plain string
        /// concatenation, so those folder paths must end with a separator.
        /// </summary>
        private static string m_cfgVersionPath = "version.txt";
        private static string m_cfgFilesXmlPath = "files.xml";
        private static string m_cfgInternalFilesXmlPath = "internal_files.xml";
        private static string m_cfgBundleVerPath = "bundle_version.txt";
        private static string m_cfgInternalBundleVerPath = "internal_bundle_version.txt";
        private static string m_cfgNomedia = "nomeida";

        /// <summary>
        /// Version known on this device: bigVersion comes from the app's version.txt, smallVersion
        /// from the stored files.xml.
        /// </summary>
        private VerionInfo m_currentVersion = new VerionInfo();
        /// <summary>
        /// Version announced by the server, filled by parseVersionContent in runDownLoadVersion.
        /// </summary>
        private VerionInfo m_newVersion = new VerionInfo();

        /// <summary>
        /// Set once any file queued for the small update ends in ".dll"; versionUpFinish then asks
        /// for a restart instead of finishing.
        /// </summary>
        private static bool updateContainDll = false;
        /// <summary>
        /// True when compareBundleVersion found storage unprepared and started the release path;
        /// versionUpFinish skips the restart request in that case.
        /// </summary>
        private static bool releaseBundlFlag = false;

        private VersionUpAlertType m_alertType;
        private VersionUpState m_state;

        /// <summary>
        /// URL of the last version-file request that has not yet succeeded; when set, the next
        /// attempt passes it to HostUtilInternal.fetchUrl to choose the URL to try.
        /// </summary>
        private string mLastVersionUrl = string.Empty;

        /// <summary>
        /// Parser of the files.xml currently in storage, set by compareSmallVersion; null means
        /// every new entry is treated as missing.
        /// </summary>
        private FileXmlParser m_curFileXmlParser;
        /// <summary>
        /// Parser of the target files.xml, either downloaded or reused from storage; drives job
        /// creation, cleanup and the progress dump.
        /// </summary>
        private FileXmlParser m_newFileXmlParser;
        /// <summary>
        /// Parser of the files.xml shipped in the app, set by releaseResToSdCard and read by
        /// calcBundleSize and writeInternalBundleVerFile.
        /// </summary>
        private FileXmlParser m_internalFileXmlParser;

        /// <summary>
        /// Keys of the app's files.xml, copied one per load by releaseResToSdCardLoop, with
        /// m_curInternalFileIndex as the next position.
        /// </summary>
        private string[] m_internalFileList;
        private int m_curInternalFileIndex;

        /// <summary>
        /// Raw bytes of the target files.xml, written to storage only when the update completes so
        /// an interrupted update leaves the old list in place.
        /// </summary>
        private byte[] m_newSmallVersionData;
        private byte[] m_currSmallVersionData;

        /// <summary>
        /// Every job keyed by relative file path; each key sits in exactly one of the four lists
        /// below, which move it wait, loading, unzip, finished in that order.
        /// </summary>
        private Dictionary<string, FileDownloadJob> m_JobsDict = new Dictionary<string, FileDownloadJob>();
        private List<string> m_waitLoadJobs = new List<string>();
        private List<string> m_loadingJobs = new List<string>();
        private List<string> m_unzipJobs = new List<string>();
        private List<string> m_finishedJobs = new List<string>();

        /// <summary>
        /// Byte totals for the small update: m_totalSize and m_saveSpaceSize sum size and spaceSize
        /// of all queued files, m_loadedSize counts bytes already downloaded or restored from
        /// update.tmp.
        /// </summary>
        private ulong m_totalSize;
        private ulong m_loadedSize;
        private ulong m_saveSpaceSize;
        /// <summary>
        /// Number of jobs fixed by doSmallVersionUpdate; onUpdating treats the update as done when
        /// m_finishedJobs reaches it.
        /// </summary>
        private int m_totalJobCount;

        /// <summary>
        /// Unpacker for the bundle zip, created in procBundleFile and advanced in steps by
        /// unZipBundleFile.
        /// </summary>
        private ZipHelper m_zipHelper;
        /// <summary>
        /// When true the bundle zip is not fetched; storage is prepared from the files already
        /// released and the stored list.
        /// </summary>
        private static bool mSkipDownloadBundle = false;
        private float zipLastProcess = 0f;
        private ZipHelper m_internalZh;
        public VersionManager()
        {
            // A launcher that itself downloads the bundle forces the bundle path here; otherwise
            // the config value "1" turns skipping on.
            if (GameLauncher.isBundleDownload)
            {
                mSkipDownloadBundle = false;
            }
            else
            {
                mSkipDownloadBundle = m_cfgFileParser.getValue("SETTING", "CONFIG_OF_SKIP_DOWNLOAD_BUNDLE") == "1";
            }
        }
        /// <summary>
        /// Lazily builds the single shared manager on first access; the constructor reads config at
        /// that moment.
        /// </summary>
        public static VersionManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new VersionManager();
                }
                return m_instance;
            }
        }

        /// <summary>
        /// Only drops the static reference; instance fields stay as they were, and the static flags
        /// keep their values until a new constructor or compareLocalVersion resets them.
        /// </summary>
        public void Destroy()
        {
            if (m_instance != null)
            {
                m_instance = null;
            }
        }

        public VerionInfo getCurVersion()
        {
            return m_currentVersion;
        }

        /// <summary>
        /// Per-frame driver of the small update. Unzipping takes priority: while any job is
        /// unzipping, no new download starts. Once every job is finished, the update is completed
        /// and the new files.xml is saved.
        /// </summary>
        public void onUpdating()
        {
            if (m_finishedJobs.Count == m_totalJobCount)
            {
                versionUpFinish(true, true, VersionUpState.FINISN);
                return;
            }

            if (m_unzipJobs.Count > 0)
            {
                // Only the first unzip job is advanced per call; the break after it also keeps the
                // loop from continuing over a list it just changed.
                foreach (string filePath in m_unzipJobs)
                {
                    FileDownloadJob job = m_JobsDict[filePath];

                    FileDownloadJob.LoadingState state = job.unZipLoop();

                    if (state == FileDownloadJob.LoadingState.FINISHED)
                    {
                        // The downloaded archive is removed only after a full unzip, so an
                        // interrupted unzip can still find it.
                        FileUtils.delFile(FileUtils.getSaveFilePath() + job.filePath + ".zip");

                        m_unzipJobs.Remove(job.filePath);
                        m_finishedJobs.Add(job.filePath);

                        // Progress is written after each file, so a restart resumes with this file
                        // counted as done.
                        dumpFinishedFile();
                        job.destoryUnZip();
                    }
                    else if(state == FileDownloadJob.LoadingState.WRITE_ERROR)
                    {
                        job.destoryUnZip();
                        // A write error ends the whole update through versionUpFinish, which
                        // clears every job list.
                        onVersionUpFailOp(false, VersionUpState.FAILED_ON_UNZIP);
                    }
                    break;
                }
            }
            else
            {
                // Starts queued downloads in list order until MAX_WORK_JOB_NUM are running; with
                // the limit 1, a file starts only after the previous one has left the loading
                // list.
                while (m_loadingJobs.Count < MAX_WORK_JOB_NUM)
                {
                    if (m_waitLoadJobs.Count > 0)
                    {
                        FileDownloadJob job = m_JobsDict[m_waitLoadJobs[0]];
                        m_loadingJobs.Add(job.filePath);

                        job.run(onFileDownloadFinish);
                        m_waitLoadJobs.RemoveAt(0);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        public bool isUnziping()
        {
            return m_unzipJobs.Count > 0;
        }

        /// <summary>
        /// Entry point of the whole check; everything after the version request continues from
        /// callbacks.
        /// </summary>
        public void runVersionUp()
        {
            runDownLoadVersion();
        }

        /// <summary>
        /// Requests the server version file. Success loads the local version.txt and moves to
        /// compareBigVersionFile. Failure sets DOWN_VER_FILE_ERR.
        /// </summary>
        public void runDownLoadVersion()
        {
            string url = m_cfgFileParser.getValue("SETTING", "CONFIG_OF_COMPARE_VERSION_URL");

            // During store review a separate version address from config replaces the normal one
            // when it is set.
            if (GameLauncher.isIOSReview)
            {
                string reviewUrl = m_cfgFileParser.getValue("SETTING", "CONFIG_OF_REVIEW_COMPARE_VERSION_ADDR");
                if (!string.IsNullOrEmpty(reviewUrl))
                {
                    url = reviewUrl;
                }
            }

            // A leftover mLastVersionUrl means the previous request failed, so the URL is derived
            // from it by fetchUrl.
            if (!string.IsNullOrEmpty(mLastVersionUrl))
            {
                url = HostUtilInternal.fetchUrl(url, mLastVersionUrl);
            }

            mLastVersionUrl = url;

            m_state = VersionUpState.DOWN_VER_FILE;

            Action<WWW> callback = (WWW loader) =>
            {
                m_state = VersionUpState.DOWN_VER_FILE_FINSIH;

                // The lambda sets DOWN_VER_FILE_FINSIH first, then may overwrite it with
                // DOWN_VER_FILE_ERR if the content does not parse.
                bool ret = m_newVersion.parseVersionContent(loader.text);

                WWWLoader.Instance.dispose(loader.url, false);

                if (!ret)
                {
                    m_state = VersionUpState.DOWN_VER_FILE_ERR;
                    return;
                }

                // Cleared only after a good parse, so the next run uses the configured URL again
                // without going through fetchUrl.
                mLastVersionUrl = string.Empty;

                string localVersionURL = FileUtils.getAppFilePath(m_cfgVersionPath);
                WWWLoader.Instance.load(localVersionURL, www =>
                {
                    // The app's own version.txt is the local big version; it is trimmed so a
                    // trailing newline does not change the comparison.
                    m_currentVersion.bigVersion = www.text.Trim();
                    GameLauncher.Instance.setVersion(m_currentVersion.bigVersion);
                    WWWLoader.Instance.dispose(www.url, false);

                    compareBigVersionFile();
                }, null, 10);
            };

            Action<string> fail = error =>
            {
                m_state = VersionUpState.DOWN_VER_FILE_ERR;
            };

            WWWLoader.Instance.load(url, callback, fail, 10);
        }

        /// <summary>
        /// Starts the small update once jobs exist. Free space must cover both the compressed
        /// downloads (m_totalSize) and the unpacked files (m_saveSpaceSize). For example, 20 MB of
        /// zips that unpack to 50 MB need 70 MB.
        /// </summary>
        public void doSmallVersionUpdate()
        {
            if(!isEnoughSpace(m_saveSpaceSize + m_totalSize))
            {
                onVersionUpFailOp(false, VersionUpState.FAILED_ON_SAVE);
                return;
            }

            m_totalJobCount = m_JobsDict.Count;
            // With no jobs there is nothing to download, so the update is completed at once and
            // the new files.xml is saved.
            if (m_totalJobCount == 0)
            {
                versionUpFinish(true, true, VersionUpState.FINISN);
            }
            else
            {
                m_state = VersionUpState.UPDATING;
            }

            LoggerHelper.Info(string.Format("doSmallVersionUpdate count:{0}, finishCount:{1}", m_totalJobCount, m_finishedJobs.Count));
        }

        public void downloadNewPacket()
        {
            UtilsGame.openMarket( m_newVersion.newPacketUrl );
        }

        public string getVersionStr()
        {
            return "v:" + m_newVersion.bigVersion + "-" + m_newVersion.smallVersion;
        }

        public string getNewSmallVersionStr()
        {
            return m_newVersion.smallVersion;
        }

        public VersionUpState state
        {
            get { return m_state; }
            set { m_state = value; }
        }

        public ulong totalSize
        {
            get { return m_totalSize; }
        }

        public ulong loadedSize
        {
            get { return m_loadedSize; }
        }

        //每个job 权值 1
        public float getProcess()
        {
            float curJobProcess = 0.0f;
            foreach (string curJobName in m_loadingJobs)
            {
                FileDownloadJob curJob = m_JobsDict[curJobName];
                curJobProcess += curJob.getProcess();
            }

            foreach (string curJobName in m_unzipJobs)
            {
                FileDownloadJob curJob = m_JobsDict[curJobName];
                curJobProcess += curJob.getunZipProcess();
            }

            return Math.Min(1.0f, (curJobProcess + m_unzipJobs.Count * 0.8f + m_finishedJobs.Count * 1.0f) / m_totalJobCount);
        }

        /// <summary>
        /// Bytes fully downloaded plus the partial bytes of downloads in flight; unzipping does not
        /// add to it.
        /// </summary>
        public ulong getSize()
        {
            ulong sizee = m_loadedSize;
            foreach (string curJobName in m_loadingJobs)
            {
                FileDownloadJob curJob = m_JobsDict[curJobName];
                sizee += (ulong) curJob.getDownloadSize();
            }

            return sizee;
        }

        /// <summary>
        /// Download callback: stores the payload next to its final path with ".zip" appended, frees
        /// the in-memory data, then prepares unzip. Any failure ends the update with isUpdate true,
        /// so finished files are dumped for resume.
        /// </summary>
        private void onFileDownloadFinish(FileDownloadJob loadJob)
        {
            m_loadingJobs.Remove(loadJob.filePath);
            loadJob.state = FileDownloadJob.LoadingState.WAITWRITE;
            // Counted as loaded before the save is attempted, so the size stays in m_loadedSize
            // even when saving fails.
            m_loadedSize += loadJob.size;

            string fileSavePath = FileUtils.getSaveFilePath() + loadJob.filePath + ".zip";

            bool ret = FileUtils.saveFile(fileSavePath, loadJob.data);

            loadJob.clear();

            loadJob.state = ret ? FileDownloadJob.LoadingState.WRITE_FINISHED : FileDownloadJob.LoadingState.WRITE_ERROR;
            if (ret)
            {
                if (loadJob.initZip(fileSavePath, FileUtils.getSaveFilePath()))
                {
                    m_unzipJobs.Add(loadJob.filePath);
                }
                else
                {
                    onVersionUpFailOp(true, VersionUpState.FAILED_ON_SAVE);
                }
            }
            else
            {
                    onVersionUpFailOp(true, VersionUpState.FAILED_ON_SAVE);
            }
        }

        /// <summary>
        /// Sets the space and download size of the bundle. It takes the new file list's totals, or
        /// fixed fallback sizes when no list is parsed, and then subtracts what the app already
        /// ships. For example, a list using 500 MB with 200 MB shipped in the app leaves 300 MB.
        /// </summary>
        private void calcBundleSize()
        {
            if (m_newFileXmlParser != null)
            {
                m_newVersion.bundleSize = m_newFileXmlParser.fileSpaceUsageByte;
                m_newVersion.bundleDownloadSize = m_newFileXmlParser.fileTotalByte;
            }
            else
            {
                m_newVersion.bundleSize = 360 * 1024 * 1024;
                m_newVersion.bundleDownloadSize = 150 * 1024 * 1024;
            }

            if (m_internalFileXmlParser != null)
            {
                m_newVersion.bundleSize -= m_internalFileXmlParser.fileSpaceUsageByte;
                m_newVersion.bundleDownloadSize -= m_internalFileXmlParser.fileTotalByte;
            }
        }

        private void pre_comparebundleversion()
        {
        }

        /// <summary>
        /// Runs once per shipped small version, guarded by a PlayerPrefs key. If the app ships a
        /// newer files.xml than storage holds, it deletes the stored copies of every shipped file
        /// and merges the shipped list into the stored one. It always continues with
        /// tryDownloadSmallVersion, even when the load fails.
        /// </summary>
        private void compareInternalBundleVersion()
        {
            string savePath = FileUtils.getSaveFilePath();
            string sd_small_ver_path = savePath + m_cfgFilesXmlPath;
            if (!File.Exists(sd_small_ver_path))
            {
                tryDownloadSmallVersion();
                return;
            }
            FileXmlParser sdXml = new FileXmlParser();
            sdXml.parseFile(sd_small_ver_path);

            FileXmlParser internalXml = new FileXmlParser();
            WWWLoader.Instance.load(FileUtils.getAppFilePath(m_cfgFilesXmlPath), www =>
            {
                internalXml.parseFile(www.bytes);

                //不是每个版本都需要合并的
                string bundle_version = "internal_resver_" + internalXml.smallVersion;
                if ( string.IsNullOrEmpty(PlayerPrefs.GetString(bundle_version)) )
                {
                    // string.Compare compares versions as text, not as numbers: "9" sorts after
                    // "10" because '9' > '1'.
                    if (string.Compare(sdXml.smallVersion, internalXml.smallVersion) < 0)
                    {
                        foreach (KeyValuePair<string, VersionFile> item in internalXml.fileInfoDict)
                        {
                            // The stored files.xml itself is kept, since it is merged below rather
                            // than replaced.
                            if (!item.Key.Equals(m_cfgFilesXmlPath))
                            {
                                string sdfilepath = savePath + item.Key;
                                FileUtils.delFile(sdfilepath);
                            }
                        }

                        XmlDocument internalXmldoc = new XmlDocument();
                        XmlDocument sdXmlDoc = new XmlDocument();
                        sdXmlDoc.Load(sd_small_ver_path);
                        internalXmldoc.Load(new MemoryStream(www.bytes));
                        FileXmlParser.mergeXml(internalXmldoc, sdXmlDoc, sd_small_ver_path, false);
                    }

                    // The key is set even when storage was not older, so the comparison is not
                    // repeated for this shipped version.
                    PlayerPrefs.SetString(bundle_version, "1");
                    PlayerPrefs.Save();
                }
                tryDownloadSmallVersion();
            }, error =>
            {
                tryDownloadSmallVersion();
            }, 10);
        }

        /// <summary>
        /// Storage counts as prepared only when both the stored files.xml and bundle_version.txt
        /// exist; otherwise the release path runs first and marks releaseBundlFlag.
        /// </summary>
        private void compareBundleVersion()
        {
            string version_path = FileUtils.getBundleFilePath();
            string bundle_ver_path = version_path + m_cfgBundleVerPath;
            string savePath = FileUtils.getSaveFilePath();
            string sd_small_ver_path = savePath + m_cfgFilesXmlPath;

            if (!File.Exists(sd_small_ver_path) || !File.Exists(bundle_ver_path))
            {
                releaseBundlFlag = true;
                releaseResToSdCard();
            }
            else
            {
                compareSmallVersion();
            }
        }

        private void checkDownLoadBundle()
        {
            if (mSkipDownloadBundle)
                SkipDownLoadBundle();
            else
                tryDownLoadBundle();
        }

        /// <summary>
        /// Prepares storage without the bundle. The target file list is written as the stored
        /// files.xml and merged with the released internal list when one exists. The bundle version
        /// is recorded, and the small-version comparison starts at once. This needs
        /// m_newSmallVersionData from tryDownloadSmallVersion or downloadSmallVersion.
        /// </summary>
        private void SkipDownLoadBundle()
        {
            calcBundleSize();
            string savePath = FileUtils.getSaveFilePath();
            string sd_small_ver_path = savePath + m_cfgFilesXmlPath;
            FileUtils.saveFile(sd_small_ver_path, m_newSmallVersionData);

            string sd_internal_small_ver_path = savePath + m_cfgInternalFilesXmlPath;
            if (File.Exists(sd_internal_small_ver_path))
            {
                FileXmlParser.mergeXml(sd_small_ver_path, sd_internal_small_ver_path, sd_small_ver_path, true);
            }
            writeBundleVerFile();
            m_state = VersionUpState.UNZIP_BUNDLE_FINISH;
            compareSmallVersion();
        }

        private void tryDownLoadBundle()
        {
            AppsFlyerUtils.log_download_bundle();
            string version_path = FileUtils.getBundleFilePath();
            string bundle_ver_path = version_path + m_cfgBundleVerPath;

            // A zip already on disk, from an earlier download or a copy, skips the network and
            // goes straight to processing.
            string zipFilePath = TryGetBundleZipFile();
            if (!string.IsNullOrEmpty(zipFilePath))
            {
                m_state = VersionUpState.DOWN_BUNDLE_FINISH;
            }
            else
            {
                calcBundleSize();
                startDowloadBundle();
            }
        }

        /// <summary>
        /// Checks space, then starts the chunked bundle download through BundleDownloader, whose
        /// progress downloadBundleUpdate polls. The URL is CDN/version/version_bundle.zip, so
        /// version 12 gives ".../12/12_bundle.zip".
        /// </summary>
        private void startDowloadBundle(bool retry=false)
        {
            string bundleVersion = m_newVersion.bundleVersion.ToString();
            string bundleNamePlat = bundleVersion + bundle_name;
            string bundlePath = FileUtils.getBundleFilePath();

            if (!Directory.Exists(bundlePath))
            {
                Directory.CreateDirectory(bundlePath);
            }

            string savePath = FileUtils.getSaveFilePath();
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }

            long spaceSize = FileUtils.getFreeSpace(savePath);

            LoggerHelper.Info("startDowloadBundle check space :" + spaceSize + " bundlesize:" + m_newVersion.bundleSize + " download size :" + m_newVersion.bundleDownloadSize);
            // Room is needed for the zip itself and for its unpacked contents at the same time.
            if(spaceSize < m_newVersion.bundleSize + m_newVersion.bundleDownloadSize)
            {
                onVersionUpFailOp(false, VersionUpState.FAILED_ON_SAVE);
                return;
            }

            string zipFilePath = TryGetBundleZipFile();
            if (string.IsNullOrEmpty(zipFilePath))
            {
                string cdnurl = GameLauncher.getCDNUrl();
                string path = cdnurl + "/" + bundleVersion + "/" + bundleNamePlat;
                string file_plat = bundleNamePlat;

                GameLauncher.Instance.setLoadPercent(0f);
                BundleDownloader.Init(path, bundlePath, file_plat, m_newVersion.bundleDownloadSize, retry);

                m_state = VersionUpState.DOWN_BUNDLE_UPDATING;
            }
            else
            {
                m_state = VersionUpState.DOWN_BUNDLE_FINISH;
            }
        }

        /// <summary>
        /// Opens the downloaded zip for unpacking. Only the unpacked size is checked here because
        /// the zip is already on disk. A missing or unreadable zip shows a dialog: OK downloads
        /// again with retry set, Cancel quits the app.
        /// </summary>
        public void procBundleFile()
        {
            AppsFlyerUtils.log_download_complete();
            long needSpaceSize = m_newVersion.bundleSize;

            string savePath = FileUtils.getSaveFilePath();
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }

            long spaceSize = FileUtils.getFreeSpace(savePath);
            if (spaceSize >= needSpaceSize)
            {
                m_zipHelper = new ZipHelper();
                string zipFilePath = TryGetBundleZipFile();
                if (string.IsNullOrEmpty(zipFilePath) || !m_zipHelper.init(savePath, zipFilePath))
                {
                    BuglyAgent.ReportException("bundle not exist","bundle not exist",string.Empty );
                    Action okAction = () =>
                    {
                        startDowloadBundle(true);
                    };
                    Action cancelAction = () =>
                    {
                        Application.Quit();
                    };

                    GameLauncher.Instance.showAlert(BundleDownloader.getString("VERSION_MSG_FAILD_TIPS"), 
                                                    BundleDownloader.getString("VERSION_MSG_OK_BUTTON"), 
                                                    BundleDownloader.getString("VERSION_MSG_QUIT_BUTTON"), okAction, cancelAction);
                    m_state = VersionUpState.DOWN_BUNDLE_RETRY;
                }
            }
            else
            {
                onVersionUpFailOp(false, VersionUpState.FAILED_ON_SAVE);
            }
        }

        /// <summary>
        /// Called repeatedly; each call runs one DecompressLoop step and maps its progress into the
        /// 0.8–1.0 range of the loading bar, e.g. half done shows 0.9.
        /// </summary>
        public void unZipBundleFile()
        {
            if (m_zipHelper != null)
            {
                try
                {
                    AppsFlyerUtils.log_unzip_bundle_start();
                    if (m_zipHelper.DecompressLoop())
                    {
                        AppsFlyerUtils.log_unzip_bundle_end();
                        string savePath = FileUtils.getSaveFilePath();

                        string sd_internal_small_ver_path = savePath + m_cfgInternalFilesXmlPath;
                        if (File.Exists(sd_internal_small_ver_path))
                        {
                            string sd_small_ver_path = FileUtils.getSaveFilePath() + m_cfgFilesXmlPath;
                            // Entries of the released internal list are merged into the files.xml
                            // that came out of the zip so both sets are known to later
                            // comparisons.
                            FileXmlParser.mergeXml(sd_small_ver_path, sd_internal_small_ver_path, sd_small_ver_path, false);
                        }

                        // The zip is deleted only after the version file is written, so a failed
                        // write leaves it for another attempt.
                        if (writeBundleVerFile())
                        {
                            string zipFilePath = TryGetBundleZipFile();

                            if (!string.IsNullOrEmpty(zipFilePath))
                            {
                                FileUtils.delFile(zipFilePath);
                            }
                        }

                        m_state = VersionUpState.UNZIP_BUNDLE_FINISH;

                        compareSmallVersion();
                    }
                    else
                    {
                        GameLauncher.Instance.setLoadPercent(0.8f + m_zipHelper.getProcess() * 0.2f);
                    }
                }
                catch (System.Exception)
                {
                    m_zipHelper.uninit();
                    Action okAction = () =>
                    {
                        m_state = VersionUpState.DOWN_BUNDLE_FINISH;
                    };
                    Action cancelAction = () =>
                    {
                        Application.Quit();
                    };

                    GameLauncher.Instance.showAlert(BundleDownloader.getString("VERSION_MSG_UNZIP_FAILD_TIPS"),
                                                    BundleDownloader.getString("VERSION_MSG_OK_BUTTON"), 
                                                    BundleDownloader.getString("VERSION_MSG_QUIT_BUTTON"), okAction, cancelAction);
                    string zipFilePath = TryGetBundleZipFile();
                    FileUtils.delFile(zipFilePath);
                    m_state = VersionUpState.DOWN_BUNDLE_RETRY;
                }
            }
            else
            {
                onVersionUpFailOp(false, VersionUpState.FAILED_ON_SAVE);
            }
        }

        /// <summary>
        /// Per-frame step of the bundle download; moves to DOWN_BUNDLE_FINISH once the downloader
        /// reports completion.
        /// </summary>
        public void downloadBundleUpdate()
        {
            BundleDownloader.DownLoadLoop();
            if (BundleDownloader.isComplete())
            {
                m_state = VersionUpState.DOWN_BUNDLE_FINISH;
            }
        }

        /// <summary>
        /// Copies the zip shipped in the app to the bundle folder under the versioned name, so
        /// TryGetBundleZipFile finds it later. If the app copy cannot be loaded, it falls back to
        /// downloading from the CDN.
        /// </summary>
        public void releaseBundleZipToSdCard()
        {
            string inpath = FileUtils.getAppFilePath(Internal_Bundle_Name);
            WWWLoader.Instance.load(inpath, www=>
            {
                string bundleVersion = m_newVersion.bundleVersion.ToString();
                string bundleNamePlat = bundleVersion + bundle_name;

                string version_path = FileUtils.getBundleFilePath();
                string zip_save_path = version_path + bundleNamePlat;
                if (FileUtils.saveFile(zip_save_path, www.bytes))
                {
                    m_state = VersionUpState.DOWN_BUNDLE_FINISH;
                }
                else
                {
                    onVersionUpFailOp(false, VersionUpState.FAILED_ON_SAVE);
                }

                WWWLoader.Instance.dispose(www.url, false);
            }, error =>
            {
                calcBundleSize();
                startDowloadBundle();
            }, 1000);
        }

        /// <summary>
        /// Releases the app's own resources into storage when they are not there yet. It parses the
        /// shipped files.xml, and if internal_files.xml or internal_bundle_version.txt is missing
        /// it records them through endReleaseResToSdCard. Otherwise, or on any load or parse error,
        /// it goes straight to the bundle step.
        /// </summary>
        public void releaseResToSdCard()
        {
            string inpath_xml = FileUtils.getAppFilePath(m_cfgFilesXmlPath);
            WWWLoader.Instance.load(inpath_xml, www =>
            {
                try
                {
                    m_internalFileXmlParser = new FileXmlParser();
                    m_internalFileXmlParser.parseFile(www.bytes);
                    uint resSize = m_internalFileXmlParser.fileSpaceUsageByte;
                    string version_path = FileUtils.getBundleFilePath();
                    string bundle_ver_path = version_path + m_cfgInternalBundleVerPath;

                    string savePath = FileUtils.getSaveFilePath();
                    string sd_internal_small_ver_path = savePath + m_cfgInternalFilesXmlPath;
                    if (!File.Exists(sd_internal_small_ver_path) || !File.Exists(bundle_ver_path))
                    {
                        endReleaseResToSdCard(www.bytes);
                    }
                    else
                    {
                        checkDownLoadBundle();
                    }
                    WWWLoader.Instance.dispose(www.url, false);
                }
                catch (System.Exception)
                {
                    checkDownLoadBundle();
                }
            }, error =>
            {
                checkDownLoadBundle();
            }, 1000);
        }

        /// <summary>
        /// Copies every file named in the shipped list from the app into the save folder, one load
        /// at a time, starting at index 0.
        /// </summary>
        private void startReleaseResToSdCard()
        {
            m_state = VersionUpState.RELEASE_RES;

            m_internalFileList = new string[m_internalFileXmlParser.fileInfoDict.Count];
            m_curInternalFileIndex = 0;
            int index = 0;
            foreach (KeyValuePair<string, VersionFile> iter in m_internalFileXmlParser.fileInfoDict)
            {
                m_internalFileList[index] = iter.Key;
                ++index;
            }

            releaseResToSdCardLoop();
        }

        /// <summary>
        /// Recursive step: each successful save advances the index and schedules the next file, and
        /// the loading bar moves from 0.1 to 1.0. For example, after 2 of 4 files it shows 0.1 + 2
        /// * 0.9 / 4 = 0.55. A failed load retries the same file, since the index is not advanced.
        /// </summary>
        private void releaseResToSdCardLoop()
        {
            if (m_curInternalFileIndex >= m_internalFileList.Length)
            {
                endReleaseResToSdCard();
                return;
            }

            string filename = m_internalFileList[m_curInternalFileIndex];
            string inpath = FileUtils.getAppFilePath(filename);
            WWWLoader.Instance.load(inpath, www =>
            {
                if (!FileUtils.saveFile(FileUtils.getSaveFilePath() + filename, www.bytes))
                {
                    onVersionUpFailOp(false, VersionUpState.FAILED_ON_SAVE);
                    return;
                }

                WWWLoader.Instance.dispose(www.url, false);

                m_curInternalFileIndex++;

                GameLauncher.Instance.setLoadPercent(0.1f + (m_curInternalFileIndex * 0.9f / m_internalFileList.Length));
                releaseResToSdCardLoop();
            }, error =>
            {
                releaseResToSdCardLoop();
            }, 1000);
        }

        /// <summary>
        /// Records the shipped list as internal_files.xml. When CONFIG_OF_FULL_RESOURCE is "1" the
        /// app holds all resources, so the list also becomes the stored files.xml, both version
        /// files are written and the bundle is skipped. Otherwise the bundle step follows.
        /// </summary>
        private void endReleaseResToSdCard(byte[] filexml)
        {
            if (FileUtils.saveFile(FileUtils.getSaveFilePath() + m_cfgInternalFilesXmlPath, filexml))
            {
                string full_res = m_cfgFileParser.getValue("SETTING", "CONFIG_OF_FULL_RESOURCE");

                if (!string.IsNullOrEmpty(full_res)  && full_res.Equals("1"))
                {
                    FileUtils.saveFile(FileUtils.getSaveFilePath() + m_cfgFilesXmlPath, filexml);
                    writeInternalBundleVerFile();
                    writeBundleVerFile();
                    m_state = VersionUpState.UNZIP_BUNDLE_FINISH;
                    compareSmallVersion();
                }
                else
                {
                    writeInternalBundleVerFile();
                    checkDownLoadBundle();
                }
            }
            else
            {
                onVersionUpFailOp(false, VersionUpState.FAILED_ON_SAVE);
            }
        }

        /// <summary>
        /// Same as the overload above, but loads the shipped files.xml itself; used when
        /// releaseResToSdCardLoop has copied every file.
        /// </summary>
        private void endReleaseResToSdCard()
        {
            string inpath_xml = FileUtils.getAppFilePath(m_cfgFilesXmlPath);
            WWWLoader.Instance.load(inpath_xml, www =>
            {
                if (FileUtils.saveFile(FileUtils.getSaveFilePath() + m_cfgInternalFilesXmlPath, www.bytes))
                {
                    string full_res = m_cfgFileParser.getValue("SETTING", "CONFIG_OF_FULL_RESOURCE");

                    if (!string.IsNullOrEmpty(full_res) && full_res.Equals("1"))
                    {
                        FileUtils.saveFile(FileUtils.getSaveFilePath() + m_cfgFilesXmlPath, www.bytes);
                        writeInternalBundleVerFile();
                        writeBundleVerFile();
                        m_state = VersionUpState.UNZIP_BUNDLE_FINISH;
                        compareSmallVersion();
                    }
                    else
                    {
                        writeInternalBundleVerFile();
                        checkDownLoadBundle();
                    }
                    WWWLoader.Instance.dispose(www.url, false);
                }
                else
                {
                    WWWLoader.Instance.dispose(www.url, false);
                    onVersionUpFailOp(false, VersionUpState.FAILED_ON_SAVE);
                }
            }, error =>
            {
                onVersionUpFailOp(false, VersionUpState.FAILED_ON_SAVE);
            }, 1000);
        }

        /// <summary>
        /// A newer server big version means a new app package is needed. An older one sets
        /// GAME_SERVER_UPDATING. An equal one continues with the file comparison.
        /// </summary>
        private void compareBigVersionFile()
        {
            LoggerHelper.Info(string.Format("server version - bigVersion:{0}, smallVersin:{1}, downloadUrl:{2},bundlever:{3}",
                m_newVersion.bigVersion, m_newVersion.smallVersion, m_newVersion.newPacketUrl, m_newVersion.bundleVersion));
            LoggerHelper.Info(string.Format("local bigVersion:{0}", m_currentVersion.bigVersion));

            if (string.Compare(m_newVersion.bigVersion, m_currentVersion.bigVersion) > 0)
            {
                m_state = VersionUpState.ENTER_GAME_STONE_UPDATE_GAME;
            }
            else if (string.Compare(m_newVersion.bigVersion, m_currentVersion.bigVersion) < 0)
            {
                m_state = VersionUpState.GAME_SERVER_UPDATING;
            }
            else
            {
                compareInternalBundleVersion();
            }
        }

        /// <summary>
        /// Entry into the storage check; resets releaseBundlFlag so only a release started from
        /// this run affects versionUpFinish.
        /// </summary>
        public void compareLocalVersion()
        {
            releaseBundlFlag = false;
            compareBundleVersion();
        }

        /// <summary>
        /// Reuses the stored files.xml as the target list when its small version is at least the
        /// server's and it parses. Otherwise the list is downloaded. A missing file or an empty
        /// version also leads to a download.
        /// </summary>
        public void tryDownloadSmallVersion()
        {
            string savePath = FileUtils.getSaveFilePath();
            string sd_small_ver_path = savePath + m_cfgFilesXmlPath;
            bool isDownLoad = false;
            if (!File.Exists(sd_small_ver_path))
            {
                isDownLoad = true;
            }
            else
            {
                string localVersion = getSmallVersionFromFilesXml(savePath + m_cfgFilesXmlPath);
                if (string.IsNullOrEmpty(localVersion))
                {
                    isDownLoad = true;
                }
                else 
                {
                    isDownLoad = string.Compare(localVersion, m_newVersion.smallVersion) < 0;
                }
            }

            if (isDownLoad)
            {
                downloadSmallVersion(false);
            }
            else
            {
                StreamReader sr = new StreamReader(sd_small_ver_path);
                // The stored bytes are kept in m_newSmallVersionData so versionUpFinish and
                // SkipDownLoadBundle can write them back unchanged.
                byte[] filexml = Encoding.Default.GetBytes(sr.ReadToEnd());
                sr.Close();
                try
                {
                    m_newFileXmlParser = new FileXmlParser();
                    m_newFileXmlParser.parseFile(filexml);
                    m_newSmallVersionData = filexml;
                    m_state = VersionUpState.DOWN_FILES_XML_FINISH;
                }
                catch (System.Exception)
                {
                    downloadSmallVersion(false);
                }
            }

        }

        /// <summary>
        /// Loads the stored list as the current one ("0" when missing) and compares it with the
        /// server's small version. A newer local version is treated as the server still updating,
        /// an equal one finishes without an update, and an older one builds download jobs.
        /// </summary>
        private void compareSmallVersion()
        {
            string savePath = FileUtils.getSaveFilePath();
            string sd_small_ver_path = savePath + m_cfgFilesXmlPath;
            if (!File.Exists(sd_small_ver_path))
            {
                m_currentVersion.smallVersion = "0";
            }
            else
            {
                StreamReader sr = new StreamReader(sd_small_ver_path);

                m_currSmallVersionData = Encoding.ASCII.GetBytes(sr.ReadToEnd());
                sr.Close();

                m_curFileXmlParser = new FileXmlParser();
                m_curFileXmlParser.parseFile(savePath + m_cfgFilesXmlPath);
                m_currentVersion.smallVersion = m_curFileXmlParser.smallVersion;
            }

            int tag = string.Compare(m_currentVersion.smallVersion, m_newVersion.smallVersion);
            if (tag > 0)
            {
                onVersionUpFailOp(false, VersionUpState.GAME_SERVER_UPDATING);
            }
            else if (tag == 0)
            {
                versionUpFinish(true, false, VersionUpState.FINISN);
            }
            else
            {
                runSmallVersionUpdate();
            }
        }

        /// <summary>
        /// Common end of every path. isCanGame picks FINISN over changeToState, and isUpdate says
        /// whether download jobs existed. On a successful update the new list is saved, the resume
        /// file is removed and files no longer listed are deleted.
        /// </summary>
        private void versionUpFinish(bool isCanGame, bool isUpdate, VersionUpState changeToState = VersionUpState.FINISN)
        {
            LoggerHelper.Info(string.Format("versionUpFinish isCanGame:{0}, isUpdate:{1}, changeToState:{2}", isCanGame, isUpdate, changeToState));

            m_state = isCanGame ? VersionUpState.FINISN : changeToState;

            if (isCanGame && isUpdate)
            {
                //save file xml in memery to local
                string sd_small_ver_path = FileUtils.getSaveFilePath() + m_cfgFilesXmlPath;
                FileUtils.saveFile(sd_small_ver_path, m_newSmallVersionData);
                clearFinishedDump();
                clean_files();

                // A dll in the update asks for a restart instead, unless the bundle was released
                // in this same run; the early return keeps the job lists and list bytes.
                if (updateContainDll && !releaseBundlFlag)
                {
                    m_state = VersionUpState.RESTART_VERSIONUP_COMPLETE;
                    return;
                }
            }

            m_newSmallVersionData = null;
            // A failed update saves its finished files before the lists are cleared, so the next
            // run resumes them.
            if (!isCanGame && isUpdate )
            {
                dumpFinishedFile();
            }
            
            m_waitLoadJobs.Clear();
            m_loadingJobs.Clear();
            m_finishedJobs.Clear();
            m_JobsDict.Clear();
            m_unzipJobs.Clear();
        }

        //清理不在files.xml列表中的文件
        private void clean_files()
        {
            if (m_newFileXmlParser != null)
            {
                string savePath = FileUtils.getSaveFilePath();
                delUnusedFiles(savePath, savePath);
            }
        }

        /// <summary>
        /// Recursive walk. The key is the full path with the root text removed: root "/save/" and
        /// file "/save/ui/a.ab" give "ui/a.ab", which must match a files.xml key exactly or the
        /// file is deleted.
        /// </summary>
        private void delUnusedFiles(string path, string root)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] fils = dir.GetFiles();

            foreach (FileInfo file in fils)
            {
                string filePath = file.FullName;
                if (filePath.EndsWith(".xml"))
                    continue;

                if (filePath.EndsWith(".txt"))
                    continue;

                if (m_newFileXmlParser.fileInfoDict.ContainsKey(filePath.Replace(root, string.Empty)))
                    continue;

                FileUtils.delFile(filePath);
            }

            DirectoryInfo[] directs = dir.GetDirectories();
            foreach (DirectoryInfo direct in directs)
            {
                delUnusedFiles(System.IO.Path.Combine(path, direct.Name), root);
            }
        }

        /// <summary>
        /// Fetches the target files.xml from CDN/smallVersion/files.xml. Every failed load or parse
        /// immediately starts another request, with state DOWN_FILES_XML_ERR set for the retry.
        /// </summary>
        private void downloadSmallVersion(bool isRetry)
        {
            m_state = isRetry ? VersionUpState.DOWN_FILES_XML_ERR : VersionUpState.DOWN_FILES_XML_UPDATING;

            string path = GameLauncher.getCDNUrl() + "/" + m_newVersion.smallVersion + "/" + m_cfgFilesXmlPath;
            Action<WWW> callback = (WWW loader) =>
                {
                    try
                    {
                        m_newFileXmlParser = new FileXmlParser();
                        m_newFileXmlParser.parseFile(loader.bytes);
                        m_newSmallVersionData = loader.bytes;
                        m_state = VersionUpState.DOWN_FILES_XML_FINISH;
                    }
                    catch(System.Exception)
                    {
                        m_state = VersionUpState.DOWN_FILES_XML_ERR;
                        downloadSmallVersion(true);
                    }

                    WWWLoader.Instance.dispose(loader.url, false);
                };

            Action<string> fail = error =>
            {
                m_state = VersionUpState.DOWN_FILES_XML_ERR;
                downloadSmallVersion(true);
            };

            WWWLoader.Instance.load(path, callback, fail, 10);
        }

        /// <summary>
        /// Returns the small version recorded in a files.xml, or an empty string if it cannot be
        /// parsed, which callers treat as needing a download.
        /// </summary>
        private string getSmallVersionFromFilesXml(string filesXmlPath)
        {
            try
            {
                FileXmlParser xmlParser = new FileXmlParser();
                xmlParser.parseFile(filesXmlPath);
                return xmlParser.smallVersion;
            }
            catch (Exception ex)
            {
                LoggerHelper.Except(ex);
                return string.Empty;
            }
        }

        public void deleteSDData(string rootPath, string reason="1")
        {
            LoggerHelper.Info(string.Format("deleteSDData path:{0}, reason:{1}", rootPath, reason));
            FileUtils.deleteDirectory(rootPath);
        }

        /// <summary>
        /// Loads the files.xml shipped in the app only to help judge priority files, then builds
        /// the jobs; a load or parse failure still builds them without it.
        /// </summary>
        public void runSmallVersionUpdate()
        {
            LoggerHelper.Info("rumSmallVersionUpdate...");

            string internalVersionURL = FileUtils.getAppFilePath(m_cfgFilesXmlPath);

            WWWLoader.Instance.load(internalVersionURL, www =>
            {
                try
                {
                    // The app's own files.xml is parsed. If that fails, the core runs without it and
                    // priority files are checked only against storage.
                    FileXmlParser xmlParser = new FileXmlParser();
                    xmlParser.parseFile(www.bytes);

                    runSmallVersionUpdateCore(xmlParser);
                }
                catch(Exception)
                {
                    runSmallVersionUpdateCore();
                }                
            }, error =>
            {
                runSmallVersionUpdateCore();
            }, 10);
        }

        /// <summary>
        /// Creates one job per target file that lies inside the save folder and is missing or
        /// changed. A file is missing when there is no current list or no current entry. It is
        /// changed when its version differs from the current list. A priority file that the app
        /// does not ship and storage lacks also gets a job. Jobs recorded in update.tmp with the
        /// same version start as finished, and on a mobile data connection the state stops at
        /// NO_WIFI.
        /// </summary>
        private void runSmallVersionUpdateCore(FileXmlParser fileXmlParser = null)
        {
            string savePath = FileUtils.getSaveFilePath();
            string sd_small_ver_path = savePath + m_cfgVersionPath;
            m_totalSize = 0;
            m_saveSpaceSize = 0;
            Dictionary<string, string> finishedMap;
            loadFinishedFromDump(out finishedMap);
            foreach (KeyValuePair<string, VersionFile> iter in m_newFileXmlParser.fileInfoDict)
            {
                // Keys that resolve outside the save folder, such as "../x", get no job.
                if (!isPathUnderFolder(savePath, iter.Key))
                {
                    LoggerHelper.Info(string.Format("skip file outside save path:{0}", iter.Key));
                    continue;
                }

                bool keyNotInSdOrContin = false;

                if (m_curFileXmlParser == null)
                {
                    keyNotInSdOrContin = true;
                }
                else
                {
                    VersionFile oldVersionFile = m_curFileXmlParser.getValue(iter.Key);

                    if (oldVersionFile == null || oldVersionFile.version != iter.Value.version)
                    {
                        keyNotInSdOrContin = true;
                    }
                    else if(iter.Value.priority)
                    {
                        bool handled = false;
                        if(fileXmlParser != null)
                        {
                           handled = fileXmlParser.fileInfoDict.ContainsKey(iter.Key);
                        }

                        if(!handled)
                        {
                            handled = File.Exists(FileUtils.getSaveFilePath() + iter.Key);
                        }

                        if(!handled)
                        {
                            keyNotInSdOrContin = true;
                        }
                    }
                }

                if (keyNotInSdOrContin)
                {
                    FileDownloadJob.LoadingState state = FileDownloadJob.LoadingState.WAITLOAD;

                    // The dump only counts when the recorded version equals the target's; an older
                    // dumped version is downloaded again.
                    if (finishedMap.ContainsKey(iter.Key))
                    {
                        state = finishedMap[iter.Key] == iter.Value.version ? FileDownloadJob.LoadingState.FINISHED : FileDownloadJob.LoadingState.WAITLOAD;
                    }

                    FileDownloadJob curJob = new FileDownloadJob();
                    curJob.filePath = iter.Key;
                    curJob.state = state;
                    curJob.size = iter.Value.size;
                    curJob.vmd5 = iter.Value.version;
                    m_JobsDict[curJob.filePath] = curJob;

                    // Finished jobs still add to the totals, so the space check and progress cover
                    // the whole update.
                    m_totalSize += iter.Value.size;
                    m_saveSpaceSize += iter.Value.spaceSize;
                    if (curJob.state == FileDownloadJob.LoadingState.FINISHED)
                    {
                        m_finishedJobs.Add(curJob.filePath);
                        m_loadedSize += curJob.size;
                    }
                    else
                    {
                        m_waitLoadJobs.Add(curJob.filePath);
                    }


                    if (!updateContainDll)
                    {
                        updateContainDll = curJob.filePath.EndsWith(".dll");
                    }

                }
            }

            if (m_waitLoadJobs.Count > 0 && Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                m_state = VersionUpState.NO_WIFI;
            }
            else
            {
                doSmallVersionUpdate();
            }
        }

        private bool writeNomediaFile()
        {
            return true;
        }

        /// <summary>
        /// Resolves folder + relativePath and accepts it only if it stays under folder. A separator
        /// is appended to the base so "/save" does not accept "/save2/x". An empty folder means the
        /// current directory, and an empty path or any path error returns false.
        /// </summary>
        public static bool isPathUnderFolder(string folder, string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return false;
            }

            try
            {
                string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
                if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    baseFull += Path.DirectorySeparatorChar;
                }

                string fullPath = Path.GetFullPath((folder ?? string.Empty) + relativePath);
                return fullPath.StartsWith(baseFull, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the stored list bytes back as files.xml and drops them from memory.
        /// </summary>
        private bool writeFileXmlsFile()
        {
            string savePath = FileUtils.getSaveFilePath();
            bool ret = FileUtils.saveFile(savePath + m_cfgFilesXmlPath, m_currSmallVersionData);
            m_currSmallVersionData = null;
            return ret;
        }

        private bool writeVersionFile()
        {
            string savePath = FileUtils.getSaveFilePath();
            bool ret = FileUtils.saveFile(savePath + m_cfgVersionPath, m_currentVersion.bigVersion);
            return ret;
        }

        /// <summary>
        /// The bundle_version.txt written here, holding the new small version, is one of the two
        /// files compareBundleVersion checks to treat storage as prepared.
        /// </summary>
        private bool writeBundleVerFile()
        {
            PlayerPrefs.SetString(bundle_release_key , "001");
            PlayerPrefs.Save();
            string version_path = FileUtils.getBundleFilePath();
            bool ret = FileUtils.saveFile(version_path + m_cfgBundleVerPath, m_newVersion.smallVersion);
            return ret;
        }

        /// <summary>
        /// Needs m_internalFileXmlParser, which releaseResToSdCard sets before any caller reaches
        /// this.
        /// </summary>
        private bool writeInternalBundleVerFile()
        {
            string version_path = FileUtils.getBundleFilePath();
            bool ret = FileUtils.saveFile(version_path + m_cfgInternalBundleVerPath, m_internalFileXmlParser.smallVersion);
            return ret;
        }

        /// <summary>
        /// Free space is measured only on iOS and Android; other platforms always pass. The save
        /// folder is created first so the query has a path.
        /// </summary>
        private bool isEnoughSpace(ulong spaceByte)
        {
            bool enoughSpace = true;

            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                string savePath = FileUtils.getSaveFilePath();
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }

                long spaceSize = FileUtils.getFreeSpace(savePath);
                enoughSpace = (ulong)spaceSize >= spaceByte;
            }

            return enoughSpace;
        }

        /// <summary>
        /// Routes any failure into versionUpFinish with isCanGame false; save failures are also
        /// reported with the current call stack.
        /// </summary>
        private void onVersionUpFailOp(bool isUpdate, VersionUpState changeToState)
        {
            //dump stack
            if(changeToState == VersionUpState.FAILED_ON_SAVE)
            {
                StackFrame[] stacks = (new StackTrace()).GetFrames();

                BuglyAgent.ReportException("space_not_enough", "space_not_enough", BuglyAgent.StacksToString(stacks));
            }

            versionUpFinish(false, isUpdate , changeToState);
        }

        /// <summary>
        /// Reads update.tmp, one "path|version" pair per line. Lines that do not split into exactly
        /// two parts are ignored, and for a repeated path the first line wins. A missing file gives
        /// an empty map.
        /// </summary>
        private void loadFinishedFromDump(out Dictionary<string, string> finishMap)
        {
            finishMap = new Dictionary<string, string>();
            string tempPath = FileUtils.getSaveFilePath() + "update.tmp";
            if (File.Exists(tempPath))
            {
                StreamReader sr = new StreamReader(tempPath);
                string tempLine = null;
                while ((tempLine = sr.ReadLine()) != null)
                {
                    string[] lines = tempLine.Split('|');
                    if (lines.Count() == 2)
                    {
                        string filePath = lines[0].Trim();
                        string fileVmd5 = lines[1].Trim();

                        if (!finishMap.ContainsKey(filePath))
                        {
                            finishMap.Add(filePath, fileVmd5);
                        }
                    }
                }
                sr.Close();
            }
        }

        /// <summary>
        /// Rewrites update.tmp in full from the finished list, including jobs restored from an
        /// earlier dump, with each file's target version. Nothing is written while the list is
        /// empty or no target list is parsed.
        /// </summary>
        private void dumpFinishedFile()
        {
            if (m_finishedJobs.Count == 0 || m_newFileXmlParser == null)
                return;
            string lines = string.Empty;
            VersionFile vf;
            foreach (var filePath in m_finishedJobs)
            {
                FileDownloadJob curJob = m_JobsDict[filePath];
                if (curJob.state == FileDownloadJob.LoadingState.FINISHED)
                {
                    vf = m_newFileXmlParser.getValue(curJob.filePath);
                    if (vf != null)
                    {
                        lines += curJob.filePath + "|" + vf.version + "\n";
                    }
                }
            }

            string tempPath = FileUtils.getSaveFilePath() + "update.tmp";
            FileUtils.saveFile(tempPath, lines);
        }

        /// <summary>
        /// Called only after a successful update, so the next update starts without resumed
        /// entries.
        /// </summary>
        private void clearFinishedDump()
        {
            string tempPath = FileUtils.getSaveFilePath() + "update.tmp";
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }            
        }

        private string TryGetBundleZipFile()
        {
            // The lookup order is the bundle folder, then (on Android) the app's internal files
            // folder, then each custom sdcard path. The method returns null if none of them holds the zip.
            string bundleVersion = m_newVersion.bundleVersion.ToString();
            string bundleNamePlat = bundleVersion + bundle_name;
            string bundlePath = FileUtils.getBundleFilePath();

            string zipFilePath = bundlePath + bundleNamePlat;
            if (File.Exists(zipFilePath))
            {
                return zipFilePath;
            }

            if (Application.platform != RuntimePlatform.Android)
            {
                return null;
            }
            // The package name is read through the Unity Android activity, because both fallback
            // locations are built from it.
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                string packageName = jo.Call<string>("getPackageName");
                string platformDir = "/data/data/" + packageName +"/files/Bundle/"+bundleNamePlat;
                if(File.Exists(platformDir))
                {
                    return platformDir;
                }

                string[] sdcards = FileUtils.customSDcardPath;
                for (int i = 0; i < sdcards.Length; ++i)
                {
                    string sdcardpath = sdcards[i];
                    string apkPlainPath = sdcardpath + "/Android/data/" + packageName + "/files/Bundle/" + bundleNamePlat;
                    if (File.Exists(apkPlainPath))
                    {
                        return apkPlainPath;
                    }
                }
            }
            
            return null;
        }
    }

}
