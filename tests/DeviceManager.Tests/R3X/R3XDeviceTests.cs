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

        [Fact]
        public void ProviderGivesConstraintsAndTracksChangesUntilCommit()
        {
            R3XDevice device = connect(new R3XFirmware());
            UIDataProvider provider = device.SystemConfigProvider;

            Assert.Equal(900, device.getConfigMinValue("easy.system.servo.3.minimum"));
            Assert.Equal(1500, device.getConfigMaxValue("easy.system.servo.3.minimum"));
            Assert.Equal(new long[] { 40000, 16666, 10000, 6006 }, provider.getConstrsaintValues("easy.system.servofrequency"));
            Assert.Equal(new long[] { 0, 3, 4, 5, 6, 7, 8, 9 }, provider.getConstrsaintValues("easy.system.rx.protocol"));
            Assert.Equal(0, provider.getMinValue("easy.system.rx.gain_channel"));
            Assert.Equal(18, provider.getMaxValue("easy.system.rx.gain_channel"));
            Assert.Equal(65535, provider.getMaxValue("easy.system.version"));
            Assert.Empty(provider.getConstrsaintValues("easy.system.servo.3.minimum"));
            Assert.Equal(30, device.getConfigDefaultValue("easy.mode.1.aileron.pid.i_gain"));
            Assert.Equal(0, device.getConfigDefaultValue("easy.mode.0.aileron.pid.i_gain"));
            Assert.Equal(40000, device.getConfigDefaultValue("easy.system.servofrequency"));

            var changes = new List<string>();
            device.SystemConfigChanged += (s, e) => changes.Add(e.Key + "=" + e.Value);
            long before = provider.getValue("easy.system.servo.3.minimum");
            provider.setValue("easy.system.servo.3.minimum", 1234);
            Assert.Equal(1234, device.config.easy.system.servo[3].minimum);
            Assert.True(device.isSystemConfigChanged());
            provider.setValue("easy.system.servo.3.minimum", before);
            Assert.False(device.isSystemConfigChanged());
            provider.setValue("easy.mode.0.elevator.pid.d_gain", 20);
            Assert.True(device.isSystemConfigChanged());

            provider.commit();
            Assert.False(device.isSystemConfigChanged());
            Assert.Equal(new[] { "easy.system.servo.3.minimum=1234", "easy.system.servo.3.minimum=" + before, "easy.mode.0.elevator.pid.d_gain=20", "=0" }, changes);
            Assert.Throws<ArgumentException>(() => provider.setValue("easy.system.no_such_value", 1));
        }
    }
}
