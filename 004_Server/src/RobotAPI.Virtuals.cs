using System.Collections.Generic;
using System.Linq;

namespace Server
{
    /// <summary>
    /// Features only some robot types have (RK: built-in tests, calibrations, SD card, debug stream).
    /// The defaults here are for robots that lack them: nothing is sent and nothing is reported.
    /// </summary>
    public abstract partial class RobotAPI
    {
        public virtual Dictionary<int, bool> Get_calibrations_state()
        {
            return new Dictionary<int, bool>();
        }

        /// <summary>The packet ids of a BIT start; the robot echoes them in its ack (80, 80).</summary>
        public const byte BIT_PACKET_ID = 80;

        public virtual bool Robot_start_bit(byte bit_type, string bit_name, Dictionary<int, string> params_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 3)
        {
            return Robot_start_bit(bit_type, Enum_dictionary("BitNormalType")[bit_name], params_to_change, wait_for_ack, max_waiting_time, max_retry);
        }

        /// <summary>
        /// Starts a BIT: payload start (0), test type, test id; the reply (Bit) is the result, read by
        /// the robot class into Current_bit.
        /// </summary>
        public virtual bool Robot_start_bit(byte bit_type, int bit_id, Dictionary<int, string> params_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 10)
        {
            Current_bit = GlobalVariables.BIT_table?.Find(bit => bit.Robot_type == Robot_type && bit.Bit_number == bit_id && (int)bit.Bit_type == bit_type) ?? new GlobalVariables.BIT() { Robot_type = Robot_type, Bit_number = bit_id };
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Bit", Device_type), BIT_PACKET_ID, BIT_PACKET_ID, new List<byte> { 0, bit_type, (byte)bit_id }), 5);
            return !wait_for_ack || Wait_for_bit_acknowledge(max_waiting_time);
        }

        public virtual void Get_sd_card_files_name() { }

        public virtual void Get_sd_card_files_content(List<string> files_name) { }

        public virtual void Delete_sd_card_file(List<string> files_name) { }

        public virtual void debug_enable_disable(bool enable) { }

        /// <summary>
        /// Asks the robot for its ROM CRC; the reply lands in Response_info[rom_memory_test].
        /// </summary>
        public virtual bool Robot_get_rom_crc(bool wait_for_response = false, int max_waiting_time = 500)
        {
            Get_rom_crc_reset_event.Reset();
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("rom_memory_test", GlobalVariables.DeviceType.Robot)), 5);
            return !wait_for_response || Get_rom_crc_reset_event.WaitOne(max_waiting_time);
        }

        /// <summary>
        /// One command per member of the robot type's nested ApiMessageId enum, without parameters.
        /// </summary>
        public override List<GlobalVariables.ApiMessageCommandType> Build_api_messages()
        {
            return System.Enum.GetValues(System.Type.GetType(GetType().FullName + "+ApiMessageId")).Cast<object>()
                .Select(message => new GlobalVariables.ApiMessageCommandType(message.ToString(), (int)message, null, null)).ToList();
        }

        /// <summary>
        /// Stores the 16-bit data words of a reply (after the packet ids, up to the checksum; short or
        /// long form) as the parameters of Response_info[message_id], for devices whose replies are
        /// plain lists of values.
        /// </summary>
        protected void Store_packet_words(byte[] incoming_packet, int message_id)
        {
            int data = Data_index(incoming_packet), end = (data == 6 ? incoming_packet[1] : GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 2)) - 1;
            for (int i = 0; data + i * 2 + 1 < end; i++)
                Response_info[message_id].api_parameters[i].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, data + i * 2);
        }

        /// <summary>
        /// Telemetry replies of the robots: one 16-bit word per member of the robot type's nested
        /// TelemetryIndex enum, whose names and indexes Telemetry_data_dictionary then holds.
        /// </summary>
        protected void Store_telemetry(byte[] incoming_packet, int message_id)
        {
            Store_packet_words(incoming_packet, message_id);
            GlobalVariables.Telemetry_data_dictionary = System.Enum.GetValues(System.Type.GetType(GetType().FullName + "+TelemetryIndex"))
                .Cast<object>().ToDictionary(index => index.ToString(), index => (int)index);
        }

        /// <summary>
        /// Keeps the EEPROM strings of Response_info[Eeprom_string_get] in Manager.Robot_info, as RsAPI
        /// and RcAPI do: 0 the board version, 1 the robot and 2 the mainboard serial number. Gives stored back.
        /// </summary>
        protected bool Keep_robot_strings(bool stored)
        {
            GlobalVariables.APIParametersType[] strings = Response_info[Enum_dictionary("ApiMessageId")["Eeprom_string_get"]].api_parameters;
            Manager.Robot_info.Robot_serial_number = strings[1].parameter_string;
            Manager.Robot_info.Mainboard_serial_number = strings[2].parameter_string;
            Manager.Robot_info.Mainboard_version_name = strings[0].parameter_string;
            return stored;
        }

        /// <summary>
        /// One response slot per API message id of the robot type (replies are stored at Response_info[id]).
        /// </summary>
        protected void Fill_response_info(System.Type api_message_id_enum)
        {
            for (int i = 0; i <= System.Enum.GetValues(api_message_id_enum).Cast<int>().Max(); i++)
                Response_info.Add(new GlobalVariables.ResponseInfoType() { api_message_id = i });
            if (Device_type != GlobalVariables.DeviceType.Robot)
                return;
            GlobalVariables.Eeprom_string_dictionary = Enum_dictionary("EepromStringId");
            GlobalVariables.Analog_data_dictionary = Enum_dictionary("A2dIndex");
            Init_eeprom_param_values(Enum_dictionary("EepromParameterId").Values.Max());
        }

        /// <summary>Names and values of the robot type's nested enum (empty when it has none).</summary>
        public Dictionary<string, int> Enum_dictionary(string enum_name)
        {
            System.Type type = System.Type.GetType(GetType().FullName + "+" + enum_name);
            return type == null ? new Dictionary<string, int>() : System.Enum.GetValues(type).Cast<object>().ToDictionary(value => value.ToString(), value => (int)value);
        }

        /// <summary>
        /// One EEPROM parameter (and one user setting) per id 0..last_id, named by the robot type's
        /// EepromParameterId where it names the id, else by the id.
        /// </summary>
        public void Init_eeprom_param_values(int last_id)
        {
            Dictionary<int, string> names = Enum_dictionary("EepromParameterId").ToDictionary(name => name.Value, name => name.Key);
            GlobalVariables.Eeprom_param_values = Enumerable.Range(0, last_id + 1).Select(id => new GlobalVariables.APIEepromParameterType(names.ContainsKey(id) ? names[id] : id.ToString(), id)).ToList();
            GlobalVariables.User_settings_dictionary = GlobalVariables.Eeprom_param_values.Select(param => new GlobalVariables.UserSettingType(param.Parameter_id, param.Parameter_name, 0)).ToList();
        }
    }
}
