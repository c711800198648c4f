/*
 * Implements the RobotAPI overrides for the RK robot. It defines the robot's message ids and
 * option enumerations, packs commands for the motors, BIT, EEPROM, miscellaneous, SD card and
 * remote control into byte lists, and passes them through Robot_prepare_packet_to_send to
 * Robot_packet_send. Log tables are built from values read by id out of
 * GlobalVariables.Eeprom_param_values. The erase methods write back the same sentinel values that
 * the table builders treat as empty slots. Several methods share instance state declared elsewhere
 * in the class (Current_bit and the BIT counters, Sd_card_command with Sd_card_auto_reset_event
 * and Sd_card_proccess_end, and the remote control counters), and the SD card and calibration
 * methods block on events that the receiving side must set.
 */
using log4net;
using Server;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using r = System.Reflection;

namespace Server
{
    public partial class RkAPI : RobotAPI
    {
        /// <summary>
        /// Numeric message ids passed as the first argument of Robot_prepare_packet_to_send;
        /// Get_api_messages_names turns every member into an id-to-name map.
        /// </summary>
        public enum ApiMessageId
        {
            A2d = 1,
            Telemetry = 2,
            Bit = 3,
            Acknowledge = 4,
            Dummy = 5,
            Eeprom_param_get = 6,
            Eeprom_param_set = 7,
            Factory_default = 8,
            Eeprom_string_get = 9,
            Menu_place_set = 10,
            Fake_button_press = 11,
            Eeprom_param_get_default = 12,
            Final_test_enable = 13,
            Reset = 14,
            Robot_configuration = 15,
            Sleep = 16,
            Charge_prepare = 17,
            Charge_exit = 18,
            Mow_motor = 19,
            Drive_navigation = 20,
            Automatic_operation=21,
            Miscellaneous = 22,
            eeprom_string_set = 23,
            drive_motor = 24,
            eeprom_params_get = 25,
            remote_control = 26,
            user_message = 27,
            special_information = 28,
            external_data = 29,
            eeprom_default_params_get = 30,
            eeprom_params_set = 31,
            eeprom_params_get_1 = 32,
            robot_operation_information_get = 33 ,
            rom_memory_test = 34,
            /// <summary>
            /// No member has the value 35, so the name map has a gap between rom_memory_test and
            /// switch_to_boot_mode.
            /// </summary>
            switch_to_boot_mode = 36,
        };
        //----------------------------------------------------------------------
        public enum AutomaticOperationMode
        {
            /// <summary>
            /// Shares its numbers with AutomaticOperationModeParameters but has no stop member, so
            /// 0 has no name here.
            /// </summary>
            automatic_operation_edge = 1,
            automatic_operation_scan = 2,
            automatic_operation_go_to_base = 3,
            automatic_operation_learn_subzone_entry_point = 4,
            automatic_operation_learn_zone_edge_distance = 5,
            automatic_operation_edge_terminate_test = 6,
            automatic_operation_follow_wire_near_wire_test = 7,
        };
        //----------------------------------------------------------------------
        public enum AutomaticOperationModeParameters
        {
            /// <summary>
            /// Value 0 exists only in this variant, so a parameter list built from it can express
            /// stopping, which AutomaticOperationMode cannot.
            /// </summary>
            automatic_operation_stop = 0,
            automatic_operation_edge = 1,
            automatic_operation_scan = 2,
            automatic_operation_go_to_base = 3,
            automatic_operation_learn_subzone_entry_point = 4,
            automatic_operation_learn_zone_edge_distance = 5,
            automatic_operation_edge_terminate_test = 6,
            automatic_operation_follow_wire_near_wire_test = 7,
        }
        //----------------------------------------------------------------------
        public enum EepromParamIdNumberIndex
        {
            /// <summary>
            /// Positions in a two-entry list rather than message ids: entry 0 holds the parameter
            /// id count and entry 1 the string id count.
            /// </summary>
            Number_of_eeprom_parameter_id = 0,
            Number_of_eeprom_string_id = 1
        };
        //----------------------------------------------------------------------
        public enum BitFinalTestType
        {
            /// <summary>
            /// Value 1 is not defined, so cpu and ram_memory are not consecutive.
            /// </summary>
            cpu=0,
            ram_memory = 2,
        }
        /// <summary>
        /// Get_bit_test_id and the string overload of Robot_start_bit look up BIT names with
        /// Enum.Parse, so a name must match a member here exactly, case included, or
        /// ArgumentException is thrown.
        /// </summary>
        public enum BitNormalType
        {
            none=0,
            calibrate_wire = 1,
            calibrate_bumper = 2,
            calibrate_tilt = 3,
            test_drive = 4,
            test_mow = 5,
            test_wire = 6,
            test_lift_and_load = 7,
            test_tilt = 8,
            test_front_wheel = 9,
            test_load = 10,
            test_ui = 11,
            test_gsm = 12,
            test_bluetooth = 13,
            test_docking_station = 14,
            test_charge = 15,
            test_bumper=16,
            test_eeprom = 17,
            test_sensors = 18,
        }
        //----------------------------------------------------------------------
        public enum BitFailureType
        {
            /// <summary>
            /// get_bit_failure_command lists these members in ascending value order and uses each
            /// member name as a parameter name.
            /// </summary>
            system=1,
            tilt=2,
            front_wheel=3,
            bumper=4,
            wire=5,
            drive=6,
            mow=7,
            battery=8,
            litf=9,
        }
        //----------------------------------------------------------------------
        public enum AutomaticOperationZone
        {
            automatic_operation_zone_main  = 0,
            automatic_operation_zone_a = 1,
            automatic_operation_zone_b = 2,
            automatic_operation_zone_main_subzone_1 = 3,
            automatic_operation_zone_main_subzone_2 = 4,
            automatic_operation_zone_main_subzone_3 = 5,
            automatic_operation_zone_main_subzone_4 = 6,
            /// <summary>
            /// 255 is set apart from the numbered zones 0 to 6.
            /// </summary>
            automatic_operation_zone_current = 255
        }
        //----------------------------------------------------------------------
        public enum DriveCommandIdType
        {
            drive_command_id_stop = 1,
            drive_command_id_forward = 2,
            drive_command_id_backward = 3,
            drive_command_id_left = 4,
            drive_command_id_right = 5,
            drive_command_id_curve = 6
        };
        //----------------------------------------------------------------------
        public enum A2dIndex
        {
            battery_current = 0,
            mainboard_version = 1,
            drive_motor_r_current = 2,
            drive_motor_l_current = 3,
      
