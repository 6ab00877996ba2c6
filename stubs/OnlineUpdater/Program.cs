// Stand-in for OnlineUpdater.exe, the vendor's updater program that UpdateManager.startUpdater runs from the
// app dir and which is not in the repository. A plain console program that takes what the Device Manager sends:
//   -startupdate              runs UpdateManager.update() and prints its progress
//   -install=<PackageName>    adds the package to the selection, then runs the update
//   -packagemanager           lists the packages numbered, with their selection and whether they are installed; the
//                             user toggles them by number, an empty line applies: the new selection is saved, each
//                             deselected installed package is uninstalled, then the update runs as for -startupdate
//   -instance=<name>          (optional) the Device Manager instance, whose registry key holds the locale
// The Device Manager has closed itself before it starts the updater: after its work (also after a failure) the
// stand-in waits for Enter and starts DeviceManager.exe from its own folder again, with -instance=<name> when given.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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

            string install = option(args, "-install=");
            bool packageManager = Array.IndexOf(args, "-packagemanager") >= 0;
            if (install == null && !packageManager && Array.IndexOf(args, "-startupdate") < 0)
            {
                Console.Error.WriteLine("usage: OnlineUpdater -startupdate | -packagemanager | -install=<PackageName>  [-instance=<name>]");
                return 1;
            }

            int exitCode = 0;
            try
            {
                if (packageManager)
                    choosePackages(new PackageManager(appDir, locale));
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
            }
            catch (Exception e)
            {
                Console.Error.WriteLine();
                Console.Error.WriteLine("Update failed: " + e.Message);
                exitCode = 1;
            }

            Console.WriteLine("Press Enter to start the Device Manager again.");
            Console.ReadLine();
            try
            {
                Process.Start(new ProcessStartInfo(Path.Combine(appDir, "DeviceManager.exe"), String.IsNullOrEmpty(instance) ? "" : "-instance=" + instance) { WorkingDirectory = appDir });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("DeviceManager.exe could not be started: " + e.Message);
            }
            return exitCode;
        }

        /// <summary>
        /// Lists every package numbered; the user toggles them by number until an empty line, which saves the
        /// selection and uninstalls each installed package that was deselected.
        /// </summary>
        private static void choosePackages(PackageManager packages)
        {
            Dictionary<string, bool> selection = packages.getPackageSelection();
            foreach (string name in packages.PackagesByPackageName.Keys)
            {
                if (!selection.ContainsKey(name))
                    selection[name] = false;
            }
            List<string> names = new List<string>(selection.Keys);
            Dictionary<string, long> installed = packages.getInstalledPackageTimestamps();
            while (true)
            {
                for (int i = 0; i < names.Count; i++)
                {
                    string title = packages.PackagesByPackageName.ContainsKey(names[i]) ? packages.PackagesByPackageName[names[i]].Name : names[i];
                    Console.WriteLine((i + 1) + ". " + (selection[names[i]] ? "[x] " : "[ ] ") + names[i] + "  " + title + (installed.ContainsKey(names[i]) ? "  (installed)" : ""));
                }
                Console.Write("Number to select or deselect, empty line to apply: ");
                string line = Console.ReadLine();
                if (String.IsNullOrWhiteSpace(line))
                    break;
                int number;
                if (int.TryParse(line.Trim(), out number) && number >= 1 && number <= names.Count)
                    selection[names[number - 1]] = !selection[names[number - 1]];
                else
                    Console.WriteLine("There is no package number " + line.Trim() + ".");
            }

            packages.setPackageSelection(selection);
            foreach (string name in names)
            {
                if (!selection[name] && installed.ContainsKey(name))
                    packages.uninstall(name);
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
