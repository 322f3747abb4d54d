using System.Collections.Generic;
using System.Threading.Tasks;

namespace SharedRazorComponents.Data
{
    public class MountInfo
    {
        public string MountPoint { get; set; }
        public MountDriveType DriveType { get; set; }
        public bool AutoMount { get; set; }
    }

    public class MountResult
    {
        public bool IsMounted { get; set; }

        public MountInfo MountInfo { get; set; }
    }

    /// <summary>
    /// Contract for mounting the drive. The drive letter methods apply only where HasDriveLetters
    /// is true.
    /// </summary>
    public abstract class MountDataBase
    {
        public abstract Task<MountResult> GetMountResult();
        public abstract void SetMountInfo(MountInfo mountInfo);

        public abstract bool HasDriveLetters();
        public abstract Task<List<char>> GetAvailableDriveLetters();
        public abstract Task Mount(MountInfo mountInfo);
        public abstract Task StartMount();
        public abstract Task StopMount();
    }
}
