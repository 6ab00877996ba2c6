/*
 * Contract for the Bluetooth LE adapter: check isAvailable, scan and report found devices through
 * ScanEvent, then open an IBTLEDevice by its numeric address.
 */
using System;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Devices.Enumeration;

namespace DeviceManager.communication.btle {
    public interface IBTLEManager {
        bool isAvailable();
        void scan();
        void stopScan();
        IBTLEDevice open(ulong address);

        event EventHandler<BTLEEventArgs> ScanEvent;

    }

}
