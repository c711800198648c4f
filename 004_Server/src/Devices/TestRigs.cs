using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// A production rig on a serial port that speaks the robot protocol and reports its parameters as
    /// the 16-bit words of its telemetry reply.
    /// </summary>
    public abstract class TestRigAPI : RobotAPI
    {
        protected TestRigAPI(ConnectionType connection_type, DeviceType device_type, System.Type api_message_id_enum, string com_port)
            : base(connection_type, device_type, RobotType.None, com_port)
        {
            Fill_response_info(api_message_id_enum);
        }

        private readonly AutoResetEvent telemetry_received = new AutoResetEvent(false);

        /// <summary>Requests the telemetry reply; its values land in Response_info[Telemetry].</summary>
        protected bool Get_parameters()
        {
            // Waits for the telemetry reply itself: an acknowledge still on its way must not end the wait.
            telemetry_received.Reset();
            Robot_get_telemetry();
            return telemetry_received.WaitOne(Manager.LONG_TIME_FOR_ROBOT_RESPONSE);
        }

        public override void Analyze_incoming_telemetry_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            Store_packet_words(incoming_packet, message_id);
            telemetry_received.Set();
        }
    }

    /// <summary>
    /// The automatic test equipment (ATE) of the production line. It lays out a test garden (wire loop), drives the robot's wheels, switches pistons,
    /// relays and LEDs.
    /// </summary>
    public class AteAPI : TestRigAPI
    {
        public enum ApiMessageId { Telemetry = 2, Acknowledge = 4, Robot_configuration = 15, Miscellaneous = 22, drive_motor = 24 }
        public enum MiscellaneousType { Ate_config_garden = 1, Switch_pneumatic_pistons, Set_configuration_port_input_output, Set_port_enable_disable, Switch_high_amper_relay, Switch_output_relay, Set_leds, Garden_direct }
        public enum GardenType { Single_loop, Double_loop }
        public enum GardenLength { Short, Medium, Long }
        public enum WireThickness { One_ohm, Two_ohm, Four_ohm }
        public enum MotorDirection { Forward, Backward }
        public enum PneumaticPistons { Front, Rear, Left, Right }
        public enum HighAmperRelays { Charge, Battery, Motors }
        public enum OutputRealys { Output_1, Output_2, Output_3, Output_4 }

        public AteAPI(ConnectionType connection_type, string com_port = null) : base(connection_type, DeviceType.Ate, typeof(ApiMessageId), com_port) { }

        bool Send(MiscellaneousType type, params byte[] parameters)
        {
            return Robot_send_miscellaneous((int)type, parameters.ToList(), true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
        }

        public bool Ate_config_garden(GardenType garden_type, GardenLength garden_length, WireThickness wire_thickness, bool open)
        {
            return Send(MiscellaneousType.Ate_config_garden, (byte)garden_type, (byte)garden_length, (byte)wire_thickness, Convert.ToByte(open));
        }

        public bool Switch_pneumatic_pistons(PneumaticPistons pneumatic_piston, bool open) { return Send(MiscellaneousType.Switch_pneumatic_pistons, (byte)pneumatic_piston, Convert.ToByte(open)); }
        public bool Switch_high_amper_relays(HighAmperRelays relay, bool open) { return Send(MiscellaneousType.Switch_high_amper_relay, (byte)relay, Convert.ToByte(open)); }
        public bool Switch_high_amper_relays(OutputRealys relay, bool open) { return Send(MiscellaneousType.Switch_output_relay, (byte)relay, Convert.ToByte(open)); }
        public bool capsize_garden(bool state) { return Send(MiscellaneousType.Garden_direct, Convert.ToByte(state)); }

        /// <summary>Bit i of bit_map selects LED i; the selected LEDs are all set to state.</summary>
        public bool Open_leds(int bit_map, bool state)
        {
            return Send(MiscellaneousType.Set_leds, (byte)bit_map, (byte)(bit_map >> 8), Convert.ToByte(state));
        }

        public override bool Drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm, bool stop_button_respond, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            var packet_payload = new List<byte> { left_direction, left_pwm, right_direction, right_pwm, Convert.ToByte(stop_button_respond) };
            Robot_packet_send(Robot_prepare_packet_to_send((int)ApiMessageId.drive_motor, 0, 0, packet_payload), 5);
            return !wait_for_ack || Wait_for_acknowledge(max_waiting_time);
        }

        public bool Get_ate_parameters() { return Get_parameters(); }
    }

    /// <summary>
    /// Docking station under test: it sends the perimeter wire signal chosen by Set_signal_type.
    /// </summary>
    public class DockingStationAPI : TestRigAPI
    {
        public enum ApiMessageId { Telemetry = 2, Acknowledge = 4, Robot_configuration = 15, Miscellaneous = 22 }
        public enum MiscellaneousType { Set_signal_type = 1 }
        public enum WireSignalType { Off, Main_zone, Zone_a, Zone_b }

        public DockingStationAPI(ConnectionType connection_type, string com_port = null) : base(connection_type, DeviceType.Docking_station, typeof(ApiMessageId), com_port) { }

        public bool Set_signal_type(WireSignalType wires_signal)
        {
            return Robot_send_miscellaneous((int)MiscellaneousType.Set_signal_type, new List<byte> { (byte)wires_signal }, true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
        }

        public bool Get_docking_station_parameters() { return Get_parameters(); }
    }

    /// <summary>
    /// Bench multimeter on a serial port, driven by SCPI text commands (one reply line per query).
    /// </summary>
    public class MultimeterAPI : DeviceTypeAPI
    {
        public enum ApiMessageId { Measurement_valid_ampere = 1 }

        // Readings at or above this are the meter's overload marker (SCPI 9.9E37).
        private const double OVERLOAD_READING = 9.9E37;

        public CommunicationType Communication_device;
        public double Ampere;
        private readonly AutoResetEvent incoming_auto_reset_event = new AutoResetEvent(false);

        public MultimeterAPI(ConnectionType connection_type, string com_port = null) : base(connection_type, DeviceType.Mulitimeter)
        {
            Communication_device = new ComPort(incoming_auto_reset_event);
            if (com_port != null)
            {
                Communication_device.Update_port_parameters(com_port, DeviceType.Mulitimeter, RobotType.None);
                Communication_device.Try_open();
            }
        }

        public override List<ApiMessageCommandType> Build_api_messages()
        {
            return Enum.GetValues(typeof(ApiMessageId)).Cast<ApiMessageId>().Select(m => new ApiMessageCommandType(m.ToString(), (int)m, null, null)).ToList();
        }

        /// <summary>Sends a command line and returns the reply line, or null after max_waiting_time ms.</summary>
        public string Query(string command, int max_waiting_time = 1000)
        {
            int read_index = Communication_device.Receive_buffer_cyclic_index;
            byte[] packet = Encoding.ASCII.GetBytes(command + "\n");
            if (!Communication_device.Is_open() || !Communication_device.Write(packet, 0, packet.Length))
                return null;
            var reply = new StringBuilder();
            DateTime end_time = DateTime.Now.AddMilliseconds(max_waiting_time);
            while (DateTime.Now < end_time)
            {
                incoming_auto_reset_event.WaitOne(50);
                for (; read_index != Communication_device.Receive_buffer_cyclic_index; read_index = (read_index + 1) % CommunicationType.COM_INCOMING_BUFFER_BYTES_NUMBER_MAX)
                {
                    char c = (char)Communication_device.Incomming_buffer[read_index];
                    if (c == '\n') return reply.ToString().Trim();
                    reply.Append(c);
                }
            }
            return null;
        }

        /// <summary>The meter answers the identification query.</summary>
        public bool Check_Connection(int max_waiting_time)
        {
            return !string.IsNullOrEmpty(Query("*IDN?", max_waiting_time));
        }

        /// <summary>Measures the DC current into Ampere; true when the meter returned a valid reading.</summary>
        public bool Measurement_valid_ampere()
        {
            string reply = Query("MEAS:CURR:DC?");
            return double.TryParse(reply, NumberStyles.Float, CultureInfo.InvariantCulture, out Ampere) && Math.Abs(Ampere) < OVERLOAD_READING;
        }
    }
}
