/*
 * Lists and changes folders and files on the local disk for the shared Razor file browser.
 * GetVolumes gathers fixed drives and, when asked, free drive letters. GetSubFolders falls back to
 * that volume list at the Windows root. Failed directory reads return an empty list, but Rename
 * and CreateFolder let exceptions through.
 */
using SharedRazorComponents.Data;

namespace CloudDriveService.ServerData
{
    public class LocalFileManager : LocalFileManagerBase
    {
        public override List<string> GetVolumes(bool loadUnavailableDrive)
        {
            List<string> volumes = new();

            try
            {
                foreach (var drive in DriveInfo.GetDrives())
                {

                    // The inner try skips a single drive whose properties throw, such as one that
                    // is not ready, so the remaining drives are still listed.
                    try
                    {
                        // Only fixed drives are kept, and any drive whose format equals
                        // Program.DriveFormat is left out.
                        if (drive.DriveType is
                            DriveType.Fixed
                            && drive.DriveFormat != Program.DriveFormat
                            )
                            volumes.Add(drive.Name);
                    }
                    catch { }
                }
            }
            catch { }

            if (loadUnavailableDrive)
            {
                MountData md = new();
                if (md.HasDriveLetters())
                {
                    // Free letters are added as "X:" without a trailing separator, unlike drive
                    // names such as "C:\", so the default string sort gives "C:\", "D:\", "E:".
                    var availableDriveLetters = md.GetAvailableDriveLetters(false);
                    foreach (var l in availableDriveLetters)
                    {
                        volumes.Add($"{l}:");
                    }
                }
            }

            return volumes.OrderBy(x => x).ToList();
        }

        public override List<string> GetSubFolders(string? parentPath)
        {
            List<string> folders = new();
            // On Windows an empty path or "/" stands for the root, which is answered with the
            // volume list and no free letters.
            if (Program.IsWindows
                && (string.IsNullOrEmpty(parentPath) || parentPath == "/"))
            {
                try
                {
                    return GetVolumes(false);
                }
                catch
                {
                    return folders;
                }
            }

            // Full directory paths are returned. A null path on other platforms makes
            // GetDirectories throw, and the catch turns that into an empty list.
            try
            {
                foreach (var f in Directory.GetDirectories(parentPath))
                {
                    folders.Add(f);
                }
            }
            catch
            {
            }
            return folders;
        }

        public override List<string> GetFileSystemEntries(string parentPath)
        {
            try
            {
                return Directory.GetFileSystemEntries(parentPath).ToList();
            }
            catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// The new name is placed in the same parent folder. Directories are checked before files,
        /// null means nothing exists at the path, and exceptions from Move reach the caller.
        /// </summary>
        public override string? Rename(string path, string newName)
        {
            string? dir = Path.GetDirectoryName(path);
            string newPath = Path.Combine(dir, newName);
            if (Directory.Exists(path))
            {
                Directory.Move(path, newPath);
                return newPath;
            }
            else if (File.Exists(path))
            {
                File.Move(path, newPath);
                return newPath;
            }

            return null;
        }

        public override string? CreateFolder(string parentPath, string folderName)
        {
            string newPath = Path.Combine(parentPath, folderName);
            // CreateDirectory does nothing if the folder already exists, so the combined path is
            // returned either way.
            Directory.CreateDirectory(Path.Combine(parentPath, folderName));

            return newPath;
        }
    }
}
