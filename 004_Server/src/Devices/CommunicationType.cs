using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// Base of the robot links (serial port, USB, BLE, HTTP). A link copies every received byte into
    /// the cyclic Incomming_buffer, moves Receive_buffer_cyclic_index and sets the wait handle of the
    /// current reader (the robot API, or the software programmer while programmer mode is on).
    /// </summary>
    public abstract class CommunicationType
    {
        public const int COM_INCOMING_BUFFER_BYTES_NUMBER_MAX = 1024;

        public List<string> Ports_name = new List<string>();
        public byte[] Incomming_buffer;
        public volatile int Receive_buffer_cyclic_index;
        public int Robot_get_configuration_wait_time;
        public AutoResetEvent Incoming_byte_auto_reset_event;
        public AutoResetEvent Incoming_byte_software_programmer_auto_reset_event = new AutoResetEvent(false);
        public bool Software_programmer_mode;
        public CommunicationType Communication_port;

        public abstract bool Connect(string port_name);
        public abstract void Disconnect();
        public abstract bool Write(byte[] packet_to_send, int offset, int count);
        public abstract List<string> Get_available_port_names(List<string> ports = null);
        public abstract bool Open(int max_connection_retry = 5, bool send_user_message = false);
        public abstract byte[] Read_all();
        public abstract byte Read_byte();
        public abstract void Discard_in_buffer();
        public abstract int Bytes_to_read();
        public abstract bool Is_open();
        public abstract bool Try_open();
        public abstract string Get_port_name();
        public abstract bool Close([CallerMemberName] string caller_name = null);
        public abstract void Update_port_baudrate(int baudrate);
        public abstract bool Update_port_parameters(string port_name, DeviceType device_type, RobotType robot_type);

        /// <summary>Remote access (HTTP) only: the robot, the station and the session to resume.</summary>
        public virtual bool Update_port_parameters(string robot_serial, string station_name, int session_id, bool resume_session) { return false; }
        public virtual void Update_port_name(string port_name) { }
        public virtual int Get_baudrate() { return 0; }
        public virtual void Add_new_locked_comport(string port_name) { }

        /// <summary>
        /// Puts a received byte into the cyclic buffer (overwriting the oldest when it wraps) and wakes
        /// the current reader.
        /// </summary>
        protected void Store_incoming_byte(byte incoming_byte)
        {
            Incomming_buffer[Receive_buffer_cyclic_index] = incoming_byte;
            Receive_buffer_cyclic_index = (Receive_buffer_cyclic_index + 1) % COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
            if (!Software_programmer_mode)
                Incoming_byte_auto_reset_event?.Set();
            else
                Incoming_byte_software_programmer_auto_reset_event.Set();
        }

        public List<string> Get_ports_name()
        {
            return Ports_name;
        }

        /// <summary>
        /// In programmer mode the received bytes wake the software programmer instead of the robot API.
        /// </summary>
        public void Set_programmer_mode(bool enable)
        {
            Software_programmer_mode = enable;
        }
    }

    /// <summary>The kind of USB device change the WMI watchers report.</summary>
    public enum EventType { Insertion, Removal }
}
