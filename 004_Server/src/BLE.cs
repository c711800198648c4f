/*
 * Adapts a Bluetooth LE device to the CommunicationType interface the server uses for its ports.
 * The constructor hooks the shared BleAPI singleton's discovery and data events, starts scanning
 * if the watcher has not started yet, and builds the first device list. Discovery events rebuild
 * Ports_name with the strongest signal first and publish it, and Connect picks a device from that
 * list by name. Received bytes are copied into the inherited cyclic Incomming_buffer and signalled
 * through an auto-reset event. Update_port_parameters sets the packet size that writes use.
 */
using static Server.GlobalVariables;
using log4net;
using log4net.Config;
using Server.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Windows.Devices.Enumeration;
using static System.Collections.Specialized.BitVector32;
using System.Text;


namespace Server
{
    public class BLE : CommunicationType
    {
        private const int ROBOT_GET_CONFIGURATION_BLE_WAIT_TIME = 600;
        /// <summary>
        /// Packet sizes that Update_port_parameters stores in ble_api.max_size_packet: 16 for most
        /// robot types and for both programmers, 200 for RK robots.
        /// </summary>
        private const int BLE_FOUR_PACKET_SIZE = 16;
        private const int BLE_FIVE_PACKET_SIZE = 200;

        /// <summary>
        /// Static, so every BLE instance shares the name from the last Connect call, and
        /// Get_port_name returns it. It is set even when Connect then fails.
        /// </summary>
        private static string current_robot_name;
        private string current_robot_connection;
        /// <summary>
        /// Static list of discovered devices, rebuilt on each discovery event and sorted with the
        /// strongest RSSI first. Connect searches it by name.
        /// </summary>
        private static List<BLELib.BleAPI.DeviceInfo> device_info_list;
        public static BLELib.BleAPI ble_api;
        /// <summary>
        /// Staging queue for incoming bytes. Incoming_Handler empties it into Incomming_buffer on
        /// every call, and the Read_ members and Bytes_to_read work on this queue.
        /// </summary>
        private Queue<Byte> buffer;

        /// <summary>
        /// Initializing of BLE client
        /// </summary>
        public BLE(AutoResetEvent incoming_byte_auto_reset_event)
        {
            // Initialize Communication Ports
            Ports_name = new List<string>();
            Incomming_buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];
            Receive_buffer_cyclic_index = 0;
            Robot_get_configuration_wait_time = ROBOT_GET_CONFIGURATION_BLE_WAIT_TIME;

            // initial auto reset event
            Incoming_byte_auto_reset_event = incoming_byte_auto_reset_event;
            current_robot_connection = string.Empty;

            Communication_port = this;
            buffer = new Queue<byte>();
            ble_api = BLELib.BleAPI.Instance;

            // Added and removed devices both run the same handler, which rebuilds the whole list,
            // so either change refreshes the published names.
            ble_api.DeviceAdded += Ble_api_DeviceFound;
            ble_api.DeviceRemoved += Ble_api_DeviceFound;
            ble_api.DataReceived += Incoming_Handler;
            // Scanning starts only while the watcher is still in its Created state, so a later
            // instance reuses a scan that is already running. device_info_list and
            // current_robot_name are reset only in that case.
            if (ble_api.Connection_status == Windows.Devices.Bluetooth.Advertisement.BluetoothLEAdvertisementWatcherStatus.Created)
            {
                device_info_list = new List<BLELib.BleAPI.DeviceInfo>();
                ble_api.Start();
                current_robot_name = "";
            }

            // Construct port devic list
            Get_available_port_names();
        }

        public bool Is_Connect()
        {
            return ble_api?.Connected ?? false;
        }

