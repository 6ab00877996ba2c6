// Stand-in for the Windows Runtime Bluetooth LE API (Windows.Devices.Bluetooth, .Advertisement, .GenericAttributeProfile,
// Windows.Devices.Enumeration), which no package serves to net48: only the types and members the Device Manager's
// Bluetooth LE code calls. There is no adapter behind it: a watcher receives no advertisement and no device is found
// at any address, so a scan finds nothing and a connect ends with "not available".
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Devices.Bluetooth
{
    public sealed class BluetoothLEDevice : IDisposable
    {
        private BluetoothLEDevice() { }

        /// <summary>The device at this address, or null: without an adapter there is none.</summary>
        public static Task<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            return Task.FromResult<BluetoothLEDevice>(null);
        }

        public string Name { get; private set; }
        public DeviceInformation DeviceInformation { get; private set; }

        public GattDeviceService GetGattService(Guid serviceUuid)
        {
            return null;
        }

        public void Dispose() { }
    }

    public sealed class BluetoothSignalStrengthFilter
    {
        public short? InRangeThresholdInDBm { get; set; }
        public short? OutOfRangeThresholdInDBm { get; set; }
        public TimeSpan? OutOfRangeTimeout { get; set; }
        public TimeSpan? SamplingInterval { get; set; }
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode { Active }

    public sealed class BluetoothLEAdvertisement
    {
        public string LocalName { get; }
    }

    public sealed class BluetoothLEAdvertisementReceivedEventArgs
    {
        public BluetoothLEAdvertisement Advertisement { get; } = new BluetoothLEAdvertisement();
        public ulong BluetoothAddress { get; }
        public short RawSignalStrengthInDBm { get; }
    }

    /// <summary>Started and stopped as asked; with no adapter it receives nothing, so Received is never raised.</summary>
    public sealed class BluetoothLEAdvertisementWatcher
    {
        public BluetoothLEScanningMode ScanningMode { get; set; }
        public BluetoothSignalStrengthFilter SignalStrengthFilter { get; set; } = new BluetoothSignalStrengthFilter();
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received { add { } remove { } }

        public void Start() { }
        public void Stop() { }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus { Success, Unreachable }
    public enum GattClientCharacteristicConfigurationDescriptorValue { Notify }
    public enum GattWriteOption { WriteWithoutResponse }

    [Flags]
    public enum GattCharacteristicProperties { None = 0 }

    public sealed class GattValueChangedEventArgs
    {
        public IBuffer CharacteristicValue { get; }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private GattDeviceService() { }

        public IReadOnlyList<GattCharacteristic> GetCharacteristics(Guid characteristicUuid)
        {
            return new GattCharacteristic[0];
        }

        public IReadOnlyList<GattCharacteristic> GetAllCharacteristics()
        {
            return new GattCharacteristic[0];
        }

        public void Dispose() { }
    }

    public sealed class GattCharacteristic
    {
        private GattCharacteristic() { }

        public GattCharacteristicProperties CharacteristicProperties { get; private set; }
        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged { add { } remove { } }

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue value)
        {
            return Task.FromResult(GattCommunicationStatus.Unreachable);
        }

        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value, GattWriteOption writeOption)
        {
            return Task.FromResult(GattCommunicationStatus.Unreachable);
        }
    }
}

namespace Windows.Devices.Enumeration
{
    [Flags]
    public enum DevicePairingKinds { ConfirmOnly = 1, DisplayPin = 2, ProvidePin = 4, ConfirmPinMatch = 8 }

    public enum DevicePairingResultStatus { Paired, NotReadyToPair, AlreadyPaired }

    public sealed class DevicePairingResult
    {
        public DevicePairingResultStatus Status { get; set; }
    }

    public sealed class DevicePairingRequestedEventArgs
    {
        public void Accept(string pin) { }
    }

    public sealed class DeviceInformationCustomPairing
    {
        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested { add { } remove { } }

        public Task<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported)
        {
            return Task.FromResult(new DevicePairingResult { Status = DevicePairingResultStatus.NotReadyToPair });
        }
    }

    public sealed class DeviceInformationPairing
    {
        public bool CanPair { get; }
        public bool IsPaired { get; }
        public DeviceInformationCustomPairing Custom { get; } = new DeviceInformationCustomPairing();
    }

    public sealed class DeviceInformation
    {
        public DeviceInformationPairing Pairing { get; } = new DeviceInformationPairing();
    }
}

namespace Windows.Security.Cryptography
{
    /// <summary>Named by a using of the Bluetooth LE code; none of its members is called.</summary>
    public static class CryptographicBuffer { }
}
