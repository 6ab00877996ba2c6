/*
 * Contract for one Bluetooth LE device link: connect, send with writeBytes, and read byte by byte,
 * using available() to check for pending data.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace DeviceManager.communication.btle
{
    public interface IBTLEDevice
    {
        BTLEResult connect(string pin = "000000");
        void disconnect();
        bool writeBytes(byte[] buffer);
        int ReadTimeout { get; set; }
        bool available();
        byte readByte();
    }
}
