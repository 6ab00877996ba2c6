using R3X_1_0_0.util;
using System.IO;
using System.Text;
using Xunit;

namespace DeviceManager.Tests.R3XPlugin
{
    /// <summary>The firmware page's folders (app_dir/r3x/&lt;version&gt;) and their firmware.info.</summary>
    public class R3XFirmwareTests
    {
        [Fact]
        public void VersionsOfDifferentLengthsCompareByTheirParts()
        {
            Assert.Equal(1, VersionHelper.compareVersion("1.0.1", "1.0"));
            Assert.Equal(-1, VersionHelper.compareVersion("1.0", "1.0.1"));
            Assert.Equal(1, VersionHelper.compareVersion("1.1", "1.0.5"));
            Assert.Equal(0, VersionHelper.compareVersion("1.0.0", "1.0.0"));
        }

        [Fact]
        public void InfoFileWithAnEmptyValueStillLoads()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "date: 14.03.2024, 10:30\nnote:\nbuild:7\nenglish: Bugs fixed\n", Encoding.UTF8);

            FirmwareInfoFile info = new FirmwareInfoFile(file);
            File.Delete(file);

            Assert.Equal("14.03.2024, 10:30", info.get("date", "---"));
            Assert.Equal("", info.get("note", "---"));
            Assert.Equal("7", info.get("build", "---"));
            Assert.Equal("Bugs fixed", info.get("english", "no info"));
        }
    }
}
