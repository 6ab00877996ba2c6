/*
 * Reads a UTF-8 "key: value" text file into a lookup. A missing file gives an empty lookup, and
 * get returns a default for absent keys, "" unless another is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace R3X_Dispatcher.util
{
	public class FirmwareInfoFile
	{
		private Dictionary<string, string> data = new Dictionary<string, string>();

		public FirmwareInfoFile(string file)
		{
			if (File.Exists(file))
			{
				string[] lines = File.ReadAllLines(file, Encoding.UTF8);

				foreach (string line in lines)
				{
					// The line is split at its first colon, so values may contain colons, e.g.
					// "ver: 1:2" gives key "ver" and value "1:2". Lines without a colon, or
					// starting with one, are skipped, and a later duplicate key overrides an
					// earlier one.
					int index = line.IndexOf(':');
					if (index > 0)
					{
						string key = line.Substring(0, index);
						string value = line.Substring(index + 1);
						if (value.StartsWith(" "))
						{
							value = value.Substring(1);
						}
						data[key] = value;
					}
				}
			}
		}

		public string get(string key)
		{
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
