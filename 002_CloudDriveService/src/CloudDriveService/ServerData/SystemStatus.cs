using SharedRazorComponents.Data;
using System.Diagnostics;
using Zenbevan.CloudAPI;

namespace CloudDriveService.ServerData
{
    /// <summary>
    /// Product, versions and running state of the service, and the update found by the update
    /// watcher that Program starts.
    /// </summary>
    public class SystemStatus : SystemStatusBase
    {
        private readonly IConfiguration configuration;

        public SystemStatus(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public override string Product => Vars.ProductName;
        public override string ProductVersion => Program.Version;
        public override string CloudAPIVersion => typeof(Vars).Assembly.GetName().Version?.ToString();
        public override string OSInfo => SystemTools.OSInfo();
        public override string RuntimeVersion => SystemTools.RuntimeVersion();
        public override bool HasUpdate => UpdateClient.UpdateInfo.HasUpdate;
        public override Version NewVersion => UpdateClient.UpdateInfo.NewVersion;

        public override async Task<RunState> GetRunningState()
        {
            return new RunState()
            {
                CPUUsage = await SystemTools.GetCPUUsage(),
                MemUsage = SystemTools.PhysicalMemoryUsed,
                Uptime = Vars.APIList.UpTime
            };
        }

        public override Task<MountResult> GetMountResult() => new MountData().GetMountResult();

        /// <summary>
        /// Asks the update server at once; a newer version reaches UpdateClient.UpdateInfo.
        /// </summary>
        public override async Task CheckUpdate()
        {
            if (!(await Program.UpdateClient.GetUpdate()).UpdateSuccess) throw new Exception("Update check failed");
        }

        public override Task DoUpdate() => Program.UpdateClient.DoUpdate();

        /// <summary>
        /// Stops the service and, once it has stopped and its port is free, starts it again with
        /// the same command line.
        /// </summary>
        public override Task RestartService()
        {
            var processPath = Environment.ProcessPath;
            var args = Environment.GetCommandLineArgs().Skip(1).ToList();
            if (Path.GetFileNameWithoutExtension(processPath) == "dotnet")
                args.Insert(0, typeof(Program).Assembly.Location);
            Program.Lifetime.ApplicationStopped.Register(() => Process.Start(processPath, args));
            Program.Lifetime.StopApplication();
            return Task.CompletedTask;
        }
    }
}
