/*
 * Loads a UTF-8 text file of "key: value" lines into a dictionary and returns values by key, with
 * a default for keys that are absent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace R3X_1_0_0.util
{
    public class FirmwareInfoFile
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        /// <summary>
        /// A missing file leaves the table empty. Each line is split at its first colon, so "Time:
        /// 12:30" gives key "Time" and value "12:30". One leading space is dropped, lines with no
        /// colon or a colon at the start are skipped, and a repeated key keeps its last value.
        /// </summary>
        public FirmwareInfoFile(string file)
        {
            if (System.IO.File.Exists(file))
            {
                foreach (string line in System.IO.File.ReadAllLines(file, Encoding.UTF8))
                {
                    int split = line.IndexOf(':');

                    if (split > 0)
                    {
                        string key = line.Substring(0, split);
                        string value = line.Substring(split + 1);
                        if (value.StartsWith(" "))
                            value = value.Substring(1);

                        data[key] = value;
                    }
                }
            }
        }

        public string get(string key)
        {
            // Unknown keys give an empty string.
            return get(key, "");
        }

        public string get(string key, string defaultValue)
        {
            if (!data.ContainsKey(key))
            {
                return defaultValue;
            }

            return data[key];
        }
    }
}
