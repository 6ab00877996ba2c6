using DeviceManager.Tests.Fakes;
using Plugin.communication;
using R3X_1_0_0.communication;
using R3X_1_0_0.communication.messages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DeviceManager.Tests.R3XPlugin
{
    /// <summary>
    /// R3XDevice against an R3X 1.0.0 firmware that answers the real frames. (readConfiguration goes through
    /// DeviceInterface, whose WPF statics Mono cannot load: it is not reachable here.)
    /// </summary>
    public class R3XDeviceTests
    {
        /// <summary>The firmware's side: version, status, and the configuration it stores on save (13, 23).</summary>
        private class R3XFirmware
        {
            public readonly FakeDevice Port;
            public EasySystemConfiguration System;
            public readonly Dictionary<int, EasyModeConfiguration> Mode = new Dictionary<int, EasyModeConfiguration>();
            public int StatusVersion = EasyStatusMessage.VERSION;
            public bool RefuseConfiguration;

            public R3XFirmware()
            {
                Port = new FakeDevice(answer);
            }

            private byte[] answer(Message message)
            {
                switch (message.messageID)
                {
                    case 1:
                        return FakeDevice.Frame(1, new VersionMessage { major = 1, serialnumber = 0x00C0FFEE, hardware_major = 2 }.getBuffer());
                    case 10:
                        return FakeDevice.Frame(10, new EasyStatusMessage { version = StatusVersion, mode = 2, voltage_bec = 5100 }.getBuffer());
                    case EasySystemConfiguration.SAVE_EASYCONFIG:
                        if (RefuseConfiguration)
                            return FakeDevice.Frame(9);
                        System = new EasySystemConfiguration(message.data);
                        return FakeDevice.Frame(message.messageID);
                    case EasyModeConfigurationDataMessage.SAVE_EASYMODE:
                        var mode = new EasyModeConfigurationDataMessage(message.data);
                        Mode[mode.mode] = mode.settings;
                        return FakeDevice.Frame(message.messageID);
                }
                return null;
            }
        }

        private static R3XDevice connect(R3XFirmware firmware)
        {
            var device = new R3XDevice();
            device.setDispatcher(null);
            device.open(firmware.Port);
            return device;
        }

        [Fact]
        public void ConnectReadsVersionAndStatusIntoTheModel()
        {
            var firmware = new R3XFirmware();
            R3XDevice device = connect(firmware);
            int versionEvents = 0, statusEvents = 0;
            device.VersionInfoAvailable += (s, e) => versionEvents++;
            device.StatusDataAvailable += (s, e) => statusEvents++;

            device.readVersion();
            device.readStatusData();

            Assert.Equal(new byte[] { 1, 10 }, firmware.Port.Received.Select(m => m.messageID));
            Assert.Equal(1, device.versionInfo.major);
            Assert.Equal(0x00C0FFEE, device.versionInfo.serialnumber);
            Assert.Equal(2, device.statusData.mode);
            Assert.Equal(5100, device.statusData.voltage_bec);
            Assert.Equal(1, versionEvents);
            Assert.Equal(1, statusEvents);

            firmware.StatusVersion = 2;
            Assert.Throws<Exception>(() => device.readStatusData());
            Assert.Equal(2, device.statusData.mode);
        }

        [Fact]
        public void SaveSendsTheEditedConfigurationAndCommitsIt()
        {
            var firmware = new R3XFirmware();
            R3XDevice device = connect(firmware);
            device.setConfigValue("easy.system.servo.3.minimum", 1100);
            device.setConfigValue("easy.mode.1.rudder.pid.gain", 42);
            Assert.True(device.isSystemConfigChanged());

            device.sendConfiguration();

            Assert.Equal(new byte[] { 13, 23, 23 }, firmware.Port.Received.Select(m => m.messageID));
            Assert.Equal(1100, firmware.System.servo[3].minimum);
            Assert.Equal(EasySystemConfiguration.VERSION, firmware.System.version);
            Assert.Equal(0, firmware.Mode[0].rudder.pid.gain);
            Assert.Equal(42, firmware.Mode[1].rudder.pid.gain);
            Assert.False(device.isSystemConfigChanged());

            // a firmware of another configuration version refuses it (9); the plug-in asks its version and gives up
            firmware.RefuseConfiguration = true;
            device.setConfigValue("easy.system.servo.3.minimum", 1200);
            Exception refused = Assert.Throws<Exception>(() => device.sendConfiguration());
            Assert.Equal("DEVICE_VERSION_MISMATCH", refused.Message);
            Assert.Equal(1, firmware.Port.Received.Last().messageID);
            Assert.True(device.isSystemConfigChanged());
        }

        [Fact]
        public void ResetPutsTheDefaultValuesIntoTheProvidersConfiguration()
        {
            R3XDevice device = connect(new R3XFirmware());
            device.setConfigValue("easy.system.rx.deadband", 77);
            device.setConfigValue("expert.system.wingtype", 3);

            device.resetConfiguration(true);

            foreach (KeyValuePair<string, long> value in ConfigurationDefaultValues.getDefaults())
                Assert.True(value.Value == device.getConfigValue(value.Key), value.Key);
            Assert.Equal(10, device.config.easy.system.rx.deadband);
            Assert.False(device.isSystemConfigChanged());
        }
    }
}
