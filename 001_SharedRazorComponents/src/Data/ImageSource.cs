/*
 * Maps items to icon URLs in the image folder of the component library's static assets. A
 * directory gets its cloud's own image when it is a cloud root, and a folder image otherwise. For
 * files, GetListModeIcon picks from the "32" list-mode images by file extension, while
 * GetFileImageSource picks from the larger set by the item's MediaType. Unknown clouds and unknown
 * file kinds fall back to generic images.
 */
using System.IO;
using System.Linq;

namespace SharedRazorComponents.Data
{
    public static class ImageSource
    {
        /// <summary>
        /// In ASP.NET Core, "_content/&lt;library name&gt;/" is the path at which a Razor class
        /// library's wwwroot static assets are served.
        /// </summary>
        static string baseAddress = "_content/SharedRazorComponents/img/";
        public static string GetListModeIcon(SelectableItemBase f)
        {
            if (f.IsDirectory)
            {
                if (f.IsCloudRoot)
                {
                    return GetCloudImageSource(f.CloudAPI);
                }
                return baseAddress + "folder-00-32.png";
            }
            // Lower-casing makes "Photo.JPG" give ".jpg" before the lookups. Path.GetExtension
            // keeps the leading dot.
            var ext = Path.GetExtension(f.Name).ToLower();
            // Image extensions are checked before video extensions, so an extension listed in both
            // gets the photo icon.
            if (MimeTypeMap.ImageExtensions.Contains(ext))
            {
                return baseAddress + "photo32.png";
            }
            else if (MimeTypeMap.VideoExtensions.Contains(ext))
            {
                return baseAddress + "video32.png";
            }
            return baseAddress + "file32.png";
        }
        public static string GetCloudImageSource(CloudAPI api)
        {
            var name = api.Name;
            // This prefix test runs before the switch, so a name such as "WebDAV-home" gets
            // webdav.png.
            if (name.StartsWith("WebDAV"))
            {
                return baseAddress + "webdav.png";
            }
            switch (name)
            {
                case "115":
                    return baseAddress + "cloud115.png";
                case "沃家云盘":
                    return baseAddress + "cloudwocloud.png";
                case "天翼云盘":
                    return baseAddress + "cloud189.png";
                case "阿里云盘":
                    return baseAddress + "cloudaliyundrive.png";
                default:
                    // Any name not matched above, including a cloud name spelled differently,
                    // falls back to the plain folder image.
                    return baseAddress + "folder.png";
            }
        }

        public static string GetFileImageSource(SelectableItemBase item)
        {
            if (item.IsDirectory)
            {
                if (item.IsCloudRoot)
                {
                    return GetCloudImageSource(item.CloudAPI);
                }
                return baseAddress + "folder.png";
            }
            // Playable and non-playable kinds share one icon, for video and for audio alike.
            switch (item.MediaType)
            {
                case MediaType.Image:
                    return baseAddress + "photo.png";
                case MediaType.VideoPlayable:
                case MediaType.Video:
                    return baseAddress + "video.png";
                case MediaType.AudioPlayable:
                case MediaType.Audio:
                    return baseAddress + "audio.png";
                default:
                    return baseAddress + "file.png";
            }
        }
    }
}