        /// <summary>
        /// Runs on each DataReceived event. Bytes are written at Receive_buffer_cyclic_index, which
        /// wraps to 0. With a maximum of 4 and index 3, the next byte lands at 0 and overwrites
        /// older data. Each byte sets the normal event or the software-programmer event, depending
        /// on Software_programmer_mode; because these are auto-reset events, several sets before a
        /// wait release only one waiter.
        /// </summary>
        public void Incoming_Handler(object sender, byte[] arr)
        {
            try
            {
                arr.ToList().ForEach(o => buffer.Enqueue(o));
                while (buffer.Count > 0)
                {
                    Incomming_buffer[Receive_buffer_cyclic_index] = buffer.Dequeue();
                    Receive_buffer_cyclic_index = (Receive_buffer_cyclic_index + 1) % COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
                    if (!Software_programmer_mode)
                        _ = Incoming_byte_auto_reset_event.Set();
                    else
                        _ = Incoming_byte_software_programmer_auto_reset_event.Set();
                }
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex);
            }
        }

        public List<string> Start_scan()
        {
            try
            {
                ble_api.Start();
             }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex);
            }
            return Ports_name;
        }

        /// <summary>
        /// Returns true at once when a link already exists, whatever name is given. Otherwise the
        /// list is put in descending RSSI order, so First picks the strongest device with that name
        /// whose id lacks LE38. If none matches, First throws, and the exception is reported and
        /// turned into false.
        /// </summary>
        public override bool Connect(string robot_name)
        {
            try
            {
                bool is_connected;
                current_robot_name = robot_name;
                if (ble_api.Connected) return true;
                if (robot_name == "") return false;
                if (device_info_list.Count == 0) return false;

                device_info_list = device_info_list.OrderBy(o => o.rssi).ToList<BLELib.BleAPI.DeviceInfo>();
                device_info_list.Reverse();
                current_robot_connection = device_info_list
                       .First(x => x.name == robot_name && !x.id.Contains("LE38")).id;
                is_connected = ble_api.Connect(device_info_list
                    .First(x => x.name == robot_name && !x.id.Contains("LE38")).id);
                return is_connected;
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex);
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no link is open. Otherwise it waits 250 ms after disconnecting before
        /// returning.
        /// </summary>
        public override void Disconnect()
        {
            if (ble_api.Connected)
            {
                ble_api.Disconnect();
                Thread.Sleep(250);
            }
        }

        public void Terminate()
        {
           byte[] data = System.Text.Encoding.ASCII.GetBytes("$TERMINATE");
            Write(data, 0, data.Length);
        }

        /// <summary>
        /// offset and count are not applied: the whole array goes to ble_api.Write. Any exception
        /// is reported and returns false.
        /// </summary>
        public override bool Write(byte[] packet_to_send, int offset, int count)
        {
            try
            {
                return ble_api.Write(packet_to_send);
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex);
                return false;
            }
        }

        public bool Check_if_ready_to_send()
        {
            if (ble_api.finish_write) return true;
            else return true;
        }
        
        /// <summary>
        /// The argument is not read. The handler asks BleAPI for all discovered devices and keeps
        /// those that have a name and no LE38 in their id. Distinct keeps first occurrences, so the
        /// names stay in strongest-signal order. Nothing is published when the list is empty.
        /// </summary>
        void Ble_api_DeviceFound(SortedDictionary<string, BLELib.BleAPI.DeviceInfo> new_device_found)
        {
            Ports_name = new List<string>();
            device_info_list = ble_api.GetDiscovered();

            device_info_list = device_info_list.OrderBy(o => o.rssi).ToList<BLELib.BleAPI.DeviceInfo>();
            device_info_list.Reverse();
            foreach (var device_info in device_info_list)
            {
                if (device_info.name != null && !device_info.id.Contains("LE38"))
                {
                    Ports_name.Add(device_info.name);
                }
            };

            if (Ports_name.Count != 0)
            {
                Ports_name = Ports_name.ToList().Distinct().ToList<string>();
                if(Ports_name != null && Ports_name.Count != 0)
                    Manager.Publish(new ServerSettingEvent() { All_ports = Ports_name.ToList().ToDictionary(x=>x, x => ConnectionType.BLE)}, false);
            }
        }
        /// <summary>
        /// Builds the list the same way as the discovery handler, but it always publishes, even an
        /// empty dictionary. The ports argument is ignored.
        /// </summary>
        public override List<string> Get_available_port_names(List<string> ports = null)
        {
            Ports_name = new List<string>();
            device_info_list = ble_api.GetDiscovered();

            device_info_list = device_info_list.OrderBy(o => o.rssi).ToList<BLELib.BleAPI.DeviceInfo>();
            device_info_list.Reverse();
            foreach (var device_info in device_info_list)
            {
                if (device_info.name != null && !device_info.id.Contains("LE38"))
                {
                    Ports_name.Add(device_info.name);
                }
            };
            Ports_name = Ports_name.ToList().Distinct().ToList<string>();
            if (Ports_name != null)
            {
                Manager.Publish(new ServerSettingEvent() { All_ports = Ports_name.ToDictionary(x => x, x => ConnectionType.BLE) }, false);
            }
            return Ports_name;
        }

        /// <summary>
        /// Open, Try_open and Close only report true, because Connect and Disconnect open and close
        /// the link.
        /// </summary>
        public override bool Open(int max_connection_retry = 5, bool send_user_message = false)
        {
            // Port is actually opened/closed on connect/disconnect
            return true;
        }

        public override byte[] Read_all()
        {
            var result = new List<byte>();
            result.AddRange(buffer.ToArray());
            return buffer.ToArray();
        }

        /// <summary>
        /// Queue.Dequeue throws InvalidOperationException when the queue is empty, so callers
        /// should check Bytes_to_read first.
        /// </summary>
        public override byte Read_byte()
        {
            return buffer.Dequeue();
        }

        public override void Discard_in_buffer()
        {
            buffer.Clear();
        }

        public override int Bytes_to_read()
        {
            return buffer.Count();
        }

        public override bool Is_open()
        {
            return Is_Connect();
        }

        public override bool Try_open()
        {
            return true;
        }

        public override string Get_port_name()
        {
            return current_robot_name;
        }

        public override bool Close([CallerMemberName] string caller_name = null)
        {
            return true;
        }
        /// <summary>
        /// For BLE the value is the maximum packet size, not a baud rate.
        /// </summary>
        public override void Update_port_baudrate(int baudrate)
        {
            ble_api.max_size_packet = baudrate;
        }

        /// <summary>
        /// Unknown device types or robot types return false and leave the packet size unchanged.
        /// port_name is not used.
        /// </summary>
        public override bool Update_port_parameters(string port_name, DeviceType device_type, RobotType robot_type)
        {
            switch (device_type)
            {
                case DeviceType.Robot:
                    {
                        switch (robot_type)
                        {
                            case RobotType.RS_robot:
                            case RobotType.RC_robot:
                            case RobotType.RX_robot:
                            case RobotType.RT_robot:
                                Update_port_baudrate(BLE_FOUR_PACKET_SIZE);
                                break;
                            case RobotType.RK_robot:
                                Update_port_baudrate(BLE_FIVE_PACKET_SIZE);
                                break;
                            default:
                                return false;
                        }
                        break;
                    }
                case DeviceType.External_Programmer:
                case DeviceType.Unique_Programmer:
                    Update_port_baudrate(BLE_FOUR_PACKET_SIZE);
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
