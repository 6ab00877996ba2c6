using DeviceManager.util;
using Plugin.device;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace DeviceManager.Tests.Dispatcher
{
    public class DispatcherPluginTests
    {
        [Fact]
        public void PluginManagerFindsTheDispatcherInTheAppDir()
        {
            string appDir = typeof(DispatcherPluginTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "AppDir").Value;

            // the host's way to the plug-in: the DLL beside the program, a device handler type in it
            Type dispatcher = Assembly.Load(AssemblyName.GetAssemblyName(Path.Combine(appDir, "R3X Dispatcher.dll"))).GetType("R3X_Dispatcher.DeviceDispatcher", true);
            Assert.NotNull(dispatcher.GetInterface(typeof(IPluginDeviceHandler).FullName));
            Assert.NotNull(dispatcher.GetInterface(typeof(IPluginDeviceHandlerResult).FullName));

            ICollection<IPluginDeviceHandler> plugins = PluginManager.loadPlugins(appDir);
            // Mono has no WPF: the dispatcher's ResourceDictionary field keeps it from being created there, so only its type loads
            if (Type.GetType("Mono.Runtime") == null)
            {
                Assert.Contains(plugins, p => p.GetType() == dispatcher);
            }
        }
    }
}
