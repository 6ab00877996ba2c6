using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace DeviceManager.util {
  public class AssemblyResolver {    
    static Dictionary<string, Assembly> assemblyList;

    public static void init() {
      assemblyList = new Dictionary<string, Assembly>();
      addAssembly(Assembly.GetEntryAssembly());
      addAssembly(Assembly.GetExecutingAssembly());
      AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolveEvent;
    }
    
    public static void addAssembly(Assembly asm) {
      string resname = asm.GetName().Name + ".dll";
      if (!assemblyList.ContainsKey(resname)) {
        assemblyList.Add(resname, asm);
      }
    }
    
    static Assembly AssemblyResolveEvent(object sender, ResolveEventArgs args) {
      Assembly assembly = null;
      string resourceName = new AssemblyName(args.Name).Name + ".dll";

      if (assemblyList.ContainsKey(resourceName)) {
        assembly = assemblyList[resourceName];
      }
      else {
        foreach (Assembly searchIn in assemblyList.Values) {          
          assembly = resolve(searchIn, resourceName);
          if (assembly != null) {
            addAssembly(assembly);
            break;
          }
        }
      }
      return assembly;
    }
    
    private static Assembly resolve(Assembly searchIn, string resourceName) {
      Assembly assembly = null;

      string name = Array.Find(searchIn.GetManifestResourceNames(), element => element.EndsWith(resourceName));
      if (name != null) {
        using (Stream stream = searchIn.GetManifestResourceStream(name)) {
          Byte[] assemblyData = new Byte[stream.Length];
          stream.Read(assemblyData, 0, assemblyData.Length);
          assembly = Assembly.Load(assemblyData);
        }
      }
      return assembly;
    }
  }  
}
