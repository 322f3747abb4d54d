/*
 * Tests StaticFileController's Static and RedirectThumbnail actions by calling them directly and
 * executing their IActionResult against a DefaultHttpContext. Status, headers and body therefore
 * come out as MVC writes them. Get escapes the item's full path into one segment and passes
 * "http", "h:1" and the preview flag. Run captures the status code, one chosen header and the
 * body. Files are first written under the engine's "Local" folder, so the tests cover downloads,
 * byte ranges, missing items, and m3u and mpv playlists.
 */
using System.Text;
using System.Text.Json;
using CloudDriveService.Controllers;
using CloudDriveService.ServerData;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Tests.Engine;
using Xunit;

namespace Tests.Web
{
    /// <summary>
    /// The /static and /redirectthumbnail endpoints on the engine's local folder "Local": the
    /// controller's result is run as MVC runs it, so ranges are answered as a browser gets them.
    /// </summary>
    public class StaticFileTests : EngineTest
    {
        /// <summary>
        /// The start every playlist entry URL is expected to have for requests Get makes, with
        /// scheme "http", host "h:1" and preview false.
        /// </summary>
        private const string Prefix = "http://h:1/static/http/h:1/False/";

        private static async Task<(int Status, string Header, byte[] Body)> Run(IActionResult result, string range = null, string header = "Content-Disposition")
        {
            // Executing an action result resolves its executor from RequestServices, so logging
            // and MVC core must be registered on the provider.
            var http = new DefaultHttpContext { RequestServices = new ServiceCollection().AddLogging().AddMvcCore().Services.BuildServiceProvider() };
            http.Request.Method = "GET";
            // The default response body cannot be read back, so a MemoryStream takes its place.
            http.Response.Body = new MemoryStream();
            // Range is set only when given, so plain requests get the whole file.
            if (range != null)
                http.Request.Headers.Range = range;
            await result.ExecuteResultAsync(new ActionContext(http, new RouteData(), new ActionDescriptor()));
            // A missing header gives empty StringValues, whose ToString is "". The no-preview
            // check below relies on this.
            return (http.Response.StatusCode, http.Response.Headers[header].ToString(), ((MemoryStream)http.Response.Body).ToArray());
        }

        /// <summary>
        /// The endpoint as the browser's links call it: the item's full path escaped into one segment.
        /// </summary>
        private static async Task<(int Status, string Header, byte[] Body)> Get(string path, bool preview = false, string range = null, string header = "Content-Disposition") =>
            await Run(await new StaticFileController().Static("http", "h:1", preview, Uri.EscapeDataString(path)), range, header);

        [Fact]
        public async Task AFileIsDownloadedWholeOrInlineByRange()
        {
            var content = new byte[1000];
            new Random(1).NextBytes(content);
            await WriteFile("/Local", "f.bin", content);

            var whole = await Get("/Local/f.bin");
            Assert.Equal(200, whole.Status);
            Assert.Equal(content, whole.Body);
            // Without preview the file is sent as an attachment named after the item.
            Assert.StartsWith("attachment; filename=f.bin", whole.Header);

            // "bytes=100-199" is inclusive, so 100 bytes come back with status 206. They match
            // content[100..200], whose end is exclusive.
            var part = await Get("/Local/f.bin", true, "bytes=100-199", "Content-Range");
            Assert.Equal(206, part.Status);
            Assert.Equal("bytes 100-199/1000", part.Header);
            Assert.Equal(content[100..200], part.Body);
            // A preview sends no Content-Disposition, so the header reads as "".
            Assert.Equal("", (await Get("/Local/f.bin", true)).Header);

            Assert.Equal(404, (await Get("/Local/none.bin")).Status);
            // A folder path is also answered with 404.
            Assert.Equal(404, (await Get("/Local")).Status);
            // A local photo has no preview of its own: the redirect endpoint sends the file itself.
            Assert.Equal(content, (await Run(await new StaticFileController().RedirectThumbnail(Uri.EscapeDataString("/Local/f.bin")))).Body);
        }

        [Fact]
        public async Task PlaylistsListTheFolderMediaInNaturalOrderWithTheirSubtitles()
        {
            // The names are written with "ep10" before "ep2", so the expected order shows natural
            // sorting rather than write order.
            var media = Directory.CreateDirectory(Path.Combine(Disk, "media")).FullName;
            foreach (var name in new[] { "ep10.mp4", "ep2.mp4", "ep2.srt", "notes.txt", "song.mp3" })
                File.WriteAllText(Path.Combine(media, name), name);
            string Url(string name) => Prefix + Uri.EscapeDataString("/Local/media/" + name);

            // A file's m3u is its folder's.
            var m3u = await Get("/Local/media/ep2.mp4.clfsplaylist.m3u");
            Assert.Equal(200, m3u.Status);
            // Each entry is an EXTINF line with duration -1 and the name, then its URL. The .srt
            // and .txt files are left out.
            Assert.Equal(new[] { "#EXTM3U", "#EXTINF:-1,ep2.mp4", Url("ep2.mp4"), "#EXTINF:-1,ep10.mp4", Url("ep10.mp4"), "#EXTINF:-1,song.mp3", Url("song.mp3") },
                Encoding.UTF8.GetString(m3u.Body).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            // The folder's own m3u matches the file's byte for byte.
            Assert.Equal(m3u.Body, (await Get("/Local/media.clfsplaylist.m3u")).Body);

            var folder = JsonSerializer.Deserialize<MpvPlayList>((await Get("/Local/media.clfsplaylist.mpvplaylist")).Body);
            Assert.Equal("media", folder.Name);
            Assert.Equal(new[] { Url("ep2.mp4"), Url("ep10.mp4"), Url("song.mp3") }, folder.PlayItems.Select(x => x.Url));
            // ep2.srt goes with ep2.mp4, whose name it shares before the extension. ep10.mp4 has
            // no subtitle, so its list is null rather than empty.
            Assert.Equal(new[] { Url("ep2.srt") }, folder.PlayItems[0].SubtitleTracks);
            Assert.Null(folder.PlayItems[1].SubtitleTracks);

            var file = JsonSerializer.Deserialize<MpvPlayList>((await Get("/Local/media/ep2.mp4.clfsplaylist.mpvplaylist")).Body);
            Assert.Equal("ep2.mp4", file.Name);
            // A file's mpv playlist holds only that file, named after it, and still carries its
            // subtitle.
            Assert.Equal(Url("ep2.mp4"), file.PlayItems.Single().Url);
            Assert.Equal(new[] { Url("ep2.srt") }, file.PlayItems[0].SubtitleTracks);
            // A missing item with a playlist suffix is answered with 404.
            Assert.Equal(404, (await Get("/Local/none.clfsplaylist.m3u")).Status);
        }
    }
}
