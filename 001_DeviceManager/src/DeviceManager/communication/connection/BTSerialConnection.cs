/*
 * Serial connection that relabels the inherited device info as BTSERIAL and adds the device
 * address.
 */
using System.IO.Ports;

namespace DeviceManager.communication.connection {
    public class BTSerialConnection : SerialConnection {
        public BTSerialConnection(SerialPort serialDevice, string name, string address) : base(serialDevice, name) {
            this.deviceinfo["DEVICE_TYPE"] = "BTSERIAL";
            this.deviceinfo.Add("DEVICE_ADDRESS", address);
        }
    }
}
