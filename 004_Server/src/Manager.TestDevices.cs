/*
 * Gives the rest of the server static entry points for driving a test device and for handling the
 * application's user settings. Most device calls look up the device's RobotAPI in Devices by its
 * Device_type and forward the request. They then either return that call's own result or wait on
 * an event such as Api_params_returned, which these methods reset before sending so an earlier
 * reply is not counted. Results are read back later from the device's Response_info table, indexed
 * by a message name's position in an enum, so a Get_*_result call only sees data once the matching
 * request has been answered. BIT and production-procedure callbacks are handed on to Testing.
 * Check_for_user_setting_exist fills in missing settings, loads them into static fields and logs
 * them, falling back to delete_user_config when they cannot be read.
 */
using Server.API;
using Server.Events;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Server
{
	public static partial class Manager
    {
        /// <summary>
        /// Sends a miscellaneous command to the device's RobotAPI. The ack result is only reported
        /// when wait_for_ack is set; without it the method returns true whatever the send returned.
        /// </summary>
        public static bool Miscellaneous_send(GlobalVariables.TestDeviceType device, int miscellaneous_type, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            bool result = ((RobotAPI)Devices[(int)device.Device_type]).Robot_send_miscellaneous(miscellaneous_type, parameters, wait_for_ack, max_waiting_time);
            // Without an ack there is nothing to check, so a fire-and-forget send always counts as
            // success.
            if (wait_for_ack)
                return result;
            return true;
        }

        /// <summary>
        /// Requests one EEPROM parameter and blocks on the device's Eeprom_params_received event
        /// for up to max_waiting_time. It returns whether that event was signalled; wait_for_ack is
        /// not read. The value itself is read afterwards through Get_eeprom_param_result.
        /// </summary>
        public static bool Eeprom_param_get(GlobalVariables.TestDeviceType device, int param_index, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            ((RobotAPI)Devices[(int)device.Device_type]).Robot_get_eeprom_param(param_index);
            // The requested index is kept in a static field shared by every RobotAPI instance, so
            // only one EEPROM read should be in flight at a time.
            RobotAPI.Requested_eeprom_param_index = param_index;
            return ((RobotAPI)Devices[(int)device.Device_type]).Eeprom_params_received.WaitOne(max_waiting_time);
        }

        /// <summary>
        /// Tries to open the communication port of each listed device whose entry in Devices is a
        /// RobotAPI; other device kinds are passed over. An empty list returns true.
        /// </summary>
        public static bool Device_open_port(List<GlobalVariables.TestDeviceType> devices)
        {
            bool port_status = true;
            foreach (var device in devices)
            {

                // An exception from one device is swallowed and does not clear port_status, so the
                // loop still moves on to the remaining devices.
                try
                {

                    // Try_open returning false is the only case that marks the overall result as
                    // failed.
                    if (Devices[(int)device.Device_type] is RobotAPI && !((RobotAPI)Devices[(int)device.Device_type]).Communication_device.Try_open())
                        port_status = false;
                }
                catch (System.Exception)
                {
                }
            }

            return port_status;
        }

        public static bool Automatic_operation_start(GlobalVariables.TestDeviceType device, List<byte> parameters, bool wait_for_ack = true, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Robot_automatic_operation(parameters, wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// Unpacks a byte list of at least five entries into the drive-motor call; a shorter list
        /// throws ArgumentOutOfRangeException. Bytes are passed in the order 0, 2, 1, 3, and byte 4
        /// becomes a bool that is true for any non-zero value.
        /// </summary>
        public static bool Drive_motors_enable(GlobalVariables.TestDeviceType device, List<byte> parameters, bool wait_for_ack = true, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Drive_motors_enable(parameters[0], parameters[2], parameters[1], parameters[3],
                (parameters[4] != 0 ? true : false), wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// Expects at least seven bytes. Bytes 0-1 form the rpm as one ushort, bytes 2-5 are passed
        /// through as single flags or values, and byte 6 non-zero asks for a mow-motors reply.
        /// </summary>
        public static bool Mow_motors_enable(GlobalVariables.TestDeviceType device, List<byte> parameters, bool wait_for_ack = true, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            // The ushort is built from the first two bytes by GlobalFunctions, so its byte order
            // is whatever that helper uses.
            ushort rpm = GlobalFunctions.Convert_byte_array_to_ushort_value(parameters.ToArray(), 0);
            byte direction_clock_wise = parameters[2];
            byte enable_auto_speed_adjustment = parameters[3];
            byte enable_ai_control_info = parameters[4];
            byte ai_speed_estimation = parameters[5];
            bool enable_mow_motors_reply = (parameters[6] != 0 ? true : false);

            return ((RobotAPI)Devices[(int)device.Device_type]).Mow_motors_enable(rpm, direction_clock_wise, enable_auto_speed_adjustment, enable_ai_control_info, ai_speed_estimation,
                                                                                  enable_mow_motors_reply, wait_for_ack, max_waiting_time);
        }

        public static bool Enter_sleep_mode(GlobalVariables.TestDeviceType device, int param_value, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Robot_enter_sleep_mode(param_value, wait_for_ack, max_waiting_time);
        }

        public static bool Eeprom_param_set(GlobalVariables.TestDeviceType device, int param_id, uint param_value, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Robot_set_eeprom_param(param_id, param_value, wait_for_ack, max_waiting_time);
        }

        public static bool Eeprom_string_set(GlobalVariables.TestDeviceType device, int param_id, string param_value)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Robot_set_eeprom_string(param_id, param_value);
        }

        /// <summary>
        /// Sends the string request without waiting, then returns whatever string is stored in the
        /// response slot for that parameter at the moment of reading.
        /// </summary>
        public static string Eeprom_string_get(GlobalVariables.TestDeviceType device, int param_id)
        {
            ((RobotAPI)Devices[(int)device.Device_type]).Robot_get_eeprom_string(param_id, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
            // The slot is found by Get_api_message_id for the Eeprom_string_get message, and
            // param_id then indexes that message's parameter list.
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_api_message_id("Eeprom_string_get", GlobalVariables.DeviceType.Robot)].api_parameters[param_id].parameter_string;
        }

        /// <summary>
        /// Casts the integer to RobotAPI.FactoryDefaultType and sends it through Robot_api rather
        /// than through the Devices entry for device.
        /// </summary>
        public static bool Factory_defualt(GlobalVariables.TestDeviceType device, int factory_default, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            RobotAPI.FactoryDefaultType factory_default_type = (RobotAPI.FactoryDefaultType)factory_default;
            return Robot_api.Factory_default_performe(factory_default_type, wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// Polls the device with Dummy requests until one is answered or max_waiting_time
        /// milliseconds pass; -1 waits without limit. Each Dummy call runs synchronously and can
        /// block for up to SHORT_TIME_FOR_ROBOT_RESPONSE. A late attempt can therefore push the
        /// total past max_waiting_time by about one such wait.
        /// </summary>
        public static async Task<bool> Wait_for_device_response(GlobalVariables.TestDeviceType device, int max_waiting_time = 10000)
        {
            Stopwatch waiting_time = new Stopwatch();
            waiting_time.Restart();
            bool robot_responding = false;

            while (max_waiting_time == -1 || waiting_time.ElapsedMilliseconds < max_waiting_time)
            {
                if (((RobotAPI)Devices[(int)device.Device_type]).Dummy(SHORT_TIME_FOR_ROBOT_RESPONSE))
                {
                    robot_responding = true;
                    break;
                }

                // The 10 ms pause between attempts yields the thread, so an unresponsive device is
                // not hammered with back-to-back requests.
                await Task.Delay(10);
            }

            waiting_time.Stop();

            return robot_responding;
        }

        /// <summary>
        /// Builds a raw API frame from six header bytes (preamble, length, UART message type,
        /// message id and two zero bytes), then the parameters, then a checksum byte. It returns
        /// whether Api_params_returned is signalled within max_waiting_time.
        /// </summary>
        public static bool Device_send_api_message(GlobalVariables.TestDeviceType device, int api_message_id, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            List<byte> packet = new List<byte>();
            packet.Add(GlobalVariables.API_MSG_PREAMBLE);
            packet.Add(0);
            packet.Add(GlobalVariables.API_MSG_TYPE_UART);
            packet.Add((byte)api_message_id);
            packet.Add(0);
            packet.Add(0);
            packet.AddRange(parameters);
            // The length byte counts the header, the parameters and the checksum still to be
            // appended. With three parameter bytes the list holds 9 bytes at this point, so the
            // length is 10.
            packet[1] = (byte)(packet.Count() + 1);
            // The checksum is computed after the length byte is set, because the helper is given
            // packet[1] as its length.
            packet.Add(GlobalFunctions.Check_sum(packet.ToArray(), packet[1]));

            // Resetting before sending means only a reply that arrives after this send can release
            // the wait below.
            Robot_api.Api_params_returned.Reset();
            ((RobotAPI)Devices[(int)device.Device_type]).Robot_packet_send(packet.ToArray(), 5);

            if (Robot_api.Api_params_returned.WaitOne(max_waiting_time))
            {
                return true;
            }
            else
                return false;
        }

        // This inidcation bring us the information of whether or not received packet was responded by the device
        public static bool Set_date_time(GlobalVariables.TestDeviceType device, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            // The event is reset first so a signal left from an earlier exchange cannot be taken
            // as the date/time reply.
            Robot_api.Api_params_returned.Reset();
            ((RobotAPI)Devices[(int)device.Device_type]).Set_robot_date_time();

            if (Robot_api.Api_params_returned.WaitOne(max_waiting_time))
            {
                // RC robot with timers SD firmware (robot can be crazy) -->   F/N  stop & cancel
                if (Robot_info.Robot_type == GlobalVariables.RobotType.RC_robot)
                {
                    // A 200 ms pause separates the date/time reply from the following button press
                    // sent to an RC robot.
                    Thread.Sleep(200);
                    Robot_fake_button_press((byte)Get_index_of_enum_value("FakeButtonPressType", "button_stop_cancel"));
                }
                return true;
            }
            else
                return false;
        }

        // This inidcation bring us the information of whether or not received packet was responded by the device
        public static bool Telemetry_send(GlobalVariables.TestDeviceType device, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            // Resetting before the request means the wait below only ends on a reply to this
            // telemetry request.
            Robot_api.Api_params_returned.Reset();
            ((RobotAPI)Devices[(int)device.Device_type]).Robot_get_telemetry();
            if (Robot_api.Api_params_returned.WaitOne(max_waiting_time))
            {
                return true;
            }
            else
                return false;
        }

        // This inidcation bring us the information of whether or not received packet was responded by the device
        public static bool Bit_send(GlobalVariables.TestDeviceType device, byte test_type, int test_id, Dictionary<int, string> param_to_change = null, bool wait_for_ack = true, int max_waiting_time = 1000)
        {            
            // The pass flag and both error lists are cleared before the BIT starts, so results
            // from an earlier run are not carried into this one.
            Testing.Bit_test_pass = false;
            GlobalVariables.Bit_errors_messages = new List<string>();
            GlobalVariables.Bit_test_errors_bit = new List<int> { };
            return ((RobotAPI)Devices[(int)device.Device_type]).Robot_start_bit(test_type, test_id, param_to_change, wait_for_ack, max_waiting_time, 3);
        }

        public static long Get_telemetry_result(GlobalVariables.TestDeviceType device, int index)
        {
            // Reads one telemetry value from the slot at the position of "Telemetry" in
            // ApiMessageId. It reads whatever was last stored, so call it after a telemetry reply
            // has arrived.
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry")].api_parameters[index].parameter;
        }

        /// <summary>
        /// Same read as the overload above, but it takes the DeviceType directly instead of a
        /// TestDeviceType wrapper.
        /// </summary>
        public static long Get_telemetry_result(GlobalVariables.DeviceType device_type, int index)
        {
            return ((RobotAPI)Devices[(int)device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry")].api_parameters[index].parameter;
        }

        public static long Get_robot_configuration_result(GlobalVariables.TestDeviceType device, int index)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "Robot_configuration")].api_parameters[index].parameter;
        }

        public static long Get_miscellaneous_result(GlobalVariables.TestDeviceType device, int index)
        {
            // The parameter entry may be null here; the line below turns that case into -1 instead
            // of throwing.
            var api_parameters = ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "Miscellaneous")].api_parameters[index];
            return api_parameters != null ? api_parameters.parameter : -1;
        }

        public static long Get_automatic_operation_result(GlobalVariables.TestDeviceType device, int index)
        {
            // As with miscellaneous results, a null parameter entry is reported as -1.
            var api_parameters = ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "Automatic_operation")].api_parameters[index];
            return api_parameters != null ? api_parameters.parameter : -1;
        }

        public static long Get_A2d_result(GlobalVariables.TestDeviceType device, int index)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "A2d")].api_parameters[index].parameter;
        }

        public static long Get_eeprom_param_result(GlobalVariables.TestDeviceType device, int index)
        {
            // Unlike the miscellaneous and automatic-operation readers, this one does not check
            // for a null entry before reading its value.
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "Eeprom_param_get")].api_parameters[index].parameter;
        }

        public static long Get_default_eeprom_param_result(GlobalVariables.TestDeviceType device, int index)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "Eeprom_param_get_default")].api_parameters[index].parameter;
        }

        /// <summary>
        /// Returns 0 whatever device and index are given.
        /// </summary>
        public static long Get_ack_result(GlobalVariables.TestDeviceType device, int index)
        {
            return 0;
        }

        public static void User_response_ready(GlobalVariables.DialogsUserButton user_selected_button)
        {
            Testing.User_response_ready(user_selected_button);
        }

        /// <summary>
        /// Every BIT result goes to the normal BIT handler. The diagnostic handler also receives it
        /// only when Is_bit_test is false.
        /// </summary>
        public static void Test_result_handler(GlobalVariables.BIT bit)
        {
            Testing.Bit_result_handler(bit);
            if (!Is_bit_test)
                Testing.Diagnostic_bit_result_handler(bit);            
        }

        public static void Run_bit_internal_command(GlobalVariables.BITUserMessage bit_user_message)
        {
            Testing.Run_bit_internal_command(bit_user_message);
        }

        /// <summary>
        /// Filters the BIT table by robot type and BIT type, and also by Bit_number when bit_id is
        /// given. The result may be an empty list. RobotType.None means the type currently reported
        /// by Robot_api.
        /// </summary>
        public static List<GlobalVariables.BIT> Get_bit(int? bit_id = null, GlobalVariables.RobotType robot_type = GlobalVariables.RobotType.None, GlobalVariables.BITType bit_type = GlobalVariables.BITType.Normal)
        {
            if (robot_type == GlobalVariables.RobotType.None)
                robot_type = Robot_api.Robot_type;
            
            if(bit_id == null)
                return GlobalVariables.BIT_table.FindAll(bit => bit.Robot_type == robot_type && bit.Bit_type == bit_type);
            else
                return GlobalVariables.BIT_table.FindAll(bit => bit.Robot_type == robot_type && bit.Bit_number == (int)bit_id && bit.Bit_type == bit_type);

        }

        /// <summary>
        /// Records the failure text in the BIT error list, if one exists, before clearing
        /// Wait_for_bit_result. Any code that sees the flag cleared then also finds the message in
        /// place.
        /// </summary>
        public static void Stop_test_by_system_failure(string system_failure)
        {
            //Set System failure
            if (GlobalVariables.Bit_errors_messages != null)
                GlobalVariables.Bit_errors_messages.Add(system_failure);
            Wait_for_bit_result = false;
        }

        /// <summary>
        /// Marks the test as cancelled and, when the programmer is in software programmer mode,
        /// turns periodic communication back on. If send_stop_to_robot is set, it sends the
        /// robot-specific cancel button. Any exception is passed to Catch_exception instead of
        /// propagating.
        /// </summary>
        public static void Cancel_diagnostic_process(bool send_stop_to_robot = true, bool test_canceled = true)
        {
            try
            {
                Testing.Test_canceled = test_canceled;
                if (Robot_api.Communication_device.Software_programmer_mode)
                    Robot_enable_periodic_communication(true, 0);

                if (send_stop_to_robot)
                {
                    byte cancel_button;
                    // Each robot family maps cancel to a different enum entry: RC uses
                    // stop/cancel, RS a menu cancel button, and RX, RK and RT a plain stop. An
                    // unlisted type falls back to the fixed value 50.
                    switch (Robot_info.Robot_type)
                    {
                        case GlobalVariables.RobotType.RC_robot:
                            cancel_button = (byte)Get_index_of_enum_value("FakeButtonPressType", "button_stop_cancel");
                            break;
                        case GlobalVariables.RobotType.RS_robot:
                            cancel_button = (byte)Get_index_of_enum_value("MenuButtonsIndex", "button_cancel");
                            break;
                        case GlobalVariables.RobotType.RX_robot:
                        case GlobalVariables.RobotType.RK_robot:
                        case GlobalVariables.RobotType.RT_robot:
                            cancel_button = (byte)Get_index_of_enum_value("FakeButtonPressType", "button_stop");
                            break;
                        default:
                            cancel_button = 50;
                            break;
                    }
                    Robot_fake_button_press(cancel_button);

                    // Robot X, in the case we running auto test after midi test -->  F/N needs to be fire after midi exit to regular mode
                    if (Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot)
                    {
                        // The 400 ms pause separates the cancel button press from the
                        // automatic-operation command with parameter 0 that follows; that command
                        // is sent without waiting for an ack.
                        Thread.Sleep(400);
                        Robot_api.Robot_automatic_operation(new List<byte>() { 0 }, false, SHORT_TIME_FOR_ROBOT_RESPONSE);                    
                    }
                }
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Cancel_diagnostic_process", 5042, "");
            }
        }

        public static void Insert_new_test(List<GlobalVariables.Test> tests, int client_id, int project_id)
        {
            Run_build_test_stored_procedure(tests, client_id, project_id);
        }

        /// <summary>
        /// Formats a value as a quoted SQL literal. Null or an empty string gives NULL. One outer
        /// single quote is stripped from each end, and inner quotes are doubled. For example O'Neil
        /// becomes 'O''Neil', and 'abc' stays 'abc'.
        /// </summary>
        private static string Get_valid_sql_row_value(object value)
        {
            if (value == null || value.ToString() == string.Empty)
                return "NULL";
            string text = value.ToString();
            if (text.StartsWith("'")) text = text.Substring(1);
            if (text.EndsWith("'")) text = text.Substring(0, text.Length - 1);
            return "'" + text.Replace("'", "''") + "'";

        }

        /// <summary>
        /// Clears Wait_for_production_procedure_result before passing the event to Testing, so the
        /// flag is already false while Testing handles the end of the procedure.
        /// </summary>
        public static void Production_procedure_end(Events.ProductionProcedureTestEvent production_procedures)
        {
            Wait_for_production_procedure_result = false;
            Testing.Production_procedure_end(production_procedures);
        }

        /// <summary>
        /// With no error number, returns bit.Error_messages as it is. With one, it treats the
        /// number as a bit mask and collects the messages whose ID matches a set bit. A null
        /// Error_messages list gives an empty result.
        /// </summary>
        public static List<GlobalVariables.IDMessage> Get_bit_error_ids(GlobalVariables.BIT bit, int? error_number = null)
        {
            List<GlobalVariables.IDMessage> errors = new List<GlobalVariables.IDMessage>();
            long mask = 1;
            const int MAX_BIT = 32;
            if (bit.Error_messages == null)
                return errors;
            else if (error_number == null)
                return bit.Error_messages;
            else
            {
                // The loop runs once per stored message, so only the lowest Count bits are
                // examined. With three messages, error_number 8 (only bit 3 set) returns an empty
                // list.
                for (int error_index = 0; error_index < bit.Error_messages.Count; error_index++)
                {
                    // Example: error_number 5 has bits 0 and 2 set, so IDs 0 and 2 are checked.
                    // The entry added is the one whose ID is error_index.
                    long result = (long)error_number & mask;
                    if (result != 0)
                    { 
                        var foundValue = bit.Error_messages.Find(error => error.ID == error_index);
                        if (foundValue != null)
                            errors.Add(foundValue);
                    }
                    mask <<= 1;
                }
                return errors;
            }
        }

        /// <summary>
        /// Gives each user setting that is still null a default value, saving and then calling
        /// Upgrade after each change. It then copies the settings into static fields and writes all
        /// of them to a log file. A failure in the first part deletes the user config through
        /// delete_user_config.
        /// </summary>
        private static void Check_for_user_setting_exist()
        {
            string com_port = string.Empty;
            try
            {

                // Update version defualt baud-rate
                if (Properties.Settings.Default.update_version_baud_rate == null)
                {
                    Properties.Settings.Default.update_version_baud_rate = "19200";
                    Properties.Settings.Default.Save();

                }
                // First time running the application - > Upgrade user settings                        
                if (Properties.Settings.Default.Last_used_com_ports == null)
                {
                    Properties.Settings.Default.Last_used_com_ports = new StringCollection();
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }

                // First time running the application - > Set default COM port
                if (Properties.Settings.Default.Last_used_com_ports.Count == 0)
                {
                    // The first port the communication device reports becomes the default; with no
                    // ports at all, COM1 is stored instead.
                    if (Robot_api.Communication_device.Get_ports_name().Count > 0)
                        Properties.Settings.Default.Last_used_com_ports.Add(Robot_api.Communication_device.Get_ports_name()[0].ToString());
                    else
                        Properties.Settings.Default.Last_used_com_ports.Add("COM1");

                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                // The first stored port is always added to the list of ports searched for the
                // robot, so it is tried at startup.
                com_port = Properties.Settings.Default.Last_used_com_ports[0];
                Search_robot_com_ports.Add(com_port);

                // First time running the application - > Add "Dealer_logo_image_path"
                if (Properties.Settings.Default.Dealer_logo_image_path == null)
                {
                    Properties.Settings.Default.Dealer_logo_image_path = "";
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }

                // First time export Terminal version -->  Add "Remote_access_session_id" & "Remote_access_name"
                if (Properties.Settings.Default["Remote_access_session_id"] == null)
                {
                    Properties.Settings.Default.Remote_access_session_id = 0;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                if (Properties.Settings.Default["Remote_access_staion_name"] == null)
                {
                    Properties.Settings.Default.Remote_access_staion_name = "";
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                if (Properties.Settings.Default["Remote_access_robot_serial_number"] == null)
                {
                    Properties.Settings.Default.Remote_access_robot_serial_number = "";
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }

                // First time running this version --> add Enable_excel_file parameter
                if (Properties.Settings.Default["Enable_excel_file"] == null)
                {
                    Properties.Settings.Default.Enable_excel_file = true;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                if (Properties.Settings.Default["debug_auto_start_enable"] == null)
                {
                    Properties.Settings.Default.debug_auto_start_enable = true;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                if (Properties.Settings.Default["Robot_sleep_mode_enable"] == null)
                {
                    Properties.Settings.Default.Robot_sleep_mode_enable = true;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }

                // First time running this version --> add Debug_show_raw_data_window parameter
                if (Properties.Settings.Default["Debug_window_show_raw_data"] == null)
                {
                    Properties.Settings.Default.Debug_window_show_raw_data = true;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }

                // First time running this version --> add Debug_show_selection_window parameter
                if (Properties.Settings.Default["Debug_window_show_selection"] == null)
                {
                    Properties.Settings.Default.Debug_window_show_selection = true;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }

                // First time running this version --> add Debug_show_graph_window parameter
                if (Properties.Settings.Default["Debug_window_show_graph"] == null)
                {
                    Properties.Settings.Default.Debug_window_show_graph = true;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                if (Properties.Settings.Default["Selected_language"] == null)
                {
                    // For an int-based enum, GetHashCode returns the underlying value, so the
                    // language is stored as an int and cast back to LanguagesType further down.
                    Properties.Settings.Default.Selected_language = GlobalVariables.LanguagesType.English.GetHashCode();
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }

                // First time running this version --> add User_connection_type parameter
                if (Properties.Settings.Default["User_connection_type"] == null)
                {
                    Properties.Settings.Default.User_connection_type = GlobalVariables.ConnectionType.Serial_port.GetHashCode();
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }


                GlobalVariables.Selected_language = (GlobalVariables.LanguagesType)Properties.Settings.Default.Selected_language;

                // Excel output is forced off whenever a debugger is attached, whatever the stored
                // setting says.
                Enable_excel_file = !Get_debug_mode() && Properties.Settings.Default.Enable_excel_file;
                Debug_auto_start_enable = Properties.Settings.Default.debug_auto_start_enable;
                Robot_sleep_mode_enable = Properties.Settings.Default.Robot_sleep_mode_enable;
                Debug_show_params_window = Properties.Settings.Default.Debug_window_show_params;
                Debug_show_raw_data_window = Properties.Settings.Default.Debug_window_show_raw_data;
                Debug_show_selection_window = Properties.Settings.Default.Debug_window_show_selection;
                Debug_show_graph_window = Properties.Settings.Default.Debug_window_show_graph;
            }
            catch (Exception ex)
            {
                // The user config is cleared before the exception is reported, so a damaged
                // settings file can be replaced by defaults instead of failing again at the same
                // point.
                delete_user_config();
                Catch_exception(ex, "Check_for_user_setting_exist", 5243, "");
            }
            // Log user-setting - > this log will help us trace system bugs        
            try
            {
                // Each setting is written as "name: value"; collections get their own line with
                // their items run together and no separator between them.
                string user_setting = string.Empty;
                foreach (System.Configuration.SettingsProperty settingsProperty in Server.Properties.Settings.Default.Properties)
                {
                    System.Collections.ICollection collection = Server.Properties.Settings.Default[settingsProperty.Name] as System.Collections.ICollection;
                    if (collection != null)
                    {
                        user_setting += settingsProperty.Name + ":";
                        user_setting += Environment.NewLine;
                        foreach (var item in collection)
                        {
                            user_setting += item.ToString();
                        }
                        user_setting += Environment.NewLine;
                    }
                    else
                    {
                        user_setting += settingsProperty.Name + ": " + Server.Properties.Settings.Default[settingsProperty.Name]?.ToString() ;
                        user_setting += Environment.NewLine;
                    }


                }
                if (Application_local_folder_path == null)
                    Application_local_folder_path = GlobalVariables.ROBOTOOLS_LOCAL_FOLDER;
                // The file is deleted before appending, so it only ever holds the most recent
                // dump. The time stamp is hours.minutes.seconds.ten-thousandths followed by the
                // day of the month.
                File.Delete(Application_local_folder_path + "Logs\\User Settings.txt");
                File.AppendAllText(Application_local_folder_path + "Logs\\User Settings.txt", DateTime.Now.ToString("HH.mm.ss.ffff - dd") + Environment.NewLine + user_setting);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the baud rate, the stored COM ports and the two display formats from the user
        /// settings into a new ServerSettingsInfo. If reading fails, it deletes the user config and
        /// returns an empty ServerSettingsInfo.
        /// </summary>
        private static GlobalVariables.ServerSettingsInfo Get_server_settings_info()
        {
            try
            {
                GlobalVariables.ServerSettingsInfo info = new GlobalVariables.ServerSettingsInfo();
                string[] last_used_com_ports = new String[Server.Properties.Settings.Default.Last_used_com_ports.Count];
                info.update_version_baud_rate = Server.Properties.Settings.Default.update_version_baud_rate;
                // StringCollection cannot be converted to a list directly, so it is copied into an
                // array sized from Count and then into a List.
                Server.Properties.Settings.Default.Last_used_com_ports.CopyTo(last_used_com_ports, 0);
                info.Last_used_com_ports = last_used_com_ports.ToList();
                info.distance_format_feet = Server.Properties.Settings.Default.distance_format_feet;
                info.time_format_twelve_hours = Server.Properties.Settings.Default.time_format_twelve_hours;
                return info;
            }
            catch (Exception)
            {
                delete_user_config();
                return new GlobalVariables.ServerSettingsInfo();
            }

        }

        /// <summary>
        /// Returns the copy held in GlobalVariables, not a fresh read of the stored settings.
        /// </summary>
        public static GlobalVariables.ServerSettingsInfo Get_server_settings()
        {
            return GlobalVariables.Server_settings;
        }

        /// <summary>
        /// Writes the settings back, rebuilding the COM-port list as a StringCollection, then saves
        /// them and calls Upgrade.
        /// </summary>
        private static void Set_server_settings_info(GlobalVariables.ServerSettingsInfo new_settings)
        {
            Server.Properties.Settings.Default.update_version_baud_rate = new_settings.update_version_baud_rate;
            StringCollection last_used_com_ports = new StringCollection();
            last_used_com_ports.AddRange(new_settings.Last_used_com_ports.ToArray());
            Server.Properties.Settings.Default.Last_used_com_ports = last_used_com_ports;
            Server.Properties.Settings.Default.distance_format_feet = new_settings.distance_format_feet;
            Server.Properties.Settings.Default.time_format_twelve_hours = new_settings.time_format_twelve_hours;
            Server.Properties.Settings.Default.Dealer_logo_image_path = new_settings.Dealer_logo_image_path;
            Server.Properties.Settings.Default.Save();
            Server.Properties.Settings.Default.Upgrade();
        }

        /// <summary>
        /// The in-memory copy is replaced first and then persisted, so Get_server_settings reflects
        /// the change even if saving throws afterwards.
        /// </summary>
        public static void Set_server_settings(GlobalVariables.ServerSettingsInfo new_settings)
        {
            GlobalVariables.Server_settings = new_settings;
            Set_server_settings_info(GlobalVariables.Server_settings);
        }

        /// <summary>
        /// When the network is marked available, builds Remote_server_files_to_download as a map
        /// from HTTP URL to local path. Any failure marks the network as down and publishes a
        /// ServerPropertiesEvent carrying "FTP connection failed". The background-thread pause
        /// event is set in both cases, but only when Network_connection was true on entry.
        /// </summary>
        private static void Check_for_new_files_to_download(GlobalVariables.ClientType project_type)
        {
            if (Network_connection)
            {
                try
                {
                    FtpAPI ftpAPI = new FtpAPI(Ftp_server_user_name, Ftp_server_pass);
                    Remote_server_files_to_download = new Dictionary<string, string>();
                    List<GlobalVariables.FtpFileInfoType> files_info = new List<GlobalVariables.FtpFileInfoType>();

                    // Files in the top-level folder are only fetched when they are missing
                    // locally; existing ones are not compared by date or size. The BLE archive
                    // checked below is the one exception.
                    files_info = ftpAPI.Get_info_files(Ftp_server_folder_path);

                    foreach (GlobalVariables.FtpFileInfoType file in files_info)
                    {
                        FileInfo local_file_info = new FileInfo(Application_local_folder_path + file.Path.Trim('/'));
                        if (local_file_info.Name == "web.config")
                        {
                            //To skip updating web.config file which may cause for app pool restart which if we have hot start of the app this will cause cd to loop for closing app
                            continue;
                        }
                        // Remote paths that would resolve outside the application folder are
                        // skipped, so a listed path cannot place a download elsewhere on disk.
                        if (!Is_inside_application_folder(Application_local_folder_path + file.Path.Replace('/', '\\')))
                            continue;
                        if (!File.Exists(Application_local_folder_path + file.Path.Replace('/', '\\')))
                        {
                            Remote_server_files_to_download.Add(Http_server_folder_path + file.Path, Application_local_folder_path + file.Path.Replace('/', '\\'));
                        }
                        // BLE is update if their sum data represent only base file run, so we are missing all FW file run
                        else if (file.Path == "Robotools Ble V2.zip"
                            && Directory.Exists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Robotools Ble\\"))
                        {
                            long directory_sum_file_size = Directory.GetFiles(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Robotools Ble\\", "*", SearchOption.AllDirectories).Sum(t => (new FileInfo(t).Length));
                            // The archive is downloaded again when the combined size of every file
                            // under the extracted BLE folder differs from this fixed total.
                            if (directory_sum_file_size != 54076637)
                                Remote_server_files_to_download.Add(Http_server_folder_path + file.Path, Application_local_folder_path + file.Path.Replace('/', '\\'));
                        }
                    }

                    // Files in these folders are fetched when missing, older than the server copy,
                    // or of a different size. Dictionary.Add throws on a repeated URL, and the
                    // catch below treats that the same way as an FTP failure.
                    foreach (string folder_path in Manager.Folders_to_download_from_remote_server)
                    {
                        files_info = ftpAPI.Get_all_files(Ftp_server_folder_path + folder_path + "/");

                        foreach (GlobalVariables.FtpFileInfoType file in files_info)
                        {
                            if (!Is_inside_application_folder(Application_local_folder_path + folder_path + "\\" + file.Path.Replace('/', '\\')))
                                continue;
                            FileInfo local_file_info = new FileInfo(Application_local_folder_path + folder_path + "\\" + file.Path.Trim('/'));
                            if (!File.Exists(Application_local_folder_path + folder_path + "\\" + file.Path.Trim('/'))
                                || local_file_info.LastWriteTime < file.Date_time
                                || local_file_info.Length != file.Size)
                            {
                                Remote_server_files_to_download.Add(Http_server_folder_path + folder_path + "/" + file.Path, Application_local_folder_path + folder_path + "\\" + file.Path.Replace('/', '\\'));
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    Network_connection = false;
                    Manager.Publish(new ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, "FTP connection failed", Network_connection, Manager.Work_offline), false);
                }
                // Set after the scan, whether it succeeded or not, so the background thread does
                // not stay paused on a failed scan.
                Robot_background_thread_pause_event.Set();
            }
        }    

        /// <summary>
        /// Checks that a path, once fully resolved, lies under the application folder; an empty
        /// folder path means the current directory. The comparison ignores case, and any exception
        /// from path resolution returns false.
        /// </summary>
        private static bool Is_inside_application_folder(string local_path)
        {
            try
            {
                // The paths are written with backslashes; on a system whose separator is "/" they
                // are turned into it first, or no path would be found inside.
                string base_path = Path.GetFullPath(string.IsNullOrEmpty(Application_local_folder_path) ? "." : Application_local_folder_path.Replace('\\', Path.DirectorySeparatorChar));
                // The trailing separator stops a sibling folder from matching as a prefix. Without
                // it, C:\App2\x would count as inside C:\App.
                if (!base_path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    base_path += Path.DirectorySeparatorChar;
                return Path.GetFullPath(local_path.Replace('\\', Path.DirectorySeparatorChar)).StartsWith(base_path, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True only while a debugger is attached to the process.
        /// </summary>
        public static bool Get_debug_mode()
        {
            return Debugger.IsAttached;
        }

        /// <summary>
        /// Opening the per-user configuration throws ConfigurationErrorsException when that file
        /// cannot be parsed. In that case the named file is deleted, the method waits, and the
        /// settings are reset to their defaults. If the configuration opens without error, nothing
        /// changes.
        /// </summary>
        public static void delete_user_config()
        {            
            try
            {
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ex)
            {
                File.Delete(ex.Filename);
                // The wait runs for ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME
                // milliseconds, between deleting the file and resetting the settings.
                System.Threading.Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                Server.Properties.Settings.Default.Reset();
            }
        }

    }
}
