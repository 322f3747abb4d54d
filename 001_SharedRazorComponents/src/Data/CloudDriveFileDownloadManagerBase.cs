/*
 * Declares a per-file download snapshot and an abstract manager that exposes CPU usage, memory
 * used, a global rate, a file count and the per-file list, along with an async UpdateStatus.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SharedRazorComponents.Data
{
    public class CloudDriveFileDownloadInfo
    {
        public string FilePath { get; set; }
        public long FileLength { get; set; }
        public long TotalBufferUsed { get; set; }
        /// <summary>
        /// The thread count is kept as a string, not a number.
        /// </summary>
        public string DownloadThreadCount { get; set; }
    }
    public abstract class CloudDriveFileDownloadManagerBase
    {
        public abstract double CPUUsage { get; }
        public abstract long TotalMemoryUsed { get; }
        public abstract double GlobalBPS { get; }
        public abstract List<CloudDriveFileDownloadInfo> FileList { get; }
        public abstract int Count { get; }
        public abstract Task UpdateStatus();
    }
}
