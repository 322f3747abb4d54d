using System.Collections.Generic;

namespace SharedRazorComponents.Data
{
    /// <summary>
    /// 文件上传信息
    /// </summary>
    public class CloudDriveFileUploadInfo
    {
        /// <summary>
        /// 文件完整名称
        /// </summary>
        public string FullPathName { get; set; }
        /// <summary>
        /// 文件大小，单位字节
        /// </summary>
        public long Size { get; set; }
        /// <summary>
        /// 已传输字节数
        /// </summary>
        public long TransferedBytes { get; set; }
        /// <summary>
        /// 上传状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; }
    }
    /// <summary>
    /// 文件上传管理类
    /// </summary>
    public abstract class CloudDriveFileUploadManagerBase
    {
        /// <summary>
        /// 任务数量
        /// </summary>
        public abstract int Count { get; }
        /// <summary>
        /// Returns every task that matches the filter, with no paging.
        /// </summary>
        public abstract List<CloudDriveFileUploadInfo> GetUploadTasks(string filter);
        /// <summary>
        /// Returns (total count, filtered count, tasks on page pageNum). pageNum is 0-based, and
        /// the page holds at most itemsPerPage items.
        /// </summary>
        public abstract (int, int, List<CloudDriveFileUploadInfo>) GetUploadTasks(int itemsPerPage, int pageNum, string filter);
        /// <summary>
        /// 清除完成的任务
        /// </summary>
        public abstract void ClearFinishedTasks();
        /// <summary>
        /// Removes the tasks whose status is a fatal error.
        /// </summary>
        public abstract void ClearFatalTasks();
        public abstract void CancelAllTasks();
        /// <summary>
        /// The page treats a status of exactly "Pause" as paused, so implementations must use that
        /// string.
        /// </summary>
        public abstract void PauseAllTasks();
        public abstract void ResumeAllTasks();
    }
}
