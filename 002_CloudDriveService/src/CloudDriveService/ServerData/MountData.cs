/*
 * Adapts the Razor layer's MountInfo to CloudDriveManager by converting each object field for
 * field into the CloudAPI MountInfo and back. Mounts are keyed by the integer index that
 * CloudDriveManager returns. Add and update address a mount by that index, while mount, unmount
 * and remove pass the whole object or its mount point. The single-mount members act on the mount
 * with the lowest key.
 */
using SharedRazorComponents.Data;

using CloudDriveMountInfo = Zenbevan.CloudAPI.Data.MountInfo;

namespace CloudDriveService.ServerData
{
    public class MountData : MountDataBase
    {
        public override async Task<bool> AddMountInfo(MountInfo mountInfo)
        {
            var mi = ConvertToCloudDriveMI(mountInfo);
            var ret = await CloudDriveManager.AddMount(mi);
            // On failure, IsMounted and MountFailedReason are copied back from the converted
            // object after the call, so the caller's object shows the failure state. On success
            // nothing is copied back.
            if (!ret)
            {
                mountInfo.IsMounted = mi.IsMounted;
                mountInfo.MountFailedReason = mi.MountFailedReason;
            }

            return ret;
        }
        public override List<char> GetAvailableDriveLetters(bool includeCloudDrive)
        {
            string[] drives = Directory.GetLogicalDrives();
            List<char> availableDriveLetters = new();
            // Codes 67 to 90 are 'C' through 'Z', so A and B are never offered. A letter is free
            // when "X:\" is missing from the logical drives.
            for (int i = 67; i < 91; i++)
            {
                var letter = Convert.ToChar(i);
                if (!drives.Contains(letter + ":\\"))
                {
                    availableDriveLetters.Add(letter);
                }
            }
            if (includeCloudDrive)
            {
                // With includeCloudDrive, the first character of each mounted entry's mount point
                // is also offered, so a drive letter the service already holds can be picked
                // again.
                foreach (var mountInfo in CloudDriveManager.GetMountInfos().Values)
                {
                    if (mountInfo.IsMounted && !string.IsNullOrEmpty(mountInfo.MountPoint))
                        availableDriveLetters.Add(mountInfo.MountPoint[0]);
                }
            }
            return availableDriveLetters.OrderBy(x => x).ToList();
        }

        public override Dictionary<int, MountInfo> GetMountInfos()
        {
            var infos = CloudDriveManager.GetMountInfos();
            Dictionary<int, MountInfo> result = new();
            foreach (var info in infos)
            {
                result.Add(info.Key, ConvertToLocalMI(info.Value));
            }
            return result;
        }

        /// <summary>
        /// The single-mount API that Login uses, over the first kept mount point.
        /// </summary>
        public override Task<MountResult> GetMountResult()
        {
            // The lowest key counts as the first mount. With no mounts a new empty MountInfo is
            // returned, so callers never get null.
            var first = GetMountInfos().OrderBy(x => x.Key).Select(x => x.Value).FirstOrDefault() ?? new MountInfo();
            return Task.FromResult(new MountResult() { IsMounted = first.IsMounted, MountInfo = first });
        }

        public override void SetMountInfo(MountInfo mountInfo)
        {
            var infos = GetMountInfos();
            // Min would throw on an empty key set, which is why the count is checked first. The
            // update runs without mounting and is not awaited.
            if (infos.Count > 0)
                _ = UpdateMountInfo(infos.Keys.Min(), mountInfo, false);
        }

        public override Task<List<char>> GetAvailableDriveLetters() => Task.FromResult(GetAvailableDriveLetters(true));

        public override async Task StartMount()
        {
            // Mounts are started one at a time, and each waits for the one before it. The results
            // are not returned.
            foreach (var mi in GetMountInfos().Values)
                await Mount(mi);
        }

        public override Task StopMount()
        {
            // Unmounting is synchronous, and each result is ignored.
            foreach (var mi in GetMountInfos().Values)
                UnMount(mi);
            return Task.CompletedTask;
        }

        public override bool HasDriveLetters() => Program.IsWindows;
        public override async Task<bool> Mount(MountInfo mountInfo)
        {
            return await CloudDriveManager.Mount(ConvertToCloudDriveMI(mountInfo));
        }
        public override bool RemoveMountInfo(MountInfo mountInfo)
        {
            return CloudDriveManager.RemoveMount(mountInfo.MountPoint);
        }

        public override bool UnMount(MountInfo mountInfo)
        {
            return CloudDriveManager.Unmount(mountInfo.MountPoint);
        }

        public override async Task<bool> UpdateMountInfo(int index, MountInfo newMountInfo, bool mountAfterUpdate)
        {
            return await CloudDriveManager.UpdateMount(index, ConvertToCloudDriveMI(newMountInfo), mountAfterUpdate);
        }

        /// <summary>
        /// DriveType is cast between the two enums by its underlying value, so both enums must keep
        /// the same numbers. Every other field is copied unchanged.
        /// </summary>
        static CloudDriveMountInfo ConvertToCloudDriveMI(MountInfo info)
        {
            return new()
            {
                Name = info.Name,
                AutoMount = info.AutoMount,
                DriveType = (Zenbevan.CloudAPI.Data.MountDriveType)info.DriveType,
                IsMounted = info.IsMounted,
                MountFailedReason = info.MountFailedReason,
                MountPoint = info.MountPoint,
                ReadOnly = info.ReadOnly,
                RootPath = info.RootPath,
                Gid = info.Gid,
                Uid = info.Uid,
                Permissions = info.Permissions
            };
        }
        static MountInfo ConvertToLocalMI(CloudDriveMountInfo info)
        {
            return new()
            {
                Name = info.Name,
                AutoMount = info.AutoMount,
                DriveType = (MountDriveType)info.DriveType,
                IsMounted = info.IsMounted,
                MountFailedReason = info.MountFailedReason,
                MountPoint = info.MountPoint,
                ReadOnly = info.ReadOnly,
                RootPath = info.RootPath,
                Gid = info.Gid,
                Uid = info.Uid,
                Permissions = info.Permissions
            };
        }
    }
}
