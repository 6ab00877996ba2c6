/*
 * Wraps a Bluetooth LE serial module, found by its 64-bit Bluetooth address, as a blocking byte
 * stream. The constructor only reads the device name. connect pairs using a PIN, probes two fixed
 * GATT service GUIDs, picks receive and transmit characteristics and turns on notifications.
 * Notified bytes collect in a concurrent queue that readByte polls. writeBytes sends data in
 * chunks of at most MAX_BLOCKTRANSFER bytes and needs a successful connect first, because
 * characteristicTX is only set there.
 */
using System;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;

namespace DeviceManager.communication.btle
{
    public class BTLEDevice : IBTLEDevice
    {
        /// <summary>
        /// Largest payload for one WriteValueAsync call; writeBytesAsync splits longer buffers, so
        /// 40 bytes go out as 16, 16 and 8.
        /// </summary>
        private const int MAX_BLOCKTRANSFER = 16;

        //HM10
        static Guid GUID_HM_GATT_SERVICE = new Guid("0000FFE0-0000-1000-8000-00805f9b34fb");
        /// <summary>
        /// When GUID_HM_GATT_SERVICE is found, this one characteristic carries data in both
        /// directions.
        /// </summary>
        static Guid GUID_HM_RX_TX = new Guid("0000FFE1-0000-1000-8000-00805f9b34fb");

        //RN4871
        static Guid GUID_RN4871_GATT_SERVICE = new Guid("49535343-FE7D-4AE5-8FA9-9FAFD205E455");
        static Guid GUID_RN4871_RX = new Guid("49535343-8841-43F4-a8d4-ecbe34729bb3");
        static Guid GUID_RN4871_TX = new Guid("49535343-1E4d-4BD9-ba61-23c647249616");

        /// <summary>
        /// Milliseconds that readByte waits for a byte before it throws; compared against
        /// Stopwatch.ElapsedMilliseconds.
        /// </summary>
        public int ReadTimeout { get; set; } = 1000000000; // [msec]
        private string name;
        private UInt64 address;
        private string pin;
        /// <summary>
        /// Filled by Characteristic_ValueChanged on a WinRT callback thread and drained by readByte
        /// on the caller's thread, so it has to be a thread-safe queue.
        /// </summary>
        private ConcurrentQueue<byte> inputBuffer = new ConcurrentQueue<byte>();

        /// <summary>
        /// Set by connectBTLE to record which service GUID matched; this decides how the
        /// characteristics are resolved.
        /// </summary>
        private bool isHM10 = false;
        private bool isRN4871 = false;

        private BluetoothLEDevice device = null;
        private GattDeviceService service = null;

        private GattCharacteristic characteristicRX = null;
        private GattCharacteristic characteristicTX = null;

        public BTLEDevice(UInt64 Address)
        {
            this.address = Address;

            // Blocks until the lookup ends; the bool result is ignored, so a failed lookup leaves
            // name null.
            Task.Run(() => getName()).Wait();
        }

