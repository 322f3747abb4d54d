/*
 * Mounts a .zip or .iso file as a read-only folder tree placed beside that file. Mount checks the
 * extension, picks a free name among the siblings, and opens one stream on the source file. It
 * then walks the archive once, building folder nodes through GetFolder and file nodes that each
 * carry a function opening their entry. Every ArchiveEntry read and Unmount take the tree's sync
 * lock, because all entries share that one source stream and archive object.
 */
using DiscUtils.Iso9660;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// A read-only folder showing the content of a .zip archive or an .iso disc image, mounted
    /// beside the file it comes from (the file's MountedFolder). Its entries read from the file
    /// through the tree, so an archive in any kind of folder can be mounted.
    /// </summary>
    public class ArchiveFileTree : FileTreeItem
    {
        public FileTreeItem SourceFile { get; }
        readonly Stream source;
        IDisposable archive;
        /// <summary>
        /// Shared by every entry of this tree and by Unmount, so reads over the single source
        /// stream never overlap and never run while it is being closed.
        /// </summary>
        internal readonly object sync = new object();

        ArchiveFileTree(FileTreeItem file, string name, Stream source)
        {
            SourceFile = file;
            this.source = source;
            SetName(name);
            FileType = FileType.Directory;
            Attributes = FileAttributes.ReadOnly | FileAttributes.Directory;
            SetAllTimes(file.WriteTime);
        }

        /// <summary>
        /// Mounts the archive file into its folder under folderName (null: the file name without its
        /// extension, made unique) and returns the mounted folder; a mounted file gives its folder.
        /// Cancelling token stops reading the archive's entries.
        /// </summary>
        internal static async Task<ArchiveFileTree> Mount(FileTreeItem file, string folderName, CancellationToken token)
        {
            // Mounting an already mounted file returns its existing folder instead of opening the
            // file again.
            if (file.MountedFolder is ArchiveFileTree mounted)
                return mounted;
            var ext = Path.GetExtension(file.DisplayName);
            bool iso = Vars.VFSFileExts.Contains(ext);
            if (file.IsDirectory || file.Parent == null || !iso && !Vars.CompressedFileExts.Contains(ext))
                throw new NotSupportedException("Not an archive or disc image: " + file.FullPathDisplayName);
            var siblings = await file.Parent.GetSubFiles();
            var name = folderName ?? Path.GetFileNameWithoutExtension(file.DisplayName);
            // A taken name falls back to the file's own name plus a number. For "a.zip" with
            // siblings "a" and "a (1)", it tries "a (1)", then settles on "a (2)".
            for (int i = 1; siblings.Any(x => x.DisplayName == name); i++)
                name = $"{Path.GetFileNameWithoutExtension(file.DisplayName)} ({i})";

            var stream = file.OpenFileStream(-1, false);
            var tree = new ArchiveFileTree(file, name, stream);
            try
            {
                if (iso)
                    tree.LoadDisc(new CDReader(stream, true), token);
                else
                    tree.LoadZip(new ZipArchive(stream, ZipArchiveMode.Read, true), token);
            }
            catch
            {
                // The tree was never attached, so nothing else would close the stream after a
                // failed or cancelled load.
                stream.Dispose();
                throw;
            }
            // The folder is linked only after loading finished, so a failed mount leaves nothing
            // half-built in the tree.
            file.MountedFolder = tree;
            file.Parent.AddMountedFolder(tree);
            return tree;
        }

        void LoadZip(ZipArchive zip, CancellationToken token)
        {
            archive = zip;
            foreach (var entry in zip.Entries)
            {
                token.ThrowIfCancellationRequested();
                // Entry names ending in '/' are directories and get their whole path made. For a
                // file, only its parent folders are made. For example, "docs/a.txt" yields folder
                // "docs" holding file "a.txt".
                var path = entry.FullName.Replace('\\', '/');
                bool isDir = path.EndsWith("/");
                var folder = GetFolder(path.TrimEnd('/'), !isDir);
                if (!isDir)
                    folder.AddChild(new ArchiveEntry(this, path.Substring(path.LastIndexOf('/') + 1), entry.Length, entry.LastWriteTime.LocalDateTime, entry.Open));
            }
        }

        void LoadDisc(CDReader disc, CancellationToken token)
        {
            archive = disc;
            // Recurses depth-first: each sub-directory is created and walked before the files of
            // the current directory are added.
            void Walk(string dir)
            {
                token.ThrowIfCancellationRequested();
                foreach (var sub in disc.GetDirectories(dir))
                {
                    GetFolder(sub.Replace('\\', '/'), false);
                    Walk(sub);
                }
                foreach (var file in disc.GetFiles(dir))
                {
                    var path = file.Replace('\\', '/');
                    var name = path.Substring(path.LastIndexOf('/') + 1);
                    // Disc file names can carry a version suffix after ';'. The suffix is cut
                    // unless the ';' is the first character, so "README.TXT;1" becomes
                    // "README.TXT".
                    var semicolon = name.LastIndexOf(';');
                    GetFolder(path, true).AddChild(new ArchiveEntry(this, semicolon > 0 ? name.Substring(0, semicolon) : name,
                        disc.GetFileLength(file), disc.GetLastWriteTime(file), () => disc.OpenFile(file, FileMode.Open, FileAccess.Read)));
                }
            }
            Walk("\\");
        }

        /// <summary>
        /// The folder node for an archive path (its parent's when parentOnly), made on the way.
        /// </summary>
        FileTreeItem GetFolder(string path, bool parentOnly)
        {
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            FileTreeItem folder = this;
            foreach (var part in parentOnly ? parts.SkipLast(1) : parts)
            {
                // Reuses a child of the same name made earlier, so entries sharing a path land in
                // one folder. For "a/b/c.txt" with parentOnly, it returns folder b inside a.
                var next = folder.GetSubFiles().GetAwaiter().GetResult().FirstOrDefault(x => x.DisplayName == part);
                if (next == null)
                {
                    // A made folder has no opener, size 0 and the tree's write time.
                    next = new ArchiveEntry(this, part, 0, WriteTime, null);
                    folder.AddChild(next);
                }
                folder = next;
            }
            return folder;
        }

        /// <summary>
        /// Takes the folder out of the tree and closes the archive.
        /// </summary>
        internal void Unmount()
        {
            Parent?.RemoveChild(this);
            if (SourceFile.MountedFolder == this)
                SourceFile.MountedFolder = null;
            // Taking the lock waits out any read in progress before the archive and source stream
            // are disposed.
            lock (sync)
            {
                archive?.Dispose();
                source.Dispose();
            }
        }

        /// <summary>
        /// A folder or file inside a mounted archive (a folder when open is null).
        /// </summary>
        class ArchiveEntry : FileTreeItem
        {
            readonly ArchiveFileTree tree;
            readonly Func<Stream> open;
            Stream stream;
            long position;

            public ArchiveEntry(ArchiveFileTree tree, string name, long length, DateTime time, Func<Stream> open)
            {
                this.tree = tree;
                this.open = open;
                SetName(name);
                FileType = open == null ? FileType.Directory : FileType.File;
                Attributes = FileAttributes.ReadOnly;
                size = length;
                SetAllTimes(time);
            }

            public override int ReadFile(byte[] buffer, long offset, int count)
            {
                // An offset at or past the end reads as end of file.
                if (offset >= Size)
                    return 0;
                lock (tree.sync)
                {
                    try
                    {
                        // A stream is reopened from the start when none is open, or when a
                        // non-seekable stream must go back to an earlier offset.
                        if (stream == null || !stream.CanSeek && offset < position)
                        {
                            stream?.Dispose();
                            stream = open();
                            position = 0;
                        }
                        if (stream.CanSeek)
                            stream.Position = offset;
                        else
                            for (var skip = new byte[81920]; position < offset; )
                            {
                                int n = stream.Read(skip, 0, (int)Math.Min(skip.Length, offset - position));
                                if (n == 0)
                                    return 0;
                                position += n;
                            }
                        int total = 0, read;
                        // Read may return fewer bytes than asked, so it loops until count bytes
                        // are read or the stream ends.
                        while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
                            total += read;
                        // Records where a non-seekable stream now stands, so the next sequential
                        // read needs no skipping.
                        position = offset + total;
                        return total;
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"Read {FullPathDisplayName}: {ex.Message}");
                        // Failures are logged and reported as -1 instead of thrown.
                        return -1;
                    }
                }
            }

            /// <summary>
            /// After closing, the next read reopens the entry from its start.
            /// </summary>
            public override void CloseFile()
            {
                lock (tree.sync)
                {
                    stream?.Dispose();
                    stream = null;
                }
            }
        }
    }
}
