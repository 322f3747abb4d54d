/*
 * Wraps a cloud file tree node as a SelectableItemBase for the shared Razor UI. It reports names
 * and paths relative to a chosen root and forwards file operations to the wrapped node. Every
 * wrapper it creates, from listings, searches, path lookups, new folders and uploads, gets the
 * same Root and shareCode, so a browsing session stays tied to one root. Getters mostly read the
 * node live or test its runtime type, while async methods await the node and copy its results into
 * the shared Data types.
 */
using SharedRazorComponents.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Loader;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using Zenbevan.CloudAPI;

namespace CloudDriveService.ServerData
{
    public class SelectableItem : SelectableItemBase
    {
        /// <summary>
        /// The wrapped tree node, public so methods such as DeleteChildren and MoveTo can unwrap
        /// other instances.
        /// </summary>
        public FileTreeItem item;
        /// <summary>
        /// Node that displayed paths are made relative to; FindFileByPath also searches from here
        /// rather than from item.
        /// </summary>
        public FileTreeItem Root;
        /// <summary>
        /// Passed unchanged to every child wrapper and returned by ShareCode.
        /// </summary>
        public string shareCode;
        public SelectableItem(FileTreeItem item,FileTreeItem root, string shareCode)
        {
            this.item = item;
            this.Root = root;
            this.shareCode = shareCode;
        }

        /// <summary>
        /// The root itself shows as "/" rather than its own display name.
        /// </summary>
        public override string Name => item != Root ? item.DisplayName : "/"; 
        /// <summary>
        /// Strips the root's path prefix: with Root "/a/b" and item "/a/b/c/d.txt", Substring gives
        /// "/c/d.txt", TrimStart gives "c/d.txt" and the result is "/c/d.txt", while the root
        /// itself gives "/". This expects item's path to begin with Root's path.
        /// </summary>
        public override string FullPathName => "/" + item.FullPathDisplayName.Substring(Root.FullPathDisplayName.Length).TrimStart('/');
        public override long Size => item.Size;
        public override bool IsDirectory => item.IsDirectory;
        public override DateTime AccessTime => item.AccessTime;
        public override DateTime CreateTime => item.CreateTime;
        public override DateTime WriteTime => item.WriteTime;
        public override bool HasCloudProperties => item.HasDetailProperties;
        /// <summary>
        /// Builds a fresh copy on each read and gives null when the node has no detail properties.
        /// </summary>
        public override SharedRazorComponents.Data.CloudProperties DetailProperties {
            get
            {
                if (item.DetailProperties != null)
                {
                    // OriginalPath gets the first segment of the item's own path in front, so item
                    // "/Drive/x/y" with OriginalPath "/old/y" yields "/Drive/old/y";
                    // GetCloudProperties does not add this prefix.
                    return new SharedRazorComponents.Data.CloudProperties()
                    {
                        IsFaved = item.DetailProperties.IsFaved,
                        IsShared = item.DetailProperties.IsShared,
                        OriginalPath = item.DetailProperties?.OriginalPath == null ? null : "/" + item.FullPathDisplayName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries)[0] + item.DetailProperties.OriginalPath,
                        TotalFileCount = item.DetailProperties.TotalFileCount,
                        TotalFolderCount = item.DetailProperties.TotalFolderCount,
                        TotalSize = item.DetailProperties.TotalSize
                    };
                }
                else
                    return null;
            }
        }
        public override SharedRazorComponents.Data.CloudAPI CloudAPI
        {
            get
            {
                // Only cloud items carry an API, so local and other tree nodes give null.
                if (item.GetType().IsAssignableTo(typeof(CloudItem)))
                {
                    CloudItem c = (CloudItem)item;
                    return new SharedRazorComponents.Data.CloudAPI() { Name = c.CloudAPI.Name, UserName = c.CloudAPI.UserName };
                }
                else
                    return null;
            }
        }
                
