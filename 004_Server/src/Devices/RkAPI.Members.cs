/*
 * Handles the RK robot's replies. The BIT handler stores the packet words, reads the state and
 * message words and reports the result through Manager when a BIT table exists. The miscellaneous
 * handler parses SD card replies into GlobalVariables.Sd_files, sets Sd_card_proccess_end when a
 * transfer finishes, and sets Sd_card_auto_reset_event to wake the waiting thread.
 * Selected_file_name must be set before a content or delete request, since those replies are
 * matched to it. Telemetry only goes to Store_telemetry.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Server
{
    /// <summary>
    /// RK robot: constructor, the nested enums Manager looks up by name, and the state of the BIT,
    /// SD card and remote control commands.
    /// </summary>
    public partial class RkAPI
    {
        public enum BitType { Normal = 1, Failure = 2, Final_test = 3 }
        public enum RobotCalibration { calibrate_wire = 1, calibrate_bumper = 2, calibrate_tilt = 3 }
        public enum TelemetryIndex { battery_voltage, battery_state, mainboard_temperature, software_version_test_id }
        public enum FakeButtonPressType { button_ok = 1, button_stop = 2, button_stop_cancel = 3 }
        public enum ExternalDataType { current_date_and_time = 1 }
        public enum MiscellaneousEepromParameterType { eeprom_param_number = 0 }
        public enum MiscellaneousType
        {
            eeprom_param_id_number = 1, connector_communication_keep_alive = 2, reset_sleep_counter = 3, final_test_beep = 4, audio_test = 5,
            bluetooth_device_name = 6, bluetooth_mainboard_serial_number = 7, sd_card_manage = 8, coprocessor_set_wire_signal_type = 9,
        }
        public enum EepromStringId { API_EEPROM_STRING_ID_BOARD_VERSION = 0, API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER = 1, API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER = 2 }
        /// <summary>The logs are ten consecutive ids from each *_LOG_* base (twenty for RUN_TIME_LOG_DAYS_COUNTER).</summary>
        public enum EepromParameterId
        {
            API_EEPROM_PARAM_ID_SOFTWARE_VERSION = 0,
            API_EEPROM_PARAM_ID_ROBOT_MODEL_ID = 1,
            API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP = 2,
            API_EEPROM_PARAM_ID_ENABLE_GSM = 3,
            /// <summary>
            /// Example: the fifth operation-time entry is 40 + 4 = 44.
            /// </summary>
            ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_DAYS_COUNTER = 10,
            ROBOT_RK_EEPROM_PARAMETER_ID_DAYS_COUNTER = 20,
            ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_MOWING_DECK_LEVEL = 30,
            ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_OPERATION_TIME = 40,
            ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_BATTERY_BASE_VOLTAGE = 50,
            ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_OPERATION_STOP_REASON = 60,
            ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_ZONES_LIST = 70,
            /// <summary>
            /// This log spans twenty ids, 80 to 99, which is why the next base is 100 and not 90.
            /// </summary>
            ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_DAYS_COUNTER = 80,
            ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_TIME = 100,
            ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_BATTERY_VOLTAGE = 110,
            ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_OPERATION_TIME = 120,
        }

        public int Last_bit_user_message;
        public int Last_bit_state;
        /// <summary>
        /// Decreased by one for each BIT result received.
        /// </summary>
        public int Bit_result_recive_counter;
        public Stopwatch Bit_result_recived_timer = new Stopwatch();
        public GlobalVariables.SdCardCommand Sd_card_command;
        public string Selected_file_name;
        /// <summary>
        /// Set when a list ends, when the last content chunk arrives or when a delete reply comes;
        /// it is never cleared here.
        /// </summary>
        public bool Sd_card_proccess_end;
        private readonly Stopwatch stop_watch = new Stopwatch();
        private int remote_control_interval;

        public RkAPI(GlobalVariables.ConnectionType connection_type, string com_port = null)
            : base(connection_type, GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RK_robot, com_port)
        {
            Fill_response_info(typeof(ApiMessageId));
        }

        /// <summary>
        /// A BIT result: state word (0 passed), user message word; kept in Response_info[Bit] and
        /// handed to Manager.Test_result_handler as the current BIT.
        /// </summary>
        public override void Analyze_incoming_bit_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            Store_packet_words(incoming_packet, message_id);
            // Word 0 is the state (0 means passed) and word 1 is the user message, both stored by
            // Store_packet_words just before.
            Last_bit_state = (int)Response_info[message_id].api_parameters[0].parameter;
            Last_bit_user_message = (int)Response_info[message_id].api_parameters[1].parameter;
            Bit_result_recive_counter--;
            Current_bit.Test_pass = Last_bit_state == 0;
            // Without a BIT table, only the fields and Current_bit change.
            if (GlobalVariables.BIT_table != null)
                Manager.Test_result_handler(Current_bit);
        }

        /// <summary>Columns of the tables Get_operation_events_log_table fills (index, then one per log field).</summary>
        public override string[] Operation_events_log_table_columns
        {
            // Eight columns: the row index, then the seven log fields.
            get { return new[] { "index", "date", "days_counter", "mowing_deck_level", "operation_time", "battery_base_voltage", "stop_reason", "zone" }; }
        }

        public override string[] Battery_run_time_log_table_columns
        {
            // The column names follow the declaration order of BatteryRunTimeLogColumns.
            get { return System.Enum.GetNames(typeof(BatteryRunTimeLogColumns)); }
        }

        /// <summary>
        /// Miscellaneous replies; those of the SD card (sd_card_manage) carry, after the misc id,
        /// the command and: for Get_files_name one file each (size long, name), then the command
        /// alone at the end of the list; for Get_file_content a flag (1 more follows, 0 last) and
        /// up to 400 bytes of the file (long form); for Delete_file / Delete_all_files 1 when done.
        /// </summary>
        public override void Analyze_incoming_miscellaneous_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            base.Analyze_incoming_miscellaneous_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
            // data points past the two-byte misc id, to the command byte, and end leaves out the
            // message's last byte. Example: Data_index 5 and message_size 20 give the id at 5–6,
            // the command at 7, and end = 19.
            int data = Data_index(incoming_packet) + 2, end = message_size - 1;
            // Other misc ids, or a reply with no command byte, return before the SD wait handle is
            // set.
            if (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, data - 2) != (int)MiscellaneousType.sd_card_manage || data >= end)
                return;
            switch ((GlobalVariables.SdCardCommand)incoming_packet[data])
            {
                case GlobalVariables.SdCardCommand.Get_files_name:
                    // An entry needs name bytes after the four size bytes. With data 7 and end 19,
                    // the size is bytes 8–11 and the name is bytes 12–18 (19 − 7 − 5 = 7 bytes). A
                    // reply holding only the command marks the end of the list.
                    if (data + 5 < end)
                        GlobalVariables.Sd_files.Add(new GlobalVariables.SdFileType() { Id = GlobalVariables.Sd_files.Count, Size = GlobalFunctions.Convert_byte_array_to_ulong_value(incoming_packet, data + 1), Name = Encoding.UTF8.GetString(incoming_packet, data + 5, end - data - 5) });
                    else
                        Sd_card_proccess_end = true;
                    break;
                case GlobalVariables.SdCardCommand.Get_file_content:
                    // An unknown name is added with the next Id, so the chunk always has a file to
                    // append to.
                    GlobalVariables.SdFileType file = GlobalVariables.Sd_files.Find(f => f.Name == Selected_file_name);
                    if (file == null)
                        GlobalVariables.Sd_files.Add(file = new GlobalVariables.SdFileType() { Id = GlobalVariables.Sd_files.Count, Name = Selected_file_name, Content = "" });
                    // A file already fully read starts over, so reading it again replaces its
                    // content instead of appending to it.
                    if (file.Is_read || file.Content == null)
                        file.Content = "";
                    file.Content += Encoding.UTF8.GetString(incoming_packet, data + 2, end - data - 2);
                    // Flag 0 means this is the last chunk: the file is marked read and the
                    // transfer ends together.
                    file.Is_read = Sd_card_proccess_end = incoming_packet[data + 1] == 0;
                    break;
                case GlobalVariables.SdCardCommand.Delete_file:
                case GlobalVariables.SdCardCommand.Delete_all_files:
                    if (incoming_packet[data + 1] == 1)
                        GlobalVariables.Sd_files.RemoveAll(f => f.Name == Selected_file_name || incoming_packet[data] == (byte)GlobalVariables.SdCardCommand.Delete_all_files);
                    // The transfer ends even when the device did not confirm the delete.
                    Sd_card_proccess_end = true;
                    break;
            }
            // Reached for every SD reply, including command values the switch does not handle, so
            // a waiting thread never stays blocked on them.
            Sd_card_auto_reset_event.Set();
        }

        public override bool Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            return Keep_robot_strings(base.Analyze_incoming_eeprom_string_get_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2));
        }

        public override void Analyze_incoming_telemetry_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            // The base handler is not called; only Store_telemetry handles these packets.
            Store_telemetry(incoming_packet, message_id);
        }
    }
}
