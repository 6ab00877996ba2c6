using DeviceManager.Tests.Fakes;
using Plugin.communication;
using Plugin.device;
using Xunit;

namespace DeviceManager.Tests.Recovery
{
    public class RecoveryTests
    {
        [Fact]
        public void GetVersionAnswerNamesTheDeviceThroughDevicesIni()
        {
            // the bootloader's 32-byte version answer: device id (u32 LE) first
            byte[] version = new byte[DeviceRecovery.VersionMessage.SIZE];
            version[0] = 30;
            version[12] = 0x5A;
            FakeDevice device = new FakeDevice(m => m.messageID == DeviceRecovery.VersionMessage.GETVERSION ? FakeDevice.Frame(m.messageID, version) : null);

            Message answer = device.sendMessageAndReceive(DeviceRecovery.VersionMessage.GETVERSION, null, false);
            var versionMessage = new DeviceRecovery.VersionMessage(answer.data);
            var deviceInfo = new PluginDeviceTypeInfo();
            deviceInfo.loadDeviceInfo(Host.ConnectionTests.DevicesIni);

            Assert.Equal(30, versionMessage.device);
            Assert.Equal(0x5A, versionMessage.options[0]);
            Assert.Equal("R3X", deviceInfo.getDeviceTypeInfo(versionMessage.device).Name);
        }
    }
}
