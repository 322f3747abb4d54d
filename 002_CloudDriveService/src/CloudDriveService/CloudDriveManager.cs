using Newtonsoft.Json;
using Zenbevan.CloudAPI;
using Zenbevan.CloudAPI.Data;

namespace CloudDriveService
{
    /// <summary>
    /// Joins the engine to the web app: the API list, the settings, and the mount points, which are
    /// kept in mounts.json in the working directory and mounted at start when AutoMount is set.
    /// </summary>
    public class CloudDriveManager
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly CloudDriveManager instance = new();
        private static readonly object mountLock = new();
        private static Dictionary<int, MountInfo> mountInfos = new();
        private static readonly Dictionary<string, IFileSystem> fileSystems = new();

        public static CloudAPIList cloudAPIList => Vars.APIList;
        public static SystemSettings systemSettings => Vars.Settings;
        public static bool IsLogin => cloudAPIList?.IsLogin == true;

        private static string MountsFile => Path.Combine(Vars.WorkingDirectory, "mounts.json");

        /// <summary>
        /// Loads the mount points and mounts those marked AutoMount.
        /// </summary>
        public static void Start()
        {
            lock (mountLock)
            {
                mountInfos = File.Exists(MountsFile) ? JsonConvert.DeserializeObject<Dictionary<int, MountInfo>>(File.ReadAllText(MountsFile)) : new();
            }
            foreach (var mi in mountInfos.Values.Where(x => x.AutoMount).ToList())
                _ = Mount(mi);
        }

        private static void SaveMountInfos()
        {
            lock (mountLock)
            {
                File.WriteAllText(MountsFile, JsonConvert.SerializeObject(mountInfos, Formatting.Indented));
            }
        }

        public static Dictionary<int, MountInfo> GetMountInfos() => mountInfos;

        /// <summary>
        /// Keeps a new mount point and mounts it. False when the mount point is taken or the mount
        /// fails; the reason is then in mi.MountFailedReason, and a failed mount point is kept.
        /// </summary>
        public static async Task<bool> AddMount(MountInfo mi)
        {
            lock (mountLock)
            {
                if (mountInfos.Values.Any(x => x.MountPoint == mi.MountPoint))
                {
                    mi.MountFailedReason = "Mount point exists";
                    return false;
                }
                mountInfos.Add(mountInfos.Count == 0 ? 0 : mountInfos.Keys.Max() + 1, mi);
            }
            SaveMountInfos();
            return await Mount(mi);
        }

        public static async Task<bool> UpdateMount(int index, MountInfo mi, bool mountAfterUpdate)
        {
            lock (mountLock)
            {
                if (!mountInfos.TryGetValue(index, out var old))
                    return false;
                mi.IsMounted = old.IsMounted;
                mi.MountFailedReason = old.MountFailedReason;
                mountInfos[index] = mi;
            }
            SaveMountInfos();
            return !mountAfterUpdate || mi.IsMounted || await Mount(mi);
        }

        public static bool RemoveMount(string mountPoint)
        {
            Unmount(mountPoint);
            lock (mountLock)
            {
                var found = mountInfos.Where(x => x.Value.MountPoint == mountPoint).ToList();
                if (found.Count == 0)
                    return false;
                foreach (var kv in found)
                    mountInfos.Remove(kv.Key);
            }
            SaveMountInfos();
            return true;
        }

        /// <summary>
        /// Mounts the kept mount point with mi's MountPoint; the state and any failure reason are
        /// set on both.
        /// </summary>
        public static async Task<bool> Mount(MountInfo mi)
        {
            var kept = mountInfos.Values.FirstOrDefault(x => x.MountPoint == mi.MountPoint) ?? mi;
            if (kept.IsMounted)
                return true;
            bool mounted = false;
            try
            {
                var fs = new FSPFileSystem(instance, kept);
                mounted = await fs.Mount();
                if (mounted)
                    lock (fileSystems) fileSystems[kept.MountPoint] = fs;
                else
                    fs.Dispose();
            }
            catch (Exception e)
            {
                kept.IsMounted = false;
                kept.MountFailedReason = e.Message;
                logger.Error($"Mount {kept.MountPoint} failed: {e.Message}");
            }
            mi.IsMounted = kept.IsMounted;
            mi.MountFailedReason = kept.MountFailedReason;
            return mounted;
        }

        public static bool Unmount(string mountPoint)
        {
            IFileSystem fs;
            lock (fileSystems)
            {
                if (!fileSystems.Remove(mountPoint, out fs))
                    return false;
            }
            fs.UnMount();
            fs.Dispose();
            return true;
        }

        public void OnDriveMounted(IFileSystem fs) => logger.Info($"Mounted {fs.MountInfo.RootPath} on {fs.MountInfo.MountPoint}");

        public void OnDriveUnmounted(IFileSystem fs) => logger.Info($"Unmounted {fs.MountInfo.MountPoint}");
    }
}
