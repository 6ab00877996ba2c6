using System;
using System.IO;

namespace R3X_1_0_0.util
{
    public enum LoggerDestination
    {
        TRACE_DEVICECOMMUNICATION
    }

    /// <summary>Trace files beside the error log (ErrorLogger), one per destination and day.</summary>
    public class LogHelper
    {
        private static readonly object fileLock = new object();

        public static void debug(LoggerDestination destination, string message)
        {
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Device Manager\Logfiles\");
            Directory.CreateDirectory(directory);

            string file = Path.Combine(directory, "R3X_" + destination + "_" + Version.VERSION_INFO_SOFTWARE_MAJOR + "." + Version.VERSION_INFO_SOFTWARE_MINOR + "." + Version.VERSION_INFO_SOFTWARE_PATCH + "." + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            lock (fileLock)
            {
                File.AppendAllText(file, DateTime.Now.ToString("HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
    }
}
