using System;
using System.Collections.Generic;
using System.IO;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// Engine-wide values. All are public static properties: api/CloudAPI/GetVars reads any of them
    /// and SetVars sets those of type long, bool, double or DateTime. The tunables below read and
    /// write the kept settings.
    /// </summary>
    public static class Vars
    {
        public static CloudAPIList APIList { get; internal set; }
        public static string WorkingDirectory { get; internal set; } = Environment.CurrentDirectory;
        public static string ProductName => "CloudDriveService";
        /// <summary>
        /// Port of the service's own HTTP server; the host sets it.
        /// </summary>
        public static int EmbedHTTPServerPort { get; set; }
        /// <summary>
        /// Address of each cloud's server, by provider class name (the host's CloudServers
        /// configuration section).
        /// </summary>
        public static Dictionary<string, string> CloudServerURLs { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Archive and disc image extensions MountArchiveToCurrent takes, matched in any case.
        /// </summary>
        public static HashSet<string> CompressedFileExts { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".zip" };
        public static HashSet<string> VFSFileExts { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".iso" };
        /// <summary>
        /// The kept settings (settings.json in WorkingDirectory once CloudAPIList.Start ran).
        /// </summary>
        public static SystemSettings Settings { get; internal set; } = new SystemSettings();

        /// <summary>
        /// Uploads running at once.
        /// </summary>
        public static long MaxTransferTasks { get => Settings.MaxTransferTasks; set => Settings.MaxTransferTasks = value; }
        /// <summary>
        /// Cap on the download rate of all cloud reads together, bytes per second; 0 for none.
        /// </summary>
        public static long MaxGlobalDownloadBytesPerSecond { get => Settings.MaxGlobalDownloadBytesPerSecond; set => Settings.MaxGlobalDownloadBytesPerSecond = value; }
        /// <summary>
        /// MB the read buffers of all open cloud files may hold before read-ahead stops.
        /// </summary>
        public static long MaxBufferPoolSize { get => Settings.MaxBufferPoolSizeNew; set => Settings.MaxBufferPoolSizeNew = value; }
    }
}
