/*
 * Drives BleAPI through a simulated radio whose advertised peripherals come from a JSON file named
 * by the BLE_DATA environment variable. Radio writes the peripherals, points the variable at that
 * file and waits for discovery. Each test then checks one of four things: discovery filtering,
 * connecting, packet writes or the connect timeout. Because the variable is process-wide, every
 * test replaces it before building its BleAPI. The write test also rewrites the same file partway
 * through to take the device out of range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BLELib;
using Xunit;

namespace Tests
{
    /// <summary>BleAPI on the Bluetooth LE stand-in (stubs/WinBle); BLE_DATA is process-wide, so these stay in one class.</summary>
    public class BleTests
    {
        const string Robot = "{'name':'MoRobot-1','address':'C0:FF:EE:00:00:01','rssi':-60,'mtu':247}";

        /// <summary>
        /// Polls at most 50 times, 100 ms apart (about 5 s), until at least expected devices are
        /// discovered. It returns even when fewer arrived, so the test's own assertions report the
        /// shortfall.
        /// </summary>
        static BleAPI Radio(string peripherals, int expected = 1)
        {
            string file = Path.Combine(Run.NewFolder(), "ble.json");
            File.WriteAllText(file, "[" + peripherals + "]");
            Environment.SetEnvironmentVariable("BLE_DATA", file);
            var api = new BleAPI();
            api.DeviceAdded += devices => { };
            api.DeviceRemoved += devices => { };
            for (int i = 0; i < 50 && api.GetDiscoveredCount() < expected; i++)
                Thread.Sleep(100);
            return api;
        }

        [Fact]
        public void Discovery_lists_only_Mo_devices_in_the_radio_range_of_minus_70_dBm()
        {
            BleAPI api = Radio(Robot + ",{'name':'MoRobot-2','address':'C0:FF:EE:00:00:02','rssi':-70},"
                + "{'name':'MoRobot-3','address':'C0:FF:EE:00:00:03','rssi':-80},{'name':'Keyboard','address':'C0:FF:EE:00:00:04','rssi':-40},"
                + "{'name':'MoMouse','address':'C0:FF:EE:00:00:05','rssi':-40}", 2);
            // Waits a further second after the expected two have appeared, so any device wrongly
            // let through has time to show up before the list is compared. The -80 dBm robot and
            // the devices with other names must stay out.
            Thread.Sleep(1000);
            Assert.Equal(new[] { "MoRobot-1  -60dBm", "MoRobot-2  -70dBm" }, api.GetDiscovered().Select(d => d.ToString()));
        }

        [Fact]
        public void Connect_pairs_and_opens_the_link_and_Disconnect_closes_it()
        {
            BleAPI api = Radio(Robot);
            Assert.True(api.Connect(api.GetDiscovered()[0].id));
            Assert.True(api.Connected);
            Assert.Equal(247, api.GetMtuSize());
            api.Disconnect();
            Assert.False(api.Connected);
            Assert.Equal(0, api.GetMtuSize());
        }

        [Fact]
        public void Connect_fails_when_the_device_refuses_the_pairing_PIN()
        {
            BleAPI api = Radio("{'name':'MoLocked','address':'C0:FF:EE:00:00:06','rssi':-50,'pin':'1234'}");
            Assert.False(api.Connect(api.GetDiscovered()[0].id));
            Assert.False(api.Connected);
        }

        [Fact]
        public void Write_sends_packets_of_max_size_packet_and_the_echo_arrives_whole()
        {
            BleAPI api = Radio(Robot);
            var chunks = new List<byte[]>();
            api.DataReceived += (sender, data) => chunks.Add(data);
            Assert.True(api.Connect(api.GetDiscovered()[0].id));
            byte[] message = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();

            Assert.True(api.Write(message));

            // The 40 bytes go out as 16 + 16 + 8, so a packet carries at most 16 bytes even though
            // the link reports an MTU of 247.
            Assert.Equal(new[] { 16, 16, 8 }, chunks.Select(c => c.Length));
            Assert.Equal(message, chunks.SelectMany(c => c));

            // Out of range, the first packet fails every try: no later packet goes out, and Write says so.
            File.WriteAllText(Environment.GetEnvironmentVariable("BLE_DATA"), "[]");
            Assert.False(api.Write(message));
            Assert.Equal(3, chunks.Count);
            api.Disconnect();
        }

        [Fact]
        public void Connect_to_an_id_not_advertised_returns_false_after_its_10_s_timeout()
        {
            BleAPI api = Radio(Robot);
            Stopwatch watch = Stopwatch.StartNew();
            Assert.False(api.Connect("BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c0:ff:ee:00:00:99"));
            // The 9.5 s lower bound shows that Connect waited through its whole timeout rather
            // than failing at once.
            Assert.InRange(watch.ElapsedMilliseconds, 9500, 20000);
            Assert.False(api.Connected);
        }
    }
}
