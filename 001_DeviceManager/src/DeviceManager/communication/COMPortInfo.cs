using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DeviceManager.communication {
    /// <summary>
    /// A COM port, whether a USB serial adapter holds it and, for an outgoing Bluetooth SPP port, the paired device.
    /// The list is read once in the background (WMI is slow); Main starts it before the window opens.
    /// </summary>
    public class COMPortInfo {
        private const string PORTS_CLASS = "{4d36e978-e325-11ce-bfc1-08002be10318}";
        private const string BLUETOOTH_SPP = "BTHENUM\\{00001101-0000-1000-8000-00805F9B34FB}";

        private static readonly object cacheLock = new object();
        private static Thread cacheThread;
        private static List<COMPortInfo> cache;

        public string Name { get; private set; }
        public bool isUSB { get; private set; }
        public bool isBluetoothOutgoing { get; private set; }
        public string BluetoothName { get; private set; }
        public string BluetoothAdress { get; private set; }

        public static void startBackgroundCaching() {
            lock(cacheLock) {
                if(cacheThread == null) {
                    cacheThread = new Thread(() => cache = readList()) { Name = "COMPortInfo", IsBackground = true };
                    cacheThread.Start();
                }
            }
        }

        public static IEnumerable<COMPortInfo> getDetailedList() {
            startBackgroundCaching();
            cacheThread.Join();
            return cache;
        }

        private static List<COMPortInfo> readList() {
            try {
                return readWMI();
            } catch(Exception) {
                // No WMI (not Windows): the port names only; the device is unknown, so each port counts as USB
                var list = new List<COMPortInfo>();
                foreach(string name in SerialPort.GetPortNames()) {
                    list.Add(new COMPortInfo { Name = name, isUSB = true });
                }
                return list;
            }
        }

        private static List<COMPortInfo> readWMI() {
            var list = new List<COMPortInfo>();
            using(var searcher = new ManagementObjectSearcher("SELECT Name, PNPDeviceID FROM Win32_PnPEntity WHERE ClassGuid = '" + PORTS_CLASS + "'")) {
                foreach(ManagementBaseObject entity in searcher.Get()) {
                    Match port = Regex.Match(entity["Name"] as string ?? "", @"\((COM\d+)\)");
                    if(!port.Success) {
                        continue;
                    }
                    var info = new COMPortInfo { Name = port.Groups[1].Value };
                    // e.g. BTHENUM\{00001101-...}_LOCALMFG&0002\7&2A4A6D2B&0&001122334455_C00000000; an incoming port has address 0
                    string id = (entity["PNPDeviceID"] as string ?? "").ToUpperInvariant();
                    info.isUSB = id.Contains("VID_"); // a USB vendor id, e.g. USB\VID_0403&PID_6001\..., FTDIBUS\VID_0403+...
                    Match address = Regex.Match(id, @"&([0-9A-F]{12})_");
                    if(id.StartsWith(BLUETOOTH_SPP) && address.Success && address.Groups[1].Value != "000000000000") {
                        info.isBluetoothOutgoing = true;
                        info.BluetoothAdress = address.Groups[1].Value;
                        info.BluetoothName = readBluetoothName(info.BluetoothAdress);
                    }
                    list.Add(info);
                }
            }
            return list;
        }

        private static string readBluetoothName(string address) {
            using(RegistryKey key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\BTHPORT\\Parameters\\Devices\\" + address.ToLowerInvariant())) {
                byte[] name = key?.GetValue("Name") as byte[];
                return name != null ? Encoding.UTF8.GetString(name).TrimEnd('\0') : "";
            }
        }
    }
}
