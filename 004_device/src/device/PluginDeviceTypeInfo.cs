/*
 * Reads device types from a text file into a dictionary keyed by ID, then answers lookups by ID.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugin.device
{
    public class PluginDeviceTypeInfo
    {
        private Dictionary<long, PluginDeviceType> deviceList = new Dictionary<long, PluginDeviceType>();

        public bool loadDeviceInfo(string filename)
        {
            // Entries from an earlier load are dropped first, so a missing or failed file leaves
            // only what this call parsed.
            deviceList.Clear();
            if (File.Exists(filename))
            {
                string[] lines = File.ReadAllLines(filename);
                foreach (string line in lines)
                {
                    string tLine = line.Trim();
                    if (tLine != "")
                    {
                        try
                        {
                            // Fields are ID:Type:Name, so "7:usb:Reader" gives ID 7, Type "usb"
                            // and Name "Reader". Fields after the third are ignored.
                            string[] entry = tLine.Split(':');
                            PluginDeviceType info = new PluginDeviceType();
                            info.ID = Convert.ToInt32(entry[0]);
                            info.Name = entry[2];
                            info.Type = entry[1];
                            // A repeated ID replaces the earlier entry, so the last line with that
                            // ID wins.
                            deviceList[info.ID] = info;
                        }
                        catch
                        {
                            // A line with fewer than three fields or a non-integer ID ends the
                            // load here. Lines parsed before it stay in the list.
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        public PluginDeviceType getDeviceTypeInfo(long id)
        {
            if (deviceList.ContainsKey(id))
                return deviceList[id];
            // An unknown ID returns null.
            return null;
        }
    }
}
