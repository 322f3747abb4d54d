/*
 * Describes mount points and the abstract service that manages them. MountInfo carries a mount's
 * settings (mount point, drive type, root path, owner ids, permissions, read-only and auto-mount)
 * together with its current state and any failure reason. MountResult pairs a mount flag with one
 * MountInfo. MountDataBase keeps an index-keyed set of these entries and can add, update, remove,
 * mount and unmount them. It also offers SetMountInfo, StartMount and StopMount, which take no
 * index, and two ways to query free drive letters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SharedRazorComponents.Data
{
    public class MountInfo
    {
        public string Name { get; set; }
        public string MountPoint { get; set; }
        public MountDriveType DriveType { get; set; }
        public bool AutoMount { get; set; }
        public bool ReadOnly { get; set; }
        public string RootPath { get; set; }
        public long Uid { get; set; }
        public long Gid { get; set; }
        public string Permissions { get; set; }
        /// <summary>
        /// IsMounted and MountFailedReason record the outcome of a mount, not a setting.
        /// </summary>
        public bool IsMounted { get; set; }
        public string MountFailedReason { get; set; }
    }

    public class MountResult
    {
        public bool IsMounted { get; set; }

        public MountInfo MountInfo { get; set; }
    }

    public abstract class MountDataBase
    {
        public abstract Task<MountResult> GetMountResult();
        public abstract void SetMountInfo(MountInfo mountInfo);

        public abstract bool HasDriveLetters();
        /// <summary>
        /// There are two overloads: this async one takes no arguments, and the synchronous one
        /// below takes an includeCloudDrive flag.
        /// </summary>
        public abstract Task<List<char>> GetAvailableDriveLetters();
        public abstract Task<bool> Mount(MountInfo mountInfo);
        public abstract Task StartMount();
        public abstract Task StopMount();

        /// <summary>
        /// The list of mount points, keyed by index. Each one is mounted on its own.
        /// </summary>
        public abstract Dictionary<int, MountInfo> GetMountInfos();
        public abstract Task<bool> AddMountInfo(MountInfo mountInfo);
        /// <summary>
        /// Callers pass true for mountAfterUpdate to ask for a mount once the update is done. It
        /// defaults to false.
        /// </summary>
        public abstract Task<bool> UpdateMountInfo(int index, MountInfo newMountInfo, bool mountAfterUpdate = false);
        public abstract bool RemoveMountInfo(MountInfo mountInfo);
        public abstract bool UnMount(MountInfo mountInfo);
        public abstract List<char> GetAvailableDriveLetters(bool includeCloudDrive);
    }
}
