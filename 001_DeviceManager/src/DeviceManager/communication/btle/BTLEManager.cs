/*
 * Discovers nearby Bluetooth LE devices and checks whether the machine has a Bluetooth radio. scan
 * replaces any running advertisement watcher with a new active one, and each advertisement that
 * carries a local name is turned into a BTLEEventArgs and raised through ScanEvent. The watcher
 * field is the only shared state: stopScan stops and clears it, and scan calls stopScan first, so
 * at most one watcher from this instance runs at a time. isAvailable asks the native Win32
 * Bluetooth API for a first radio and reports whether a handle came back.
 */
using System;
using Windows.Devices.Bluetooth.Advertisement;
using System.Runtime.InteropServices;
using Windows.Devices.Bluetooth;

namespace DeviceManager.communication.btle {
    public class BTLEManager : IBTLEManager {
        private BluetoothLEAdvertisementWatcher watcher = null;

        /// <summary>
        /// Parameter block for BluetoothFindFirstRadio; its only field must hold the struct's own
        /// size before the call, which Initialize sets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BLUETOOTH_FIND_RADIO_PARAM {
            internal uint dwSize;

            internal void Initialize() {
                dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_FIND_RADIO_PARAM));
            }
        }

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern IntPtr BluetoothFindFirstRadio(ref BLUETOOTH_FIND_RADIO_PARAM pbtfrp,
                                                             out IntPtr phRadio);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern bool BluetoothFindRadioClose(IntPtr hFind);




        public event EventHandler<BTLEEventArgs> ScanEvent;

        /// <summary>
        /// Calling scan while a scan is running restarts it with fresh filter settings instead of
        /// adding a second watcher.
        /// </summary>
        public void scan() {
            stopScan();
            watcher = new BluetoothLEAdvertisementWatcher();
            watcher.ScanningMode = BluetoothLEScanningMode.Active;

            // Signals at or above -80 dBm are in range, signals below -90 dBm are out of range
            watcher.SignalStrengthFilter.InRangeThresholdInDBm = -80;
            watcher.SignalStrengthFilter.OutOfRangeThresholdInDBm = -90;

            // Drop a sighting if no signal was received for at least 2 seconds
            watcher.SignalStrengthFilter.OutOfRangeTimeout = TimeSpan.FromMilliseconds(2000);

            // Sample (and actually report) received signal strength at a rate of once per second
            watcher.SignalStrengthFilter.SamplingInterval = TimeSpan.FromMilliseconds(1000);

            // Register event
            watcher.Received += OnAdvertisementReceivedAsync;

            // Start Scan
            watcher.Start();
        }

        public void stopScan() {
            if (watcher != null) {
                watcher.Stop();
                watcher = null;
            }
        }

        #region BTLE Scan
        /// <summary>
        /// Advertisements whose local name is null or empty are dropped, so unnamed devices never
        /// reach ScanEvent. The strength passed on is the raw value of this advertisement; the
        /// signal filter only decides which advertisements arrive.
        /// </summary>
        private void OnAdvertisementReceivedAsync(BluetoothLEAdvertisementWatcher watcher, BluetoothLEAdvertisementReceivedEventArgs eventArgs) {

            if( eventArgs.Advertisement.LocalName != "" && eventArgs.Advertisement.LocalName != null) {

                // Format the Bluetooth address as MAC address string
                var MAC = eventArgs.BluetoothAddress;
                // Prints the low 48 bits of the address, most significant byte first:
                // 0x0011223344AA becomes "00:11:22:33:44:AA".
                var sMAC = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                             (MAC >> 40) & 0xff,
                             (MAC >> 32) & 0xff,
                             (MAC >> 24) & 0xff,
                             (MAC >> 16) & 0xff,
                             (MAC >> 8) & 0xff,
                             (MAC >> 0) & 0xff);

                var btleEventofdevice = new BTLEEventArgs();

                btleEventofdevice.BTLEName = eventArgs.Advertisement.LocalName.Trim() ;
                btleEventofdevice.BTLEAddress = eventArgs.BluetoothAddress;
                btleEventofdevice.BTLEAddressString =  sMAC;
                btleEventofdevice.BTLESignalStrengthInDBm = eventArgs.RawSignalStrengthInDBm;

                ScanEvent?.Invoke(this, btleEventofdevice);

            }

        }
        #endregion
        /// <summary>
        /// Only creates a BTLEDevice for the given address; no scan needs to be running.
        /// </summary>
        public IBTLEDevice open(ulong address) {
            return new BTLEDevice(address);
        }

        /// <summary>
        /// Any exception thrown by the native calls is swallowed and reported as false.
        /// </summary>
        public bool isAvailable() {
            var available = false;

            try {
                // Check first bluetooth device
                var find_params = new BLUETOOTH_FIND_RADIO_PARAM { };
                find_params.Initialize();

                IntPtr first = BluetoothFindFirstRadio(ref find_params, out var radio_handle);
                // A zero radio handle means no radio was found.
                available = radio_handle.ToInt64() != 0;

                // Close handles
                CloseHandle(radio_handle);
                BluetoothFindRadioClose(first);
            }
            catch {

            }

            return available;
        }
    }
}