            drive_motor_temperature_out = 4,
            lift_rear_left = 5,
            lift_rear_right = 6,
            mow_motor_l_current = 7,
            mow_motor_r_current = 8,
            lift_front_l = 9,
            lift_front_r = 10,
            mow_motor_temperature_l = 11,
            mow_motor_temperature_r = 12,
            slippage = 13,
            temperature_ambient = 14,
            charge_volt = 15,
            battery_volt = 16,
            system_current = 17
        };
        //----------------------------------------------------------------------
        public enum Bluetooth_operation_mode
        {
            /// <summary>
            /// 255 is set apart from the three numbered modes.
            /// </summary>
            communication_mode =0,
            marker_detect_mode = 1,
            automatic_mode = 2,
            not_set = 255
        }
        //----------------------------------------------------------------------
        public enum BatteryRunTimeLogColumns
        {
            /// <summary>
            /// These positions match the columns that Get_battery_run_time_log_table fills: 0 is
            /// the running row number written last, and 1 to 5 are the data fields.
            /// </summary>
            index = 0,
            date = 1,
            day_count = 2,
            time = 3,
            battery_voltage = 4,
            operation_time_minutes = 5,
        }
        //----------------------------------------------------------------------
        //----------------------------------------------------------------------
        public List<GlobalVariables.ApiMessageCommandType> get_bit_command()
        {
            // Builds one selectable command for each BIT in the table. Each command holds a single
            // Short parameter whose table options pair the BIT's input parameter names with their
            // current values.
            List<GlobalVariables.ApiMessageCommandType> bit_command_messages = new List<GlobalVariables.ApiMessageCommandType>();

            // Only entries for the RK robot with BIT type Normal are turned into commands;
            // final-test BITs are left out.
            foreach (GlobalVariables.BIT bit in GlobalVariables.BIT_table.FindAll(delegate (GlobalVariables.BIT b) { return b.Robot_type == GlobalVariables.RobotType.RK_robot && b.Bit_type == GlobalVariables.BITType.Normal; }))
            {
                try
                {
                    // The command's number is the BIT's own Bit_number, so a caller can pass it
                    // straight to the int overload of Robot_start_bit.
                    bit_command_messages.Add(new GlobalVariables.ApiMessageCommandType(bit.Bit_name, bit.Bit_number, null, new List<GlobalVariables.ApiMessageParameterType>() {  new GlobalVariables.ApiMessageParameterType(GlobalVariables.BITType.Normal.ToString(),
                                                                                                                                                                                GlobalVariables.ApiMessageParameterType.ParameterType.Short,
                                                                                                                                                                                GlobalVariables.ApiMessageParameterType.ParameterOptions.Table,
                                                                                                                                                                                bit.Input_parameters.Select(param => param.Name).ToList(),
                                                                                                                                                                                bit.Input_parameters.Select(param => param.Value).ToList()
                                                                                                                                                                                ),
                                                               }));
                }

                catch (Exception exc)
                {
                    // An entry that throws while being converted is dropped, for example when
                    // Input_parameters is null and Select throws ArgumentNullException. The
                    // returned list can therefore be shorter than the set of matching table
                    // entries.
                    continue;
                }
            }
            return bit_command_messages;

        }
        //----------------------------------------------------------------------
        public List<GlobalVariables.ApiMessageParameterType> get_bit_failure_command()
        {
            // Returns one Byte parameter with the Table option for each BitFailureType member,
            // named after the member.
            List<GlobalVariables.ApiMessageParameterType> bit_failure_command_parameters = new List<GlobalVariables.ApiMessageParameterType>();
            foreach (var bit_failure in Enum.GetValues(typeof(BitFailureType)))
            {
                try
                {
                    bit_failure_command_parameters.Add(new GlobalVariables.ApiMessageParameterType(bit_failure.ToString(), GlobalVariables.ApiMessageParameterType.ParameterType.Byte, GlobalVariables.ApiMessageParameterType.ParameterOptions.Table));
                }

                catch (Exception exc)
                {
                    // A member that fails to convert is skipped rather than ending the whole list.
                    continue;
                }
            }
            return bit_failure_command_parameters;

        }
        //------------------------------------------------------------
        public override void Robot_connector_keep_alive(int parameter_id = 0)
        {
            // The caller's parameter_id is ignored; the base call always receives the RK connector
            // keep-alive id.
            base.Robot_connector_keep_alive((int)MiscellaneousType.connector_communication_keep_alive);
        }
        //------------------------------------------------------------
        public override void Robot_reset_sleep_counter(int parameter_id = 0)
        {
            // Sends a fixed two-byte payload under the reset_sleep_counter id, with the same false
            // and 500 arguments that the SD card requests use.
            Robot_send_miscellaneous((int)MiscellaneousType.reset_sleep_counter, new List<byte>() { 0x02, 0x58 },false, 500);
        }
        //------------------------------------------------------------
        public override int Get_bit_test_id(string test_name)
        {
            // Maps a BIT name to its number, e.g. "test_mow" gives 5. An unknown name throws
            // instead of returning a default.
            return (int)Enum.Parse(typeof(BitNormalType), test_name);
        }
        //------------------------------------------------------------
        public override void Robot_get_debug_misc_bitmap(int parameter_id = 0)
        {
            // Ignores parameter_id and always reads the RK debug bitmap EEPROM parameter.
            base.Robot_get_debug_misc_bitmap((int)EepromParameterId.API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP);
        }
        //------------------------------------------------------------
        public override void Robot_set_debug_misc_bitmap(uint param_value, int parameter_id = 0)
        {
            // As with the getter, the id is fixed to the RK debug bitmap parameter whatever the
            // caller passes.
            base.Robot_set_debug_misc_bitmap(param_value, (int)EepromParameterId.API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP);
        }
        //------------------------------------------------------------

