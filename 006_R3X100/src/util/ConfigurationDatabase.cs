/*
 * Manages a per-device folder under the user data Database folder, named after the connected
 * device's serial, that holds configuration files, a DeviceInfo.txt and an autobackup subfolder.
 * File names start with a twelve-digit timestamp, then a space and a description;
 * getDeviceDatabaseFilename creates such names and getDeviceConfigList parses them back, newest
 * first. When no device version is known, writeDeviceInfo does nothing and the folder methods fall
 * back to the shared Database folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using R3X_1_0_0.communication.messages;

namespace R3X_1_0_0.util
{
    public class ConfigurationDatabase
    {
        /// <summary>
        /// Overwrites DeviceInfo.txt in the device folder as UTF-8, with the fields of the
        /// archive's DeviceInfo entry except that name and hardware version are separated by a
        /// space.
        /// </summary>
        public static void writeDeviceInfo(string deviceName, string deviceDescription, string username)
        {
            VersionMessage deviceVersion = DeviceInterface.Device.versionInfo;

            if (deviceVersion == null)
                return;

            string deviceInfo =
                "R3X Device Information\n" +
                "Device: " + VersionHelper.getDeviceNameString(deviceVersion) + " " + VersionHelper.getHardwareVersionString(deviceVersion) + "\n" +
                "Serial: " + VersionHelper.getDeviceSerialString(deviceVersion) + "\n" +
                "Software: " + VersionHelper.getSoftwareVersionString(deviceVersion) + "\n" +
                "Timestamp: " + DateTime.Now.ToString("yyyyMMddHHmm") + "\n";

            if (username != null && username != "")
                deviceInfo += "User: " + username + "\n";

            if (deviceName != null && deviceName != "")
                deviceInfo += "Name: " + deviceName + "\n";

            if (deviceDescription != null && deviceDescription != "") 
                deviceInfo += "Description: " + deviceDescription.Replace("\r", "").Replace("\n", "\\n") + "\n";

            File.WriteAllText(Path.Combine(getDeviceDatabaseDirectory(), "DeviceInfo.txt"), deviceInfo, Encoding.UTF8);
        }

        public class Config
        {
            public string filename;
            public string date;
            public string name;
        }

        /// <summary>
        /// fileExtension is used as a Directory.GetFiles search pattern, so it needs a wildcard
        /// such as "*.ext". Entries from both folders are sorted by their date prefix, descending;
        /// yyyyMMddHHmm strings sort in time order.
        /// </summary>
        public static List<Config> getDeviceConfigList(bool addAutobackup, string fileExtension)
        {
            List<Config> result = new List<Config>();

            string[] files = Directory.GetFiles(getDeviceDatabaseDirectory(), fileExtension);

            foreach (string file in files)
            {
                addFile(result, file);
            }

            if(addAutobackup)
            {
                string[] filesAutobackup = Directory.GetFiles(Path.Combine(getDeviceDatabaseDirectory(), "autobackup"), fileExtension);

                foreach (string file in filesAutobackup)
                {
                    addFile(result, file);
                }
            }

            result.Sort(delegate (Config x, Config y) { return y.date.CompareTo(x.date); });

            return result;
        }

        /// <summary>
        /// Accepts only names longer than 13 characters. The first 12 characters become the date
        /// and everything after the 13th, which is not checked to be a space, becomes the trimmed
        /// name; for example, twelve digits, a space and "Backup" give name "Backup".
        /// </summary>
        private static void addFile(List<Config> list, string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);

            if (name.Length > 13)
            {
                string date = name.Substring(0, 12);
                string description = name.Substring(13);

                Config config = new Config();
                config.filename = file;
                config.name = description.Trim();
                config.date = date;

                list.Add(config);
            }

        }
       
        /// <summary>
        /// The name has no extension. Non-backup files go straight into the device folder, backups
        /// into its autobackup subfolder.
        /// </summary>
        public static string getDeviceDatabaseFilename(string description, bool autoBackup)
        {
            string date = DateTime.Now.ToString("yyyyMMddHHmm");
            return Path.Combine(Path.Combine(getDeviceDatabaseDirectory(), autoBackup?"autobackup":""), date + " " + description);
        }

        /// <summary>
        /// When version info exists, each call creates Database, the serial subfolder and
        /// autobackup; CreateDirectory does nothing for folders that already exist.
        /// </summary>
        public static string getDeviceDatabaseDirectory()
        {
            string path = getDatabaseDirectory();

            VersionMessage deviceVersion = DeviceInterface.Device.versionInfo;

            if (deviceVersion != null)
            {
                Directory.CreateDirectory(path);

                path = Path.Combine(path, VersionHelper.getDeviceSerialString(deviceVersion));

                Directory.CreateDirectory(path);
                Directory.CreateDirectory(Path.Combine(path, "autobackup"));
            }

            return path;
        }

        public static string getDatabaseDirectory()
        {
            return Path.Combine(DeviceInterface.UserDataPath, "Database");
        }
    }
}
