using DeviceManager.communication;
using DeviceManager.communication.connection;
using DeviceManager.Tests.Fakes;
using Plugin.communication;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DeviceManager.Tests.Host
{
    /// <summary>A FakeDevice behind the host's connection interface, as a USB serial connection (no base timeout).</summary>
    public class HostFakeConnection : FakeDevice, IConnection
    {
        public HostFakeConnection(Func<Message, byte[]> answer) : base(answer) { setSingleWire(false); }
        public void setSingleWire(bool singleWire) { Info["DEVICE_SINGLEWIRE"] = singleWire ? "true" : "false"; }
        public int bytesSend => Written.Count;
        public int bytesReceived => 0;
        public int getBaseReadTimeOut() => 0;
        public void fireRequestClose() { }
    }

    public class ConnectionTests
    {
        public static readonly string DevicesIni = Path.Combine(typeof(ConnectionTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "AppDir").Value, "devices.ini");

        /// <summary>The device's answer to GETVERSION (id 0x01).</summary>
        public static byte[] VersionFrame(long id)
        {
            var version = new VersionMessage { device = id, major = 1, serialnumber = 1234 };
            return FakeDevice.Frame(VersionMessage.GETVERSION, version.getBuffer());
        }

        /// <summary>A device that answers the 'v' probe and GETVERSION.</summary>
        internal static HostFakeConnection Device(long id)
        {
            return new HostFakeConnection(m => m.messageID == VersionMessage.GETVERSION ? VersionFrame(id) : null) { AnswerRaw = b => b == 'v' ? Encoding.ASCII.GetBytes("OK") : null };
        }

        [Theory]
        [InlineData(30, "R3X", "R3X")]
        [InlineData(4711, "", "")]
        public void DetectionFindsDeviceAndNamesItsTypeFromDevicesIni(long id, string type, string name)
        {
            var detection = new DeviceDetection(DevicesIni);
            var device = Device(id);

            Assert.True(detection.search(device));

            Assert.Equal("false", device.Info["DEVICE_SINGLEWIRE"]);
            Assert.Equal(1234, detection.deviceInfo.serialnumber);
            var deviceType = detection.getDeviceTypeInfo();
            Assert.Equal(id, deviceType.ID);
            Assert.Equal(type, deviceType.Type);
            Assert.Equal(name, deviceType.Name);
        }

        [Fact]
        public void DetectionFailsOnSilence()
        {
            var detection = new DeviceDetection(DevicesIni);
            var device = new HostFakeConnection(null);

            Assert.False(detection.search(device));
            Assert.Null(detection.deviceInfo);
            Assert.Empty(device.Received);
        }

        [Fact]
        public void DetectionOverTCPGoesSingleWireWhenTheProbeIsEchoed()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var device = Device(30);
            // A device on a single wire: every byte the host writes comes back before the answer
            Task deviceTask = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    int b;
                    while ((b = stream.ReadByte()) != -1)
                    {
                        stream.WriteByte((byte)b);
                        device.writeBytes(new[] { (byte)b });
                        while (device.available()) stream.WriteByte(device.readByte());
                    }
                }
            });
            var connection = new TCPConnection(IPAddress.Loopback.ToString(), ((IPEndPoint)listener.LocalEndpoint).Port, "loopback");
            try
            {
                var detection = new DeviceDetection(DevicesIni);

                Assert.True(detection.search(connection));

                Assert.Equal("true", connection.Info["DEVICE_SINGLEWIRE"]);
                Assert.Equal("R3X", detection.getDeviceTypeInfo().Type);
            }
            finally
            {
                connection.close();
                Assert.True(deviceTask.Wait(5000));
                listener.Stop();
            }
        }

        [Fact]
        public void DaisyChainWrapsTheMessageAndUnwrapsTheAnswer()
        {
            var hardware = new HostFakeConnection(m => m.messageID == DaisyChainMessage.DAISYCHAINMESSAGE && m.data[1] == VersionMessage.GETVERSION
                ? FakeDevice.Frame(DaisyChainMessage.DAISYCHAINMESSAGE, new byte[] { m.data[0], VersionMessage.GETVERSION, VersionMessage.SIZE, 0 }.Concat(new VersionMessage { device = 30 }.getBuffer()).ToArray())
                : null) { AnswerRaw = b => b == 'v' ? Encoding.ASCII.GetBytes("OK") : null };
            var detection = new DeviceDetection(DevicesIni);

            Assert.True(detection.search(new DaisyChainConnection(hardware, 3)));

            Message sent = Assert.Single(hardware.Received);
            Assert.Equal(DaisyChainMessage.DAISYCHAINMESSAGE, sent.messageID);
            Assert.Equal(new byte[] { 3, VersionMessage.GETVERSION, 0, 0 }, sent.data);
            Assert.Equal(30, detection.deviceInfo.device);
            Assert.Equal("R3X", detection.getDeviceTypeInfo().Type);
        }
    }
}
