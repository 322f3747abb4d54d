/*
 * Models a local folder as a tree node. The node is identified by its full path, and all disk work
 * goes through a LocalFileManagerBase. Children load lazily through GetSubFolders. FindFolderTree
 * splits a path on either kind of slash and descends one name at a time, loading each level on its
 * first visit. Rename and CreateFolder hand the work to the manager. Only Rename changes this
 * node, and neither one edits an already loaded Children list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SharedRazorComponents.Data
{
    public class LocalFolderTreeItem
    {
        public string Name
        {
            get
            {
                // For a root such as "C:\", GetFileName yields no name, so Name falls back to the
                // trimmed path "C:".
                var name = Path.GetFileName(FullPath).TrimEnd('\\');
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
                return FullPath.TrimEnd('\\');
            }
        }
        public string FullPath { get; set; }

        public LocalFileManagerBase FileManager { get; set; }

        public List<LocalFolderTreeItem> Children { get; set; }

        public bool EditMode { get; set; }

        public LocalFolderTreeItem(LocalFileManagerBase fm, string path)
        {
            FileManager = fm;
            FullPath = path;
        }
        public bool Rename(string newName)
        {
            var newPath = FileManager.Rename(FullPath, newName);
            // A null from the manager means the rename failed, and FullPath keeps its old value.
            if (newPath == null)
            {
                return false;
            }
            // Only this node's path changes. Any children already loaded keep their old FullPath
            // values.
            FullPath = newPath;
            return true;
        }

        public LocalFolderTreeItem CreateFolder(string folderName)
        {
            var newpath = FileManager.CreateFolder(FullPath, folderName);
            // The new item is not added to Children, so a list that is already loaded won't show
            // it until LoadChildren runs again.
            return new LocalFolderTreeItem(FileManager, newpath);
        }

        public List<LocalFolderTreeItem> LoadChildren()
        {
            var subFolder = new List<LocalFolderTreeItem>();
            // Without a FileManager the node gets an empty, non-null Children list instead of an
            // exception.
            if (FileManager != null)
            {
                foreach (var folder in FileManager.GetSubFolders(FullPath))
                {
                    subFolder.Add(new LocalFolderTreeItem(FileManager, folder));
                }
            }
            Children = subFolder;
            return Children;
        }

        private LocalFolderTreeItem FindInChildren(string name)
        {
            if (Children == null)
            {
                LoadChildren();
            }
            // Names are compared through the Name property, which trims trailing backslashes, so a
            // child at "C:\" matches "C:".
            return Children.FirstOrDefault(c => c.Name == name);
        }

        public LocalFolderTreeItem FindFolderTree(string path)
        {
            // "C:\Users\a" becomes "C:", "Users" and "a", and the first name is looked up among
            // this node's own children. The walk returns null as soon as a name is missing.
            var names = path.Replace('\\', '/').Split('/', System.StringSplitOptions.RemoveEmptyEntries);
            var current = this;
            foreach (var name in names)
            {
                current = current.FindInChildren(name);
                if (current == null)
                {
                    return current;
                }
            }
            return current;
        }
    }
}
