/*
 * Finds nearby BLE peripherals whose advertised name starts with a fixed prefix, connects to one,
 * and exchanges bytes with it over one custom GATT service. The class is a lazily created
 * singleton. Its constructor starts an advertisement watcher that feeds addAsync, which fills the
 * _discovered map and raises DeviceAdded, and a device watcher whose removals raise DeviceRemoved.
 * Connect, Disconnect and Write each start their async work on a new thread and block the caller
 * on a ManualResetEvent that the async method sets. Connect must succeed first because it locates
 * the service and the auth, tx and rx characteristics. Write then sends data to tx in
 * max_size_packet chunks, while rx notifications are collected in _readData and passed on through
 * DataReceived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.CompilerServices;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace BLELib
{   
    public partial class BleAPI
    {
        public static volatile bool Paused = true;
        public bool Connected { get; protected set; }
        public bool Start_communication { get; set; } = false;
        /// <summary>
        /// One discovered peripheral. ToString shows the name, or the address when the name is
        /// null, then the signal strength; for example, name "Mo1" with rssi -60 gives "Mo1
        /// -60dBm" with two spaces.
        /// </summary>
        public class DeviceInfo
        {
            public string id;
            public string name;
            public string address;
            public int rssi;

            public override string ToString()
            {
                return String.Format("{0}  {1}dBm",
                    (name != null) ? name : address, rssi);
            }
        }
        /// <summary>
        /// Keyed by device id and kept in id order. The watcher callbacks and GetDiscovered share
        /// it and lock on the dictionary itself.
        /// </summary>
        protected SortedDictionary<string, DeviceInfo> _discovered;
        /// <summary>
        /// Both discovery paths (the advertisement handler and DevWatcher_Added) drop any device
        /// whose name lacks this prefix.
        /// </summary>
        protected const string RBLE_DEVICE_NAME_PREFIX = "Mo";

        /// <summary>
        /// ConnectAsync matches the service against this id, and InitCharacteristicsAsync looks up
        /// the three characteristics below it.
        /// </summary>
        public static Guid RBLE_UUID = Guid.Parse("ff00A501-d020-913c-1234-56d97200a6a6");
        public static Guid AUTH_UUID = Guid.Parse("ff00A502-d020-913c-1234-56d97200a6a6");
        public static Guid TX_UUID = Guid.Parse("ff00A503-d020-913c-1234-56d97200a6a6");
        public static Guid RX_UUID = Guid.Parse("ff00A506-d020-913c-1234-56d97200a6a6");

        protected DeviceWatcher _deviceWatcher;

        /// <summary>
        /// Milliseconds that Connect waits for ConnectAsync to signal _connected before it gives up
        /// and returns false.
        /// </summary>
        private const int CONNECT_TIMEOUT = 10000;
        private const int MAX_WRITE_DELAY = 100;
        private const int MAX_WRITE_RETRY = 4;
        /// <summary>
        /// Starting chunk size for WriteAsync. With 16, a 40-byte write goes out as chunks of 16,
        /// 16 and 8 bytes.
        /// </summary>
        private const int INIT_PACKET_SIZE = 16;
        public int max_size_packet;

        /// <summary>
        /// Cleared when Write starts and set once WriteAsync reaches its end.
        /// </summary>
        public bool finish_write;
        protected bool _paused;
        public Thread _sendThread;
        public Thread _receiveThread;
        public static volatile List<byte> payload = new List<byte>();
        protected string _id;                                 // current connection
        /// <summary>
        /// obj makes overlapping Connect calls run one at a time; obj_thread does the same for
        /// advertisement callbacks.
        /// </summary>
        private static readonly object obj = new object();
        private static readonly object obj_thread = new object();
        protected BluetoothLEDevice _device;
        protected GattDeviceService _service;
        protected GattCharacteristic _auth;
        protected GattCharacteristic _tx;
        protected GattCharacteristic _rx;
        /// <summary>
        /// Both flags must be true, along with the connect signal, for Connect to report success.
        /// </summary>
        protected volatile bool _characteristicsConfigured = false;
        protected volatile bool _authenticated = false;
        /// <summary>
        /// Each blocking wrapper resets its event before starting its worker thread, and the async
        /// method sets it when done.
        /// </summary>
        protected ManualResetEvent _connected = new ManualResetEvent(false);
        protected ManualResetEvent _disconnected = new ManualResetEvent(false);
        protected ManualResetEvent _writeFinished = new ManualResetEvent(false);
        protected volatile bool _writeFailed = false;
        /// <summary>
        /// Holds the rx notification bytes received since the last FlushInput, or null when none
        /// have arrived.
        /// </summary>
        protected byte[] _readData = null;
        protected readonly object _readLock = new Object();
        protected volatile bool _writeEnabled = false;
        private readonly BluetoothLEAdvertisementWatcher _bleWatcher;
        private static volatile BleAPI instance;
        private static readonly object lockObj = new object();
        /// <summary>
        /// The field is volatile and is checked a second time under lockObj, so two threads making
        /// the first access at once do not both construct a BleAPI.
        /// </summary>
        public static BleAPI Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new BleAPI();

                        }
                    }
                }

                return instance;
            }
        }

        

        /// <summary>
        /// Handlers get the whole _discovered map, not just the entry that changed.
        /// </summary>
        public delegate void DeviceHandler(SortedDictionary<string, DeviceInfo> device_info);
        public event DeviceHandler DeviceAdded;
        public event DeviceHandler DeviceRemoved;

        /// <summary>
        /// Receives only the bytes of one notification; the running total is kept in _readData.
        /// </summary>
        public delegate void DataReceivedHandler(object sender, byte[] data);
        public event DataReceivedHandler DataReceived;

        public BleAPI()
        {
            // Everything runs inside one try, so a failure logs the message and can leave the
            // watchers unstarted.
            try
            {
                
                Connected = false;
                max_size_packet = INIT_PACKET_SIZE;

                _discovered = new SortedDictionary<string, DeviceInfo>();

                // Query for extra properties you want returned
                string[] requestedProperties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected", "System.Devices.Aep.SignalStrength" };


                // Limits the device watcher to association endpoints that match this protocol id
                // query.
                string aqsAllBluetoothLEDevices = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

                _deviceWatcher = DeviceInformation.CreateWatcher(aqsAllBluetoothLEDevices, requestedProperties, DeviceInformationKind.AssociationEndpoint);

                // Active scanning asks peripherals for scan responses as well as their plain
                // advertisements.
                _bleWatcher = new BluetoothLEAdvertisementWatcher { ScanningMode = BluetoothLEScanningMode.Active };
                // Set the in-range threshold to -70dBm. This means advertisements with RSSI >= -70dBm 
                // will start to be considered "in-range".
                _bleWatcher.SignalStrengthFilter.InRangeThresholdInDBm = -70;

                // Set the out-of-range threshold to -85dBm (give some buffer). Used in conjunction with OutOfRangeTimeout
                // to determine when an advertisement is no longer considered "in-range"
                _bleWatcher.SignalStrengthFilter.OutOfRangeThresholdInDBm = -85;

                // Set the out-of-range timeout to be 2 seconds. Used in conjunction with OutOfRangeThresholdInDBm
                // to determine when an advertisement is no longer considered "in-range"
                _bleWatcher.SignalStrengthFilter.OutOfRangeTimeout = TimeSpan.FromSeconds(2);

                // Set the sampling interval to be 100 milliseconds. This is the interval that 
                // BluetoothLEAdvertisementWatcher checks to see if an advertisement is "in-Range" or "out-of-range"
                _bleWatcher.SignalStrengthFilter.SamplingInterval = TimeSpan.FromMilliseconds(100);
                // Runs under obj_thread and returns early if an entry with the same LocalName is
                // already known. The empty-name check sits inside the loop, so it applies only
                // once _discovered has an entry; with an empty map, an empty name still fails the
                // prefix test below.
                _bleWatcher.Received += async (s, e) =>
                {
                    lock (obj_thread)
                    {
                        // ToList takes a snapshot, so a concurrent addition to the map does not
                        // break the loop.
                        foreach (var curr in _discovered.Values.ToList())
                        {
                            if (curr.name == e.Advertisement.LocalName.ToString())
                                return;
                            if (curr.name == e.Advertisement.LocalName.ToString() || e.Advertisement.LocalName.ToString() == "")
                                return;
                        }
                        // Accepts names that start with "Mo", don't contain "Mouse", and arrive
                        // above -88 dBm. For example, "Mo-A1" at -80 is added, while "Mouse X" and
                        // any name at -90 are skipped. addAsync is not awaited, so its entry is
                        // stored after the lock is released.
                        if (e.RawSignalStrengthInDBm > -88 && e.Advertisement.LocalName.ToString().StartsWith(RBLE_DEVICE_NAME_PREFIX) && !e.Advertisement.LocalName.ToString().Contains("Mouse"))
                            addAsync(e.Advertisement.LocalName.ToString(), e.BluetoothAddress, e.RawSignalStrengthInDBm);
                    }
                };

                _bleWatcher.Start();

                // Here the device watcher is used only for removals; additions arrive through the
                // advertisement handler above.
                _deviceWatcher.Removed += DevWatcher_Removed;
                _deviceWatcher.Start();
            }catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /* Opens the picked device */
        public bool Connect(string id)
        {
            try
            {
                // Returns true while already connected without looking at id, even if it names a
                // different device.
                if (Connected)
                {
                    return true;
                }

                lock (obj)
                {
                    _id = id;
                    // Resetting before the thread starts keeps a Set left over from an earlier
                    // attempt from satisfying the wait below.
                    _connected.Reset();

                    // Because the lambda is async, the thread ends at ConnectAsync's first pending
                    // await, so completion is reported through _connected and not by the thread
                    // ending.
                    Thread thread = new Thread(async () => { await ConnectAsync(); });
                    thread.Start();
                    bool res = _connected.WaitOne(CONNECT_TIMEOUT);

                    if (res == false)
                    {
                        thread.Abort();
                    }
                    thread.Join();
                    // All three conditions are needed. If the service is found but a
                    // characteristic lookup fails, _characteristicsConfigured stays false, so
                    // Connect calls Disconnect and returns false. If FromIdAsync yields no device,
                    // _connected is never set and the call waits the full 10000 ms.
                    Connected = res && _characteristicsConfigured && _authenticated;
                    if (!Connected) Disconnect();
                    return Connected;
                }
            }
            catch(Exception e) { return false; }
        }
        /// <summary>
        /// Treats a device as connectable whenever its Name is non-empty; nothing is awaited.
        /// </summary>
        private async Task<bool> IsConnectableAsync(BluetoothLEDevice deviceInformation)
        {
            if (String.IsNullOrEmpty(deviceInformation.Name))
                return false;
            return true;

        }
        public void Disconnect()
        {
            try
            {
                _disconnected.Reset();
                // Same thread-and-event pattern as Connect, but the wait has no timeout; it
                // returns once DisconnectAsync has cleared both subscriptions.
                Thread thread = new Thread(async () => { await DisconnectAsync(); });
                thread.Start();
                _disconnected.WaitOne();
                thread.Join();
                // The unpair request is started and not awaited.
                if (_device != null)
                    _device.DeviceInformation.Pairing.UnpairAsync();

                _auth = null;
                _tx = null;
                _rx = null;
                // Disposes the service if one is held; the device is disposed here only when there
                // was no service.
                if (_service != null)
                {
                    _service.Dispose();
                    _service = null;
                }
                else if (_device != null)
                {
                    _device.Dispose();
                    _device = null;
                }

                Connected = false;
            }
            catch(Exception e)
            {
                Connected = false;
                var disc = _device.DeviceInformation.Pairing.UnpairAsync();
            }
        }
        /// <summary>
        /// Reports the session's maximum PDU size while connected, or 0 when not connected.
        /// </summary>
        public int GetMtuSize()
        {
            if (Connected)
            {
                return _service.Session.MaxPduSize;
            }
            else return 0;
        }
        /// <summary>
        /// Writes None to the tx and rx configuration descriptors to stop notifications, skipping
        /// any characteristic that is null, and then releases Disconnect.
        /// </summary>
        protected async Task DisconnectAsync()
        {
            GattCommunicationStatus statusTx, statusRx;
            if (_tx != null)
                statusTx = await _tx.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.None);
            if (_rx != null)
                statusRx = await _rx.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.None);
            _disconnected.Set();
        }

        /// <summary>
        /// Disposes whatever service and device are still held when the object is finalized.
        /// </summary>
        ~BleAPI()
        {
            if (_service != null)
            {
                _service.Dispose();
            }
            if (_device != null)
            {
                _device.Dispose();
            }
        }
        /// <summary>
        /// Resolves the device from _id and keeps the last service whose Uuid equals RBLE_UUID. It
        /// configures characteristics only when that service exists, but calls AuthenticateAsync
        /// whenever a device was found, then signals Connect.
        /// </summary>
        private async Task ConnectAsync()
        {
            _device = await BluetoothLEDevice.FromIdAsync(_id);

            if (_device != null)
            {
                var result = await _device.GetGattServicesAsync();

                _service = null;
                foreach (GattDeviceService s in result.Services)
                {
                    Console.WriteLine("--> " + s.Uuid.ToString());
                    if (s.Uuid == RBLE_UUID)
                    {
                        _service = s;
                    }
                }

                if (_service != null)
                {
                    await InitCharacteristicsAsync();
                }
                await AuthenticateAsync();
                _connected.Set();
            }
        }
        /// <summary>
        /// Reports the advertisement watcher's status, not the state of the GATT link.
        /// </summary>
        public BluetoothLEAdvertisementWatcherStatus Connection_status
        {
            get { return _bleWatcher.Status; }
        }
        /// <summary>
        /// Uncached lookups query the device itself. Each characteristic is taken as the first
        /// match unless access is denied; an empty match list makes First throw, and the catch logs
        /// it while the flag stays false.
        /// </summary>
        private async Task InitCharacteristicsAsync()
        {
            try
            {
                // Cleared first so that a failed attempt never reports the result of an earlier
                // successful one.
                _characteristicsConfigured = false;
                var resultAuth = await _service.GetCharacteristicsForUuidAsync(AUTH_UUID, BluetoothCacheMode.Uncached);
                if (resultAuth.Status != GattCommunicationStatus.AccessDenied)
                    _auth = resultAuth.Characteristics.First();

                var resultTx = await _service.GetCharacteristicsForUuidAsync(TX_UUID, BluetoothCacheMode.Uncached);
                if (resultTx.Status != GattCommunicationStatus.AccessDenied)
                    _tx = resultTx.Characteristics.First();

                var resultRx = await _service.GetCharacteristicsForUuidAsync(RX_UUID, BluetoothCacheMode.Uncached);
                if (resultRx.Status != GattCommunicationStatus.AccessDenied)
                    _rx = resultRx.Characteristics.First();

                if (_auth != null && _tx != null && _rx != null)
                {
                    // Subscribes to rx notifications; Rx_ValueChanged is attached only when the
                    // device accepts the subscription.
                    var status = await _rx.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                    if (status == GattCommunicationStatus.Success)
                    {
                        _rx.ValueChanged += Rx_ValueChanged;
                    }

                    _characteristicsConfigured = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Accepts each pairing request it is given, passing the fixed string shown as the PIN.
        /// </summary>
        private void handlerPairingReq(DeviceInformationCustomPairing CP, DevicePairingRequestedEventArgs DPR)
        {
            DPR.Accept("0");
        }

        protected void Rx_ValueChanged(GattCharacteristic rx, GattValueChangedEventArgs args)
        {
            // Reads the whole notification buffer into a new array sized by its unconsumed length.
            DataReader dr = DataReader.FromBuffer(args.CharacteristicValue);
            byte[] data = new byte[dr.UnconsumedBufferLength];
            dr.ReadBytes(data);

            lock (_readLock)
            {
                if (_readData == null)
                {
                    _readData = data;
                }
                else
                {
                    // Later notifications are merged with the earlier bytes through
                    // Utility.Combine under the same lock that FlushInput uses.
                    _readData = Utility.Combine(_readData, data);
                }
            }
            // Raised outside the lock, so a slow handler does not hold up FlushInput or the next
            // notification. Notifications of [1,2] and then [3] raise the event twice, once with
            // each array.
            DataReceived?.Invoke(this, data);
        }
        /// <summary>
        /// Drops the buffered rx bytes so that later reads start empty.
        /// </summary>
        public void FlushInput()
        {
            lock (_readLock)
            {
                _readData = null;
            }
        }
        /// <summary>
        /// Synchronized locks on this instance, so at most one Write runs at a time, and it blocks
        /// the caller until every chunk is sent or one has failed; it returns false on a failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Write(byte[] data)
        {
            // All three resets happen before the worker starts, so results from a previous Write
            // cannot leak into this one.
            this._writeFinished.Reset();
            finish_write = false;
            _writeFailed = false;
            // As in Connect, the thread ends at the first await, so _writeFinished, not Join,
            // marks the end of the work.
            Thread thread = new Thread(async () => { await WriteAsync(data); });

            thread.Start();
            _writeFinished.WaitOne();
            thread.Join();
            return !_writeFailed;
        }

        protected async Task WriteAsync(byte[] data)
        {
            int remained = data.Length;
            // Continues until data not fully written, or a chunk could not be sent
            while (remained > 0 && !_writeFailed)
            {
                // Computes length of write
                int len = Math.Min(this.max_size_packet, remained);

                // Extracts region of interest from raw data
                byte[] region = new byte[len];
                // The offset is the number of bytes already sent. For 40 bytes with chunks of 16,
                // the offsets are 0, 16 and 32 and the lengths are 16, 16 and 8.
                Array.Copy(data, data.Length - remained, region, 0, len);

                DataWriter writer = new DataWriter();
                writer.WriteBytes(region);
                // DetachBuffer hands the written bytes over as an IBuffer, and every retry of this
                // chunk reuses it.
                IBuffer buffer = writer.DetachBuffer();
                // Each chunk gets up to MAX_WRITE_RETRY (4) tries. A chunk that fails all four ends
                // the write, so no later chunk is sent and Write returns false.
                int write_cnt = MAX_WRITE_RETRY;
                while (write_cnt > 0)
                {
                    try
                    {
                        if (_tx != null)
                        {
                            var result = await _tx.WriteValueWithResultAsync(buffer);
                            // An Unreachable result calls Disconnect and also counts as a failed
                            // try below.
                            if (result.Status == GattCommunicationStatus.Unreachable)
                                Disconnect();
                            if (result.Status == GattCommunicationStatus.Success)
                            {
                                break;
                            }
                            write_cnt--;
                            if (write_cnt == 0)
                                _writeFailed = true;
                        }
                        else
                        {
                            // No tx characteristic means nothing can be sent, so the write fails.
                            _writeFailed = true;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        Connected = false;
                        finish_write = true;
                        // An exception ends the write; the chunks that remain are not sent.
                        _writeFailed = true;
                        break;
                    }
                }
                // Decremented even after a failure; the outer loop then stops because _writeFailed
                // is set.
                remained -= len;
            }

            // Every path inside the loop catches its own exceptions, so this Set is reached and
            // Write is released.
            _writeFinished.Set();   // Flag the writing is finished 
            finish_write = true;
        }

        /// <summary>
        /// Starts the device watcher, then blocks the caller for 500 ms.
        /// </summary>
        public void Start()
        {
            _deviceWatcher.Start();
            Thread.Sleep(500);

        }
        /// <summary>
        /// Stops only the device watcher; the advertisement watcher keeps running.
        /// </summary>
        public void Stop()
        {
            _deviceWatcher.Stop();
        }
        public int GetDiscoveredCount()
        {
            return _discovered.Count;
        }
        /// <summary>
        /// Returns a new list in key order under the dictionary lock. The list holds the same
        /// DeviceInfo objects, so later rssi updates show through it.
        /// </summary>
        public List<DeviceInfo> GetDiscovered()
        {
            List<DeviceInfo> res = new List<DeviceInfo>();
            lock (_discovered)
            {
                foreach (DeviceInfo info in _discovered.Values)
                {
                    res.Add(info);
                }
            }
            return res;
        }
        /// <summary>
        /// Keeps only display names with the prefix. A missing or wrongly typed address or signal
        /// property throws inside the try and drops the device, as does rssi below -90. The entry
        /// is stored by id and DeviceAdded gets the whole map.
        /// </summary>
        private void DevWatcher_Added(DeviceWatcher watcher, DeviceInformation devInfo)
        {
            DeviceInfo devInfoNew = new DeviceInfo();
            string name = (string)devInfo.Properties["System.ItemNameDisplay"];
            if (name == null || !name.StartsWith(RBLE_DEVICE_NAME_PREFIX))
            {
                return;
            }
            try
            {
                devInfoNew = new DeviceInfo()
                {
                    id = devInfo.Id,
                    name = name,
                    address = (string)devInfo.Properties["System.Devices.Aep.DeviceAddress"],
                    rssi = (int)devInfo.Properties["System.Devices.Aep.SignalStrength"]
                };
            }
            catch (Exception) { return; }
            if (devInfoNew.rssi < -90) return;
            lock (_discovered)
            {
                _discovered[devInfo.Id] = devInfoNew;
                DeviceAdded(_discovered);
            }
        }
        /// <summary>
        /// Resolves the device from its address to get a DeviceId for the map key. If that lookup
        /// yields null, reading DeviceId throws inside the try and the device is dropped.
        /// </summary>
        private async Task addAsync(string _name, ulong _address, short bluetoothSignalStrengthFilter)
        {
            BluetoothLEDevice deviceInformation = await BluetoothLEDevice.FromBluetoothAddressAsync(_address);
            DeviceInfo devInfoNew = new DeviceInfo();
            if (_name != null && _name.StartsWith(RBLE_DEVICE_NAME_PREFIX))
            {
                try
                {
                    devInfoNew = new DeviceInfo()
                    {
                        id = deviceInformation.DeviceId,
                        name = _name,
                        address = _address.ToString(),                 
                        rssi =bluetoothSignalStrengthFilter
                    };
                }
                catch (Exception ex) {
                    return; }
                if (devInfoNew.rssi < -90) return;
                lock (_discovered)
                {
                    _discovered[deviceInformation.DeviceId] = devInfoNew;
                    DeviceAdded(_discovered);
                }
            }
        }
       

        /// <summary>
        /// Only ids already in the map are handled, and only rssi is refreshed. Any exception, such
        /// as a bad property cast, is swallowed.
        /// </summary>
        private void DevWatcher_Updated(DeviceWatcher watcher, DeviceInformationUpdate devInfo)
        {
            try
            {
                if (!_discovered.ContainsKey(devInfo.Id))
                {
                    return;
                }
                lock (_discovered)
                {
                    DeviceInfo info = _discovered[devInfo.Id];
                    if (devInfo.Properties.ContainsKey("System.Devices.Aep.SignalStrength"))
                    {
                        info.rssi = (int)devInfo.Properties["System.Devices.Aep.SignalStrength"];
                    }
                    _discovered[devInfo.Id] = info;
                    
                }

            }
            catch (Exception) { }
        }
        /// <summary>
        /// DeviceAdded is raised with the current map before anything is removed. DeviceRemoved
        /// then follows only if the id was known.
        /// </summary>
        private void DevWatcher_Removed(DeviceWatcher watcher, DeviceInformationUpdate devInfo)
        {

            DeviceAdded(_discovered);
            if (!_discovered.ContainsKey(devInfo.Id))
            {
                return;
            }
            lock (_discovered)
            {
               
                _discovered.Remove(devInfo.Id);
                DeviceRemoved(_discovered);
            }
        }
        /// <summary>
        /// Same steps as DevWatcher_Removed, keyed by the id held in a DeviceInfo.
        /// </summary>
        private void _DevWatcher_Removed(DeviceInfo devInfo)
        {

            DeviceAdded(_discovered);
            if (!_discovered.ContainsKey(devInfo.id))
            {
                return;
            }
            lock (_discovered)
            {
                _discovered.Remove(devInfo.id);
                DeviceRemoved(_discovered);
            }
        }
        private void DevWatcher_EnumCompleted(DeviceWatcher watcher, object obj)
        {
        }
        private void DevWatcher_Stopped(DeviceWatcher watcher, object obj)
        {
        }
    }
}
