// Stand-in for Windows.Devices.Bluetooth and .Advertisement: devices and advertisements of the
// peripherals listed in the BLE_DATA file (see Radio.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    /// <summary>
    /// The real enum also has Cached; only Uncached exists in this stub.
    /// </summary>
    public enum BluetoothCacheMode { Uncached }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly Peripheral peripheral;

        private BluetoothLEDevice(Peripheral p)
        {
            peripheral = p;
            DeviceInformation = new DeviceInformation(p);
        }

        public string DeviceId => peripheral.Id;
        public string Name => peripheral.Name;
        public DeviceInformation DeviceInformation { get; }

        /// <summary>Null when no peripheral in range has that id or address.</summary>
        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId) => Open(p => p.Id == deviceId);

        public static Task<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress) => Open(p => p.Address == bluetoothAddress);

        private static Task<BluetoothLEDevice> Open(Func<Peripheral, bool> match)
        {
            Peripheral p = Radio.Find(match);
            return Task.FromResult(p == null ? null : new BluetoothLEDevice(p));
        }

        public Task<GattDeviceServicesResult> GetGattServicesAsync()
        {
            GattCommunicationStatus status = Radio.Status(peripheral);
            var services = status == GattCommunicationStatus.Success ? new[] { new GattDeviceService(peripheral) } : new GattDeviceService[0];
            return Task.FromResult(new GattDeviceServicesResult(status, services));
        }

        /// <summary>
        /// Does nothing in this stub, whereas disposing the real device releases its connection.
        /// </summary>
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

    /// <summary>
    /// The real enum also has Stopping, Stopped and Aborted; this stub's watcher has no Stop
    /// method, so Status never leaves Started.
    /// </summary>
    public enum BluetoothLEAdvertisementWatcherStatus { Created, Started }

    public sealed class BluetoothLEAdvertisement
    {
        public string LocalName { get; internal set; }
    }

    public sealed class BluetoothLEAdvertisementReceivedEventArgs
    {
        internal BluetoothLEAdvertisementReceivedEventArgs(Peripheral p)
        {
            Advertisement = new BluetoothLEAdvertisement { LocalName = p.Name };
            BluetoothAddress = p.Address;
            RawSignalStrengthInDBm = p.Rssi;
        }

        public BluetoothLEAdvertisement Advertisement { get; }
        public ulong BluetoothAddress { get; }
        public short RawSignalStrengthInDBm { get; }
    }

    /// <summary>Once started, hears every peripheral in range each half second, on a worker thread.</summary>
    public sealed class BluetoothLEAdvertisementWatcher
    {
        private Timer timer;

        public BluetoothLEScanningMode ScanningMode { get; set; }
        /// <summary>
        /// Of this filter, the stub uses only InRangeThresholdInDBm; the real watcher also applies
        /// the out-of-range threshold, timeout and sampling interval.
        /// </summary>
        public BluetoothSignalStrengthFilter SignalStrengthFilter { get; set; } = new BluetoothSignalStrengthFilter();
        public BluetoothLEAdvertisementWatcherStatus Status { get; private set; }
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;

        public void Start()
        {
            Status = BluetoothLEAdvertisementWatcherStatus.Started;
            timer = new Timer(_ =>
            {
                // Peripherals heard below the filter's in-range threshold are not reported.
                foreach (Peripheral p in Radio.InRange() ?? new List<Peripheral>())
                    if (p.Rssi >= (SignalStrengthFilter.InRangeThresholdInDBm ?? short.MinValue))
                        Received?.Invoke(this, new BluetoothLEAdvertisementReceivedEventArgs(p));
            }, null, 0, 500);
        }
    }
}
