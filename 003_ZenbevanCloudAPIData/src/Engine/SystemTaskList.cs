/*
 * Tracks the engine's background jobs. SystemTaskList.Run creates a SystemTask, lists it, and
 * hands it to the job so the job can write log and error entries and watch Token, which Stop
 * cancels. Run marks the task completed in all cases, records an exception as an error and
 * rethrows it. Completed tasks stay listed until ClearCompleted removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenbevan.CloudAPI
{
    public class SystemTaskLog
    {
        public DateTime Date { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A background job of the engine (an archive mount, an offline download request) with its
    /// log and errors.
    /// </summary>
    public class SystemTask
    {
        /// <summary>
        /// Both lists are guarded by one lock, taken on logs, including where errors is read or
        /// written.
        /// </summary>
        readonly List<SystemTaskLog> logs = new List<SystemTaskLog>();
        readonly List<SystemTaskLog> errors = new List<SystemTaskLog>();
        /// <summary>
        /// Stop cancels it, but a job halts only if it watches Token.
        /// </summary>
        readonly CancellationTokenSource cts = new CancellationTokenSource();

        internal SystemTask(string title)
        {
            Title = title;
        }

        public string Title { get; }
        /// <summary>
        /// Set by Run's finally block, so it becomes true after failures too.
        /// </summary>
        public bool IsCompleted { get; internal set; }
        /// <summary>
        /// Cancelled by Stop.
        /// </summary>
        public CancellationToken Token => cts.Token;

        public SystemTaskLog LastLog
        {
            get
            {
                lock (logs)
                    return logs.LastOrDefault();
            }
        }

        public SystemTaskLog LastError
        {
            get
            {
                lock (logs)
                    return errors.LastOrDefault();
            }
        }

        public List<SystemTaskLog> GetLogs()
        {
            // Returns a copy, so callers can enumerate it without holding the lock.
            lock (logs)
                return logs.ToList();
        }

        public List<SystemTaskLog> GetErrors()
        {
            lock (logs)
                return errors.ToList();
        }

        public void Log(string message)
        {
            lock (logs)
                logs.Add(new SystemTaskLog { Date = DateTime.Now, Message = message });
        }

        public void Error(string message)
        {
            lock (logs)
                errors.Add(new SystemTaskLog { Date = DateTime.Now, Message = message });
        }

        public void Stop()
        {
            cts.Cancel();
        }
    }

    /// <summary>
    /// The engine's background jobs (CloudAPIList.SystemTasks).
    /// </summary>
    public class SystemTaskList
    {
        /// <summary>
        /// Guarded by its own lock; tasks' logs use a separate one.
        /// </summary>
        readonly List<SystemTask> tasks = new List<SystemTask>();

        /// <summary>
        /// Jobs still running (the updater waits for 0).
        /// </summary>
        public int CriticalTaskCount()
        {
            // Counts tasks whose job has not finished yet.
            lock (tasks)
                return tasks.Count(x => !x.IsCompleted);
        }

        public List<SystemTask> GetAllTasks()
        {
            lock (tasks)
                return tasks.ToList();
        }

        public void ClearCompleted()
        {
            lock (tasks)
                tasks.RemoveAll(x => x.IsCompleted);
        }

        /// <summary>
        /// Runs job as a listed task; an exception is logged as the task's error and rethrown.
        /// </summary>
        internal async Task<T> Run<T>(string title, Func<SystemTask, Task<T>> job)
        {
            var task = new SystemTask(title);
            // The task is listed before the job starts, so it counts as running for its whole
            // duration.
            lock (tasks)
                tasks.Add(task);
            try
            {
                return await job(task);
            }
            catch (Exception ex)
            {
                // The message is stored on the task and the exception still reaches the caller.
                task.Error(ex.Message);
                throw;
            }
            finally
            {
                // Marks the task completed on success and on failure alike.
                task.IsCompleted = true;
            }
        }
    }
}
