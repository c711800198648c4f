/*
 * Declares the four older robot APIs, which number their messages identically. RsAPI and RcAPI are
 * partial classes whose constructors hand their robot type to a base constructor; RtAPI inherits
 * RxAPI, which inherits RobotAPI. Each constructor registers its ApiMessageId enum through
 * Fill_response_info after the base constructor has run. Each class passes incoming telemetry to
 * Store_telemetry with only the packet and its message id. RxAPI, and so RtAPI, also passes the
 * base EEPROM string parser's result through Keep_robot_strings.
 */
using static Server.GlobalVariables;

namespace Server
{
    // The older robot types (RS, RC, RX, RT). All robots number their API messages alike (RobotAPI
    // relies on Bit = 3, Robot_configuration = 15, Miscellaneous = 22). Manager finds the enums by
    // the name "<api class>+<enum>", so each class declares its own copies.

    public partial class RsAPI
    {
        /// <summary>
        /// Only A2d has an explicit value, and each later member is one more than the one before.
        /// So Acknowledge is 4, drive_motor is 24 (the values AteAPI writes out explicitly) and
        /// rom_memory_test is 34. Inserting or reordering a member shifts every value after it.
        /// </summary>
        public enum ApiMessageId { A2d = 1, Telemetry, Bit, Acknowledge, Dummy, Eeprom_param_get, Eeprom_param_set, Factory_default, Eeprom_string_get, Menu_place_set, Fake_button_press, Eeprom_param_get_default, Final_test_enable, Reset, Robot_configuration, Sleep, Charge_prepare, Charge_exit, Mow_motor, Drive_navigation, Automatic_operation, Miscellaneous, eeprom_string_set, drive_motor, eeprom_params_get, remote_control, user_message, special_information, external_data, eeprom_default_params_get, eeprom_params_set, eeprom_params_get_1, robot_operation_information_get, rom_memory_test }
        /// <summary>
        /// none = 0 is the enum's default value, so an unassigned BitNormalType field reads as
        /// none.
        /// </summary>
        public enum BitNormalType { none = 0, test_drive = 1, test_mow = 2, test_wire = 3, test_bumper = 4, test_tilt = 5, test_charge = 6, test_ui = 7, test_gsm = 8 }
        /// <summary>
        /// No explicit values, so the members count from zero: battery_voltage is 0 and
        /// software_version_test_id is 3. The message ids, by contrast, start at 1.
        /// </summary>
        public enum TelemetryIndex { battery_voltage, battery_state, mainboard_temperature, software_version_test_id }
        public enum FakeButtonPressType { button_ok = 1, button_stop = 2, button_stop_cancel = 3 }
        /// <summary>
        /// Of the four robot classes, only RsAPI declares MenuButtonsIndex. Its button_ok = 1
        /// shares a number with FakeButtonPressType.button_ok, but the two are separate types.
        /// </summary>
        public enum MenuButtonsIndex { button_ok = 1, button_cancel = 2 }
        public enum EepromParameterId { API_EEPROM_PARAM_ID_SOFTWARE_VERSION = 0, API_EEPROM_PARAM_ID_ROBOT_MODEL_ID = 1, API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP = 2, API_EEPROM_PARAM_ID_ENABLE_GSM = 3 }
        public enum EepromStringId { API_EEPROM_STRING_ID_BOARD_VERSION = 0, API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER = 1, API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER = 2 }
        /// <summary>
        /// No member has the value 8: bluetooth_mainboard_serial_number is 7 and
        /// coprocessor_set_wire_signal_type is 9. A cast from 8 therefore yields an unnamed value.
        /// </summary>
        public enum MiscellaneousType { eeprom_param_id_number = 1, connector_communication_keep_alive = 2, reset_sleep_counter = 3, final_test_beep = 4, audio_test = 5, bluetooth_device_name = 6, bluetooth_mainboard_serial_number = 7, coprocessor_set_wire_signal_type = 9 }
        public enum MiscellaneousEepromParameterType { eeprom_param_number = 0 }
        public enum ExternalDataType { current_date_and_time = 1 }

        /// <summary>
        /// com_port defaults to null. The base constructor receives DeviceType.Robot and
        /// RobotType.RS_robot and runs before this body.
        /// </summary>
        public RsAPI(ConnectionType connection_type, string com_port = null) : base(connection_type, DeviceType.Robot, RobotType.RS_robot, com_port)
        {
            // Inside RsAPI, typeof(ApiMessageId) resolves to RsAPI's own nested enum.
            Fill_response_info(typeof(ApiMessageId));
        }

