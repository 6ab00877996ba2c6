using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Newtonsoft.Json.Linq;

using Plugin.tool;
using Plugin.device;

namespace DeviceManager.util {
  public class ToolPluginManager {

    public static ICollection<IPluginTool> loadPlugins(string path) {
      if (Directory.Exists(path)) {
        string[] dllFileNames = Directory.GetFiles(path, "*.dll");

        ICollection<Assembly> assemblies = new List<Assembly>(dllFileNames.Length);
        foreach (string dllFile in dllFileNames) {
          try {
            AssemblyName an = AssemblyName.GetAssemblyName(dllFile);
            Assembly assembly = Assembly.Load(an);
            assemblies.Add(assembly);
          }
          catch (Exception) {
          }
        }

        Type pluginType = typeof(IPluginTool);
        ICollection<Type> pluginTypes = new List<Type>();
        foreach (Assembly assembly in assemblies) {
          try {
            if (assembly != null) {
              Type[] types = assembly.GetTypes();
              foreach (Type type in types) {
                if (!type.IsInterface && !type.IsAbstract) {
                  if (type.GetInterface(pluginType.FullName) != null) {
                    pluginTypes.Add(type);
                  }
                }
              }
            }
          }
          catch (Exception) {
          }
        }

        ICollection<IPluginTool> plugins = new List<IPluginTool>(pluginTypes.Count);
        foreach (Type type in pluginTypes) {
          object pluginObject = Activator.CreateInstance(type);
          if (pluginObject is IPluginTool) {
            plugins.Add((IPluginTool)pluginObject);
          }
        }
        return plugins;
      }

      return null;
    }
  }
}
