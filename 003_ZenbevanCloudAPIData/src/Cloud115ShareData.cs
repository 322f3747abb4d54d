/*
 * Turns a nested listing of shared files into a SharedDirectoryInfo tree. Two source shapes are
 * handled, Cloud115SharedDir and Cloud115SharedFolder, and each converts itself by recursing into
 * its child folders. A file arrives as one string of four pipe-separated fields, which becomes a
 * SharedFileInfo. File counts, folder counts and sizes are summed upward, so each node's totals
 * include everything beneath it.
 */
using System;
using System.Collections.Generic;

namespace Zenbevan.CloudAPI.Data
{
    /// <summary>
    /// 115://
    /// </summary>
    public class Cloud115SharedDir
    {
        /// <summary>
        /// Prefix stripped from the start of file entries, but only by Cloud115SharedDir;
        /// Cloud115SharedFolder does not strip it.
        /// </summary>
        private const string start115 = "115://";
        public string dir_name { get; set; }

        /// <summary>
        /// 文件名|大小|SHA1|分片SHA1
        /// </summary>
        public List<string> files { get; set; }
        public List<Cloud115SharedDir> dirs { get; set; }

        /// <summary>
        /// Works depth-first: this folder's files are parsed first, then each child is converted in
        /// turn and its totals are added to this node.
        /// </summary>
        public SharedDirectoryInfo ConvertToSharedDirectoryInfo()
        {
            SharedDirectoryInfo dir = new SharedDirectoryInfo();
            dir.Name = this.dir_name;
            // Files is assigned a new list only when files is non-null. Otherwise it keeps
            // whatever SharedDirectoryInfo starts with.
            if(files!=null)
            {
                dir.Files = new List<SharedFileInfo>();
                foreach (var item in this.files)
                {
                    int contentIndex = 0;
                    if (item.StartsWith(start115))
                    {
                        //截取115://
                        contentIndex = start115.Length;
                        
                    }
                    // RemoveEmptyEntries drops empty fields, so "a.mkv||X|Y" splits into 3 parts
                    // and is skipped. A name that itself contains '|' gives 5 parts and is skipped
                    // as well.
                    string[] vars = item.Substring(contentIndex).Split(new char[] { '|' },StringSplitOptions.RemoveEmptyEntries);
                    if (vars!=null&&vars.Length ==4)
                    {
                        long varlg = 0;
                        // An entry whose size field is not a valid long is left out, and it adds
                        // nothing to TotalFiles or TotalSize.
                        if (long.TryParse(vars[1], out varlg))
                        {
                            SharedFileInfo file = new SharedFileInfo()
                            { Name = vars[0], Size = varlg, 
                                HashType = HashType.SHA1, 
                                HashString = vars[2],
                                SliceHashString = vars[3] };
                            dir.Files.Add(file);
                            dir.TotalFiles++;
                            dir.TotalSize += file.Size;
                        }
                    }
                }
            }

            if(dirs!=null)
            {
                dir.Folders = new List<SharedDirectoryInfo>();
                foreach (var item in this.dirs)
                {
                    // The child's totals already include its own descendants, so adding them here
                    // carries the whole subtree upward.
                    var thisdir = item.ConvertToSharedDirectoryInfo();
                    dir.TotalFiles +=thisdir.TotalFiles;
                    dir.TotalFolders += thisdir.TotalFolders;
                    dir.TotalSize += thisdir.TotalSize;

                    dir.Folders.Add(thisdir);
                }
                // The direct children are counted after their own TotalFolders. For example, two
                // subfolders that each hold one folder give 1 + 1 + 2 = 4.
                dir.TotalFolders += dirs.Count;
            }
            return dir;
        }
    }

    public class Cloud115SharedFolder
    {
        public string fold_name { get; set; }

        /// <summary>
        /// 文件名|大小|SHA1|分片SHA1
        /// </summary>
        public List<string> files { get; set; }
        public List<Cloud115SharedFolder> sub_fold { get; set; }

        /// <summary>
        /// Same algorithm as Cloud115SharedDir.ConvertToSharedDirectoryInfo, but it reads fold_name
        /// and sub_fold.
        /// </summary>
        public SharedDirectoryInfo ConvertToSharedDirectoryInfo()
        {
            SharedDirectoryInfo dir = new SharedDirectoryInfo();
            dir.Name = this.fold_name;
            if (files != null)
            {
                dir.Files = new List<SharedFileInfo>();
                foreach (var item in this.files)
                {
                    string[] vars = item.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (vars != null && vars.Length == 4)
                    {
                        long varlg = 0;
                        if (long.TryParse(vars[1], out varlg))
                        {
                            SharedFileInfo file = new SharedFileInfo()
                            { Name = vars[0], Size = varlg, HashType = HashType.SHA1, HashString = vars[2], SliceHashString = vars[3] };
                            dir.Files.Add(file);
                            dir.TotalFiles++;
                            dir.TotalSize += file.Size;
                        }
                    }
                }
            }

            if (sub_fold != null)
            {
                dir.Folders = new List<SharedDirectoryInfo>();
                foreach (var item in this.sub_fold)
                {
                    var thisdir = item.ConvertToSharedDirectoryInfo();
                    dir.TotalFiles += thisdir.TotalFiles;
                    dir.TotalFolders += thisdir.TotalFolders;
                    dir.TotalSize += thisdir.TotalSize;

                    dir.Folders.Add(thisdir);
                }
                dir.TotalFolders += sub_fold.Count;
            }
            return dir;
        }
    }
}
