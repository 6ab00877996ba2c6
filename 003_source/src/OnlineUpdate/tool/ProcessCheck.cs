using System.Collections.Generic;
using System.Diagnostics;

namespace OnlineUpdate.tool
{
    public class ProcessCheck
    {
        // asks every other process of that name to close, kills those still running after the timeout;
        // true when none is left
        public static bool killRunning(string processName, int timeoutMs)
        {
            Stopwatch watch = Stopwatch.StartNew();
            foreach (Process process in getOthers(processName))
            {
                try
                {
                    process.CloseMainWindow();
                }
                catch { }
            }
            foreach (Process process in getOthers(processName))
            {
                try
                {
                    if (!process.WaitForExit((int)System.Math.Max(0, timeoutMs - watch.ElapsedMilliseconds)))
                    {
                        process.Kill();
                        process.WaitForExit(1000);
                    }
                }
                catch { }
            }
            return getOthers(processName).Count == 0;
        }

        private static List<Process> getOthers(string processName)
        {
            int own = Process.GetCurrentProcess().Id;
            List<Process> list = new List<Process>();
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                if (process.Id != own)
                    list.Add(process);
            }
            return list;
        }
    }
}
