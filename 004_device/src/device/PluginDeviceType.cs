/*
 * One device type entry: its numeric ID, name and type text.
 */
using System;

namespace Plugin.device
{
    public class PluginDeviceType
    {
        public Int64 ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
