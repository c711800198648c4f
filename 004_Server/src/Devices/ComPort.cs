using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Server.Events;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// Serial port link over System.IO.Ports.SerialPort. Received bytes go into the cyclic buffer of
    /// CommunicationType. Ports that answered "access denied" are locked and left out of the port list.
    /// </summary>
    public class ComPort : CommunicationType
    {
        private const int ROBOT_GET_CONFIGURATION_WAIT_TIME = 300;
        private const int RK_BAUDRATE = 115200;
        private const int DEFAULT_BAUDRATE = 19200;
        private const int TEST_RIG_BAUDRATE = 9600;
        private const int READ_TIMEOUT = 100;

        protected SerialPort Serial_port;
        private Thread reader_thread;
        private volatile int reader_generation;
        private static readonly List<string> locked_comports = new List<string>();

        public ComPort(AutoResetEvent incoming_byte_auto_reset_event)
        {
            Incoming_byte_auto_reset_event = incoming_byte_auto_reset_event;
            Robot_get_configuration_wait_time = ROBOT_GET_CONFIGURATION_WAIT_TIME;
            Incomming_buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];
            Communication_port = this;
            Serial_port = new SerialPort() { BaudRate = DEFAULT_BAUDRATE, ReadTimeout = READ_TIMEOUT };
        }

        /// <summary>
        /// Reads the port while it is open (Mono raises no DataReceived event, so a thread reads).
        /// </summary>
        void Reader(int generation)
        {
            var data = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];
            while (Serial_port.IsOpen && generation == reader_generation)
            {
                try
                {
                    int count = Serial_port.Read(data, 0, data.Length);
                    for (int i = 0; i < count; i++)
                        Store_incoming_byte(data[i]);
                }
                catch (TimeoutException) { }
                catch (Exception) when (!Serial_port.IsOpen) { }
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    Manager.Catch_exception(ex);
                    Thread.Sleep(READ_TIMEOUT);
                }
            }
        }

        public override List<string> Get_available_port_names(List<string> ports = null)
        {
            Ports_name = (ports ?? SerialPort.GetPortNames().ToList()).Except(locked_comports).Distinct().ToList();
            Manager.Publish(new ServerSettingEvent() { All_ports = Ports_name.ToDictionary(x => x, x => ConnectionType.Serial_port) }, false);
            return Ports_name;
        }

        public override void Add_new_locked_comport(string port_name)
        {
            if (!locked_comports.Contains(port_name))
                locked_comports.Add(port_name);
        }

        /// <summary>
        /// Tries to open the port up to max_connection_retry times. A port used by another program
        /// throws UnauthorizedAccessException to the caller.
        /// </summary>
        public override bool Open(int max_connection_retry = 5, bool send_user_message = false)
        {
            bool was_open = Serial_port.IsOpen;
            for (int i = 0; i < max_connection_retry && !Serial_port.IsOpen; i++)
            {
                try
                {
                    Serial_port.Open();
                }
                catch (UnauthorizedAccessException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Log.ErrorFormat("Open {0} failed: {1}", Serial_port.PortName, ex.Message);
                    Thread.Sleep(100);
                }
            }
            if (!Serial_port.IsOpen)
            {
                if (send_user_message)
                    Manager.Show_user_message("Open Comport", "Unable to open " + Serial_port.PortName);
                return false;
            }
            if (!was_open)
            {
                // The reader of an earlier opening may still be in its last read; it ends on the
                // new generation before the new reader starts.
                int generation = ++reader_generation;
                reader_thread?.Join();
                reader_thread = new Thread(() => Reader(generation)) { IsBackground = true, Name = "ComPort reader " + Serial_port.PortName };
                reader_thread.Start();
            }
            return true;
        }

        public override bool Try_open()
        {
            try
            {
                return Open(1);
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex);
                return false;
            }
        }

        public override bool Close([CallerMemberName] string caller_name = null)
        {
            try
            {
                // The reader ends before the port closes: under Mono a read still in progress would
                // go on with the descriptor that the next opening is given.
                reader_generation++;
                if (reader_thread != Thread.CurrentThread)
                    reader_thread?.Join();
                if (Serial_port.IsOpen)
                    Serial_port.Close();
                return true;
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, caller_name);
                return false;
            }
        }

        public override bool Write(byte[] packet_to_send, int offset, int count)
        {
            try
            {
                Serial_port.Write(packet_to_send, offset, count);
                return true;
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex);
                return false;
            }
        }

        public override bool Connect(string port_name)
        {
            Update_port_name(port_name);
            return Open();
        }

        public override void Disconnect() { Close(); }
        public override byte[] Read_all() { var data = new byte[Serial_port.BytesToRead]; Serial_port.Read(data, 0, data.Length); return data; }
        public override byte Read_byte() { return (byte)Serial_port.ReadByte(); }
        public override void Discard_in_buffer() { if (Serial_port.IsOpen) Serial_port.DiscardInBuffer(); }
        public override int Bytes_to_read() { return Serial_port.BytesToRead; }
        public override bool Is_open() { return Serial_port.IsOpen; }
        public override string Get_port_name() { return Serial_port.PortName; }
        public override int Get_baudrate() { return Serial_port.BaudRate; }
        public override void Update_port_baudrate(int baudrate) { Serial_port.BaudRate = baudrate; }

        /// <summary>
        /// The port name can only change while the port is closed, so an open port is closed first.
        /// </summary>
        public override void Update_port_name(string port_name)
        {
            if (port_name == null || port_name == Serial_port.PortName) return;
            Close();
            Serial_port.PortName = port_name;
        }

        /// <summary>
        /// RK robots talk at 115200, the other robots and the programmers at 19200, the test rigs at
        /// 9600. Returns false for a device type that has no serial link (Gsm).
        /// </summary>
        public override bool Update_port_parameters(string port_name, DeviceType device_type, RobotType robot_type)
        {
            switch (device_type)
            {
                case DeviceType.Robot:
                    Update_port_baudrate(robot_type == RobotType.RK_robot ? RK_BAUDRATE : DEFAULT_BAUDRATE);
                    break;
                case DeviceType.Ate:
                case DeviceType.Docking_station:
                case DeviceType.Mulitimeter:
                    Update_port_baudrate(TEST_RIG_BAUDRATE);
                    break;
                default:
                    return false;
            }
            Update_port_name(port_name);
            return true;
        }
    }
}
