// Stand-in for the vendor's logging library (STHLogging / VALLATECLogging), which is not in the repository:
// the one member the Device Manager calls, writing into the program's log folder.
using System;
using System.IO;

namespace STHLogging
{
    public static class Log
    {
        private static readonly object fileLock = new object();

        /// <summary>Appends a dated line to Documents\Device Manager\Logfiles\Log_yyyyMMdd.txt.</summary>
        public static void logError(string message)
        {
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Device Manager", "Logfiles");
                Directory.CreateDirectory(folder);
                lock (fileLock)
                {
                    File.AppendAllText(Path.Combine(folder, "Log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ERROR " + message + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
