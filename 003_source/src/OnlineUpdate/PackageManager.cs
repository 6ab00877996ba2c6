/*
 * Keeps package definitions, the user's package selection and per-package installed timestamps,
 * all as INI files in the application directory. reload loads the main definition file, merges in
 * the definition file of each further update server and loads the selection file, and the
 * constructor calls it before any query. The effective selection combines explicit choices with
 * each definition's InstallDefault flag. The state file maps names to the timestamp of the last
 * installed file. Uninstalling runs the definition's removal job, drops the package's timestamp
 * and appends a line to the package log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OnlineUpdate.util;
using OnlineUpdate.configuration;


namespace OnlineUpdate
{
    /// <summary>
    /// Describes one installable package. InstallDefault is nullable so that a missing flag can be
    /// told apart from an explicit false, which getPackageSelection treats differently.
    /// </summary>
    public class PackageDefinition
    {
        public PackageDefinition()
        {
        }

        public PackageDefinition(PackageDefinition copy)
        {
            this.Name = copy.Name;
            this.PackageName = copy.PackageName;
            this.DeviceName = copy.DeviceName;
            this.InstallDefault = copy.InstallDefault;
            this.Uninstall = copy.Uninstall;
        }

        public String Name { get; internal set; }
        public String PackageName { get; internal set; }
        public String DeviceName { get; internal set; }
        public bool? InstallDefault { get; internal set; }
        public String Uninstall { get; internal set; }
    }

    public class PackageManager
    {
        private string appDir;
        private string locale;
        /// <summary>
        /// Merged definitions from the main file and all server-specific files, replaced on every
        /// reload.
        /// </summary>
        private PackageDefinitionFile packages;
        /// <summary>
        /// In-memory copy of the selection file; each change to it is saved to disk at once.
        /// </summary>
        private IniFile selection;

        public PackageManager(string appDir, string locale)
        {
            this.appDir = appDir;
            this.locale = locale;
            this.reload();
        }



        /// <summary>
        /// Replaces both fields with new objects, so a missing definition file gives an empty
        /// definition set and a missing selection file an empty selection. Server-specific file
        /// names put the server name in place of "*" in PACKAGE_ADDITIONAL_INIFILE, and the first
        /// list entry is skipped.
        /// </summary>
        public void reload()
        {
            UpdateConfigurationFile uc = new UpdateConfigurationFile(appDir);
            packages = new PackageDefinitionFile();
            String filename = Path.Combine(appDir, ApplicationDefaults.PACKAGE_INIFILE);
            if (File.Exists(filename))
            {
                packages.load(filename, locale);
            }

            // server specific packages
            for (int i = 1; i < uc.UpdateServerList.Count; i++)
            {
                filename = Path.Combine(appDir, ApplicationDefaults.PACKAGE_ADDITIONAL_INIFILE.Replace("*", uc.UpdateServerList[i].Name));
                if (File.Exists(filename))
                {
                    PackageDefinitionFile tmp = new PackageDefinitionFile();
                    tmp.load(filename, locale);
                    // Server definition files are merged onto the main definitions in server list
                    // order.
                    packages.merge(tmp);
                }
            }


            selection = new IniFile();
            if (File.Exists(Path.Combine(appDir, ApplicationDefaults.PACKAGE_SELECTIONFILE)))
            {
                selection.load(Path.Combine(appDir, ApplicationDefaults.PACKAGE_SELECTIONFILE));
            }
        }

        /// <summary>
        /// Explicit entries from the "packages" section come first and always win. A definition
        /// without an entry is then added as selected only when its InstallDefault is null or true.
        /// With InstallDefault false and no entry, it is left out. Example: definitions A(null),
        /// B(true) and C(false), with a selection holding only B=false, give A=true, B=false and no
        /// C.
        /// </summary>
        public Dictionary<string, bool> getPackageSelection()
        {
            Dictionary<string, bool> intern = new Dictionary<string, bool>();
            IniFile.Section sec = selection.getSection("packages");

            // read status from selection file
            if (sec != null)
            {
                foreach (String key in sec.Values.Keys)
                    intern.Add(key, sec.getBool(key, false) == true);
            }

            // add default states from package definition file if no selection entry is available
            foreach (PackageDefinition def in packages.PackagesByPackageName.Values)
            {
                if (!def.InstallDefault.HasValue && !intern.ContainsKey(def.PackageName))
                    intern.Add(def.PackageName, true);

                // add package if the default flag is set
                // and no selection entry is available
                if ((def.InstallDefault == true) && !intern.ContainsKey(def.PackageName))
                    intern.Add(def.PackageName, true);
            }

            return intern;
        }

        /// <summary>
        /// The parameter named packages hides the field here. The section is emptied and rewritten
        /// from the dictionary, so a name absent from it loses its explicit choice and falls back
        /// to its InstallDefault on the next read. The file is saved immediately.
        /// </summary>
        public void setPackageSelection(Dictionary<string, bool> packages)
        {
            IniFile.Section sec = selection.getSection("packages");
            if (sec != null)
            {
                sec.clear();
            }
            else
            {
                sec = selection.addSection("packages");
            }

            foreach (string key in packages.Keys)
            {
                sec.setBool(key, packages[key]);
            }

            selection.save(Path.Combine(appDir, ApplicationDefaults.PACKAGE_SELECTIONFILE));
        }

        /// <summary>
        /// Marks one package as explicitly selected without touching other entries, creating the
        /// section if needed, and saves at once.
        /// </summary>
        public void addPackageSelection(string package)
        {
            IniFile.Section sec = selection.getSection("packages");
            if (sec == null)
                sec = selection.addSection("packages");
            sec.setBool(package, true);
            selection.save(Path.Combine(appDir, ApplicationDefaults.PACKAGE_SELECTIONFILE));
        }

        /// <summary>
        /// Keeps only names whose effective selection is true.
        /// </summary>
        public List<String> getSelectedPackages()
        {
            List<String> intern = new List<string>();
            foreach (KeyValuePair<string, bool> entry in this.getPackageSelection())
            {
                if (entry.Value)
                    intern.Add(entry.Key);
            }
            return intern;
        }

        public Dictionary<string, PackageDefinition> PackagesByPackageName
        {
            get
            {
                return packages.PackagesByPackageName;
            }
        }

        public Dictionary<string, PackageDefinition> PackagesByDeviceName
        {
            get
            {
                return packages.PackagesByDeviceName;
            }
        }




        /// <summary>
        /// Reads the "package_timestamp" section from disk on each call; a missing file or section
        /// gives an empty dictionary. Each value must parse as a 64-bit integer. Keys are not
        /// limited to package names: the update cycle also stores the configuration file hash here.
        /// </summary>
        public Dictionary<string, long> getInstalledPackageTimestamps()
        {
            Dictionary<string, long> packageStamps = new Dictionary<string, long>();
            String statefile = Path.Combine(appDir, ApplicationDefaults.PACKAGE_STATEFILE);
            if (File.Exists(statefile))
            {
                // read state
                IniFile state = new IniFile();
                state.load(statefile);
                // parse packages section
                if (state.containsSection("package_timestamp"))
                {
                    foreach (KeyValuePair<String, String> entry in state.getSection("package_timestamp").Values)
                    {
                        packageStamps[entry.Key] = Convert.ToInt64(entry.Value);
                    }
                }
            }

            return packageStamps;
        }

        /// <summary>
        /// Writes a new file holding only the "package_timestamp" section over the state file, so
        /// callers must pass the complete map. Callers read it, change it and write it back.
        /// </summary>
        public void setInstalledPackageTimestamps(Dictionary<string, long> packageStamps)
        {
            IniFile state = new IniFile();
            IniFile.Section sec = state.addSection("package_timestamp");
            foreach (KeyValuePair<String, long> entry in packageStamps)
            {
                sec.setString(entry.Key, entry.Value.ToString());
            }
            String statefile = Path.Combine(appDir, ApplicationDefaults.PACKAGE_STATEFILE);
            state.save(statefile);


        }

        /// <summary>
        /// Removal instructions run only for a known package with a non-empty Uninstall string. The
        /// timestamp removal and the log line happen even for an unknown name.
        /// </summary>
        public void uninstall(String packageName)
        {

            // execute remove instructions
            if (this.PackagesByPackageName.ContainsKey(packageName))
            {
                PackageDefinition def = this.PackagesByPackageName[packageName];
                if (def.Uninstall != null && def.Uninstall != "")
                    tool.DeleteJob.doDeleteJob(def.Uninstall, appDir);
            }

            // remove from state file
            Dictionary<String, long> state = this.getInstalledPackageTimestamps();
            state.Remove(packageName);
            this.setInstalledPackageTimestamps(state);

            // write update log
            using StreamWriter log = File.AppendText(Path.Combine(appDir, ApplicationDefaults.PACKAGE_LOGFILE));
            // Uninstall log lines start with "-" and carry the local time to the minute, while
            // install lines start with "+" and carry the package file timestamp.
            log.WriteLine("-" + packageName + "_" + DateTime.Now.ToString("yyyyMMddHHmm"));
            log.Flush();
            log.Close();

        }
    }
}
