using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OnlineUpdate.configuration
{
    // Plain INI text (UTF-8): "[section]" lines, "key=value" lines below them (keys may hold dots),
    // lines starting with ';' or '#' are comments. Section names and keys are case insensitive.
    public class IniFile
    {
        private Dictionary<string, Section> sections = new Dictionary<string, Section>(StringComparer.OrdinalIgnoreCase);
        private List<Section> order = new List<Section>();

        public void load(string file)
        {
            loadFromString(File.ReadAllText(file, Encoding.UTF8));
        }

        public void loadFromString(string text)
        {
            Section current = null;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    current = containsSection(name) ? getSection(name) : addSection(name);
                }
                else if (current != null && line.IndexOf('=') > 0)
                {
                    int i = line.IndexOf('=');
                    current.setString(line.Substring(0, i).Trim(), line.Substring(i + 1).Trim());
                }
            }
        }

        public void save(string file)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Section section in order)
            {
                sb.Append("[").Append(section.Name).Append("]\r\n");
                foreach (KeyValuePair<string, string> entry in section.Values)
                    sb.Append(entry.Key).Append("=").Append(entry.Value).Append("\r\n");
                sb.Append("\r\n");
            }
            File.WriteAllText(file, sb.ToString(), new UTF8Encoding(false));
        }

        public List<Section> Sections
        {
            get { return order; }
        }

        public bool containsSection(string name)
        {
            return sections.ContainsKey(name);
        }

        public Section getSection(string name)
        {
            Section section;
            sections.TryGetValue(name, out section);
            return section;
        }

        public Section addSection(string name)
        {
            Section section = new Section(name);
            sections[name] = section;
            order.Add(section);
            return section;
        }

        public class Section
        {
            public Section(string name)
            {
                this.Name = name;
                this.Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            public string Name { get; private set; }

            public Dictionary<string, string> Values { get; private set; }

            public string getString(string key, string def)
            {
                string value;
                return Values.TryGetValue(key, out value) ? value : def;
            }

            public long getNumber(string key, long def)
            {
                long value;
                return long.TryParse(getString(key, null), out value) ? value : def;
            }

            public bool getBool(string key, bool def)
            {
                bool value;
                return bool.TryParse(getString(key, null), out value) ? value : def;
            }

            public void setString(string key, string value)
            {
                Values[key] = value;
            }

            public void setBool(string key, bool value)
            {
                Values[key] = value ? "true" : "false";
            }

            public void clear()
            {
                Values.Clear();
            }
        }
    }
}
