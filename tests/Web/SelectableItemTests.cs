/*
 * Drives SelectableItem over the engine's on-disk "Local" folder and checks each effect both
 * through the items and directly in the Disk folder with File and Directory. Each test finds
 * "/Local" through a fresh root item, then uploads, creates, moves, deletes or reads metadata. Two
 * MemoryStream subclasses shape uploads: one returns short reads, and the other reports a longer
 * Length than it holds.
 */
using CloudDriveService.ServerData;
using SharedRazorComponents.Data;
using Tests.Engine;
using Xunit;

namespace Tests.Web
{
    /// <summary>
    /// The browser's items over the engine's local folder "Local", as the main page makes them.
    /// </summary>
    public class SelectableItemTests : EngineTest
    {
        /// <summary>
        /// Each access builds a new root item with both roots set to Root and no share name, so a
        /// lookup does not reuse an item from earlier in the test.
        /// </summary>
        private SelectableItem Browsed => new SelectableItem(Root, Root, null);

        /// <summary>
        /// Gives at most 700,000 bytes a read, fewer than the upload's 2 MiB chunk.
        /// </summary>
        private class ShortReads : MemoryStream
        {
            public ShortReads(byte[] content) : base(content) { }
            /// <summary>
            /// Caps each read, so the upload must keep reading until its chunk fills: a
            /// 2,097,152-byte request takes reads of 700,000, 700,000 and 697,152.
            /// </summary>
            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token) =>
                base.ReadAsync(buffer, offset, Math.Min(count, 700_000), token);
        }

        /// <summary>
        /// Ends before the Length it reports, as an upload broken off by the browser.
        /// </summary>
        private class CutShort : MemoryStream
        {
            public CutShort(byte[] content) : base(content) { }
            /// <summary>
            /// Three bytes are present but 1003 are reported, so a reader that trusts Length
            /// reaches the end of the stream still owed 1000 bytes.
            /// </summary>
            public override long Length => base.Length + 1000;
        }

        [Fact]
        public async Task AnUploadCutShortFailsInsteadOfSpinning()
        {
            var local = await Browsed.FindFileByPath("/Local");
            // The upload runs on its own task under a 10-second WaitAsync, so an endless read loop
            // fails the test by timeout instead of hanging it.
            var upload = Task.Run(() => local.UploadFileStream("cut.bin", new CutShort(new byte[] { 1, 2, 3 })));
            await Assert.ThrowsAsync<EndOfStreamException>(() => upload.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task AnUploadedStreamLandsWholeOnTheDisk()
        {
            // 5,243,003 bytes is not a multiple of the chunk, so the upload ends on a partial
            // chunk of 1,048,699 bytes after two full ones. The fixed seed keeps the content the
            // same on every run.
            var content = new byte[5 * 1048576 + 123];
            new Random(2).NextBytes(content);
            var local = await Browsed.FindFileByPath("/Local");
            var uploaded = await local.UploadFileStream("big.bin", new ShortReads(content));
            Assert.Equal("/Local/big.bin", uploaded.FullPathName);
            Assert.Equal(content.Length, uploaded.Size);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(Disk, "big.bin")));
        }

