/*
 * Builds a minimal JPEG in memory with an Exif GPS block, writes it to the local folder and checks
 * that MetaDataTools shows latitude and longitude as degrees, minutes and seconds with two
 * decimals. A plain text file gives no metadata.
 */
using Xunit;
using Zenbevan.CloudAPI;

namespace Tests.Engine
{
    public class MetaDataTests : EngineTest
    {
        /// <summary>
        /// A JPEG holding only an Exif segment with a GPS position (34° 16' 33.354" N, 108° 57' 20.884" E).
        /// </summary>
        internal static byte[] JpegWithGps()
        {
            var tiff = new MemoryStream();
            var w = new BinaryWriter(tiff);
            void Entry(ushort tag, ushort type, uint count, uint value)
            {
                w.Write(tag);
                w.Write(type);
                w.Write(count);
                w.Write(value);
            }
            // Little-endian TIFF header: "II", then 42, then 8 as the offset of the first IFD.
            w.Write("II"u8.ToArray());
            w.Write((ushort)42);
            w.Write(8u);
            w.Write((ushort)1);
            // The GPS IFD starts at 26: an 8-byte header, a 2-byte count, one 12-byte entry and a
            // 4-byte next-IFD offset.
            Entry(0x8825, 4, 1, 26);
            w.Write(0u);
            w.Write((ushort)4);
            Entry(1, 2, 2, 'N');
            // The rationals start at 80, which is 26 + 2 + 4 × 12 + 4. The longitude starts three
            // 8-byte rationals later, at 104.
            Entry(2, 5, 3, 80);
            Entry(3, 2, 2, 'E');
            Entry(4, 5, 3, 104);
            w.Write(0u);
            // 3335400 / 100000 is 33.354, shown as 33.35.
            foreach (var (num, den) in new[] { (34u, 1u), (16u, 1u), (3335400u, 100000u), (108u, 1u), (57u, 1u), (2088400u, 100000u) })
            {
                w.Write(num);
                w.Write(den);
            }
            var exif = "Exif\0\0"u8.ToArray().Concat(tiff.ToArray()).ToArray();
            // A JPEG segment length counts its own two length bytes, hence the + 2.
            int length = exif.Length + 2;
            return new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, (byte)(length >> 8), (byte)length }.Concat(exif).Concat(new byte[] { 0xFF, 0xD9 }).ToArray();
        }

        [Fact]
        public async Task GpsPositionIsReadFromAPhoto()
        {
            var photo = await WriteFile("/Local", "photo.jpg", JpegWithGps());
            var meta = await MetaDataTools.GetMetaData(photo);
            Assert.Equal("N", meta["GPS Latitude Ref"]);
            Assert.Equal("34° 16' 33.35\"", meta["GPS Latitude"]);
            Assert.Equal("E", meta["GPS Longitude Ref"]);
            Assert.Equal("108° 57' 20.88\"", meta["GPS Longitude"]);

            var text = await WriteFile("/Local", "notes.txt", "plain text"u8.ToArray());
            Assert.Empty(await MetaDataTools.GetMetaData(text));
        }
    }
}
