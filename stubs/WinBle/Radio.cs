// Stand-in for the Windows Bluetooth LE radio (Windows.Devices.*, Windows.Storage.Streams), which
// Mono lacks. The peripherals in range are listed in the JSON file that the environment variable
// BLE_DATA names, read again on each use (so editing it moves peripherals in and out of range):
//   [ { "name": "MoRobot-1", "address": "C0:FF:EE:00:00:01", "rssi": -60, "pin": "0", "mtu": 247 } ]
// "pin" (the PIN the peripheral asks for when pairing) defaults to "0", "mtu" (GattSession.MaxPduSize)
// to 23. Each peripheral offers the robot service ff00a501-... with the AUTH (a502), TX (a503) and
// RX (a506) characteristics; a value written to TX comes back as a notification on RX while RX
// notifications are on (loopback). A peripheral with "port" (a serial port, e.g. the near end of a
// serial pair whose far end is the robot stand-in) writes TX values to that port instead, and the
// bytes read from it come back as RX notifications. The advertisement signal-strength filter is kept, not applied:
// every listed peripheral is heard, with the rssi of the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Devices.Bluetooth
{
    internal class Peripheral
    {
        public string Name;
        public ulong Address;
        public short Rssi;
        public string Pin;
        public ushort Mtu;
        public string Port;

        public string Id => "BluetoothLE#BluetoothLE" + Radio.Adapter + "-" + Radio.Mac(Address);
    }

    internal static class Radio
    {
        public const string Adapter = "00:1a:7d:da:71:13";
        public static readonly Guid Service = Guid.Parse("ff00a501-d020-913c-1234-56d97200a6a6");
        public static readonly Guid Auth = Guid.Parse("ff00a502-d020-913c-1234-56d97200a6a6");
        public static readonly Guid Tx = Guid.Parse("ff00a503-d020-913c-1234-56d97200a6a6");
        public static readonly Guid Rx = Guid.Parse("ff00a506-d020-913c-1234-56d97200a6a6");
        private static readonly HashSet<ulong> paired = new HashSet<ulong>();

        public static string Mac(ulong address) =>
            string.Join(":", Enumerable.Range(0, 6).Select(i => ((address >> (8 * (5 - i))) & 0xff).ToString("x2")));

        /// <summary>The peripherals in range now; null while the file cannot be read (e.g. half written).</summary>
        public static List<Peripheral> InRange()
        {
            string file = Environment.GetEnvironmentVariable("BLE_DATA");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return new List<Peripheral>();
            try
            {
                return JArray.Parse(File.ReadAllText(file)).Select(d => new Peripheral
                {
                    Name = (string)d["name"] ?? "",
                    Address = Convert.ToUInt64(((string)d["address"]).Replace(":", ""), 16),
                    Rssi = (short)d["rssi"],
                    Pin = (string)d["pin"] ?? "0",
                    Mtu = (ushort?)d["mtu"] ?? 23,
                    Port = (string)d["port"],
                }).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Peripheral Find(Func<Peripheral, bool> match) => InRange()?.FirstOrDefault(match);

        public static GattCommunicationStatus Status(Peripheral p) =>
            Find(x => x.Address == p.Address) != null ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable;

        public static bool IsPaired(Peripheral p) { lock (paired) return paired.Contains(p.Address); }

        public static bool SetPaired(Peripheral p, bool on) { lock (paired) return on ? paired.Add(p.Address) : paired.Remove(p.Address); }
    }
}
