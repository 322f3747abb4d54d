/*
 * Keeps the service's settings as a JSON file and rewrites it after each change. Every property
 * setter goes through Set, which stores the value and saves the whole object unless Load is still
 * filling it in. Load is how an instance gets its file path, so Load must create any instance
 * whose changes should reach disk. GetTempFolder and DownloadParametersFor derive working values
 * from the stored settings, and HTTPDownloadParameters carries the per-cloud download values they
 * produce.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// The service's settings, kept in settings.json in the working directory and saved on every
    /// change. The engine reads TempFolder, AutoRefreshFolder, FolderRefreshTimeInSeconds,
    /// MaxBufferPoolSizeNew (MB), the per-cloud download threads and read lengths (seeding each
    /// cloud's HTTPDownloadParameters), ReadDataEventReadTimeoutInSeconds,
    /// MaxGlobalDownloadBytesPerSecond and MaxTransferTasks; the rest is kept for the settings page.
    /// </summary>
    public class SystemSettings
    {
        public const string FileName = "settings.json";

        /// <summary>
        /// Path that Save writes to; only Load sets it, so an instance built with new keeps it null
        /// and never writes. Newtonsoft's default serialization skips private fields, so neither
        /// this nor loading ends up in the JSON.
        /// </summary>
        string file;
        /// <summary>
        /// True only while Load runs PopulateObject. The populate calls each property setter, and
        /// without this flag every key read would rewrite the file in the middle of loading.
        /// </summary>
        bool loading;

        /// <summary>
        /// These initial values are the defaults. PopulateObject overwrites only the keys present
        /// in the file, so a key missing from an older file keeps its value here.
        /// </summary>
        string tempFolder = "";
        bool autoRefreshFolder = true;
        int folderRefreshTimeInSeconds = 60;
        long maxBufferPoolSizeNew = 256;
        int cloud115AttachedFileNumNew = 3;
        int cloud115DownloadThreadsPerHostNew = 4;
        long cloud115ThreadReadLenghtInKBNew = 1024;
        long cloud115TargetDownloadMBPS = 0;
        int cloud189DownloadThreads = 4;
        long cloud189ThreadReadLengthInKB = 1024;
        int cloudAliyunDriveDownloadThreads = 4;
        long cloudAliyunDriveThreadReadLengthInKB = 1024;
        bool cloudAliyunDriveKeepAlive = true;
        long maxGlobalDownloadBytesPerSecond = 0;
        bool enableCloudFSFile;
        int readDataEventReadTimeoutInSeconds = 30;
        bool saveHashFiles;
        long hashFileMinSizeInMB = 100;
        bool uploadImageFileAsHash;
        bool forceGCOnCloseFile;
        long gcIntervalInMiniSeconds = 60000;
        long maxTransferTasks = 3;
        long maxPreprocessTasksCount = 2;
        bool saveDataToCloud;
        bool addShareFileDir;
        bool addCompressFileDir = true;
        bool keepOfficeFileHistory;
        string updateChannel = "Release";
        bool loadBaiduMap;
        string fileNameReplaceRules = "";

        /// <summary>
        /// Folder for the content of new cloud files until their upload ends; empty means
        /// WorkingDirectory/Temp.
        /// </summary>
        public string TempFolder { get => tempFolder; set => Set(ref tempFolder, value); }
        public bool AutoRefreshFolder { get => autoRefreshFolder; set => Set(ref autoRefreshFolder, value); }
        public int FolderRefreshTimeInSeconds { get => folderRefreshTimeInSeconds; set => Set(ref folderRefreshTimeInSeconds, value); }
        public long MaxBufferPoolSizeNew { get => maxBufferPoolSizeNew; set => Set(ref maxBufferPoolSizeNew, value); }
        public int Cloud115AttachedFileNumNew { get => cloud115AttachedFileNumNew; set => Set(ref cloud115AttachedFileNumNew, value); }
        public int Cloud115DownloadThreadsPerHostNew { get => cloud115DownloadThreadsPerHostNew; set => Set(ref cloud115DownloadThreadsPerHostNew, value); }
        public long Cloud115ThreadReadLenghtInKBNew { get => cloud115ThreadReadLenghtInKBNew; set => Set(ref cloud115ThreadReadLenghtInKBNew, value); }
        public long Cloud115TargetDownloadMBPS { get => cloud115TargetDownloadMBPS; set => Set(ref cloud115TargetDownloadMBPS, value); }
        public int Cloud189DownloadThreads { get => cloud189DownloadThreads; set => Set(ref cloud189DownloadThreads, value); }
        public long Cloud189ThreadReadLengthInKB { get => cloud189ThreadReadLengthInKB; set => Set(ref cloud189ThreadReadLengthInKB, value); }
        public int CloudAliyunDriveDownloadThreads { get => cloudAliyunDriveDownloadThreads; set => Set(ref cloudAliyunDriveDownloadThreads, value); }
        public long CloudAliyunDriveThreadReadLengthInKB { get => cloudAliyunDriveThreadReadLengthInKB; set => Set(ref cloudAliyunDriveThreadReadLengthInKB, value); }
        public bool CloudAliyunDriveKeepAlive { get => cloudAliyunDriveKeepAlive; set => Set(ref cloudAliyunDriveKeepAlive, value); }
        public long MaxGlobalDownloadBytesPerSecond { get => maxGlobalDownloadBytesPerSecond; set => Set(ref maxGlobalDownloadBytesPerSecond, value); }
        public bool EnableCloudFSFile { get => enableCloudFSFile; set => Set(ref enableCloudFSFile, value); }
        public int ReadDataEventReadTimeoutInSeconds { get => readDataEventReadTimeoutInSeconds; set => Set(ref readDataEventReadTimeoutInSeconds, value); }
        public bool SaveHashFiles { get => saveHashFiles; set => Set(ref saveHashFiles, value); }
        public long HashFileMinSizeInMB { get => hashFileMinSizeInMB; set => Set(ref hashFileMinSizeInMB, value); }
        public bool UploadImageFileAsHash { get => uploadImageFileAsHash; set => Set(ref uploadImageFileAsHash, value); }
        public bool ForceGCOnCloseFile { get => forceGCOnCloseFile; set => Set(ref forceGCOnCloseFile, value); }
        public long GCIntervalInMiniSeconds { get => gcIntervalInMiniSeconds; set => Set(ref gcIntervalInMiniSeconds, value); }
        public long MaxTransferTasks { get => maxTransferTasks; set => Set(ref maxTransferTasks, value); }
        public long MaxPreprocessTasksCount { get => maxPreprocessTasksCount; set => Set(ref maxPreprocessTasksCount, value); }
        public bool SaveDataToCloud { get => saveDataToCloud; set => Set(ref saveDataToCloud, value); }
        public bool AddShareFileDir { get => addShareFileDir; set => Set(ref addShareFileDir, value); }
        public bool AddCompressFileDir { get => addCompressFileDir; set => Set(ref addCompressFileDir, value); }
        public bool KeepOfficeFileHistory { get => keepOfficeFileHistory; set => Set(ref keepOfficeFileHistory, value); }
        public string UpdateChannel { get => updateChannel; set => Set(ref updateChannel, value); }
        public bool LoadBaiduMap { get => loadBaiduMap; set => Set(ref loadBaiduMap, value); }
        public string FileNameReplaceRules { get => fileNameReplaceRules; set => Set(ref fileNameReplaceRules, value); }

        /// <summary>
        /// Saves on every assignment, even when the value is unchanged, and each save writes all
        /// public settings. For example, setting MaxTransferTasks to 5 rewrites the entire file
        /// with the new value.
        /// </summary>
        void Set<T>(ref T field, T value)
        {
            field = value;
            if (!loading)
                Save();
        }

        /// <summary>
        /// Reads the settings kept at path (defaults when there is no file yet); changes save there.
        /// </summary>
        public static SystemSettings Load(string path)
        {
            // The initializer sets loading before PopulateObject runs, so the setters it calls do
            // not save.
            var settings = new SystemSettings { file = path, loading = true };
            // With no file, the defaults stand. Load does not write a file; one first appears on
            // the first setting change.
            if (File.Exists(path))
                JsonConvert.PopulateObject(File.ReadAllText(path), settings);
            // From here on, each setter persists its change at once.
            settings.loading = false;
            return settings;
        }

        /// <summary>
        /// Can be called directly to write the current values, for example after settings were
        /// changed with loading still true.
        /// </summary>
        public void Save()
        {
            // The lock keeps two threads of this instance from writing the file at the same
            // moment; a null path makes this a no-op.
            if (file != null)
                lock (this)
                    File.WriteAllText(file, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// TempFolder, or WorkingDirectory/Temp when it is empty; created if missing.
        /// </summary>
        internal string GetTempFolder()
        {
            // An empty or null TempFolder falls back to a Temp subfolder. For example, a
            // WorkingDirectory of /srv/app gives /srv/app/Temp.
            var folder = string.IsNullOrEmpty(TempFolder) ? Path.Combine(Vars.WorkingDirectory, "Temp") : TempFolder;
            // CreateDirectory does nothing when the folder already exists, so this runs safely on
            // every call and callers can rely on the path existing.
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Download tunables for a new cloud of the given name, from that cloud's settings.
        /// </summary>
        internal HTTPDownloadParameters DownloadParametersFor(string cloudName)
        {
            // The timeout comes from the same global setting for every cloud; the int widens to
            // double.
            var p = new HTTPDownloadParameters { ReadTimeoutInSeconds = ReadDataEventReadTimeoutInSeconds };
            // The name must match a cloud's Name exactly. "天翼云盘" is the Name that Cloud189
            // returns, so it gets the Cloud189 settings. Any unmatched name keeps
            // HTTPDownloadParameters' defaults of 4 threads and 1024 KB.
            switch (cloudName)
            {
                case "115":
                    // The int setting widens to long DownloadThreads. Other 115 settings such as
                    // the attached file count and target MBPS are not copied here.
                    p.DownloadThreads = Cloud115DownloadThreadsPerHostNew;
                    p.ThreadReadLengthInKB = Cloud115ThreadReadLenghtInKBNew;
                    break;
                case "天翼云盘":
                    p.DownloadThreads = Cloud189DownloadThreads;
                    p.ThreadReadLengthInKB = Cloud189ThreadReadLengthInKB;
                    break;
                case "阿里云盘":
                    p.DownloadThreads = CloudAliyunDriveDownloadThreads;
                    p.ThreadReadLengthInKB = CloudAliyunDriveThreadReadLengthInKB;
                    break;
            }
            return p;
        }
    }

    /// <summary>
    /// A cloud's download tunables (api/CloudAPI/SetCloudDownloadVars sets them by name), read by
    /// the cloud file reader.
    /// </summary>
    public class HTTPDownloadParameters
    {
        /// <summary>
        /// Ranged reads of one file running at once.
        /// </summary>
        public long DownloadThreads { get; set; } = 4;
        /// <summary>
        /// Size of one ranged read (a buffer block).
        /// </summary>
        public long ThreadReadLengthInKB { get; set; } = 1024;
        /// <summary>
        /// A ranged read still unanswered after this long fails.
        /// </summary>
        public double ReadTimeoutInSeconds { get; set; } = 30;
    }
}
