/*
 * Appends info lines and exception reports to a text log under the user's documents folder, with
 * one file per app version and day. The first write in a process starts with a header holding the
 * app version and folder, the Windows product name and the runtime version. A static flag then
 * stays cleared, so later writes in the same process omit the header. Each call opens the file in
 * append mode and closes it again.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace R3X_1_0_0.util
{
    public class ErrorLogger
    {
        static bool addProgramInfoHeader = true;
        /// <summary>
        /// When false, writeInfo writes nothing; exceptions are logged regardless.
        /// </summary>
        static bool enableInfo = true;

        public static void writeInfo(string info)
        {
            if (enableInfo)
            {
                using (StreamWriter writer = new StreamWriter(getLogfile(), true))
                {
                    addHeaderToLog(writer);

                    writer.WriteLine("Info:       " + info);
                }
            }
        }

        /// <summary>
        /// Writes the date, an optional hint, message, source, target site and stack trace, then
        /// the same for one level of inner exception, and ends with a separator line. The exception
        /// is expected to have been thrown, because StackTrace is null otherwise and TrimStart
        /// would throw.
        /// </summary>
        public static void write(Exception exception, string hint = "")
        {
            using (StreamWriter writer = new StreamWriter(getLogfile(), true))
            {
                addHeaderToLog(writer);

                writer.WriteLine("Date:       " + DateTime.Now.ToString());

                if (hint != "")
                {
                    writer.WriteLine("Text:       " + hint);
                }

                writer.WriteLine("Message:    " + exception.Message);
                writer.WriteLine("Source:     " + exception.Source);
                writer.WriteLine("TargetSite: " + exception.TargetSite);

                writer.WriteLine("StackTrace: " + exception.StackTrace.TrimStart());

                writer.WriteLine();

                if (exception.InnerException != null)
                {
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

        /// <summary>
        /// Writes the header only on the first call, since addProgramInfoHeader is cleared at the
        /// end.
        /// </summary>
        private static void addHeaderToLog(StreamWriter writer)
        {
            if (addProgramInfoHeader)
            {
                string appPath = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                string appVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
                string winversion = "";

                try
                {
                    // Any failure here leaves the Windows version empty, for example a missing
                    // key, for which OpenSubKey returns null and GetValue throws.
                    winversion = (string)Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion").GetValue("ProductName");
                }
                catch
                {

                }

                writer.WriteLine("------------------------------------------------------------------------------------------");
                writer.WriteLine("-  R3X");
                writer.WriteLine("-");
                writer.WriteLine("-  App version:       " + appVersion);
                writer.WriteLine("-  App dir:           " + appPath);
                writer.WriteLine("-  Windows version:   " + winversion);
                writer.WriteLine("-  Framework version: " + RuntimeEnvironment.GetSystemVersion());
                writer.WriteLine("------------------------------------------------------------------------------------------");
                writer.WriteLine();

                addProgramInfoHeader = false;
            }
        }

        private static string getLogfile()
        {
            // Personal is the user's documents folder; the log folder is created if needed.
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Device Manager\Logfiles\");

            Directory.CreateDirectory(directory);

            // The name holds the app's major.minor.patch and the current day as yyyyMMdd, so a new
            // file starts each day and for each version.
            return Path.Combine(directory, "R3X_ErrorLog_" + Version.VERSION_INFO_SOFTWARE_MAJOR + "." + Version.VERSION_INFO_SOFTWARE_MINOR + "." + Version.VERSION_INFO_SOFTWARE_PATCH + "." + DateTime.Now.ToString("yyyyMMdd") + ".txt");
        }
    }
}