        /// <summary>
        /// Opens the device only long enough to copy its Name, then disposes it; a null device or
        /// any exception returns false.
        /// </summary>
        private async Task<bool> getName()
        {
            try
            {
                BluetoothLEDevice device = await BluetoothLEDevice.FromBluetoothAddressAsync(this.address);
                if (device == null)
                {
                    throw new Exception("Device not ready");
                }
                this.name = device.Name;

                device.Dispose();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Blocks the caller until connectBTLE finishes and passes its BTLEResult through
        /// unchanged.
        /// </summary>
        public BTLEResult connect(string pin)
        {
            var result = connectBTLE(pin);
            result.Wait();

            return result.Result;
        }

        public void disconnect()
        {
            disconnectBTLE();
        }

        public bool available()
        {
            // True while at least one notified byte is queued and unread.
            return inputBuffer.Count > 0;
        }

        public byte readByte()
        {
            // Checks the queue every millisecond and throws "Read timeout" once the elapsed time
            // exceeds ReadTimeout.
            Stopwatch timer = new Stopwatch();
            timer.Start();
            while (!available())
            {
                System.Threading.Thread.Sleep(1);
                if (timer.ElapsedMilliseconds > this.ReadTimeout)
                {
                    throw new Exception("Read timeout");
                }
            }
            byte data = 0;
            // This can still fail if another thread dequeued the byte between the available()
            // check and this call.
            if (!inputBuffer.TryDequeue(out data))
            {
                throw new Exception("Buffer empty");
            }

            return data;
        }

        public bool writeBytes(byte[] buffer)
        {
            // Returns false as soon as any chunk write does not report Success; chunks after it
            // are not sent.
            var result = writeBytesAsync(buffer);

            result.Wait();

            return result.Result;
        }

        /// <summary>
        /// Runs in order: open by address, make sure the device is paired, find a supported service
        /// and its characteristics, then enable notifications and subscribe. Each stage maps its
        /// failure to a different BTLEResult.
        /// </summary>
        private async Task<BTLEResult> connectBTLE(string pin)
        {
            // Stored so CustomPairing_PairingRequested can hand it over when pairing asks for it
            // during PairAsync.
            this.pin = pin;

            //Kann dieses device gebondet werden?
            try
            {
                // A null result means nothing answered at this address; the catch turns it into
                // NOT_AVAILABLE.
                this.device = await BluetoothLEDevice.FromBluetoothAddressAsync(this.address);
                if (this.device == null)
                {
                    throw new Exception("Device not ready");
                }
                else
                {
                    name = this.device.Name;

                }


            }
            catch
            {
                return BTLEResult.NOT_AVAILABLE;
            }


            try
            {

                bool bonded = false;
                if (this.device.DeviceInformation.Pairing.CanPair)
                {//gehen wir davon aus, dass es uns eine PIN-Abfrage anzeigen wird.
                    var customPairing = this.device.DeviceInformation.Pairing.Custom;
                    // Attached before PairAsync because the request event fires while pairing is
                    // in progress.
                    customPairing.PairingRequested += CustomPairing_PairingRequested;

                    // Offers all four pairing kinds; the handler answers every request with
                    // Accept(pin), whatever kind is chosen.
                    var result = await customPairing.PairAsync(DevicePairingKinds.ConfirmOnly |
                        DevicePairingKinds.ConfirmPinMatch |
                        DevicePairingKinds.DisplayPin |
                        DevicePairingKinds.ProvidePin);

                    // AlreadyPaired counts as bonded as well as a fresh Paired result.
                    if (result.Status == DevicePairingResultStatus.Paired || result.Status == DevicePairingResultStatus.AlreadyPaired)
                    {
                        bonded = true;
                    }
                }
                else
                {//geht nicht - jedenfalls nicht über den custom-Weg, also prüfen wir  ob es schon gebondet ist.
                    if (this.device.DeviceInformation.Pairing.IsPaired)
                    {
                        bonded = true;
                    }
                }

                // This exception, like any exception from the pairing calls, ends up as
                // PAIRING_FAILED.
                if (!bonded)
                {
                    throw new Exception("Device not paired");
                }

            }
            catch
            {
                return BTLEResult.PAIRING_FAILED;
            }

            //Hmm, ist es ein HM10?
            isHM10 = false;
            try
            {


                // Exceptions are swallowed, so a missing service just leaves service null and the
                // next GUID is tried.
                service = this.device.GetGattService(GUID_HM_GATT_SERVICE);
            }
            catch { }

            if (service == null)
            {//Nöö, probieren wir mal RN4871
                try
                {

                    service = this.device.GetGattService(GUID_RN4871_GATT_SERVICE);
                }
                catch { }
                if (service != null)
                {//ah, gefunden
                    isRN4871 = true;
                }

            }
            else
            {
                isHM10 = true;
            }

            if (service != null)
            {

                if (isHM10)
                {
                    //HM10 has only one characteristic for rx and tx	
                    characteristicRX = service.GetCharacteristics(GUID_HM_RX_TX)[0];
                    characteristicTX = characteristicRX;
                    writeCharacteristicInfo(characteristicRX, "HM_RX_TX");
                }


                if (isRN4871)
                {
                    characteristicRX = service.GetCharacteristics(GUID_RN4871_TX)[0];
                    characteristicTX = service.GetCharacteristics(GUID_RN4871_TX)[0];
                    writeCharacteristicInfo(characteristicRX, "RN4871_RX");
                    writeCharacteristicInfo(characteristicTX, "RN4871_TX");
                }

                if (!(isHM10 || isRN4871))
                {//wir haben keine Ahnung welches Modul wir nicht verbunden haben, deshalb schauen uns mal die Characteristics an
                    foreach (GattCharacteristic c in service.GetAllCharacteristics())
                    {
                        writeCharacteristicInfo(c, "Unknown module type");
                    }
                }

                // If either characteristic is missing, the module can't be used, so the connection
                // is released before NOT_SUPPORTED is returned.
                if (characteristicRX == null || characteristicTX == null)
                {//Falscher Geräte-Typ, wir trennen die Verbindung
                    disconnectBTLE();
                    return BTLEResult.NOT_SUPPORTED;

                }


            }
            else
            {//Falscher Geräte-Typ, wir trennen die Verbindung
                return BTLEResult.NOT_SUPPORTED;
            }

            // Starts as Unreachable so that an exception from the descriptor write counts as a
            // failure below.
            GattCommunicationStatus status = GattCommunicationStatus.Unreachable;
            try
            {
                // Writing Notify to the client configuration descriptor makes the peripheral push
                // value changes, and these arrive through ValueChanged.
                status =
                    await characteristicRX.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.Notify);
            }
            catch { }

            if (status != GattCommunicationStatus.Success)
            {//Characteristic is nicht zu erreichen oder lehnt die Benachrichtigung ab, wir trennen die Verbindung
                disconnectBTLE();
                return BTLEResult.ERROR;
            }



            // Subscribed only after notifications are on; from here on, incoming bytes flow into
            // inputBuffer.
            characteristicRX.ValueChanged += Characteristic_ValueChanged;

            return BTLEResult.SUCCESS;
        }


        /// <summary>
        /// Drops the characteristics, then disposes service and device; each field is nulled, so a
        /// second call disposes nothing. inputBuffer is not cleared, so unread bytes stay queued.
        /// </summary>
        private void disconnectBTLE()
        {
            characteristicRX = null;
            characteristicTX = null;

            if (service != null)
            {
                service.Dispose();
                service = null;
            }

            if (device != null)
            {
                device.Dispose();
                device = null;
            }
        }

        private void CustomPairing_PairingRequested(DeviceInformationCustomPairing sender, DevicePairingRequestedEventArgs args)
        {
            // Answers each pairing request with the PIN passed to connect.
            args.Accept(this.pin);
        }

        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Appends every byte of the notification in arrival order; ToArray here is the
            // WindowsRuntime buffer extension.
            foreach (byte b in args.CharacteristicValue.ToArray())
            {
                inputBuffer.Enqueue(b);
            }

        }