        /// <summary>
        /// The size, packet type and both indication bytes are ignored; only the packet and its
        /// message id reach Store_telemetry.
        /// </summary>
        public override void Analyze_incoming_telemetry_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            Store_telemetry(incoming_packet, message_id);
        }
    }

    public partial class RcAPI
    {
        /// <summary>
        /// Same numbering as RsAPI.ApiMessageId, declared again so that RcAPI has its own nested
        /// type under its own name.
        /// </summary>
        public enum ApiMessageId { A2d = 1, Telemetry, Bit, Acknowledge, Dummy, Eeprom_param_get, Eeprom_param_set, Factory_default, Eeprom_string_get, Menu_place_set, Fake_button_press, Eeprom_param_get_default, Final_test_enable, Reset, Robot_configuration, Sleep, Charge_prepare, Charge_exit, Mow_motor, Drive_navigation, Automatic_operation, Miscellaneous, eeprom_string_set, drive_motor, eeprom_params_get, remote_control, user_message, special_information, external_data, eeprom_default_params_get, eeprom_params_set, eeprom_params_get_1, robot_operation_information_get, rom_memory_test }
        public enum BitNormalType { none = 0, test_drive = 1, test_mow = 2, test_wire = 3, test_bumper = 4, test_tilt = 5, test_charge = 6, test_ui = 7, test_gsm = 8 }
        public enum TelemetryIndex { battery_voltage, battery_state, mainboard_temperature, software_version_test_id }
        public enum FakeButtonPressType { button_ok = 1, button_stop = 2, button_stop_cancel = 3 }
        public enum EepromParameterId { API_EEPROM_PARAM_ID_SOFTWARE_VERSION = 0, API_EEPROM_PARAM_ID_ROBOT_MODEL_ID = 1, API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP = 2, API_EEPROM_PARAM_ID_ENABLE_GSM = 3 }
        public enum EepromStringId { API_EEPROM_STRING_ID_BOARD_VERSION = 0, API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER = 1, API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER = 2 }
        public enum MiscellaneousType { eeprom_param_id_number = 1, connector_communication_keep_alive = 2, reset_sleep_counter = 3, final_test_beep = 4, audio_test = 5, bluetooth_device_name = 6, bluetooth_mainboard_serial_number = 7, coprocessor_set_wire_signal_type = 9 }
        public enum MiscellaneousEepromParameterType { eeprom_param_number = 0 }
        public enum ExternalDataType { current_date_and_time = 1 }

        /// <summary>
        /// Like the RsAPI constructor, but tags the connection as RobotType.RC_robot.
        /// </summary>
        public RcAPI(ConnectionType connection_type, string com_port = null) : base(connection_type, DeviceType.Robot, RobotType.RC_robot, com_port)
        {
            Fill_response_info(typeof(ApiMessageId));
        }

        public override void Analyze_incoming_telemetry_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            Store_telemetry(incoming_packet, message_id);
        }
    }

    /// <summary>
    /// RxAPI inherits RobotAPI directly and is itself the base of RtAPI.
    /// </summary>
    public class RxAPI : RobotAPI
    {
        public enum ApiMessageId { A2d = 1, Telemetry, Bit, Acknowledge, Dummy, Eeprom_param_get, Eeprom_param_set, Factory_default, Eeprom_string_get, Menu_place_set, Fake_button_press, Eeprom_param_get_default, Final_test_enable, Reset, Robot_configuration, Sleep, Charge_prepare, Charge_exit, Mow_motor, Drive_navigation, Automatic_operation, Miscellaneous, eeprom_string_set, drive_motor, eeprom_params_get, remote_control, user_message, special_information, external_data, eeprom_default_params_get, eeprom_params_set, eeprom_params_get_1, robot_operation_information_get, rom_memory_test }
        public enum BitNormalType { none = 0, test_drive = 1, test_mow = 2, test_wire = 3, test_bumper = 4, test_tilt = 5, test_charge = 6, test_ui = 7, test_gsm = 8 }
        public enum TelemetryIndex { battery_voltage, battery_state, mainboard_temperature, software_version_test_id }
        public enum FakeButtonPressType { button_ok = 1, button_stop = 2, button_stop_cancel = 3 }
        public enum EepromParameterId { API_EEPROM_PARAM_ID_SOFTWARE_VERSION = 0, API_EEPROM_PARAM_ID_ROBOT_MODEL_ID = 1, API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP = 2, API_EEPROM_PARAM_ID_ENABLE_GSM = 3 }
        public enum EepromStringId { API_EEPROM_STRING_ID_BOARD_VERSION = 0, API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER = 1, API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER = 2 }
        public enum MiscellaneousType { eeprom_param_id_number = 1, connector_communication_keep_alive = 2, reset_sleep_counter = 3, final_test_beep = 4, audio_test = 5, bluetooth_device_name = 6, bluetooth_mainboard_serial_number = 7, coprocessor_set_wire_signal_type = 9 }
        public enum MiscellaneousEepromParameterType { eeprom_param_number = 0 }
        public enum ExternalDataType { current_date_and_time = 1 }

        /// <summary>
        /// The public constructor fixes the robot type to RX_robot by chaining to the protected
        /// one.
        /// </summary>
        public RxAPI(ConnectionType connection_type, string com_port = null) : this(connection_type, RobotType.RX_robot, com_port) { }

        /// <summary>
        /// Lets a subclass choose its robot type; RtAPI passes RT_robot. com_port has no default
        /// here, so subclasses must pass it.
        /// </summary>
        protected RxAPI(ConnectionType connection_type, RobotType robot_type, string com_port) : base(connection_type, DeviceType.Robot, robot_type, com_port)
        {
            // This typeof is resolved inside RxAPI, so an RtAPI instance also registers
            // RxAPI.ApiMessageId, not RtAPI's hiding copy.
            Fill_response_info(typeof(ApiMessageId));
        }

        public override void Analyze_incoming_telemetry_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            Store_telemetry(incoming_packet, message_id);
        }

        public override bool Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            // The base parser runs first on the whole packet. Its bool result is then handed to
            // Keep_robot_strings, whose return value becomes this method's result.
            return Keep_robot_strings(base.Analyze_incoming_eeprom_string_get_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2));
        }
    }

    /// <summary>RT robots speak the RX protocol (Manager maps RT to the RxAPI enums).</summary>
    public class RtAPI : RxAPI
    {
        /// <summary>
        /// new hides the enum inherited from RxAPI, so RtAPI.ApiMessageId is a separate type with
        /// the same members and values. The type name RtAPI+ApiMessageId refers to this copy.
        /// </summary>
        public new enum ApiMessageId { A2d = 1, Telemetry, Bit, Acknowledge, Dummy, Eeprom_param_get, Eeprom_param_set, Factory_default, Eeprom_string_get, Menu_place_set, Fake_button_press, Eeprom_param_get_default, Final_test_enable, Reset, Robot_configuration, Sleep, Charge_prepare, Charge_exit, Mow_motor, Drive_navigation, Automatic_operation, Miscellaneous, eeprom_string_set, drive_motor, eeprom_params_get, remote_control, user_message, special_information, external_data, eeprom_default_params_get, eeprom_params_set, eeprom_params_get_1, robot_operation_information_get, rom_memory_test }
        public new enum TelemetryIndex { battery_voltage, battery_state, mainboard_temperature, software_version_test_id }
        public new enum FakeButtonPressType { button_ok = 1, button_stop = 2, button_stop_cancel = 3 }
        public new enum EepromParameterId { API_EEPROM_PARAM_ID_SOFTWARE_VERSION = 0, API_EEPROM_PARAM_ID_ROBOT_MODEL_ID = 1, API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP = 2, API_EEPROM_PARAM_ID_ENABLE_GSM = 3 }
        public new enum EepromStringId { API_EEPROM_STRING_ID_BOARD_VERSION = 0, API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER = 1, API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER = 2 }
        public new enum MiscellaneousType { eeprom_param_id_number = 1, connector_communication_keep_alive = 2, reset_sleep_counter = 3, final_test_beep = 4, audio_test = 5, bluetooth_device_name = 6, bluetooth_mainboard_serial_number = 7, coprocessor_set_wire_signal_type = 9 }
        public new enum MiscellaneousEepromParameterType { eeprom_param_number = 0 }
        public new enum ExternalDataType { current_date_and_time = 1 }
        /// <summary>
        /// BitNormalType comes last here, unlike in the other classes; member order inside a class
        /// changes no value.
        /// </summary>
        public new enum BitNormalType { none = 0, test_drive = 1, test_mow = 2, test_wire = 3, test_bumper = 4, test_tilt = 5, test_charge = 6, test_ui = 7, test_gsm = 8 }

        /// <summary>
        /// Chains to RxAPI's protected constructor. RtAPI thereby inherits the telemetry and EEPROM
        /// string handling and the RxAPI.ApiMessageId registration.
        /// </summary>
        public RtAPI(ConnectionType connection_type, string com_port = null) : base(connection_type, RobotType.RT_robot, com_port) { }
    }
}
