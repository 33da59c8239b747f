using Xunit;

namespace SoftwareUpdateUtility.Tests
{
    public class VersionCompareTests
    {
        [Theory]
        [InlineData("1.2.3", "1.10.0", eVersionCompareResult.Newer)]   // numbers, not text
        [InlineData("2.0.1", "2.0.0", eVersionCompareResult.Older)]
        [InlineData("1.2.3", "1.2.3", eVersionCompareResult.Same)]
        [InlineData("1.2", "1.2.1", eVersionCompareResult.Newer)]      // more parts is newer
        [InlineData("1.2.1", "1.2", eVersionCompareResult.Older)]
        [InlineData("1.2a", "1.2b", eVersionCompareResult.Newer)]      // letters compare as characters
        [InlineData("1.2b", "1.2a", eVersionCompareResult.Older)]
        [InlineData("1.2", "1.2a", eVersionCompareResult.Newer)]       // a longer part is newer
        [InlineData("1.2a", "1.2A", eVersionCompareResult.Newer)]      // upper case is newer than lower case
        public void GetUpdatedVersionCompResult_ComparesVersions(string current, string updated, eVersionCompareResult expected)
        {
            Assert.Equal(expected, Common.GetUpdatedVersionCompResult(current, updated));
        }
    }
}