        public override bool Mow_motors_enable(ushort time, byte left_pwm, byte right_pwm, byte left_direction, byte right_direction, bool stop_button_respond, bool wait_for_ack = false, int max_waiting_time = 1000)
        {
            // The payload is 9 bytes: time, left direction, left pwm, then the same time again,
            // right direction, right pwm, and finally the stop button flag.
            List<byte> packet_payload = new List<byte>();
            byte param_stop_button_respond = stop_button_respond ? (byte)1 : (byte)0;
            // The unchecked cast keeps all 16 bits, so a time of 40000 becomes -25536 before it is
            // split into two bytes. The helper decides the byte order.
            byte[] t = GlobalFunctions.Convert_short_value_to_byte_array((short)time);
            packet_payload.Add(t[0]);
            packet_payload.Add(t[1]);
            packet_payload.Add(left_direction);
            packet_payload.Add(left_pwm);
            packet_payload.Add(t[0]);
            packet_payload.Add(t[1]);
            packet_payload.Add(right_direction);
            packet_payload.Add((byte)Math.Abs(right_pwm));
            packet_payload.Add(param_stop_button_respond);
            // Message ids and the two trailing sizes are 0. The final 5 is also passed by most
            // sends in this class; only remote control uses 10.
            Robot_packet_send(Robot_prepare_packet_to_send((int)ApiMessageId.Mow_motor, 0, 0, packet_payload, 0, 0, GlobalVariables.API_MSG_TYPE_UART),5);

            // Without wait_for_ack the result is true as soon as the packet is handed off, which
            // says nothing about the robot receiving it.
            if (wait_for_ack) return Wait_for_acknowledge(max_waiting_time);
            return true;
        }
        //------------------------------------------------------------
        public override Dictionary<int, string> Get_eeprom_param_names()
        {
            try
            {
                // Keys are the numeric enum values. If two members share a value, Add throws a
                // duplicate-key ArgumentException and the catch below makes the method return null
                // instead of a partial map.
                Dictionary<int, string> Eeprom_param_names = new Dictionary<int, string>();
                foreach (var param_id in Enum.GetValues(typeof(EepromParameterId)))
                {
                    Eeprom_param_names.Add((int)param_id, param_id.ToString());
                }
                return Eeprom_param_names;
            }
            catch (Exception exc)
            {
                // Callers must handle null here. The other name builders in this class have no
                // catch, so they let the same exception through instead.
                return null;
            }
        }
        //------------------------------------------------------------
        public override Dictionary<int, string> Get_eeprom_string_names()
        {
            // Builds an id-to-name map over EepromStringId; a duplicate numeric value would throw
            // out of this method.
            Dictionary<int, string> Eeprom_string_names = new Dictionary<int, string>();
            foreach (var string_name in Enum.GetValues(typeof(EepromStringId)))
            {
                Eeprom_string_names.Add((int)string_name, string_name.ToString());
            }
            return Eeprom_string_names;
        }
        //------------------------------------------------------------
        public override Dictionary<int, string> Get_miscellaneous_names()
        {
            // Builds an id-to-name map over MiscellaneousType, the ids used as the first argument
            // of Robot_send_miscellaneous.
            Dictionary<int, string> miscellaneous_names = new Dictionary<int, string>();
            foreach (var misc_name in Enum.GetValues(typeof(MiscellaneousType)))
            {
                miscellaneous_names.Add((int)misc_name, misc_name.ToString());
            }
            return miscellaneous_names;
        }
        //------------------------------------------------------------
        public override Dictionary<int, string> Get_api_messages_names()
        {
            // Builds an id-to-name map over ApiMessageId, so the gap at 35 appears as a missing
            // key.
            Dictionary<int, string> Api_messages_names = new Dictionary<int, string>();
            foreach (var api_name in Enum.GetValues(typeof(ApiMessageId)))
            {
                Api_messages_names.Add((int)api_name, api_name.ToString());
            }
            return Api_messages_names; 
        }

