// Stand-in for the PlaylistsNET package (not served by the NuGet registry here): an M3U playlist
// and its writer, plain or extended (#EXTM3U with an #EXTINF title line per entry).
using PlaylistsNET.Models;
using System.Text;

namespace PlaylistsNET.Models
{
    public class M3uPlaylistEntry
    {
        public string Path { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Written into #EXTINF; -1 when unknown.
        /// </summary>
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(-1);
    }

    public class M3uPlaylist
    {
        public bool IsExtended { get; set; }
        public List<M3uPlaylistEntry> PlaylistEntries { get; set; } = new List<M3uPlaylistEntry>();
    }
}

namespace PlaylistsNET.Content
{
    public class M3uContent
    {
        public string ToText(M3uPlaylist playlist)
        {
            var sb = new StringBuilder();
            if (playlist.IsExtended)
                sb.Append("#EXTM3U\n");
            foreach (var entry in playlist.PlaylistEntries)
            {
                if (playlist.IsExtended)
                    sb.Append($"#EXTINF:{(long)entry.Duration.TotalSeconds},{entry.Title}\n");
                sb.Append(entry.Path).Append('\n');
            }
            return sb.ToString();
        }
    }
}
