/*
 * Checks that NaturalSortComparer orders names by numeric value, ignores case, follows the chosen
 * direction and puts null first. It also checks that FormatterTools converts sizes to and from
 * short strings in steps of 1024, and that parsing keeps the dot as the decimal mark under a comma
 * culture.
 */
using System.Globalization;
using SharedRazorComponents;
using Xunit;

namespace Tests.Shared
{
    public class FormattingTests
    {
        [Fact]
        public void NaturalOrderPutsNumbersByValueAndFollowsDirection()
        {
            var names = new List<string> { "ep10.mkv", "Ep2.mkv", "ep1.mkv", "ep 3.mkv" };
            // Numbers compare by value, so ep10 comes after ep 3 even though "1" sorts before "3"
            // as text.
            Assert.Equal(new[] { "ep1.mkv", "Ep2.mkv", "ep 3.mkv", "ep10.mkv" }, names.OrderBy(x => x, new NaturalSortComparer<string>(true)));
            Assert.Equal(new[] { "ep10.mkv", "ep 3.mkv", "Ep2.mkv", "ep1.mkv" }, names.OrderBy(x => x, new NaturalSortComparer<string>(false)));
            Assert.Equal(0, new NaturalSortComparer<string>().Compare("A.txt", "a.txt"));
            Assert.Equal(new[] { null, "a" }, new[] { "a", null }.OrderBy(x => x, new NaturalSortComparer<string>()));
        }

        [Fact]
        public void HumanReadableSizesScaleBy1024BothWays()
        {
            // 1536 / 1024 = 1.5, and the expected text is built with the current culture's decimal
            // mark.
            Assert.Equal((1.5).ToString("0.##") + "KB", FormatterTools.ToHString(1536L, "B"));
            Assert.Equal("-2MB", FormatterTools.ToHString(-2L * 1024 * 1024, "B"));
            Assert.Equal("512", FormatterTools.ToHString(512L));
            Assert.Equal(1536, FormatterTools.FromHString("1.5K"));
            Assert.Equal(3L << 30, FormatterTools.LongFromHString("3g"));
            // An unknown suffix leaves the number unscaled, and a negative input parses to 0.
            Assert.Equal(42, FormatterTools.FromHString("42x"));
            Assert.Equal(0, FormatterTools.FromHString("-5M"));
            // The dot stays the decimal mark where the culture writes a comma.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1536, FormatterTools.FromHString("1.5K"));
            }
            finally
            {
                // Restoring the culture in finally stops a failed assert from leaving de-DE in
                // place for other tests.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
