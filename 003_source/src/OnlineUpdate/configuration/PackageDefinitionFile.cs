using System;
using System.Collections.Generic;

namespace OnlineUpdate.configuration
{
    // Packages.ini / Packages.<server>.ini, one section per package, named by its PackageName:
    //   [R3X]
    //   name=R3X device plug-in          shown name; name.<locale> (deutsch, english) wins for that locale
    //   device=R3X                       device type (devices.ini) the package serves, may be missing
    //   default=true                     true: selected by default, false: not; missing: always selected
    //   uninstall=R3X.dll;R3X            DeleteJob: app-dir-relative files and folders, ';' between them
    public class PackageDefinitionFile
    {
        public PackageDefinitionFile()
        {
            this.PackagesByPackageName = new Dictionary<string, PackageDefinition>();
            this.PackagesByDeviceName = new Dictionary<string, PackageDefinition>();
        }

        public void load(string file, string locale)
        {
            IniFile ini = new IniFile();
            ini.load(file);
            foreach (IniFile.Section section in ini.Sections)
            {
                PackageDefinition def = new PackageDefinition();
                def.PackageName = section.Name;
                def.Name = section.getString("name." + locale, section.getString("name", section.Name));
                def.DeviceName = section.getString("device", "");
                if (section.Values.ContainsKey("default"))
                    def.InstallDefault = section.getBool("default", false);
                def.Uninstall = section.getString("uninstall", "");
                add(def);
            }
        }

        // the other file's packages are added; a package of the same name is replaced
        public void merge(PackageDefinitionFile other)
        {
            foreach (PackageDefinition def in other.PackagesByPackageName.Values)
                add(new PackageDefinition(def));
        }

        private void add(PackageDefinition def)
        {
            PackageDefinition old, mapped;
            if (PackagesByPackageName.TryGetValue(def.PackageName, out old) && PackagesByDeviceName.TryGetValue(old.DeviceName, out mapped) && mapped == old)
                PackagesByDeviceName.Remove(old.DeviceName);
            PackagesByPackageName[def.PackageName] = def;
            if (!String.IsNullOrEmpty(def.DeviceName))
                PackagesByDeviceName[def.DeviceName] = def;
        }

        public Dictionary<string, PackageDefinition> PackagesByPackageName { get; private set; }

        public Dictionary<string, PackageDefinition> PackagesByDeviceName { get; private set; }
    }
}