        public override object UserData => item.UserData;
        /// <summary>
        /// The type test before the cast makes a non-cloud node give false here and in the similar
        /// checks below.
        /// </summary>
        public override bool CanSearch => item.GetType().IsAssignableTo(typeof(CloudDirectory)) && (item as CloudDirectory).CloudAPI.SearchEnabled;
        /// <summary>
        /// A disc image that is already mounted counts as unmountable instead, so the two flags are
        /// never both true.
        /// </summary>
        public override bool CanMount => !item.IsDirectory && SharedRazorComponents.MimeTypeMap.DiscImageExtensions.Contains(this.Extension) && !this.CanUnmount;
        /// <summary>
        /// True for a file with a mounted folder and for any node that is itself an archive tree.
        /// </summary>
        public override bool CanUnmount => item.MountedFolder != null || typeof(ArchiveFileTree).IsAssignableFrom(item.GetType());
        public override bool CanDirectAccessThumbnailURL { get => item.CanDirectAccessThumbnailURL; }
        public override bool IsRoot => item.GetType().IsAssignableTo(typeof(RootFileTree));
        public override bool IsCloudDirectory => item.GetType().IsAssignableTo(typeof(CloudDirectory));
        public override bool IsCloudRoot => item.GetType().IsAssignableTo(typeof(CloudRootDirectory));
        public override bool IsCloudItem => item.GetType().IsAssignableTo(typeof(CloudItem));
        public override bool IsSearchResult => item.IsSearchResult;
        public override bool IsLocalFolder => item.IsLocal;
        public override bool CanOfflineDownload => item.GetType().IsAssignableTo(typeof(CloudDirectory)) && (item as CloudDirectory).CloudAPI.SupportOfflineFileDownload;
        public override bool CanPermanentlyDelete => item.GetType().IsAssignableTo(typeof(CloudDirectory)) && (item as CloudDirectory).CloudAPI.CanPermanentlyDelete;

        /// <summary>
        /// Selection changes need no server-side reaction here.
        /// </summary>
        public override void OnIsSelectedChanged()
        {
        }

        public override string ShareCode => shareCode;


        public override string PreviewURL
        {
            get {
                // When the client cannot fetch the thumbnail URL directly, the preview goes
                // through the server's redirect route, keyed by the escaped full path.
                if (!item.CanDirectAccessThumbnailURL)
                {
                    // A media item with no preview URL gets no preview at all, while an item whose
                    // MediaType is None still gets the redirect route.
                    if (item.PreviewURL == null && this.MediaType != MediaType.None)
                        return null;
                    return "/redirectthumbnail/Preview/" + Uri.EscapeDataString(item.FullPathDisplayName);
                }
                return item.PreviewURL;
            }
        }

        public override string ThumbnailURL => item.ThumbnailURL;
        /// <summary>
        /// This wrapper supplies none of the download or player links, so each of these returns
        /// null.
        /// </summary>
        public override string DownloadFileURL => null;
        public override string PreviewFileURL => null;
        public override string PlayListURL => null;
        public override string PotplayerURL => null;
        public override string IinaURL => null;
        public override string NplayerURL => null;
        public override string NplayerMacURL => null;
        public override string VlcURL => null;
        public override string MpvplayURL => null;
        public override string PotplayerPlayListURL => null;
        public override string VlcPlayListURL => null;
        public override string IinaPlayListURL => null;
        public override string NplayerPlayListURL => null;
        public override string MpvplayListURL => null;

        public override async Task<List<SelectableItemBase>> GetSubFiles(CancellationToken token, bool forceRefresh = false)
        {
            // The token and forceRefresh go straight to the node, and each child is wrapped with
            // the same Root and shareCode.
            var files = await item.GetSubFiles(token,forceRefresh);
            var result = new List<SelectableItemBase>();
            foreach (var i in files)
                result.Add(new SelectableItem(i,Root,shareCode));
            return result;
        }

        public override async Task<List<SelectableItemBase>> GetSearchResult(CancellationToken token,string searchfor, bool forceRefresh = false)
        {
            var result= new List<SelectableItemBase>();
            // Anything but a cloud directory gives an empty list, not null.
            if (item.GetType().IsAssignableTo(typeof(CloudDirectory)))
            {
                var files = await (item as CloudDirectory).GetSearchResult(searchfor,token, forceRefresh);
                foreach (var i in files)
                    result.Add(new SelectableItem(i, Root, shareCode));
            }
            return result;
        }
        public override async Task<SharedRazorComponents.Data.CloudProperties> GetCloudProperties(CancellationToken token)
        {
            // Fetched on demand, unlike DetailProperties, and OriginalPath is passed through
            // without a drive prefix.
            var result = await item.GetFileDetailProperties(token);
            if (result == null)
                return null;
            return new SharedRazorComponents.Data.CloudProperties()
            {
                IsFaved = result.IsFaved,
                IsShared = result.IsShared,
                OriginalPath = result.OriginalPath,
                TotalFileCount = result.TotalFileCount,
                TotalFolderCount = result.TotalFolderCount,
                TotalSize = result.TotalSize
            };
        }
        public override async Task<SharedRazorComponents.Data.SpaceInfo> GetSpaceInfo(CancellationToken token)
        {
            var space = await item.GetSpaceInfo(token);
            // Copies the total, used and free sizes one to one into the shared type.
            return new SharedRazorComponents.Data.SpaceInfo()
            {
                TotalSpace = space.total_size,
                UsedSpace = space.used_size,
                FreeSpace = space.free_size
            };

        }
        public override async Task<string> GetOriginalPath(CancellationToken token)
        {
            return await item.GetOriginalPath(token);
        }

