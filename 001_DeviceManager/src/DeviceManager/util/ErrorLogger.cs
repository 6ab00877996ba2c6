using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;

namespace DeviceManager.util {

  public class ErrorLogger {
    private static Boolean addProgramInfoHeader = true;
  
    public static void write(Exception exception, String hint = "") {

      try {

        string sysFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Device Manager\\Logfiles\\");
        Directory.CreateDirectory(sysFolder);
        
        string sysFile = System.IO.Path.Combine(sysFolder, "ErrorLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");

        string appPath = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

        using (StreamWriter writer = new StreamWriter(sysFile, true)) {
          if (addProgramInfoHeader) {
            string appVer = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

            string osVer = "";
            try {
              osVer = (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").GetValue("ProductName");
            }
            catch {}

            
            writer.WriteLine("------------------------------------------------------------------------------------------");
            writer.WriteLine("-  Device Manager");
            writer.WriteLine("-");
            writer.WriteLine("-  App version:       " + appVer);
            writer.WriteLine("-  App dir:           " + appPath);
            writer.WriteLine("-  Windows version:   " + osVer);
            writer.WriteLine("-  Framework version: " + RuntimeEnvironment.GetSystemVersion());          
            writer.WriteLine("------------------------------------------------------------------------------------------");          
            writer.WriteLine();            
            
            addProgramInfoHeader = false;            
          }

          writer.WriteLine("Date:       " + DateTime.Now);
          
          if (hint != "") writer.WriteLine("Text:       " + hint);

          if (exception != null) {
            writer.WriteLine("Message:    " + exception.Message);
            writer.WriteLine("Source:     " + exception.Source);
            writer.WriteLine("TargetSite: " + exception.TargetSite);
            writer.WriteLine("StackTrace: " + (exception.StackTrace == null ? "" : exception.StackTrace.TrimStart()));
            writer.WriteLine("");
      
            if (exception.InnerException != null) { 
              writer.WriteLine("Inner message:            " + exception.InnerException.Message);
              writer.WriteLine("Inner message source:     " + exception.InnerException.Source);
              writer.WriteLine("Inner message targetsite: " + exception.InnerException.TargetSite);
              writer.WriteLine("Inner message stacktrace: " + (exception.InnerException.StackTrace == null ? "" : exception.InnerException.StackTrace.TrimStart()));
              writer.WriteLine("");        
            }
          }

          writer.WriteLine("------------------------------------------------------------------------------------------");
          writer.Close();
        }

      }
      catch {}      
    }
    
  }
}