        //------------------------------------------------------------
        public override Dictionary<int, bool> Get_calibrations_state()
        {
            // Runs each calibration in turn as a Normal BIT and marks it true only when a result
            // arrives within 2500 ms and the first parameter of Response_info[3] is 0.
            Dictionary<int, bool> Api_messages_names = new Dictionary<int, bool>();
            try
            {
                foreach (var api_name in Enum.GetValues(typeof(RobotCalibration)))
                {
                    // Goes through Manager.Robot_api rather than this instance, passing
                    // wait_for_ack false and max_retry 3, so only the result event decides the
                    // outcome.
                    Manager.Robot_api.Robot_start_bit((byte)BitType.Normal, (int)api_name, null, false, 1000, 3);
                    // The event is reset after the start command has been sent, and the wait below
                    // then covers only the time after this reset.
                    Bit_results_received.Reset();
                    // The && short-circuits, so Response_info is read only when the event was
                    // signalled; a timeout goes straight to false.
                    if (Bit_results_received.WaitOne(2500) && Response_info[3].api_parameters[0].parameter == 0)
                    {
                        Api_messages_names.Add((int)api_name, true);
                    }
                    else
                    {
                        Api_messages_names.Add((int)api_name, false);
                    }
                }
            }
            catch { };
            return Api_messages_names;
        }
        //------------------------------------------------------------
        public override bool Robot_start_bit(byte bit_type, string bit_name, Dictionary<int, string> params_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 3)
        {
            // Parses the name through BitNormalType and forwards every other argument, including
            // max_retry, to the int overload.
            return Robot_start_bit(bit_type, (int)Enum.Parse(typeof(BitNormalType), bit_name), params_to_change, wait_for_ack, max_waiting_time, max_retry);
        }
        public override bool Robot_start_bit(byte bit_type, int bit_id, Dictionary<int, string> params_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 10)
        {
            // The header is three bytes: a 0x00 start marker, the BIT type and the BIT id
            // truncated to a byte.
            List<byte> packet_payload = new List<byte>();
            
            packet_payload.Add(0x00);/*start command*/
            packet_payload.Add(bit_type);
            packet_payload.Add((byte)bit_id);

            // Cleared for every BIT type, before any type-specific setup.
            Last_bit_user_message = 0;
            // Only Normal BITs get the parameter block and the result counter and timer. Other
            // types send just the three header bytes, with no count byte.
            if (bit_type == (byte)BitType.Normal)
            {
                // The counter is set to 5 and the result timer started before the packet is sent,
                // so result handling is armed before any reply can arrive.
                Bit_result_recive_counter = 5;
                Bit_result_recived_timer.Start();
                Last_bit_state = 0;
                // The BIT must exist in GlobalVariables.BIT_table with the RK robot type, this
                // number and this type; otherwise Find returns null and Current_bit is unusable in
                // the lines that follow.
                Current_bit = GlobalVariables.BIT_table.Find(bit => (bit.Robot_type == GlobalVariables.RobotType.RK_robot && bit.Bit_number == bit_id && (int)bit.Bit_type == bit_type));
                // Overrides are stored on Current_bit, where the loop below and any code that
                // reads Current_bit later pick them up.
                if (params_to_change != null)
                    Current_bit.Params_to_change = params_to_change;
                if (Current_bit.Input_parameters.Count > 0)
                {
                    // A count byte, then each input parameter's default as two bytes, in table
                    // order.
                    packet_payload.Add((byte)Current_bit.Input_parameters.Count);
                    foreach (var param in Current_bit.Input_parameters)
                    {
                        byte[] t = GlobalFunctions.Convert_short_value_to_byte_array((short)param.Value);
                        packet_payload.Add(t[0]);
                        packet_payload.Add(t[1]);
                    }
                    // Each override key is a zero-based parameter index. With the four header and
                    // count bytes first, parameter k sits at offsets 4 + 2k and 5 + 2k; for
                    // example, key 1 overwrites bytes 6 and 7.
                    foreach (var param in Current_bit.Params_to_change)
                    {
                        // short.Parse throws on text that is not a number in the short range. A
                        // key at or above the parameter count addresses bytes past the end of the
                        // payload and throws.
                        byte[] val = GlobalFunctions.Convert_short_value_to_byte_array(short.Parse(param.Value));
                        packet_payload[(param.Key * 2) + 4] = val[0];
                        packet_payload[(param.Key * 2) + 5] = val[1];
                    }
                }
                else
                {
                    // A Normal BIT with no inputs still sends a count byte of 0, so the payload is
                    // always four bytes or more for this type.
                    packet_payload.Add(0x00);//no parameters
                }
            }

            // BIT_PACKET_ID fills both id positions that other sends in this class leave at 0.
            Robot_packet_send(Robot_prepare_packet_to_send((int)ApiMessageId.Bit, BIT_PACKET_ID, BIT_PACKET_ID, packet_payload, 0, 0, GlobalVariables.API_MSG_TYPE_UART),5);

            bool success = false;
            // Uses the BIT-specific acknowledge wait instead of Wait_for_acknowledge.
            if (wait_for_ack) success = Wait_for_bit_acknowledge(max_waiting_time);
            else success = true;

            return success;
        }
        //------------------------------------------------------------
        public override bool Dummy(int max_waiting_time = 500)
        {
            // The message id is looked up by the name "Dummy" through Manager instead of from
            // ApiMessageId. The packet has no payload, and the method always waits for an
            // acknowledge.
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Dummy", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, GlobalVariables.API_MSG_TYPE_UART),5);
            return Wait_for_acknowledge(max_waiting_time);
        }
        //-----------------------------------------------------------------------
        //lef:0 ,right:1
        public override bool Drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm, bool stop_button_respond, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            // The byte order is left direction, left pwm, right direction, right pwm, stop flag.
            // This differs from the parameter order, which lists both directions first.
            byte param_stop_button_respond = stop_button_respond ? (byte)1 : (byte)0;
            var packet_payload = new List<byte> { left_direction, left_pwm, right_direction, right_pwm, param_stop_button_respond };
            Robot_packet_send(Robot_prepare_packet_to_send((int)ApiMessageId.drive_motor, 0, 0, packet_payload, 0, 0, GlobalVariables.API_MSG_TYPE_UART),5);
            if (wait_for_ack) return Wait_for_acknowledge(max_waiting_time);
            return true;
        }
        //------------------------------------------------------------
        public override GlobalVariables.LawnOptionsAlternativeInfo Get_lawn_options_alternative_info()
        {
            // Returns a newly constructed default object without contacting the robot.
            return new GlobalVariables.LawnOptionsAlternativeInfo();

        }
        public override bool Send_lawn_options_info(GlobalVariables.LawnOptionsAlternativeInfo lawn_options_alternative_info)
        {
            // Reports success without sending anything.
            return true;
        }

