using System;
using System.IO;
using OnlineUpdate.util;

namespace OnlineUpdate.tool
{
    public class DeleteJob
    {
        // job: app-dir-relative files and folders separated by ';', e.g. "R3X.dll;R3X"; folders go with their content
        public static void doDeleteJob(string job, string appDir)
        {
            foreach (string entry in job.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string path = Path.Combine(appDir, entry.Trim());
                if (Directory.Exists(path))
                    FileUtil.deleteDirectory(path);
                else
                    FileUtil.deleteFile(path);
            }
        }
    }
}
