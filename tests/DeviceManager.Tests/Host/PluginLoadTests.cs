using DeviceManager.util;
using Microsoft.CSharp;
using Plugin.device;
using Plugin.tool;
using System;
using System.CodeDom.Compiler;
using System.IO;
using Xunit;

namespace DeviceManager.Tests.Host
{
    public class PluginLoadTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (Exception) { } // Windows keeps loaded DLLs locked
        }

        [Fact]
        public void PluginManagersLoadBesideANativeDllAndResolveEmbeddedDependenciesLater()
        {
            // a plug-in DLL that carries its dependency as a resource, and a native DLL beside it
            string dep = Path.Combine(dir, "dep", "LazyDep.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(dep));
            var csc = new CSharpCodeProvider();
            Assert.False(csc.CompileAssemblyFromSource(new CompilerParameters(new string[0], dep), "public static class LazyDep { public static string Name() { return \"dep\"; } }").Errors.HasErrors);
            var options = new CompilerParameters(new[] { typeof(IPluginDeviceHandler).Assembly.Location, dep }, Path.Combine(dir, "LazyPlugin.dll"));
            options.EmbeddedResources.Add(dep);
            Assert.False(csc.CompileAssemblyFromSource(options,
                "namespace LazyPlugin { public class Handler : Plugin.device.IPluginDeviceHandler { public Plugin.device.IPluginDeviceHandlerResult handleDevice(Plugin.device.IPluginDeviceManager m, Plugin.device.IPluginDevice d) { throw new System.Exception(LazyDep.Name()); } }" +
                " public class Tool : Plugin.tool.IPluginTool { public void registerTool(Plugin.tool.IPluginToolManager m) { } public Plugin.tool.IPluginToolResult handle(string key) { return null; } } }").Errors.HasErrors);
            File.WriteAllBytes(Path.Combine(dir, "native.dll"), new byte[] { (byte)'M', (byte)'Z', 0, 0 });

            IPluginTool tool = Assert.Single(ToolPluginManager.loadPlugins(dir));
            Assert.Equal("LazyPlugin.Tool", tool.GetType().FullName);

            IPluginDeviceHandler handler = Assert.Single(PluginManager.loadPlugins(dir));
            // the dependency is first needed now, after the load
            Assert.Equal("dep", Assert.Throws<Exception>(() => handler.handleDevice(null, null)).Message);
        }
    }
}
