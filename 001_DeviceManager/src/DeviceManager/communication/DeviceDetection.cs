/*
 * Detects an attached device by sending "v" over a connection and collecting the reply bytes. If
 * anything comes back, it requests a version message and decodes it into deviceInfo. The
 * constructor loads a device-type table from a file, and getDeviceTypeInfo looks up
 * deviceInfo.device in that table. search must have returned true before getDeviceTypeInfo is
 * called, because deviceInfo is null otherwise.
 */
using DeviceManager.communication.connection;
using Plugin.communication;
using Plugin.device;
using System.Collections.Generic;
using System.Text;

namespace DeviceManager.communication {
    public class DeviceDetection {
        private PluginDeviceTypeInfo deviceType = new PluginDeviceTypeInfo();

        public DeviceDetection(string deviceinfoFilename) {
            deviceType.loadDeviceInfo(deviceinfoFilename);
        }

        public VersionMessage deviceInfo { get; set; }

        public bool search(IConnection comm) {
            bool retval = false;
            deviceInfo = null;

            comm.ReadTimeout = comm.getBaseReadTimeOut() + 50;
            comm.WriteTimeout = comm.getBaseReadTimeOut() + 50;

            // Drop stale input so that leftover bytes are not taken as the reply to "v".
            while(comm.available()) {
                comm.readByte();
            }

            List<byte> buffer = new List<byte>();
            try {
                comm.writeBytes(Encoding.ASCII.GetBytes("v"));
                // Reads until 100 bytes have arrived or a read fails; the empty catch ends the
                // loop and keeps whatever was collected.
                while(buffer.Count < 100) {
                    buffer.Add(comm.readByte());
                    comm.ReadTimeout = 50;
                }
            } catch { }

            // One byte or none counts as no device, and deviceInfo stays null.
            if(buffer.Count > 1) {
                string dataString = Encoding.ASCII.GetString(buffer.ToArray());
                // A reply that starts with the same "v" that was sent switches the connection to
                // single-wire mode before the version request.
                if(dataString.StartsWith("v")) {
                    comm.setSingleWire(true);
                }
                comm.ReadTimeout = comm.getBaseReadTimeOut() + 200;
                Message rxmsg = null;
                try {
                    rxmsg = comm.sendMessageAndReceive(VersionMessage.GETVERSION, null, false);
                } catch { }

                // Accepted only with data and a matching ID; VersionMessage throws if the data is
                // not exactly 32 bytes, and that exception is not caught here.
                if(rxmsg != null && rxmsg.data != null && rxmsg.messageID == VersionMessage.GETVERSION) {
                    deviceInfo = new VersionMessage(rxmsg.data);
                    retval = true;
                }
            }
            // Drain again so later traffic starts from an empty input.
            while(comm.available()) {
                comm.readByte();
            }
            return retval;
        }

        public PluginDeviceType getDeviceTypeInfo() {
            // A device that devices.ini does not name keeps its id (the unsupported-device dialogs show #ID#).
            return deviceType.getDeviceTypeInfo(deviceInfo.device) ?? new PluginDeviceType { ID = deviceInfo.device, Name = "", Type = "" };
        }
    }
}
