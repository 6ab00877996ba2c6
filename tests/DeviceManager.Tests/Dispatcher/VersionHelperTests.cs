using R3X_Dispatcher.util;
using Xunit;

namespace DeviceManager.Tests.Dispatcher
{
    public class VersionHelperTests
    {
        [Fact]
        public void ComparesVersionsWithDifferentPartCounts()
        {
            Assert.Equal(1, VersionHelper.compareVersion("1.2.1", "1.2"));
            Assert.Equal(-1, VersionHelper.compareVersion("1.2", "1.2.1"));
            Assert.Equal(1, VersionHelper.compareVersion("1.3", "1.2.5"));
        }
    }
}
