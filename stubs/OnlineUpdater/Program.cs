// Stand-in for OnlineUpdater.exe, the vendor's updater program that UpdateManager.startUpdater runs from the
// app dir and which is not in the repository. A plain console program that takes what the Device Manager sends:
//   -startupdate              runs UpdateManager.update() and prints its progress
//   -install=<PackageName>    adds the package to the selection, then runs the update
//   -packagemanager           lists the packages and whether they are selected
//   -instance=<name>          (optional) the Device Manager instance, whose registry key holds the locale
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using OnlineUpdate;
using OnlineUpdate.tool;

namespace OnlineUpdater
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory;
            string instance = option(args, "-instance=");
            string registryPath = ApplicationDefaults.REGISTRY_PATH + (String.IsNullOrEmpty(instance) ? "" : "\\" + instance);
            string locale = ApplicationDefaults.LOCALE_ENGLISH;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryPath))
            {
                if (key != null)
                    locale = key.GetValue("Locale", locale).ToString();
            }

            try
            {
                if (Array.IndexOf(args, "-packagemanager") >= 0)
                {
                    PackageManager packages = new PackageManager(appDir, locale);
                    foreach (KeyValuePair<string, bool> entry in packages.getPackageSelection())
                    {
                        string name = packages.PackagesByPackageName.ContainsKey(entry.Key) ? packages.PackagesByPackageName[entry.Key].Name : entry.Key;
                        Console.WriteLine((entry.Value ? "[x] " : "[ ] ") + entry.Key + "  " + name);
                    }
                    return 0;
                }

                string install = option(args, "-install=");
                if (install == null && Array.IndexOf(args, "-startupdate") < 0)
                {
                    Console.Error.WriteLine("usage: OnlineUpdater -startupdate | -packagemanager | -install=<PackageName>  [-instance=<name>]");
                    return 1;
                }
                if (install != null)
                    new PackageManager(appDir, locale).addPackageSelection(install);

                UpdateManager manager = new UpdateManager(appDir, locale);
                Console.WriteLine(manager.DisplayName + ": online update");
                bool transferShown = false;
                manager.UpdateStateChanged += (s, e) =>
                {
                    Console.WriteLine((transferShown ? "\n" : "") + e.CurrentAction
                        + ((e.CurrentAction == UpdateManagerEventArgs.Action.DOWNLOAD_UPDATE) ? " " + e.UpdateNumber + "/" + e.UpdateCount + " " + e.PackageName : ""));
                    transferShown = false;
                };
                manager.TransferProgressChanged += (object s, HTTPEventArgs e) =>
                {
                    Console.Write("\r  " + e.BytesReceived + ((e.TotalBytes >= 0) ? "/" + e.TotalBytes : "") + " bytes");
                    transferShown = true;
                };
                UpdateResult result = manager.update();
                Console.WriteLine((transferShown ? "\n" : "") + result);
                if (result == UpdateResult.NEW_INSTALLER_NEEDED)
                    Console.WriteLine("A new Device Manager is needed: " + ApplicationDefaults.DOWNLOAD_NEW_SOFTWARE_URL);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine();
                Console.Error.WriteLine("Update failed: " + e.Message);
                return 1;
            }
        }

        private static string option(string[] args, string name)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith(name))
                    return arg.Substring(name.Length);
            }
            return null;
        }
    }
}