        public override async Task Rename(string newName)
        {
            await item.Rename(newName);
        }
        public override async Task Delete()
        {
            await item.Delete();
        }
        public override async Task DeleteChildren(IEnumerable<SelectableItemBase> children, bool recycle)
        {
            // Each child must be a SelectableItem so its node can be unwrapped, and all of them
            // are deleted in one call on this item.
            List<FileTreeItem> items = new List<FileTreeItem>();
            foreach (SelectableItemBase i in children)
            {
                items.Add((i as SelectableItem).item);
            }
            await item.DeleteFiles(items, recycle);
        }
        public override async Task MoveTo(SelectableItemBase dest,CancellationToken token)
        {
            // The move happens only when the target has this same runtime type, and any other
            // target returns without doing anything.
            if (dest.GetType() == this.GetType())
            {
                SelectableItem destItem = dest as SelectableItem;
                await item.MoveTo(destItem.item,true,token);
            }
        }
        public override async Task MoveToMe(IEnumerable<SelectableItemBase> items,CancellationToken token)
        {
            List<FileTreeItem> list = new List<FileTreeItem>();
            foreach (SelectableItemBase i in items)
            {
                // As in DeleteChildren, each moved item must be a SelectableItem.
                list.Add((i as SelectableItem).item);
            }
            await item.MoveToMe(list,token);
        }
        public override async Task AddOfflineFilesToMe(IEnumerable<string> urls)
        {
            // Offline download exists only on cloud directories, so any other node throws before
            // the cast.
            if (!this.IsCloudDirectory)
                throw new Exception("Not a cloud directory");
            await (item as CloudDirectory).AddOfflineFilesToMe(urls.ToList());
        }

        public override async Task AddOfflineFilesToMe(string urlString)
        {
            if (!this.IsCloudDirectory)
                throw new Exception("Not a cloud directory");
            var result = await (item as CloudDirectory).AddOfflineFilesToMe(urlString);
            // This overload reports failure through its result, which is turned here into an
            // exception carrying the error message.
            if(result.Success == false)
                throw new Exception(result.ErrMsg);
        }

        public override async Task<SelectableItemBase> FindFileByPath(string path)
        {
            // Looks up from Root, so path is read relative to the root and not to this item, and a
            // miss gives null.
            var result = await Root.FindFileByPath(path);
            return result == null ? null : new SelectableItem(result,Root,shareCode);
        }
        public override async Task<SelectableItemBase> CreateFolder(string name)
        {
            return new SelectableItem(await item.CreateFolder(name),Root,shareCode);
        }

        public override async Task MountFileToCurrent()
        {
            // Goes through the global API list, with null passed as the second argument.
            await CloudDriveManager.cloudAPIList.MountArchiveToCurrent(item, null);
        }

        public override async Task UnmountArchive()
        {
            await CloudDriveManager.cloudAPIList.UnmountArchive(item);
        }
        /// <summary>
        /// Escaped the same way as the path in the preview redirect route.
        /// </summary>
        public string GetFilePath()
        {
            return Uri.EscapeDataString(item.FullPathDisplayName);
        }
        
        public override async Task<Dictionary<string, string>> GetMetaData()
        {
            // The first fetched dictionary is cached in MetaData and reused by later calls, unless
            // that fetch returned null, in which case the next call fetches again.
            if (MetaData == null)
                MetaData = await MetaDataTools.GetMetaData(item);
            return MetaData;
        }
        /// <summary>
        /// Copies the stream in 2 MiB (2097152-byte) chunks. The stream must report its Length. The
        /// write offset grows by the bytes actually read, so short reads still give contiguous
        /// writes. For example, with full reads a 5 MiB file writes 2097152 at 0, 2097152 at
        /// 2097152, then 1048576 at 4194304. A stream that ends before its Length throws
        /// EndOfStreamException, a failed write IOException; the file is closed either way.
        /// </summary>
        public override  async Task<SelectableItemBase> UploadFileStream(string fileName, Stream fileStream)
        {
            // The same context value goes to CreateFile and to every WriteFile call.
            int fileOpenContext = -1;
            var thefile = await item.CreateFile(fileName, true, fileOpenContext);
            byte[] buffer = new byte[2097152];
            long readpos = 0;
            try
            {
                while (readpos < fileStream.Length)
                {
                    int bytesRead = await fileStream.ReadAsync(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                        throw new EndOfStreamException();
                    // A negative return from WriteFile counts as a failed write.
                    if (thefile.WriteFile(buffer, readpos, bytesRead, fileOpenContext) < 0)
                        throw new IOException("Write failed");
                    readpos += bytesRead;
                }
            }
            finally
            {
                thefile.FlushFile();
                thefile.CloseFile();
            }
            // The uploaded file is wrapped with the same Root and shareCode as the folder it was
            // written into.
            return new SelectableItem(thefile, Root, shareCode);
        }

    }
}
