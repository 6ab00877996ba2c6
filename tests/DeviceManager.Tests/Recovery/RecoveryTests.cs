using DeviceManager.Tests.Fakes;
using DeviceManager.util;
using Plugin.communication;
using Plugin.device;
using Plugin.tool;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace DeviceManager.Tests.Recovery
{
    public class RecoveryTests
    {
        [Fact]
        public void ToolPluginManagerFindsTheRecoveryToolInTheAppDir()
        {
            string appDir = Path.GetDirectoryName(Host.ConnectionTests.DevicesIni);

            // the host's way to the tool: the DLL beside the program, an IPluginTool type in it
            Type tool = Assembly.Load(AssemblyName.GetAssemblyName(Path.Combine(appDir, "DeviceRecovery.dll"))).GetType("DeviceRecovery.DeviceRecoveryInterface", true);
            Assert.NotNull(tool.GetInterface(typeof(IPluginTool).FullName));

            ICollection<IPluginTool> tools = ToolPluginManager.loadPlugins(appDir);
            // Mono has no WPF: the tool's ResourceDictionary field keeps it from being created there, so only its type loads
            if (Type.GetType("Mono.Runtime") == null)
            {
                Assert.Contains(tools, p => p.GetType() == tool);
            }
        }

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
