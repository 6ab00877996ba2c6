using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Newtonsoft.Json.Linq;

using Plugin.tool;
using Plugin.device;

namespace DeviceManager.util {
  public class PluginManager {

    public static ICollection<IPluginDeviceHandler> loadPlugins(string path) {

      if (!Directory.Exists(path)) return null;

      string[] dllFileNames = Directory.GetFiles(path, "*.dll");

      ICollection<Assembly> assemblies = new List<Assembly>(dllFileNames.Length);
      foreach (string dllFile in dllFileNames) {
        try {
          AssemblyName an = AssemblyName.GetAssemblyName(dllFile);
          Assembly assembly = Assembly.Load(an);
          assemblies.Add(assembly);
        }
        catch (Exception ex) {
          ErrorLogger.write(ex, "Failed to load plugin assembly: " + dllFile);
        }
      }

      ResolveEventHandler assemblyResolveHandler = (sender, args) =>
        resolveEmbeddedDependency(assemblies, args);
      AppDomain.CurrentDomain.AssemblyResolve += assemblyResolveHandler;

      ICollection<IPluginDeviceHandler> plugins = new List<IPluginDeviceHandler>();
      try {
        Type pluginType = typeof(IPluginDeviceHandler);
      
        ICollection<Type> pluginTypes = new List<Type>();
        foreach (Assembly assembly in assemblies) {
          if (assembly == null) continue;

          Type[] types = null;
          try {
            types = assembly.GetTypes();
          }
          catch (ReflectionTypeLoadException ex) {
            ErrorLogger.write(ex, "Failed to load all types from plugin assembly: " + assembly.FullName);
            foreach (Exception loaderEx in ex.LoaderExceptions) {
              if (loaderEx != null) {
                ErrorLogger.write(loaderEx, "Loader exception for plugin assembly: " + assembly.FullName);
              }
            }

            // Use any types that could be loaded, but do not hard-fail the whole scan.
            types = ex.Types;
          }
          catch (Exception ex) {
            ErrorLogger.write(ex, "Failed to inspect plugin assembly: " + assembly.FullName);
            continue;
          }

          foreach (Type type in types) {
            if (type == null) continue;
            if (!type.IsInterface && !type.IsAbstract && type.GetInterface(pluginType.FullName) != null) {
              pluginTypes.Add(type);
            }
          }
        }

        foreach (Type type in pluginTypes) {
          try {
            object pluginObject = Activator.CreateInstance(type);
            if (pluginObject is IPluginDeviceHandler) {
              plugins.Add((IPluginDeviceHandler)pluginObject);
            }
          }
          catch (Exception ex) {
            ErrorLogger.write(ex, "Failed to instantiate plugin type: " + type.FullName);
          }
        }
      }
      finally {
        // a loaded plugin resolves its embedded dependencies lazily, so the resolver stays while any plugin lives
        if (plugins.Count == 0) AppDomain.CurrentDomain.AssemblyResolve -= assemblyResolveHandler;
      }

      return plugins;
    }

    private static Assembly resolveEmbeddedDependency(ICollection<Assembly> pluginAssemblies, ResolveEventArgs args) {
      try {
        string assemblyName = new AssemblyName(args.Name).Name;
        string resourceEnding = assemblyName + ".dll";
        foreach (Assembly pluginAssembly in pluginAssemblies) {
          if (pluginAssembly == null) continue;

          string[] resourceNames = null;
          try {
            resourceNames = pluginAssembly.GetManifestResourceNames();
          }
          catch {
            continue;
          }

          string resourceName = Array.Find(resourceNames, element => element.EndsWith(resourceEnding, StringComparison.OrdinalIgnoreCase));
          if (resourceName == null) continue;

          using (Stream stream = pluginAssembly.GetManifestResourceStream(resourceName)) {
            if (stream == null) continue;
            using (BinaryReader reader = new BinaryReader(stream)) {
              return Assembly.Load(reader.ReadBytes((int)stream.Length));
            }
          }
        }
      }
      catch (Exception ex) {
        ErrorLogger.write(ex, "Failed to resolve embedded dependency: " + (args == null ? "" : args.Name));
      }

      return null;
    }
  }
}
