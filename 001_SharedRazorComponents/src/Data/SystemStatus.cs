/*
 * Declares what the host reports about itself: product, version and OS strings, a CPU, memory and
 * uptime snapshot, mount results, and update checking, updating and service restart, all left
 * abstract for a host to implement.
 */
using System;
using System.Threading.Tasks;

namespace SharedRazorComponents.Data
{
    /// <summary>
    /// Declared in this order, so Local is 0 and Network is 1.
    /// </summary>
    public enum MountDriveType
    {
        Local,
        Network
    }

    public class RunState
    {
        public double CPUUsage { get; set; }

        public long MemUsage { get; set; }

        public TimeSpan Uptime { get; set; }
    }

    public abstract class SystemStatusBase
    {
        public abstract string Product { get; }

        public abstract string ProductVersion { get; }

        public abstract string CloudAPIVersion { get; }

        public abstract string OSInfo { get; }

        public abstract string RuntimeVersion { get; }

        public abstract Task<RunState> GetRunningState();

        public abstract bool HasUpdate { get; }

        public abstract Version NewVersion { get; }

        public abstract Task<MountResult> GetMountResult();

        public abstract Task CheckUpdate();

        public abstract Task DoUpdate();

        public abstract Task RestartService();

    }
}
