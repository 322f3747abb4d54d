namespace CloudDriveService.ServerData
{
    /// <summary>
    /// An mpv playlist as StaticPageData writes it in JSON: a name and the items to play.
    /// </summary>
    public class MpvPlayList
    {
        public string Name { get; set; }
        public List<MpvPlayItem> PlayItems { get; set; }
    }

    /// <summary>
    /// One media URL and the URLs of its subtitle files.
    /// </summary>
    public class MpvPlayItem
    {
        public string Url { get; set; }
        public List<string> SubtitleTracks { get; set; }
    }
}
