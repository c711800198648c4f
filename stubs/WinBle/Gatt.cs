// Stand-in for Windows.Devices.Bluetooth.GenericAttributeProfile: the robot service of a BLE_DATA
// peripheral (see Radio.cs), whose TX characteristic echoes each write as an RX notification, or
// writes it to the peripheral's serial port and notifies what that port answers.
using System;
using System.Threading;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    /// <summary>
    /// The real enum also has ProtocolError.
    /// </summary>
    public enum GattCommunicationStatus { Success, Unreachable, AccessDenied }

    /// <summary>
    /// The real enum also has Indicate.
    /// </summary>
    public enum GattClientCharacteristicConfigurationDescriptorValue { None, Notify }

    public sealed class GattSession
    {
        public ushort MaxPduSize { get; internal set; }
    }

    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; }
        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public sealed class GattWriteResult
    {
        internal GattWriteResult(GattCommunicationStatus status) { Status = status; }

        public GattCommunicationStatus Status { get; }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer value) { CharacteristicValue = value; }

        public IBuffer CharacteristicValue { get; }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private readonly Peripheral peripheral;
        private readonly List<GattCharacteristic> characteristics;

        private readonly SerialPort port;
        private readonly Thread reader;
        private volatile bool disposed;

        internal GattDeviceService(Peripheral p)
        {
            peripheral = p;
            Session = new GattSession { MaxPduSize = p.Mtu };
            var rx = new GattCharacteristic(p, Radio.Rx, null);
            var tx = new GattCharacteristic(p, Radio.Tx, rx);
            characteristics = new List<GattCharacteristic> { new GattCharacteristic(p, Radio.Auth, null), tx, rx };
            if (p.Port == null)
                return;
            tx.Port = port = new SerialPort(p.Port, 115200) { ReadTimeout = 200 };
            port.Open();
            reader = new Thread(() =>
            {
                var bytes = new byte[512];
                while (port.IsOpen && !disposed)
                {
                    try { rx.Notify(bytes.Take(port.Read(bytes, 0, bytes.Length)).ToArray()); }
                    catch (TimeoutException) { }
                    catch (Exception) when (!port.IsOpen) { }
                }
            }) { IsBackground = true };
            reader.Start();
        }

        public Guid Uuid => Radio.Service;
        public GattSession Session { get; }

        /// <summary>
        /// cacheMode is ignored in this stub, so every call answers from the same fixed list of
        /// three characteristics.
        /// </summary>
        public Task<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid, BluetoothCacheMode cacheMode) =>
            Task.FromResult(new GattCharacteristicsResult(Radio.Status(peripheral), characteristics.Where(c => c.Uuid == characteristicUuid).ToList()));

        // The reader ends before the port closes: under Mono a read still in progress would go on with
        // the descriptor that the next opening of a port is given.
        public void Dispose() { disposed = true; if (reader != Thread.CurrentThread) reader?.Join(); port?.Close(); }
    }

    public sealed class GattCharacteristic
    {
        private readonly Peripheral peripheral;
        private readonly GattCharacteristic echo;
        private GattClientCharacteristicConfigurationDescriptorValue configuration;

        internal GattCharacteristic(Peripheral p, Guid uuid, GattCharacteristic echo)
        {
            peripheral = p;
            Uuid = uuid;
            this.echo = echo;
        }

        public Guid Uuid { get; }
        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            GattCommunicationStatus status = Radio.Status(peripheral);
            if (status == GattCommunicationStatus.Success)
                configuration = clientCharacteristicConfigurationDescriptorValue;
            return Task.FromResult(status);
        }

        internal SerialPort Port;   // TX of a peripheral joined to a serial port

        /// <summary>
        /// A write to TX goes to the peripheral's serial port; without one it is notified on RX, before
        /// the write's answer.
        /// </summary>
        public Task<GattWriteResult> WriteValueWithResultAsync(IBuffer value)
        {
            GattCommunicationStatus status = Radio.Status(peripheral);
            // This stub accepts only buffers made by its own DataWriter, so any other IBuffer
            // throws InvalidCastException; the real method takes any IBuffer.
            byte[] bytes = ((ByteBuffer)value).Bytes;
            if (status == GattCommunicationStatus.Success && Port != null)
                Port.Write(bytes, 0, bytes.Length);
            else if (status == GattCommunicationStatus.Success && echo != null)
                echo.Notify(bytes);
            return Task.FromResult(new GattWriteResult(status));
        }

        /// <summary>Notifies a value on this characteristic while its notifications are on.</summary>
        internal void Notify(byte[] bytes)
        {
            if (configuration != GattClientCharacteristicConfigurationDescriptorValue.None)
                ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer(bytes)));
        }
    }
}
