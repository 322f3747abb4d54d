using System;
using System.Text;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// The single root ("/"): its children are the local folders and the root folder of each
    /// logged-in cloud, which CloudAPIList adds and removes.
    /// </summary>
    public class RootFileTree : FileTreeItem
    {
        public RootFileTree()
        {
            FileType = FileType.Directory;
            SetAllTimes(DateTime.Now);
        }
    }

    /// <summary>
    /// A read-only file whose content is a string, stored as UTF-8 (playlists and the like).
    /// </summary>
    public class VirtualUTF8TextFile : FileTreeItem
    {
        readonly byte[] content;

        public VirtualUTF8TextFile(string name, string content)
        {
            this.content = Encoding.UTF8.GetBytes(content ?? "");
            SetName(name);
            FileType = FileType.File;
            size = this.content.Length;
            SetAllTimes(DateTime.Now);
        }

        public override int ReadFile(byte[] buffer, long offset, int count)
        {
            if (offset >= content.Length)
                return 0;
            int n = (int)Math.Min(count, content.Length - offset);
            Buffer.BlockCopy(content, (int)offset, buffer, 0, n);
            return n;
        }
    }
}
