using System;
using Microsoft.Win32;
using System.Globalization;

using STHControls.style;



namespace DeviceManager {
  public class ApplicationData {

    public static string InstanceName {
      get {
        return instanceName;
      }
    }
    
    public static string WindowName {
      get {
        return windowName;
      }
    }

    public static string RegistryPath {
      get {
        return registryPath;
      }
    }
    
    public static string ApplicationPath {
      get;
      set;
    }

    public static DateTime getLastUpdated() {
      RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath);
      DateTime dt = DateTime.ParseExact(key.GetValue("LastUpdate", "2000010100").ToString(), "yyyyMMddHH", CultureInfo.InvariantCulture);
      key.Close();
      return dt;
    }

    public static void setLastUpdated() {
      RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath);      
      String strdt = DateTime.Now.ToString("yyyyMMddHH", CultureInfo.InvariantCulture);
      key.SetValue("LastUpdate", strdt);
      key.Close();
    }
    
    public static void setInstanceName(string name) {
      if (name != null && name != "") {
        instanceName = name;
        windowName = "Device Manager - " + name;
        registryPath = "SOFTWARE\\VALLATEC-TECH\\Device Manager\\" + name;
        
      }
      else {
        instanceName = "";
        windowName = "Device Manager";
        registryPath = "SOFTWARE\\VALLATEC-TECH\\Device Manager";
      }
      
    }
    
    private static string instanceName = "";
    private static string windowName = "Device Manager";
    private static string registryPath = "SOFTWARE\\VALLATEC-TECH\\Device Manager";
    
  }

}
