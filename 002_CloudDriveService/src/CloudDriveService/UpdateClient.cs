/*
 * Extends the update client so it records the latest update info in a static field and, when an
 * update is marked as forced, starts a background loop that waits for the system to go idle and
 * then runs a configured update command. The constructor passes the product version of the running
 * assembly, an update folder under the working directory and a 12-hour check interval to the base
 * class, then starts watching. Each call to ForceUpdate cancels any loop already running and
 * starts a new one. That loop polls every 100 ms.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zenbevan.CloudAPI;
using Zenbevan.CloudAPI.Data;

namespace CloudDriveService
{
    public class UpdateClient : CloudFSUpdateClient
    {
        private IConfiguration Configuration;
        /// <summary>
        /// 12 × 3600 × 1000 = 43,200,000 milliseconds.
        /// </summary>
        private const int checkUpdateInterval = 12 * 3600 * 1000; //12 hours
        /// <summary>
        /// Static, so every instance and any reader shares the last update info received; it starts
        /// out as no update.
        /// </summary>
        public static CloudFSUpdateInfo UpdateInfo = new() { HasUpdate = false };
        private Task? autoUpdateTask = null;
        private CancellationTokenSource? tokenSource = null;
        static string updateFileDir = Path.Combine(Vars.WorkingDirectory, "UpdateFiles");

        /// <summary>
        /// The channel name is matched to UpdateChannel without regard to case; Enum.Parse throws
        /// if the name matches nothing.
        /// </summary>
        public UpdateClient(string subappid, string channel, string clientstr, IConfiguration config)
            : base("CloudDriveService", subappid, Enum.Parse<UpdateChannel>(channel, true), clientstr,
                  new Version(FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion)
                  , updateFileDir, checkUpdateInterval)
        {
            Configuration = config;
            WatchForUpdates();
        }

        public override async Task UpdatesAvailable(CloudFSUpdateInfo info)
        {
            await base.UpdatesAvailable(info);
            UpdateInfo = info;
            if (UpdateInfo.ForceUpdate)
                await ForceUpdate();
        }

        public Task ForceUpdate()
        {
            if (!UpdateInfo.ForceUpdate)
                return Task.CompletedTask;
            if (autoUpdateTask != null)
            {
                try
                {
                    // The old loop stops at its next ThrowIfCancellationRequested check, within
                    // about 100 ms, before the new loop replaces it.
                    tokenSource?.Cancel();
                }
                catch { }
            }
            tokenSource = new CancellationTokenSource();
            autoUpdateTask = AutoUpdate(tokenSource.Token);
            return Task.CompletedTask;
        }

        public async Task DoUpdate()
        {
            // Placeholders in the configured parameters are replaced, for example $UPDATEFILEDIR
            // becomes the UpdateFiles folder under the working directory and $EXECDIR becomes the
            // program's current directory.
            var Command = Configuration["UpdateCommand"];
            var Parameters = Configuration["UpdateParameters"]
                .Replace("$UPDATEFILEDIR", updateFileDir)
                .Replace("$EXECDIR", Program.CurrentDirectory);

            await SystemCommands.ExecuteAsync(Command, Parameters);
        }

        private async Task AutoUpdate(CancellationToken ct)
        {
            bool updated = false;
            int delayed = 0;
            while (!updated)
            {
                ct.ThrowIfCancellationRequested();
                // Waits until the cloud API list and its upload task list exist, because the idle
                // check below reads from both.
                if (CloudDriveManager.cloudAPIList == null || CloudDriveManager.cloudAPIList.UploadTaskList == null)
                {
                    await Task.Delay(100);
                    continue;
                }
                // Updates only when logged in with no critical upload tasks, no open files and no
                // critical system tasks, and only when delayed is 0: the first check runs right
                // away, and after a failed check the loop waits in 100 ms steps until delayed
                // reaches 30,000 and resets, so it checks again about every 30 seconds (300
                // steps).
                if (delayed == 0 && CloudDriveManager.cloudAPIList != null && CloudDriveManager.cloudAPIList.IsLogin && CloudDriveManager.cloudAPIList.UploadTaskList.CriticalTaskCount == 0 &&
                CloudFSStatusService.GetOpenFileCount() == 0 && CloudDriveManager.cloudAPIList.SystemTasks.CriticalTaskCount() == 0)
                {
                    await DoUpdate();
                    updated = true;
                }
                else if (!updated)
                {
                    await Task.Delay(100);
                    delayed += 100;
                    if (delayed >= 30 * 1000)
                        delayed = 0;
                }
            }
        }
    }
}
