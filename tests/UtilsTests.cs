using Utils;
using Xunit;

namespace Tests
{
    public class UtilsTests
    {
        [Fact]
        public void LevelTextSurvivesCompressAndGarbageGivesNull()
        {
            string level = "{\"Name\":\"Prague\"}\n  A1_\u2844\n+++stations\nA = Alpha\n";
            string shared = CompressUtils.Compress(level);

            Assert.NotEqual(level, shared);
            Assert.Equal(level, CompressUtils.Decompress(shared));
            Assert.Null(CompressUtils.Decompress("this is not a share string"));
        }

        [Fact]
        public void VersionsCompareInNumericOrder()
        {
            Assert.True(StringUtils.CompareVersions("1.10.0", "1.9.2") > 0);
            Assert.True(StringUtils.CompareVersions("1.8.0", "1.8.1") < 0);
            Assert.Equal(0, StringUtils.CompareVersions("2.0.0", "2.0.0"));
        }
    }
}
