/*
 * Builds playlist files on the fly from a folder in the cloud file tree, or from one media file in
 * it, and returns each as an in-memory UTF-8 text file. Every entry is a URL made by trimming
 * trailing slashes from the given prefix, adding one "/" and the escaped full display path of the
 * file. The folder methods keep only items whose lower-cased extension is in
 * MimeTypeMap.MediaExtensions and list them in natural-sort order. The mpv variants also attach
 * subtitle files whose names contain the media file's base name, and serialize the result as JSON.
 */
using Microsoft.AspNetCore.Http;
using PlaylistsNET.Content;
using PlaylistsNET.Models;
using SharedRazorComponents;
using System.Text.Json;
using Zenbevan.CloudAPI;
using CloudDriveService.ServerData;

namespace CloudDriveService.Data
{    
    /// <summary>
    /// Server static data
    /// </summary>
    public static class StaticPageData
    {
        public static readonly string PlayListSuffix = ".clfsplaylist.m3u";
        public static readonly string MpvPlayListSuffix = ".clfsplaylist.mpvplaylist";

        /// <summary>
        /// Returns an extended M3U playlist named after the folder with ".m3u" appended, with one
        /// entry per media file and the file's display name as its title.
        /// </summary>
        public static async Task<FileTreeItem> GetPlayListFile(FileTreeItem folder, string urlPrefix)
        {
            var fn = folder.DisplayName + ".m3u";
            var pl = new M3uPlaylist();
            pl.IsExtended = true;

            var items = await folder.GetSubFiles(System.Threading.CancellationToken.None);
            // Natural ordering keeps numbered episodes in sequence, so "Ep2" sorts before "Ep10".
            foreach (var item in items.OrderBy(x => x.DisplayName, new NaturalSortComparer<string>(true)))
            {
                var ext = Path.GetExtension(item.DisplayName).ToLower();
                if (MimeTypeMap.MediaExtensions.Contains(ext))
                {
                    pl.PlaylistEntries.Add(new M3uPlaylistEntry()
                    {
                        Path = urlPrefix.TrimEnd('/') + "/" + Uri.EscapeDataString(item.FullPathDisplayName),
                        Title = item.DisplayName
                    });
                }
            }
            var d = new M3uContent().ToText(pl);
            return new VirtualUTF8TextFile(fn, d);
        }

        /// <summary>
        /// Builds an mpv playlist holding only this file, plus any subtitle files found beside it
        /// in its parent folder.
        /// </summary>
        public static async Task<FileTreeItem> GetMpvFilePlayList(FileTreeItem file, string urlPrefix)
        {
            var fn = file.DisplayName + ".mpvplaylist";
            var items = await file.Parent.GetSubFiles(System.Threading.CancellationToken.None);

            string fnnoext = Path.GetFileNameWithoutExtension(file.DisplayName);
            var pl = new MpvPlayItem()
            {
                Url = urlPrefix.TrimEnd('/') + "/" + Uri.EscapeDataString(file.FullPathDisplayName),
            };

            // For "movie.mkv" the base name is "movie", so "movie.en.srt" ("movie.en") matches.
            // The match is a case-sensitive substring test, so "MOVIE.srt" does not match.
            foreach (var item in items.Where(x => Path.GetFileNameWithoutExtension(x.DisplayName).Contains(fnnoext) && MimeTypeMap.SubtitleExtensions.Contains(Path.GetExtension(x.DisplayName).ToLower())))
            {
                // The list stays null when no subtitle matches.
                if (pl.SubtitleTracks == null) 
                {
                    pl.SubtitleTracks = new List<string>();
                }
                pl.SubtitleTracks.Add(urlPrefix.TrimEnd('/') + "/" + Uri.EscapeDataString(item.FullPathDisplayName));
            }

            var jsonStr = System.Text.Json.JsonSerializer.Serialize(new MpvPlayList()
            {
                Name = file.DisplayName,
                PlayItems = new List<MpvPlayItem>()
                {
                    pl
                },
            });

            return new VirtualUTF8TextFile(fn, jsonStr);

        }

        /// <summary>
        /// Returns one mpv playlist for the whole folder, with subtitles matched to each media
        /// file.
        /// </summary>
        public static async Task<FileTreeItem> GetMpvPlayList(FileTreeItem folder, string urlPrefix)
        {
            var fn = folder.DisplayName + ".mpvplaylist";
            var playList = new MpvPlayList();

            var items = await folder.GetSubFiles(System.Threading.CancellationToken.None);
            foreach (var item in items.OrderBy(x => x.DisplayName, new NaturalSortComparer<string>(true)))
            {
                var ext = Path.GetExtension(item.DisplayName).ToLower();
                string fnnoext = Path.GetFileNameWithoutExtension(item.DisplayName);
                if (MimeTypeMap.MediaExtensions.Contains(ext))
                {
                    var playItem = new MpvPlayItem()
                    {
                        Url = urlPrefix.TrimEnd('/') + "/" + Uri.EscapeDataString(item.FullPathDisplayName),
                    };

                    // The subtitle search covers every item in the folder, in the order the folder
                    // returned them rather than sorted order.
                    foreach (var subf in items.Where(x =>Path.GetFileNameWithoutExtension(x.DisplayName).Contains(fnnoext) && MimeTypeMap.SubtitleExtensions.Contains( Path.GetExtension(x.DisplayName).ToLower())))
                    {
                        if (playItem.SubtitleTracks == null)
                        {
                            playItem.SubtitleTracks = new List<string>();
                        }
                        playItem.SubtitleTracks.Add(urlPrefix.TrimEnd('/') + "/" + Uri.EscapeDataString(subf.FullPathDisplayName));
                    }

                    // The name and item list are set only on the first media file. A folder with
                    // no media serializes a playlist where both are unset.
                    if (playList.PlayItems == null)
                    {
                        playList.Name = folder.DisplayName;
                        playList.PlayItems = new List<MpvPlayItem>();
                    }
                    playList.PlayItems.Add(playItem);
                }
            }

            var jsonStr = System.Text.Json.JsonSerializer.Serialize(playList);

            return new VirtualUTF8TextFile(fn, jsonStr);
        }

       

    }

}
