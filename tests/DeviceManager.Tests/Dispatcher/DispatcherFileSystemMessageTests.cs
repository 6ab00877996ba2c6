using DeviceManager.Tests.Fakes;
using Plugin.communication;
using R3X_Dispatcher.communication;
using R3X_Dispatcher.communication.messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace DeviceManager.Tests.Dispatcher
{
    /// <summary>The SD-card messages (0xF0) the file browser sends and reads, against a fake card that takes them apart by the device's layout.</summary>
    [Collection("R3XDevice")]
    public class DispatcherFileSystemMessageTests : IDisposable
    {
        private readonly List<string> requests = new List<string>();

        public void Dispose()
        {
            R3XDevice.dispose(false);
        }

        private static string text(byte[] data, int position)
        {
            return Encoding.UTF8.GetString(data, position, 128).TrimEnd('\0');
        }

        private static byte[] field(string value, int size = 128)
        {
            byte[] buffer = new byte[size];
            Encoding.UTF8.GetBytes(value).CopyTo(buffer, 0);
            return buffer;
        }

        private static IEnumerable<byte> u32(long value)
        {
            return BitConverter.GetBytes((uint)value);
        }

        /// <summary>The card's answer: command, result, then the command's fields (little endian, strings of 128 bytes).</summary>
        private byte[] card(Message m)
        {
            byte[] d = m.data;
            List<byte> answer = new List<byte> { d[0], 0 };
            switch (d[0])
            {
                case 1:
                    requests.Add("mount");
                    answer.AddRange(field("R3X CARD"));
                    break;
                case 2:
                    requests.Add("list " + text(d, 1) + " " + BitConverter.ToUInt16(d, 129));
                    answer.AddRange(new byte[] { 0, 0, 2, 0, 2 });
                    answer.Add(1); answer.AddRange(u32(0)); answer.AddRange(field("LOGS"));
                    answer.Add(0); answer.AddRange(u32(70000)); answer.AddRange(field("flight.log"));
                    answer.AddRange(new byte[1603 - answer.Count]);
                    break;
                case 4:
                    requests.Add("rename " + text(d, 1) + " " + text(d, 129));
                    break;
                case 5:
                    requests.Add("download " + text(d, 1) + " " + BitConverter.ToUInt32(d, 129));
                    answer.AddRange(u32(BitConverter.ToUInt32(d, 129))); answer.AddRange(u32(5000)); answer.AddRange(new byte[] { 3, 0 });
                    answer.AddRange(field("abc", 1024));
                    break;
                case 6:
                    int count = BitConverter.ToUInt16(d, 137);
                    requests.Add("upload " + text(d, 1) + " " + BitConverter.ToUInt32(d, 129) + "/" + BitConverter.ToUInt32(d, 133) + " " + Encoding.ASCII.GetString(d, 139, count));
                    answer.AddRange(u32(BitConverter.ToUInt32(d, 129) + count));
                    break;
            }
            return FakeDevice.Frame(m.messageID, answer.ToArray());
        }

        private byte[] transceive(byte[] request)
        {
            Message received = R3XDevice.getInstance().sendMessageAndReceive(FileSystemMessage.FILESYSTEM, request);
            Assert.Equal(FileSystemMessage.FILESYSTEM, received.messageID);
            return received.data;
        }

        [Fact]
        public void RequestsAndAnswersKeepTheDeviceLayout()
        {
            R3XDevice.getInstance().open(new FakeDevice(card));

            Assert.Equal("R3X CARD", new FileSystemMountResponse(transceive(new FileSystemMountMessage { command = 1 }.getBuffer())).label);

            FileSystemListResponse list = new FileSystemListResponse(transceive(new FileSystemListMessage { command = 2, path = "LOGS/2024", start_index = 12 }.getBuffer()));
            Assert.Equal(new[] { 2, 2 }, new[] { list.total_count, list.count });
            Assert.Equal(new object[] { 1, "LOGS", 0, "flight.log", 70000L },
                new object[] { list.entries[0].type, list.entries[0].name, list.entries[1].type, list.entries[1].name, list.entries[1].size });

            FileSystemDownloadResponse download = new FileSystemDownloadResponse(transceive(new FileSystemDownloadMessage { command = 5, path = "LOGS/flight.log", offset = 2048 }.getBuffer()));
            Assert.Equal(new long[] { 2048, 5000, 3 }, new long[] { download.offset, download.total_size, download.count });
            Assert.Equal("abc", Encoding.ASCII.GetString(download.data, 0, download.count));

            FileSystemUploadMessage upload = new FileSystemUploadMessage { command = 6, path = "new.txt", offset = 1024, total_size = 1027, count = 3 };
            Encoding.ASCII.GetBytes("xyz").CopyTo(upload.data, 0);
            Assert.Equal(1027, new FileSystemUploadResponse(transceive(upload.getBuffer())).offset);

            Assert.Equal(0, new FileSystemDeleteResponse(transceive(new FileSystemRenameMessage { command = 4, path = "a.txt", path_new = "LOGS/b.txt" }.getBuffer())).result);

            Assert.Equal(new[] { "mount", "list LOGS/2024 12", "download LOGS/flight.log 2048", "upload new.txt 1024/1027 xyz", "rename a.txt LOGS/b.txt" }, requests);
        }
    }
}