        /// <summary>
        /// Writes at most MAX_BLOCKTRANSFER bytes, then recurses on the rest only if that write
        /// succeeded; 20 bytes become a 16-byte write and then a 4-byte write.
        /// </summary>
        private async Task<bool> writeBytesAsync(byte[] buffer)
        {
            DataWriter writer = new DataWriter();
            if (buffer.Length > MAX_BLOCKTRANSFER)
            {
                writer.WriteBytes(buffer.Take(MAX_BLOCKTRANSFER).ToArray());
            }
            else
            {
                writer.WriteBytes(buffer);
            }


            // WriteWithoutResponse asks for no acknowledgement from the peripheral, so Success
            // reflects the local handoff of the chunk.
            var result = await characteristicTX.WriteValueAsync(writer.DetachBuffer(), GattWriteOption.WriteWithoutResponse);

            if (result == GattCommunicationStatus.Success && buffer.Length > MAX_BLOCKTRANSFER)
            {
                return await this.writeBytesAsync(buffer.Skip(MAX_BLOCKTRANSFER).ToArray());
            }

            return result == GattCommunicationStatus.Success;
        }

        private static void writeCharacteristicInfo(GattCharacteristic characteristic, string name)
        {
            GattCharacteristicProperties properties = characteristic.CharacteristicProperties;
        }


    }


}
