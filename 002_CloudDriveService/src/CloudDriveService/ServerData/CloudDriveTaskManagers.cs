/*
 * Adapts the engine's task lists to the shapes the Tasks dialog reads. System tasks are copied
 * into new row objects, and the map from row to engine task lets a later Stop, GetErrors or
 * GetLogs reach the task the user clicked. The download manager keeps one status snapshot that
 * UpdateStatus refreshes, while the upload manager reads the upload queue live on every call.
 */
using SharedRazorComponents.Data;
using Zenbevan.CloudAPI;

namespace CloudDriveService.ServerData
{
    /// <summary>
    /// The engine's system tasks (archive mounts, offline downloads) for the Tasks dialog.
    /// </summary>
    public class CloudDriveSystemTaskManager : CloudDriveSystemTaskManagerBase
    {
        /// <summary>
        /// Each row handed to the dialog, with the engine task behind it.
        /// </summary>
        private readonly Dictionary<CloudDriveSystemTask, SystemTask> shown = new();

        private static SystemTaskList Tasks => CloudDriveManager.cloudAPIList.SystemTasks;

        /// <summary>
        /// A missing log stays null, so a row without a last log or error shows none.
        /// </summary>
        private static TaskLog ToLog(SystemTaskLog log) => log == null ? null : new TaskLog() { Date = log.Date, Message = log.Message };

        /// <summary>
        /// Counts only tasks that are not completed, while GetAllTasks lists completed ones too.
        /// </summary>
        public override int Count => Tasks.GetAllTasks().Count(x => !x.IsCompleted);

        public override List<CloudDriveSystemTask> GetAllTasks()
        {
            lock (shown)
            {
                // Once the map is cleared, rows from an earlier call stop resolving, so the dialog
                // must act on rows from its latest GetAllTasks.
                shown.Clear();
                foreach (var task in Tasks.GetAllTasks())
                    shown.Add(new CloudDriveSystemTask() { Title = task.Title, LastLog = ToLog(task.LastLog), LastError = ToLog(task.LastError) }, task);
                return shown.Keys.ToList();
            }
        }

        public override void ClearCompleted() => Tasks.ClearCompleted();

        /// <summary>
        /// Gives null for a row not in the map; the callers below turn that into no action or an
        /// empty list.
        /// </summary>
        private SystemTask Find(CloudDriveSystemTask t)
        {
            lock (shown)
                return shown.GetValueOrDefault(t);
        }

        public override void StopTask(CloudDriveSystemTask t) => Find(t)?.Stop();

        public override List<TaskLog> GetErrors(CloudDriveSystemTask t) => Find(t)?.GetErrors().Select(ToLog).ToList() ?? new();

        public override List<TaskLog> GetLogs(CloudDriveSystemTask t) => Find(t)?.GetLogs().Select(ToLog).ToList() ?? new();
    }

    /// <summary>
    /// The open files the engine is reading from clouds, and the machine's load.
    /// </summary>
    public class CloudDriveFileDownloadManager : CloudDriveFileDownloadManagerBase
    {
        /// <summary>
        /// Null until the first UpdateStatus finishes; until then the figures read 0 and FileList
        /// is empty.
        /// </summary>
        private Zenbevan.CloudAPI.Data.CloudFSStatus status;

        public override double CPUUsage => status?.CPUUsage ?? 0;
        public override long TotalMemoryUsed => status?.TotalMemoryUsed ?? 0;
        public override double GlobalBPS => status?.HTTPFileSysInfo?.Globalbps ?? 0;
        /// <summary>
        /// Unlike the other figures, the open-file count is fetched on each read and not taken from
        /// the snapshot, so it can differ from FileList's length.
        /// </summary>
        public override int Count => CloudFSStatusService.GetOpenFileCount();

        /// <summary>
        /// DownloadThreadCount is the number of download entries of the file, as text, and "0" when
        /// that list is null.
        /// </summary>
        public override List<CloudDriveFileDownloadInfo> FileList => status?.HTTPFileSysInfo?.HTTPFileInfoList?.Select(x => new CloudDriveFileDownloadInfo()
        {
            FilePath = x.FilePath,
            FileLength = x.FileLength,
            TotalBufferUsed = x.TotalBufferUsed,
            DownloadThreadCount = (x.HTTPFileDownloadInfoList?.Count ?? 0).ToString()
        }).ToList() ?? new();

        public override async Task UpdateStatus()
        {
            status = await CloudFSStatusService.GetStatus();
        }
    }

    /// <summary>
    /// The engine's upload queue for the Tasks dialog.
    /// </summary>
    public class CloudDriveFileUploadManager : CloudDriveFileUploadManagerBase
    {
        private static UploadTaskList Tasks => CloudDriveManager.cloudAPIList.UploadTaskList;

        private static CloudDriveFileUploadInfo ToInfo(TransferTask task) => new CloudDriveFileUploadInfo()
        {
            FullPathName = task.sourceFile.FullPathDisplayName,
            Size = task.Length,
            TransferedBytes = task.TransferedBytes,
            Status = task.Status.ToString(),
            ErrorMessage = task.ErrorMessage
        };

        public override int Count => Tasks.Count;

        public override List<CloudDriveFileUploadInfo> GetUploadTasks(string filter) => Tasks.GetTasks(filter).Select(x => ToInfo(x.Value)).ToList();

        public override (int, int, List<CloudDriveFileUploadInfo>) GetUploadTasks(int itemsPerPage, int pageNum, string filter)
        {
            // The engine call takes the page number before the page size and returns the total
            // count, the count left after the filter, and the page's tasks.
            var (total, filtered, page) = Tasks.GetTasks(pageNum, itemsPerPage, filter);
            return (total, filtered, page.Select(x => ToInfo(x.Value)).ToList());
        }

        public override void ClearFinishedTasks() => Tasks.ClearFinishedTasks();
        public override void ClearFatalTasks() => Tasks.ClearFatalTasks();
        public override void CancelAllTasks() => Tasks.CancelAllTasks();
        public override void PauseAllTasks() => Tasks.PauseAllTasks();
        public override void ResumeAllTasks() => Tasks.ResumeAllTasks();
    }
}
