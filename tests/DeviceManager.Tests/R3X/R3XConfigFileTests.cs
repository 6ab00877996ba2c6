using ICSharpCode.SharpZipLib.Zip;
using R3X_1_0_0.communication;
using R3X_1_0_0.communication.messages;
using R3X_1_0_0.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DeviceManager.Tests.R3XPlugin
{
    /// <summary>The configuration backup (.r3econf: a zip of Configuration.txt, DeviceInfo.txt, Comment.txt).</summary>
    public class R3XConfigFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "r3xconf-" + Guid.NewGuid().ToString("N"));

        public R3XConfigFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ExportedConfigurationImportsBackUnchanged()
        {
            EasyConfiguration easy = ConfigHelper.getDefaultConfig().easy;
            easy.system.servo[5].maximum = 1900;
            easy.system.telemetry_msb.addr_state = 3;
            easy.mode[1].aileron.pid.p_gain = 44;
            string file = Path.Combine(folder, "backup.r3econf");

            ConfigHelper.saveToEasyFile(file, easy, new VersionMessage { major = 1, serialnumber = 0x1234 }, "", "", "tester", "Höhenruder getrimmt");
            var helper = new ConfigHelper();
            EasyConfiguration loaded = helper.loadEasyConfigFromFile(file);

            Assert.True(easy.Equals(loaded));
            Assert.Equal("Höhenruder getrimmt", helper.comment);
            Assert.Empty(helper.missingKeys);
            Assert.Empty(helper.errorKeysSetValue);
            Assert.Empty(helper.errorKeysSetMissingDefault);
        }

        [Fact]
        public void FileOfAnotherVersionGetsDefaultsForMissingKeysAndReportsUnknownOnes()
        {
            var lines = ReflectionHelper.analyse(ConfigHelper.getDefaultConfig().easy)
                .Where(value => value.Key != "system.version" && value.Key != "system.rx.deadband")
                .Select(value => value.Key + "=" + (value.Key == "system.servofrequency" ? 6006 : value.Value)).ToList();
            lines.Add("system.rx.deadband_curve=2");
            string file = Path.Combine(folder, "other.r3econf");
            using (var zip = new ZipOutputStream(File.Create(file)))
            {
                zip.PutNextEntry(new ZipEntry("Configuration.txt"));
                byte[] text = Encoding.ASCII.GetBytes(string.Join("\r\n", lines));
                zip.Write(text, 0, text.Length);
            }

            var helper = new ConfigHelper();
            EasyConfiguration loaded = helper.loadEasyConfigFromFile(file);

            Assert.Equal(6006, loaded.system.servofrequency);
            Assert.Equal(10, loaded.system.rx.deadband);
            Assert.Equal(new[] { "system.rx.deadband" }, helper.missingKeys);
            Assert.Equal(new[] { "system.rx.deadband_curve" }, helper.errorKeysSetValue);
            Assert.Empty(helper.errorKeysSetMissingDefault);
        }

        private class Values
        {
            public int[] servo = { 1100, 1900 };
            public int[] unused = null;
            public Values next = null;
            public List<int> list = new List<int> { 7 };
            public short small = 1;
            public long Mode { get; set; } = 3;
        }

        [Fact]
        public void EveryNameAnalyseGivesReadsBackItsValueAndAWrongTypeIsNoSuccess()
        {
            var values = new Values();
            var named = ReflectionHelper.analyse(values);

            Assert.Equal(1900, named["servo.1"]);
            Assert.Equal(3, named["Mode"]);
            foreach (var value in named)
                Assert.Equal(value.Value, ReflectionHelper.getAttribute(value.Key, values));
            Assert.True(ReflectionHelper.setAttribute(values, "servo.0", 1000).Success);
            Assert.Equal(1000, ReflectionHelper.getAttribute("servo.0", values));
            Assert.False(ReflectionHelper.setAttribute(values, "small", 2).Success);
        }
    }
}
