/*
 * Abstract contract for local file system access: listing volumes, sub-folders and entries by
 * path, and renaming or creating folders. The last two return a path string, and
 * LocalFolderTreeItem treats a null from Rename as failure.
 */
using System.Collections.Generic;

namespace SharedRazorComponents.Data
{
    public abstract class LocalFileManagerBase
    {
        public abstract List<string> GetVolumes(bool loadUnavailableDrive);
        public abstract List<string> GetSubFolders(string parentPath);
        public abstract List<string> GetFileSystemEntries(string parentPath);
        public abstract string Rename(string path, string newName);
        public abstract string CreateFolder(string parentPath, string folderName);
    }
}