        //------------------------------------------------------------


        public override DataTable Get_operation_events_log_table()
        {
            // Reads 10 log slots. Each field lives at its own base EEPROM id plus the slot index,
            // so slot i reads id base + i for all seven fields.
            DataTable table_events_log = GlobalFunctions.Get_table_with_columns(Operation_events_log_table_columns);
            int num_of_loges = 0;
            for (int i = 0; i < 10; i++)
            {
                DataRow row_events_log = table_events_log.NewRow();
                var date_robot = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_DAYS_COUNTER + i, GlobalVariables.Eeprom_param_values, false);
                var PCB_Days_counter = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_DAYS_COUNTER + i, GlobalVariables.Eeprom_param_values, false);
                var Mowing_deck_height = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_MOWING_DECK_LEVEL + i, GlobalVariables.Eeprom_param_values, false);
                var time_robot = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_OPERATION_TIME + i, GlobalVariables.Eeprom_param_values, false);
                var battery_base_voltage = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_BATTERY_BASE_VOLTAGE + i, GlobalVariables.Eeprom_param_values, false);
                var reason_to_stop = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_OPERATION_STOP_REASON + i, GlobalVariables.Eeprom_param_values, false);
                var Zone = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_ZONES_LIST + i, GlobalVariables.Eeprom_param_values, false);

                // A slot counts as filled only when its date is not -1, the value
                // Erase_operation_log writes. A cleared slot adds no row here; it is padded in
                // later.
                if (date_robot != -1)
                {
                    num_of_loges++;
                    row_events_log[1] = date_robot != -1 ? GlobalFunctions.Convert_date_robot_to_pc(date_robot) : "Not Set";
                    row_events_log[2] = PCB_Days_counter != -1 ? PCB_Days_counter.ToString() : "";
                    // 65535 and, for voltage, 255 are the empty markers written by
                    // Erase_operation_log, so they show as blank or "Not Set".
                    row_events_log[3] = Mowing_deck_height != 65535 ? Mowing_deck_height.ToString() : "";
                    row_events_log[4] = time_robot != 65535 ? GlobalFunctions.Convert_time_minutes_robot_to_pc(time_robot).ToString() : "Not Set";
                    row_events_log[5] = battery_base_voltage != 255 ? battery_base_voltage.ToString() : "Not Set";
                    // Stop reasons at or beyond the length of the name array, including the 0xff
                    // written on erase, show as empty text.
                    row_events_log[6] = reason_to_stop < GlobalVariables.Operation_stop_reason_type_name.Length ? GlobalVariables.Operation_stop_reason_type_name[reason_to_stop] : "";
                    // Zones below 255 index Zone_name directly, so such values must be valid
                    // indexes into it; 255, the erase value, shows "None".
                    row_events_log[7] = Zone < 255 ? GlobalVariables.Zone_name[Zone] : "None";

                    table_events_log.Rows.Add(row_events_log);
                }
            }

            // Rows are sorted by column 1 descending, then column 3 ascending. This happens before
            // padding, so the placeholder rows always end up at the bottom.
            string sortColumn1 = table_events_log.Columns[1].ColumnName;
            string sortColumn2 = table_events_log.Columns[3].ColumnName;
            DataView dv = new DataView(table_events_log);
            dv.Sort = sortColumn1 + " DESC ," + sortColumn2;
            // ToTable copies the sorted view into a new table, which replaces the original.
            table_events_log = dv.ToTable();

            // Pads the table to exactly 10 rows. For example, 3 filled slots give 3 sorted rows
            // followed by 7 placeholder rows.
            for (int i = 0; i < 10 - num_of_loges; i++)
            {
                DataRow row_events_log = table_events_log.NewRow();
                row_events_log[1] = "Not Set";
                row_events_log[2] = "";
                row_events_log[3] = "";
                row_events_log[4] = "Not Set";
                row_events_log[5] = "Not Set";
                row_events_log[6] = "";
                row_events_log[7] = "None";
                table_events_log.Rows.Add(row_events_log);
            }
            // Numbers are written after sorting and padding, so column 0 always runs 1 to 10 in
            // display order rather than by EEPROM slot.
            int a = 0;
            foreach (DataRow row in table_events_log.Rows)
            {
                row[0] = ++a;
            }

            return table_events_log;
        }

        //------------------------------------------------------------
        public override DataTable Get_battery_run_time_log_table()
        {
            // Follows the same read, filter, sort, pad and number steps as the operation log, over
            // BATTERY_RUN_TIME_HISTORY_SIZE slots.
            DataTable table_run_time_log = null;
            table_run_time_log = GlobalFunctions.Get_table_with_columns(Battery_run_time_log_table_columns);
            int num_of_loges = 0;
            for (int i = 0; i < BATTERY_RUN_TIME_HISTORY_SIZE; i++)
            {
                DataRow row_run_time_log = table_run_time_log.NewRow();
                var date_robot = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_DAYS_COUNTER + i, GlobalVariables.Eeprom_param_values, false);
                // The PCB day counters sit in a block 10 ids after the run-time dates, so slot i
                // reads RUN_TIME_LOG_DAYS_COUNTER + 10 + i; the erase method clears the same ids.
                var PCB_Days_counter = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_DAYS_COUNTER + 10 + i, GlobalVariables.Eeprom_param_values, false);
                var time_robot = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_TIME + i, GlobalVariables.Eeprom_param_values, false);
                var battery_base_voltage = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_BATTERY_VOLTAGE + i, GlobalVariables.Eeprom_param_values, false);
                var operation_time_minutes = GlobalFunctions.Get_eeprom_value_by_id((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_OPERATION_TIME + i, GlobalVariables.Eeprom_param_values, false);

                if (date_robot != -1)
                {
                    num_of_loges++;
                    row_run_time_log[1] = date_robot != -1 ? GlobalFunctions.Convert_date_robot_to_pc(date_robot) : "Not Set";
                    row_run_time_log[2] = PCB_Days_counter != -1 ? PCB_Days_counter.ToString() : "Not Set";
                    row_run_time_log[3] = time_robot != 65535 ? GlobalFunctions.Convert_time_minutes_robot_to_pc(time_robot) : "Not Set";
                    // Here the empty marker for battery voltage is 65535, not the 255 used in the
                    // operation log, matching the 0xffff that Erase_battery_run_time_log writes.
                    row_run_time_log[4] = battery_base_voltage != 65535 ? battery_base_voltage.ToString() : "Not Set";
                    row_run_time_log[5] = operation_time_minutes != 65535 ? GlobalFunctions.Convert_time_minutes_robot_to_pc(operation_time_minutes) : "Not Set";

                    table_run_time_log.Rows.Add(row_run_time_log);
                }
            }
            // Sorting again uses column 1 descending and column 3 ascending, here the date and
            // then the time.
            string sortColumn1 = table_run_time_log.Columns[1].ColumnName;
            string sortColumn2 = table_run_time_log.Columns[3].ColumnName;
            DataView dv = new DataView(table_run_time_log);
            dv.Sort = sortColumn1 + " DESC ," + sortColumn2;
            table_run_time_log = dv.ToTable();

            // Padding brings the row count up to BATTERY_RUN_TIME_HISTORY_SIZE, with "Not Set" in
            // every data column.
            for (int i = 0; i < BATTERY_RUN_TIME_HISTORY_SIZE - num_of_loges; i++)
            {
                DataRow row_run_time_log = table_run_time_log.NewRow();
                row_run_time_log[1] = "Not Set";
                row_run_time_log[2] = "Not Set";
                row_run_time_log[3] = "Not Set";
                row_run_time_log[4] = "Not Set";
                row_run_time_log[5] = "Not Set";
                table_run_time_log.Rows.Add(row_run_time_log);
            }
            int a = 0;
            foreach (DataRow row in table_run_time_log.Rows)
            {
                row[0] = ++a;
            }
       
            return table_run_time_log;
        }
        //-------------------------------------------------------------
        public override void Erase_operation_log()
        {
            // The 70 EEPROM writes are bracketed by Robot_check_connection(false) before and
            // (true) after; the battery erase has no such bracket.
            Manager.Robot_check_connection(false);
            for (int i = 0; i < 10; i++)
            {
                // The values written are the empty markers that Get_operation_events_log_table
                // checks: -1 for both day fields, 0xffff for the 16-bit fields and 0xff for the
                // 8-bit ones.
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_DAYS_COUNTER + i, -1);
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_DAYS_COUNTER + i, -1);
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_MOWING_DECK_LEVEL + i, 0xffff);
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_OPERATION_TIME + i, 0xffff);
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_BATTERY_BASE_VOLTAGE + i, 0xff);
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_OPERATION_STOP_REASON + i, 0xff);
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_OPERATION_LOG_ZONES_LIST + i, 0xff);
            }
            Manager.Robot_check_connection(true);
        }
        //------------------------------------------------------------
        public override void Erase_battery_run_time_log()
        {
            // Clears every slot with the markers Get_battery_run_time_log_table checks, including
            // the second day-counter block 10 ids above the dates.
            for (int i = 0; i < BATTERY_RUN_TIME_HISTORY_SIZE; i++)
            {
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_DAYS_COUNTER + i, -1);
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_TIME + i, 0xffff);
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_DAYS_COUNTER + 10 + i, -1);
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_BATTERY_VOLTAGE + i, 0xffff);
                Update_eeprom((int)EepromParameterId.ROBOT_RK_EEPROM_PARAMETER_ID_RUN_TIME_LOG_OPERATION_TIME + i, 0xffff);
            }
        }
        //------------------------------------------------------------
        public override void Get_sd_card_files_name()
        {
            // Sd_card_command is shared state, and later replies are handled in the context of
            // whichever command was stored last.
            Sd_card_command = (GlobalVariables.SdCardCommand.Get_files_name);
            // GlobalVariables.Sd_files is replaced with an empty list before the request goes out,
            // so no names from an earlier listing remain in it.
            GlobalVariables.Sd_files = new List<GlobalVariables.SdFileType>();

            Robot_send_miscellaneous((int)MiscellaneousType.sd_card_manage, new List<byte>() {(byte)Sd_card_command }, false, 500);
        }
        //-------------------------------------------------------------
        public override void Get_sd_card_files_content(List<string> files_name)
        {
            // Restart sets the elapsed time back to zero and keeps the stopwatch running, so
            // timing starts fresh for this batch.
            stop_watch.Start();
            stop_watch.Restart();

            Sd_card_command = GlobalVariables.SdCardCommand.Get_file_content;
            Sd_card_auto_reset_event.Reset();
            foreach (string file_name in files_name)
            {
                Selected_file_name = file_name;
                // The end flag is cleared for each file, so only a signal raised while this file
                // is in progress can end its wait.
                Sd_card_proccess_end = false;
                var packet_payload = new List<byte> { (byte)Sd_card_command };
                UTF8Encoding encoding = new UTF8Encoding();
                // The file name is sent as UTF-8 bytes ending in a 0x00 terminator, after the
                // one-byte command.
                packet_payload.AddRange(encoding.GetBytes(Selected_file_name));
                packet_payload.Add(0x00);

                Robot_send_miscellaneous((int)MiscellaneousType.sd_card_manage, packet_payload, false, 500);
                // Each signal resets the event and checks the end flag. The file is finished when
                // the flag is seen after a signal, or when 4000 ms pass with no signal at all;
                // then the next file starts. A steady stream of signals keeps the wait going with
                // no overall limit.
                while (Sd_card_auto_reset_event.WaitOne(4000))
                {
                    Sd_card_auto_reset_event.Reset();
                    if (Sd_card_proccess_end)
                    {
                        break;
                    }
                }
            }
        }
        //-------------------------------------------------------------
        public override void Delete_sd_card_file(List<string> files_name)
        {
            // Same restart of the shared stopwatch as the content download.
            stop_watch.Start();
            stop_watch.Restart();

            Sd_card_command = GlobalVariables.SdCardCommand.Delete_file;

            foreach (string file_name in files_name)
            {
                Selected_file_name = file_name;
                var packet_payload = new List<byte> { (byte)Sd_card_command };
                UTF8Encoding encoding = new UTF8Encoding();
                packet_payload.AddRange(encoding.GetBytes(file_name));
                packet_payload.Add(0x00);
                // The event is reset before each send, so a signal left over from the previous
                // file is not taken as this file's reply.
                Sd_card_auto_reset_event.Reset();
                Robot_send_miscellaneous((int)MiscellaneousType.sd_card_manage, packet_payload, false, 500);
                // The result of the wait is not checked. After 4000 ms with no reply the loop
                // simply moves on to the next file.
                Sd_card_auto_reset_event.WaitOne(4000);
            }
        }
        public override void debug_enable_disable(bool enable)
        {
            // The first byte is the enable flag as 0 or 1.
            var packet_payload = new List<byte>();
            packet_payload.Add(Convert.ToByte(enable));
            // The second byte depends on the robot's connection: 0 for BLE, 6 for USB or serial
            // port. Any other connection type sends only the one-byte flag.
            if (Manager.Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.BLE)
                packet_payload.Add(Convert.ToByte(0));
            else if (Manager.Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.USB || Manager.Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.Serial_port)
                packet_payload.Add(Convert.ToByte(6));

            // Uses miscellaneous id 66 directly, with Robot_send_miscellaneous's default remaining
            // arguments.
            Robot_send_miscellaneous(66, packet_payload);
        }

        public override void Remote_control_enable(bool mow_enable, bool down_enable, bool up_enable, bool right_enable, bool left_enable)
        {
            // Only every third call sends a packet. After a send the interval returns to 0, so
            // with a starting value of 0 the third, sixth, ninth call and so on transmit.
            remote_control_interval++;
            if (remote_control_interval % 3 == 0 || remote_control_interval==0)
            {
                int mode = 1;
                byte value = 0;
                byte drive_direction = 255;
                byte drive_speed = 100;
                byte mow_enable_int = mow_enable ? (byte)1 : (byte)0;

                // Diagonals are checked before single directions, and up before down. Up and down
                // held together with right therefore give the up-right heading, and up and down
                // alone give plain up.
                if (up_enable & right_enable)//up_right_direction
                    drive_direction = 22;
                else if (up_enable & left_enable)//up_left_direction
                    drive_direction = 157;
                else if (down_enable & right_enable)//down_right_direction
                    drive_direction = 67;
                else if (down_enable & left_enable)//down_left_direction
                    drive_direction = 112;
                else if (up_enable)//up_direction
                    drive_direction = 0;
                else if (right_enable)//right_direction
                    drive_direction = 45;
                else if (left_enable)//left_direction
                    drive_direction = 135;
                else if (down_enable)//down_direction
                    drive_direction = 90;

                // With no direction pressed, the heading stays 255 and the speed is forced to 0.
                // Any heading sends speed 100.
                if (drive_direction == 255)//stop robot
                    drive_speed = 0;


                // For example, with mow on and a safety counter of 5, value is 0x02 | 0x04 | 0x50
                // = 0x56.
                value |= (byte)(mow_enable_int << 1);//bit 1 - Mowing control
                value |= (byte)(mode << 2);//bit 2-1 - Remote control mode. 0 -> none, 1 -> by heading, 2 -> by nitchin, 3 -> by auto
                // The rolling safety counter fills the bits from bit 4 up, above the two mode bits.
                // It stays within 0 to 14, so the largest shifted value is 14 << 4 = 224, which
                // fits in the byte beside the mode and mow bits.
                value |= (byte)(Remote_control_safety_counter << 4);

                // The payload is five bytes: control flags, heading, speed and two zero bytes.
                var packet_payload = new List<byte> { value, drive_direction, drive_speed, 0, 0 };
                // The message id is looked up by name through Manager, and this send passes 10
                // where the other sends pass 5.
                Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("remote_control", GlobalVariables.DeviceType.Robot), 0, 0, packet_payload, 0, 0, GlobalVariables.API_MSG_TYPE_UART),10);
                // The counter advances only when a packet is sent, so each sent packet carries the
                // next counter value.
                Remote_control_safety_counter++;

                if (Remote_control_safety_counter >= 15)
                    Remote_control_safety_counter = 0;

                if (remote_control_interval % 3 == 0)
                    remote_control_interval = 0;
            }
        }

    }
}
