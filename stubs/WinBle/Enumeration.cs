// Stand-in for Windows.Devices.Enumeration: device information, the device watcher (it reports
// peripherals that leave the BLE_DATA file as Removed) and custom pairing with a PIN.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind { AssociationEndpoint }

    [System.Flags]
    public enum DevicePairingKinds { None = 0, ProvidePin = 4 }

    public enum DevicePairingResultStatus { Paired, AlreadyPaired, AuthenticationFailure }

    public enum DeviceUnpairingResultStatus { Unpaired, AlreadyUnpaired }

    public sealed class DeviceInformation
    {
        internal DeviceInformation(Peripheral p)
        {
            Id = p.Id;
            Properties = new Dictionary<string, object>
            {
                ["System.ItemNameDisplay"] = p.Name,
                ["System.Devices.Aep.DeviceAddress"] = Radio.Mac(p.Address),
                ["System.Devices.Aep.SignalStrength"] = (int)p.Rssi,
            };
            Pairing = new DeviceInformationPairing(p);
        }

        public string Id { get; }
        public IReadOnlyDictionary<string, object> Properties { get; }
        public DeviceInformationPairing Pairing { get; }

        /// <summary>The stand-in watcher sees every peripheral in range, whatever the filter asks.</summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind) => new DeviceWatcher();
    }

    public sealed class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(string id) { Id = id; }

        public string Id { get; }
        /// <summary>
        /// Always empty in this stub, whereas a real update carries the properties that changed.
        /// </summary>
        public IReadOnlyDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    /// <summary>While started, raises Removed (on a worker thread) for each peripheral that has left range.</summary>
    public sealed class DeviceWatcher
    {
        private readonly object sync = new object();
        private Timer timer;
        private HashSet<string> seen;

        /// <summary>
        /// This stub's watcher has only Removed; the real DeviceWatcher also has Added, Updated,
        /// EnumerationCompleted and Stopped.
        /// </summary>
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;

        public void Start()
        {
            lock (sync)
                if (timer == null)
                    timer = new Timer(_ => Poll(), null, 0, 500);
        }

        public void Stop()
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
                seen = null;
            }
        }

        private void Poll()
        {
            lock (sync)
            {
                List<Peripheral> now = Radio.InRange();
                if (timer == null || now == null)
                    return;
                var ids = new HashSet<string>(now.Select(p => p.Id));
                foreach (string id in seen?.Except(ids).ToList() ?? new List<string>())
                    Removed?.Invoke(this, new DeviceInformationUpdate(id));
                seen = ids;
            }
        }
    }

    public sealed class DeviceInformationPairing
    {
        private readonly Peripheral peripheral;

        internal DeviceInformationPairing(Peripheral p)
        {
            peripheral = p;
            Custom = new DeviceInformationCustomPairing(p);
        }

        public bool IsPaired => Radio.IsPaired(peripheral);
        public DeviceInformationCustomPairing Custom { get; }

        public Task<DeviceUnpairingResult> UnpairAsync() =>
            Task.FromResult(new DeviceUnpairingResult(Radio.SetPaired(peripheral, false) ? DeviceUnpairingResultStatus.Unpaired : DeviceUnpairingResultStatus.AlreadyUnpaired));
    }

    /// <summary>The peripheral asks for its PIN; the pairing holds when the PairingRequested handler accepts with it.</summary>
    public sealed class DeviceInformationCustomPairing
    {
        private readonly Peripheral peripheral;

        internal DeviceInformationCustomPairing(Peripheral p) { peripheral = p; }

        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

        public Task<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported)
        {
            if (Radio.IsPaired(peripheral))
                return Task.FromResult(new DevicePairingResult(DevicePairingResultStatus.AlreadyPaired));
            var request = new DevicePairingRequestedEventArgs(DevicePairingKinds.ProvidePin);
            if ((pairingKindsSupported & DevicePairingKinds.ProvidePin) != 0)
                PairingRequested?.Invoke(this, request);
            if (request.AcceptedPin != peripheral.Pin)
                return Task.FromResult(new DevicePairingResult(DevicePairingResultStatus.AuthenticationFailure));
            Radio.SetPaired(peripheral, true);
            return Task.FromResult(new DevicePairingResult(DevicePairingResultStatus.Paired));
        }
    }

    public sealed class DevicePairingRequestedEventArgs
    {
        internal DevicePairingRequestedEventArgs(DevicePairingKinds kind) { PairingKind = kind; }

        internal string AcceptedPin { get; private set; }
        public DevicePairingKinds PairingKind { get; }

        /// <summary>
        /// This stub has only the PIN overload; the real class also has Accept() for pairings that
        /// need just a confirmation.
        /// </summary>
        public void Accept(string pin) { AcceptedPin = pin; }
    }

    public sealed class DevicePairingResult
    {
        internal DevicePairingResult(DevicePairingResultStatus status) { Status = status; }

        public DevicePairingResultStatus Status { get; }
    }

    public sealed class DeviceUnpairingResult
    {
        internal DeviceUnpairingResult(DeviceUnpairingResultStatus status) { Status = status; }

        public DeviceUnpairingResultStatus Status { get; }
    }
}
