/*
 * Serializable IPluginDevice holding a device name, its communication connection and a language as
 * plain properties.
 */
using System;
using Plugin.device;

namespace DeviceManager.gui.content {
    [Serializable]
    public class DeviceInterfaceImpl : IPluginDevice {
        public string Name { get; set; }
        public IDeviceCommunication Connection { get; set; }
        public string Language { get; set; }
    }
}
