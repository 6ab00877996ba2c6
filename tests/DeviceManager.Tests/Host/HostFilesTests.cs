using DeviceManager.communication.connection;
using DeviceManager.util;
using System;
using System.IO;
using Xunit;

namespace DeviceManager.Tests.Host
{
    public class HostFilesTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void ManualManagerTakesTheLocaleSectionWithItsSeparators()
        {
            File.WriteAllText(file, "[deutsch]\nHandbuch;manual\\de.pdf\n[English]\n//Manuals\n User manual;manual\\en.pdf \n\nno separator\n[other]\nOther;other.pdf\n");

            ManualManager.load(file, "english");

            var list = ManualManager.getList();
            Assert.Equal(2, list.Count);
            Assert.IsType<ManualManager.SeparatorItem>(list[0]);
            Assert.Equal("Manuals", list[0].text);
            var manual = Assert.IsType<ManualManager.ManualItem>(list[1]);
            Assert.Equal("User manual", manual.text);
            Assert.Equal("manual\\en.pdf", manual.manualFile);
        }

        [Fact]
        public void TransportServerConfigReadsAValidFile()
        {
            File.WriteAllText(file, "<transportserver><url> localhost </url><port>5000</port><username>user</username><password>secret</password></transportserver>");

            var config = TransportServerConfig.load(file);

            Assert.True(config.Valid);
            Assert.Equal("localhost", config.Server);
            Assert.Equal(5000, config.Port);
            Assert.Equal("user", config.Username);
            Assert.Equal("secret", config.Password);
        }

        [Fact]
        public void TransportServerConfigRejectsABrokenFile()
        {
            File.WriteAllText(file, "<transportserver><url>localhost</url><port>70000</port><username>user</username><password>secret</password></transportserver>");

            var config = TransportServerConfig.load(file);

            Assert.False(config.Valid);
            Assert.Contains("port", config.ErrorMessage);
            Assert.Null(TransportServerConfig.load(file + ".missing"));
        }
    }
}
