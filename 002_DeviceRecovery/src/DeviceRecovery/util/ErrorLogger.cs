/*
 * Appends plain-text log entries to one file per day in the folder given to setPath, so setPath
 * must run first. writeInfo adds single "Info:" lines while enableInfo is set. write records the
 * message, source, target site and stack trace of an exception, with one level of inner exception.
 * The first write in the process puts a header in front of the entry. The header gives the app
 * version, the app folder, the Windows product name and the runtime version. A static flag then
 * stops the header from repeating, even in later days' files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

namespace DeviceRecovery.util {

  /** implements an ErrorLogger to log error messages in a file. */
  public class ErrorLogger {
    /// <summary>
    /// registerTool passes a folder path that ends in a separator.
    /// </summary>
    static String path = "";
    static bool addProgramInfoHeader = true;
    static bool enableInfo = true;

    public static void writeInfo(String info) {
      if(enableInfo) {
        using(StreamWriter writer = new StreamWriter(getLogfile(), true)) {
          addHeaderToLog(writer);
          writer.WriteLine("Info:       " + info);
        }
      }
    }

    public static void write(Exception exception, string hint = "") {
      using(StreamWriter writer = new StreamWriter(getLogfile(), true)) {
        addHeaderToLog(writer);
        writer.WriteLine("Date:       " + DateTime.Now.ToString());
        // The default empty hint leaves out the "Text:" line.
        if(hint != "") {
          writer.WriteLine("Text:       " + hint);
        }
        writer.WriteLine("Message:    " + exception.Message);
        writer.WriteLine("Source:     " + exception.Source);
        writer.WriteLine("TargetSite: " + exception.TargetSite);
        // TrimStart removes the leading spaces of the first frame, so the trace lines up after its
        // label.
        writer.WriteLine("StackTrace: " + exception.StackTrace.TrimStart());
        writer.WriteLine();

        // Only the first inner exception is logged. Deeper nested exceptions are not written.
        if(exception.InnerException != null) {
          writer.WriteLine("Inner Message:            " + exception.InnerException.Message);
          writer.WriteLine("Inner Message Source:     " + exception.InnerException.Source);
          writer.WriteLine("Inner Message TargetSite: " + exception.InnerException.TargetSite);
          writer.WriteLine("Inner Message StackTrace: " + exception.InnerException.StackTrace.TrimStart());
          writer.WriteLine();
        }
        writer.WriteLine("------------------------------------------------------------------------------------------");
        writer.Close();
      }
    }

    static void addHeaderToLog(StreamWriter writer) {
      if(addProgramInfoHeader) {
        string startupPath = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        string appversion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        string OSVersion = "";
        // If the key is missing, OpenSubKey returns null and GetValue throws. That error, or a
        // denied access, is swallowed, and the header still prints with an empty Windows version.
        try {
          OSVersion = (string)Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").GetValue("ProductName");
        } catch { }

        writer.WriteLine("------------------------------------------------------------------------------------------");
        writer.WriteLine("-  Drive Recovery");
        writer.WriteLine("-");
        writer.WriteLine("-  App version:       " + appversion);
        writer.WriteLine("-  App dir:           " + startupPath);
        writer.WriteLine("-  Windows version:   " + OSVersion);
        writer.WriteLine("-  Framework version: " + RuntimeEnvironment.GetSystemVersion());
        writer.WriteLine("------------------------------------------------------------------------------------------");
        writer.WriteLine();
        // The flag is cleared only after the header lines have been written.
        addProgramInfoHeader = false;
      }
    }

    static string getLogfile() {
      Directory.CreateDirectory(path);
      // The file name carries the current year, month and day as digits, so entries written after
      // midnight start a new file.
      return Path.Combine(path, "DriveRecovery_ErrorLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
    }
    public static void setPath(string path) {
      ErrorLogger.path = path;
    }
  }
}