        [Fact]
        public async Task MovesAndDeletesReachTheDiskAndPathsStayRelativeToTheRoot()
        {
            var local = await Browsed.FindFileByPath("/Local");
            var a = await local.CreateFolder("a");
            var b = await local.CreateFolder("b");
            var file = await a.UploadFileStream("f.txt", new MemoryStream(new byte[] { 1, 2, 3 }));

            // MoveTo sends one item into b. MoveToMe then pulls b's children back into a.
            await file.MoveTo(b, default);
            Assert.True(File.Exists(Path.Combine(Disk, "b", "f.txt")));
            await a.MoveToMe(await b.GetSubFiles(default), default);
            Assert.True(File.Exists(Path.Combine(Disk, "a", "f.txt")));
            // Moving a whole folder carries it, with its contents, under a.
            await a.MoveToMe(new[] { b }, default);
            Assert.True(Directory.Exists(Path.Combine(Disk, "a", "b")));

            // A share's root shows as "/" and its items' paths start below it.
            var shared = new SelectableItem(((SelectableItem)a).item, ((SelectableItem)a).item, "code");
            Assert.Equal("/", shared.Name);
            // "/b" resolves from the share's root, so the path has no "/Local/a" in front.
            Assert.Equal("/b", (await shared.FindFileByPath("/b")).FullPathName);
            Assert.True(shared.IsShared);

            // Only the child named f.txt is passed, so folder b stays.
            await a.DeleteChildren((await a.GetSubFiles(default, true)).Where(x => x.Name == "f.txt"), true);
            Assert.False(File.Exists(Path.Combine(Disk, "a", "f.txt")));
            await (await Browsed.FindFileByPath("/Local/a/b")).Delete();
            Assert.False(Directory.Exists(Path.Combine(Disk, "a", "b")));
            // Once the folder is deleted, a fresh lookup returns null.
            Assert.Null(await Browsed.FindFileByPath("/Local/a/b"));
        }

        [Fact]
        public async Task MediaTypeComesFromTheExtensionAndGpsFromThePhotoMetadata()
        {
            // Each file holds only "x", so the media type can come from the extension alone. The
            // upper-case ".JPG" still maps to Image.
            foreach (var name in new[] { "p.JPG", "v.mp4", "v.mkv", "s.mp3", "s.wma", "n.txt" })
                File.WriteAllText(Path.Combine(Disk, name), "x");
            var items = (await (await Browsed.FindFileByPath("/Local")).GetSubFiles(default)).ToDictionary(x => x.Name);
            Assert.Equal(new[] { MediaType.Image, MediaType.VideoPlayable, MediaType.Video, MediaType.AudioPlayable, MediaType.Audio, MediaType.Other },
                new[] { "p.JPG", "v.mp4", "v.mkv", "s.mp3", "s.wma", "n.txt" }.Select(x => items[x].MediaType));
            // Among video and audio only mp4 and mp3 are playable, and the image counts as
            // playable too.
            Assert.Equal(new[] { true, true, false, true, false, false }, new[] { "p.JPG", "v.mp4", "v.mkv", "s.mp3", "s.wma", "n.txt" }.Select(x => items[x].IsPlayable));

            var photo = await (await Browsed.FindFileByPath("/Local")).UploadFileStream("gps.jpg", new MemoryStream(MetaDataTests.JpegWithGps()));
            // GPS is unknown until GetMetaData reads the photo's metadata.
            Assert.False(photo.HasGPSInfo);
            await photo.GetMetaData();
            Assert.True(photo.HasMetaData && photo.HasGPSInfo);
            var gps = photo.GetGPSCoordinates();
            // Degrees + minutes/60 + seconds/3600: 34 + 0.266667 + 0.009264 is about 34.275931,
            // checked to six decimals. Longitude works out to about 108.9558.
            Assert.Equal(34 + 16 / 60.0 + 33.35 / 3600, gps.Latitude, 6);
            Assert.Equal(108 + 57 / 60.0 + 20.88 / 3600, gps.Longitude, 6);
            // The S and W references flip both coordinates negative.
            photo.MetaData["GPS Latitude Ref"] = "S";
            photo.MetaData["GPS Longitude Ref"] = "W";
            gps = photo.GetGPSCoordinates();
            Assert.True(gps.Latitude < -34 && gps.Longitude < -108);
            photo.MetaData.Remove("GPS Longitude");
            // With one coordinate removed, GetGPSCoordinates gives (0, 0).
            Assert.Equal((0.0, 0.0), (photo.GetGPSCoordinates().Latitude, photo.GetGPSCoordinates().Longitude));

            await items["n.txt"].GetMetaData();
            Assert.False(items["n.txt"].HasGPSInfo);
        }
    }
}
