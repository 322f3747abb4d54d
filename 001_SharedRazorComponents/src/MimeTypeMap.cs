using Microsoft.AspNetCore.StaticFiles;
using System.Collections.Generic;

namespace SharedRazorComponents
{
    /// <summary>
    /// File kinds by lower-case extension (with the dot), the MIME type of an extension, and the
    /// image metadata tags the server keeps.
    /// </summary>
    public static class MimeTypeMap
    {
        public static readonly HashSet<string> ImageExtensions = new HashSet<string> { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".tif", ".tiff", ".heic", ".ico" };
        /// <summary>
        /// Videos a browser plays by itself.
        /// </summary>
        public static readonly HashSet<string> VideoPlayableExtensions = new HashSet<string> { ".mp4", ".webm", ".m4v", ".ogv", ".mov" };
        public static readonly HashSet<string> VideoExtensions = new HashSet<string> { ".mp4", ".webm", ".m4v", ".ogv", ".mov", ".mkv", ".avi", ".wmv", ".flv", ".ts", ".m2ts", ".mpg", ".mpeg", ".rmvb", ".rm", ".3gp", ".vob" };
        /// <summary>
        /// Audio a browser plays by itself.
        /// </summary>
        public static readonly HashSet<string> AudioPlayableExtensions = new HashSet<string> { ".mp3", ".m4a", ".aac", ".ogg", ".oga", ".wav", ".flac", ".opus" };
        public static readonly HashSet<string> AudioExtensions = new HashSet<string> { ".mp3", ".m4a", ".aac", ".ogg", ".oga", ".wav", ".flac", ".opus", ".ape", ".wma", ".ac3", ".dts", ".mka" };
        public static readonly HashSet<string> MediaExtensions = new HashSet<string>(VideoExtensions.Concat(AudioExtensions));
        public static readonly HashSet<string> WordExtensions = new HashSet<string> { ".doc", ".docx", ".dot", ".dotx", ".odt", ".rtf" };
        public static readonly HashSet<string> ExcelExtensions = new HashSet<string> { ".xls", ".xlsx", ".xlsm", ".csv", ".ods" };
        public static readonly HashSet<string> PowerpointExtensions = new HashSet<string> { ".ppt", ".pptx", ".pps", ".ppsx", ".odp" };
        public static readonly HashSet<string> ArchiveExtensions = new HashSet<string> { ".zip", ".rar", ".7z", ".tar", ".gz", ".bz2", ".xz" };
        /// <summary>
        /// Files the server can mount as a read-only folder: disc images and zip archives.
        /// </summary>
        public static readonly HashSet<string> DiscImageExtensions = new HashSet<string> { ".iso", ".zip" };
        public static readonly HashSet<string> SubtitleExtensions = new HashSet<string> { ".srt", ".ass", ".ssa", ".vtt", ".sub", ".idx", ".sup" };
        /// <summary>
        /// MetadataExtractor tag names kept from an image: what the properties panel shows and
        /// the GPS tags its position is read from.
        /// </summary>
        public static readonly HashSet<string> MetaDataTags = new HashSet<string> { "Image Width", "Image Height", "Make", "Model", "Software", "Artist", "Copyright", "Date/Time Original", "Exposure Time", "F-Number", "Exposure Program",
            "ISO Speed Ratings", "Exposure Bias Value", "Max Aperture Value", "Metering Mode", "White Balance", "Flash", "Focal Length", "Exposure Mode", "White Balance Mode", "Lens Model",
            "GPS Latitude Ref", "GPS Latitude", "GPS Longitude Ref", "GPS Longitude", "GPS Altitude" };

        private static readonly FileExtensionContentTypeProvider provider = new FileExtensionContentTypeProvider();

        public static string GetMimeType(string ext)
        {
            return provider.TryGetContentType("f" + ext, out var type) ? type : "application/octet-stream";
        }
    }
}
