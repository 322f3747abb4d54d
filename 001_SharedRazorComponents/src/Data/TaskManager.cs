/*
 * Describes a background task by its title with its newest log and error entries, and declares a
 * manager that counts, lists, stops and clears tasks and returns each task's logs and errors.
 */
using System;
using System.Collections.Generic;

namespace SharedRazorComponents.Data
{
    public class TaskLog
    {
        public DateTime Date { get; set; }

        public string Message { get; set; }
    }

    public class CloudDriveSystemTask
    {
        public string Title { get; set; }

        /// <summary>
        /// Only the newest entry; GetLogs and GetErrors return the lists.
        /// </summary>
        public TaskLog LastLog { get; set; }

        public TaskLog LastError { get; set; }
    }

    public abstract class CloudDriveSystemTaskManagerBase
    {
        public abstract int Count { get; }
        public abstract List<CloudDriveSystemTask> GetAllTasks();

        public abstract void ClearCompleted();

        public abstract void StopTask(CloudDriveSystemTask t);

        public abstract List<TaskLog> GetErrors(CloudDriveSystemTask t);
        public abstract List<TaskLog> GetLogs(CloudDriveSystemTask t);
    }
}
