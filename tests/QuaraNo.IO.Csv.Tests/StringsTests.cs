/*
 * Checks Strings.SplitCsvLine, where passing true as the last argument keeps quotes as text and
 * splits at separators inside them.
 */
using Xunit;

namespace QuaraNo.IO.Csv.Tests
{
    public class StringsTests
    {
        [Fact]
        public void SplitCsvLine_KeepsEmptyFieldsAndQuotedSeparators()
        {
            Assert.Equal(new[] { "a", "", "b", "" }, Strings.SplitCsvLine(';', "a;;b;", false));
            // An empty line yields one empty field, not none.
            Assert.Equal(new[] { "" }, Strings.SplitCsvLine(';', "", false));
            Assert.Equal(new[] { "x;y", "z", "say \"hi\"" }, Strings.SplitCsvLine(';', "\"x;y\";z;\"say \"hi\"\"", false));
            Assert.Equal(new[] { "\"x", "y\"", "z" }, Strings.SplitCsvLine(';', "\"x;y\";z", true));
        }
    }
}
