using DeviceManager.communication.connection;
using Plugin.device;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace DeviceManager.communication {
    /// <summary>
    /// Polls the serial ports ("AUTO": all but those known not to be USB serial adapters; else the one port named) for a device
    /// and raises searchEvent, on its own thread, each time the state changes.
    /// With DEVICE_FOUND the open port is handed over in the SerialConnection; it is watched until it is closed or gone
    /// (the host closes one it does not take over), then the search goes on.
    /// </summary>
    public class SerialDeviceFinder {
        public enum EventType { COMPORT_NO_INTERFACE, COMPORT_BUSY, NO_DEVICE, DEVICE_FOUND }

        public class DeviceFinderEventArgs : EventArgs {
            public EventType eventType;
            public SerialConnection serialconnection;
            public VersionMessage deviceInfo;
            public PluginDeviceType deviceType;
        }

        private const int POLL_INTERVAL = 1000; // Milliseconds

        public event EventHandler<DeviceFinderEventArgs> searchEvent;

        private readonly string comPort;
        private readonly DeviceDetection deviceDetection;
        private readonly object portLock = new object();
        private Thread thread;
        private volatile bool searching;
        private EventType? lastState;
        private SerialPort port;
        private SerialConnection found;

        public SerialDeviceFinder(string comPort) {
            this.comPort = comPort;
            deviceDetection = new DeviceDetection(Path.Combine(ApplicationData.ApplicationPath, "devices.ini"));
        }

        public void startSearch() {
            lock(portLock) {
                lastState = null;
                searching = true;
                if(thread == null) {
                    thread = new Thread(run) { Name = "SerialDeviceFinder", IsBackground = true };
                    thread.Start();
                }
            }
        }

        public void stopSearch() {
            searching = false;
            closePort();
        }

        /// <summary>
        /// Releases the port being probed (not one handed over with DEVICE_FOUND).
        /// </summary>
        public void closePort() {
            lock(portLock) {
                if(port != null) {
                    try { port.Close(); } catch(Exception) { }
                    port = null;
                }
            }
        }

        private void run() {
            while(true) {
                if(searching && (found == null || !found.SerialPort.IsOpen || !SerialPort.GetPortNames().Contains(found.SerialPort.PortName))) {
                    found = null;
                    search();
                }
                Thread.Sleep(POLL_INTERVAL);
            }
        }

        private void search() {
            // The port list is read once at start: a port plugged in since is unknown and probed too
            var otherPorts = comPort == "AUTO" ? COMPortInfo.getDetailedList().Where(p => !p.isUSB).Select(p => p.Name).ToList() : null;
            var candidates = SerialPort.GetPortNames().Where(name => otherPorts != null ? !otherPorts.Contains(name) : name == comPort);
            EventType state = EventType.COMPORT_NO_INTERFACE;
            SerialConnection interfaceConnection = null;
            foreach(string name in candidates) {
                // Opened as the Bluetooth connect does
                SerialPort serialPort = new SerialPort(name, 115200, Parity.None, 8, StopBits.One) {
                    Handshake = Handshake.None, DtrEnable = false, RtsEnable = false, ReadTimeout = 500, WriteTimeout = 500
                };
                try {
                    serialPort.Open();
                } catch(Exception) {
                    state = state == EventType.NO_DEVICE ? state : EventType.COMPORT_BUSY;
                    continue;
                }
                lock(portLock) {
                    port = serialPort;
                }
                state = EventType.NO_DEVICE;
                var connection = new SerialConnection(serialPort, name);
                interfaceConnection = interfaceConnection ?? connection;
                bool detected = false;
                try {
                    detected = deviceDetection.search(connection);
                } catch(Exception) { }
                lock(portLock) {
                    if(detected && searching && port == serialPort) {
                        port = null;
                        found = connection;
                    }
                }
                if(found == connection) {
                    raise(new DeviceFinderEventArgs { eventType = EventType.DEVICE_FOUND, serialconnection = connection, deviceInfo = deviceDetection.deviceInfo, deviceType = deviceDetection.getDeviceTypeInfo() });
                    return;
                }
                closePort();
                if(!searching) {
                    return;
                }
            }
            // NO_DEVICE names the interface port that answered nothing (the host's hint and its tools read it)
            raise(new DeviceFinderEventArgs { eventType = state, serialconnection = interfaceConnection });
        }

        private void raise(DeviceFinderEventArgs args) {
            if(args.eventType != EventType.DEVICE_FOUND && args.eventType == lastState) {
                return;
            }
            lastState = args.eventType;
            searchEvent?.Invoke(this, args);
        }
    }
}
