using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using BLELib;

namespace BleExample
{
    /// <summary>
    /// Uses BleAPI as Server's BLE transport does: waits for discovery, lists the devices found,
    /// connects to the strongest, writes a message, prints what came back and the MTU, disconnects.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            BleAPI ble_api = BleAPI.Instance;
            var received = new List<byte>();
            ble_api.DeviceAdded += devices => { };
            ble_api.DeviceRemoved += devices => { };
            ble_api.DataReceived += (sender, data) => { lock (received) received.AddRange(data); };
            ble_api.Start();

            // Waits up to 10 s for a first device, then gives the other advertisements a moment.
            for (int i = 0; i < 100 && ble_api.GetDiscoveredCount() == 0; i++)
                Thread.Sleep(100);
            Thread.Sleep(1000);
            List<BleAPI.DeviceInfo> devices = ble_api.GetDiscovered().OrderByDescending(o => o.rssi).ToList();
            Console.WriteLine("Found " + devices.Count + " device(s):");
            devices.ForEach(d => Console.WriteLine("  " + d));
            if (devices.Count == 0)
                return 1;

            Console.WriteLine("Connect " + devices[0].name + ": " + ble_api.Connect(devices[0].id));
            byte[] message = Encoding.ASCII.GetBytes(args.Length > 0 ? args[0] : "$HELLO ROBOT, forty bytes of example!!!!");
            ble_api.Write(message);
            Console.WriteLine("Wrote " + message.Length + " bytes in packets of " + ble_api.max_size_packet);
            lock (received)
                Console.WriteLine("Received " + received.Count + " bytes: " + Encoding.ASCII.GetString(received.ToArray()));
            Console.WriteLine("MTU: " + ble_api.GetMtuSize());
            ble_api.Disconnect();
            Console.WriteLine("Connected after Disconnect: " + ble_api.Connected);
            return 0;
        }
    }
}
