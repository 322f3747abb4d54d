using CloudDriveService.Data;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using SharedRazorComponents;
using Zenbevan.CloudAPI;

namespace CloudDriveService.Controllers
{
    /// <summary>
    /// Serves the files of the tree at the URLs the browser and the gRPC service build:
    /// /static/{scheme}/{host}/{preview}/{path} streams a file (inline when preview is True, with
    /// HTTP ranges), and a path ending in a playlist suffix gets the playlist StaticPageData
    /// writes for it; /redirectthumbnail/Preview/{path} gives the preview of an item whose
    /// thumbnail the browser can't reach itself. The path is the item's escaped full path.
    /// </summary>
    public class StaticFileController : ControllerBase
    {
        private static readonly HttpClient httpClient = new();

        private static Task<FileTreeItem> Find(string path)
        {
            return CloudDriveManager.cloudAPIList.Root.FindFileByPath(path);
        }

        /// <summary>
        /// The escaped path as the client sent it (routing decodes all but %2F in the route value,
        /// so that one would be unescaped twice), unescaped once.
        /// </summary>
        private string Unescape(string routePath, int segmentsBefore)
        {
            var raw = HttpContext?.Features.Get<IHttpRequestFeature>()?.RawTarget;
            if (!string.IsNullOrEmpty(raw))
                routePath = raw.Split('?')[0].Split('/', segmentsBefore + 2)[^1];
            return Uri.UnescapeDataString(routePath);
        }

        [HttpGet("static/{scheme}/{host}/{preview}/{*path}")]
        public async Task<IActionResult> Static(string scheme, string host, bool preview, string path)
        {
            path = Unescape(path, 4);
            var urlPrefix = $"{scheme}://{host}/static/{scheme}/{host}/False";
            FileTreeItem file;
            if (path.EndsWith(StaticPageData.PlayListSuffix))
            {
                var item = await Find(path[..^StaticPageData.PlayListSuffix.Length]);
                if (item == null)
                    return NotFound();
                file = await StaticPageData.GetPlayListFile(item.IsDirectory ? item : item.Parent, urlPrefix);
            }
            else if (path.EndsWith(StaticPageData.MpvPlayListSuffix))
            {
                var item = await Find(path[..^StaticPageData.MpvPlayListSuffix.Length]);
                if (item == null)
                    return NotFound();
                file = item.IsDirectory ? await StaticPageData.GetMpvPlayList(item, urlPrefix) : await StaticPageData.GetMpvFilePlayList(item, urlPrefix);
            }
            else
            {
                file = await Find(path);
            }
            if (file == null || file.IsDirectory)
                return NotFound();
            return Send(file, preview);
        }

        [HttpGet("redirectthumbnail/Preview/{*path}")]
        public async Task<IActionResult> RedirectThumbnail(string path)
        {
            var item = await Find(Unescape(path, 2));
            if (item == null || item.IsDirectory)
                return NotFound();
            if (item.PreviewURL == null)
                return Send(item, true);
            var response = await httpClient.GetAsync(item.PreviewURL, HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode)
                return StatusCode((int)response.StatusCode);
            return File(await response.Content.ReadAsStreamAsync(), response.Content.Headers.ContentType?.ToString() ?? "application/octet-stream");
        }

        private IActionResult Send(FileTreeItem file, bool inline)
        {
            var contentType = MimeTypeMap.GetMimeType(Path.GetExtension(file.DisplayName).ToLower());
            var stream = file.OpenFileStream(-1, false);
            return inline
                ? File(stream, contentType, enableRangeProcessing: true)
                : File(stream, contentType, file.DisplayName, enableRangeProcessing: true);
        }
    }
}
