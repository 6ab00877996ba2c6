using DeviceManager.Tests.Fakes;
using Plugin.communication;
using R3X_Dispatcher.communication;
using R3X_Dispatcher.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DeviceManager.Tests.Dispatcher
{
    /// <summary>The R3X dispatcher's flasher against a fake bootloader that answers the real frames.</summary>
    [Collection("R3XDevice")]
    public class FirmwareUpdaterTests : IDisposable
    {
        private class Progress : FirmwareUpdater.FirmwareUpdateProgress
        {
            public readonly List<string> Actions = new List<string>();
            public int Value, Maximum;
            public void setFirmwareUpdateAction(string text, string replacement = "") { Actions.Add(text + " " + replacement); }
            public void setFirmwareUpdateProgress(int progress) { Value = progress; }
            public void setFirmwareUpdateProgressMaximum(int progressMax) { Maximum = progressMax; }
        }

        private readonly string dir = Path.Combine(Path.GetTempPath(), "r3x_fw_" + Guid.NewGuid().ToString("N"));
        private readonly Progress progress = new Progress();
        private FakeDevice bootloader;

        public FirmwareUpdaterTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            R3XDevice.dispose(false);
            Directory.Delete(dir, true);
        }

        /// <summary>A bootloader that shows info texts (100) and acknowledges each written page (3) with pageResult(page); null: answers with ERROR (9).</summary>
        private void openBootloader(Func<int, int?> pageResult)
        {
            bootloader = new FakeDevice(m =>
            {
                if (m.messageID == 100) return FakeDevice.Frame(100);
                if (m.messageID != 3) return null;
                int page = m.data[0] | (m.data[1] << 8);
                int? result = pageResult(page);
                return result == null ? FakeDevice.Frame(9, new byte[] { 3, 0, 0 }) : FakeDevice.Frame(3, new byte[] { m.data[0], m.data[1], (byte)result });
            });
            R3XDevice.getInstance().open(bootloader);
        }

        private List<Message> pages()
        {
            return bootloader.Received.Where(m => m.messageID == 3).ToList();
        }

        private string writeUpd(byte[] payload, byte crc)
        {
            string file = Path.Combine(dir, "firmware.upd");
            File.WriteAllBytes(file, NumberConvert.toBufferUInt32(payload.Length).Concat(new[] { crc }).Concat(payload).ToArray());
            return file;
        }

        private static string hexRecord(int address, int type, byte[] data)
        {
            List<byte> record = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
            record.AddRange(data);
            record.Add((byte)-record.Sum(b => b));
            return ":" + string.Concat(record.Select(b => b.ToString("X2")));
        }

        private static byte[] bytes(int count, int seed)
        {
            return Enumerable.Range(0, count).Select(i => (byte)(i * 7 + seed)).ToArray();
        }

        [Fact]
        public void FlashesAnUpdFilePageByPageAndSetsTheFlashSign()
        {
            openBootloader(page => 0);
            byte[] payload = bytes(1500, 1);

            Assert.True(FirmwareUpdater.updateFromFile(progress, writeUpd(payload, IButtonCRC.getCRC(payload))));

            List<Message> written = pages();
            Assert.Equal(2, written.Count);
            Assert.Equal(new byte[] { 0, 0, 1 }.Concat(payload.Take(1024)), written[0].data);
            Assert.Equal(new byte[] { 1, 0, 1 }.Concat(payload.Skip(1024)).Concat(Enumerable.Repeat((byte)0xFF, 548)), written[1].data);
            Message[] tail = bootloader.Received.Skip(bootloader.Received.Count - 2).ToArray();
            Assert.Equal(6, tail[0].messageID);
            Assert.Equal(new byte[] { 0xA5 }, tail[0].data);
            Assert.Equal(2, tail[1].messageID);
            Assert.Equal(2, progress.Maximum);
            Assert.Equal(2, progress.Value);
            Assert.Equal("FIRMWAREUPDATE_ACTION_READY ", progress.Actions.Last());
        }

        [Fact]
        public void FlashesTheDataRecordsOfAHexFileUnencrypted()
        {
            openBootloader(page => 0);
            string file = Path.Combine(dir, "firmware.hex");
            File.WriteAllLines(file, new[] { hexRecord(0x100, 0, bytes(16, 1)), hexRecord(0x120, 0, bytes(8, 2)), hexRecord(0, 1, new byte[0]) });

            Assert.True(FirmwareUpdater.updateFromFile(progress, file));

            // the gap between the records and the rest of the page are filled with 0xFF
            byte[] expected = new byte[] { 0, 0, 0 }.Concat(bytes(16, 1)).Concat(Enumerable.Repeat((byte)0xFF, 16)).Concat(bytes(8, 2))
                .Concat(Enumerable.Repeat((byte)0xFF, 1024 - 40)).ToArray();
            Assert.Equal(expected, pages().Single().data);
            Assert.Contains(bootloader.Received, m => m.messageID == 6);
        }

        [Fact]
        public void StopsWithTheErrorActionWhenAPageIsNotAcknowledged()
        {
            byte[] payload = bytes(3000, 3);
            string file = writeUpd(payload, IButtonCRC.getCRC(payload));

            openBootloader(page => page == 1 ? 1 : 0);
            Assert.False(FirmwareUpdater.updateFromFile(progress, file));
            Assert.Equal("FIRMWAREUPDATE_ACTION_SEND_DATA_ERROR 2", progress.Actions.Last());
            Assert.Equal(2, pages().Count);
            Assert.DoesNotContain(bootloader.Received, m => m.messageID == 6);

            openBootloader(page => page == 2 ? (int?)null : 0);
            Assert.False(FirmwareUpdater.updateFromFile(progress, file));
            Assert.Equal("FIRMWAREUPDATE_ACTION_SEND_DATA_ERROR_NO_ACK 3", progress.Actions.Last());
            Assert.DoesNotContain(bootloader.Received, m => m.messageID == 6);
        }

        [Fact]
        public void RefusesFilesThatFailTheirChecksum()
        {
            openBootloader(page => 0);
            byte[] payload = bytes(100, 4);
            Assert.Throws<Exception>(() => FirmwareUpdater.updateFromFile(progress, writeUpd(payload, (byte)(IButtonCRC.getCRC(payload) ^ 1))));

            string hex = Path.Combine(dir, "firmware.hex");
            string record = hexRecord(0, 0, bytes(4, 5));
            File.WriteAllLines(hex, new[] { record.Substring(0, record.Length - 2) + (Convert.ToByte(record.Substring(record.Length - 2), 16) ^ 1).ToString("X2"), hexRecord(0, 1, new byte[0]) });
            Assert.Throws<Exception>(() => FirmwareUpdater.updateFromFile(progress, hex));

            Assert.Empty(pages());
        }

        [Fact]
        public void FirmwareInfoFileReadsTheDateAndTheLocalesChangelog()
        {
            string file = Path.Combine(dir, "firmware.info");
            File.WriteAllText(file, "date: 14.03.2024, 10:30\ndeutsch: Fehler behoben\nenglish: Bugs fixed: GPS\nitaliano:\nespanol:Errores\n", Encoding.UTF8);

            FirmwareInfoFile info = new FirmwareInfoFile(file);
            Assert.Equal("14.03.2024, 10:30", info.get("date", "---"));
            Assert.Equal("Bugs fixed: GPS", info.get("english", "no info"));
            Assert.Equal("no info", info.get("francais", "no info"));
            Assert.Equal("", info.get("italiano", "no info"));
            Assert.Equal("Errores", info.get("espanol", "no info"));
            Assert.Equal("---", new FirmwareInfoFile(file + ".missing").get("date", "---"));
        }
    }
}
