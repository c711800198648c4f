/*
 * Runs multi-step robot service procedures on the shared static Manager state: mainboard
 * replacement, firmware programming, ROM CRC checks, and smaller EEPROM, Bluetooth, SD card, log
 * and lawn-option requests. Most methods send a request through Robot_api and read results from
 * shared objects such as Robot_info, GlobalVariables and the RobotAPI response tables. Outcomes
 * are reported by publishing events and calling Proccess_update. Mainboard replacement needs the
 * robot settings to be loaded first. It then writes the robot serial number and a version value
 * from the priority service into EEPROM, and waits for the Bluetooth link to return. Enum member
 * names passed as strings are turned into protocol indexes with Get_index_of_enum_value.
 */
using Server.API;
using Server.Events;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// procedure that Control Mainboard replacement process
        /// </summary>
        public static Task Robot_mainboard_replacement(string serial_number)
        {
            // Holds the message for the final MainboardReplecementEvent. It starts empty so the
            // catch block can still publish whatever message the procedure had reached, or an
            // empty one.
            string result = string.Empty;
            try
            {
                // Logs the mainboard serial number currently held in Robot_info. That value is
                // read again from EEPROM below, so this log line may show an older value.
                Logger.Log.InfoFormat("Start, Robot serial- {0}, Mainboard_serial_number - {1}", serial_number, Robot_info.Mainboard_serial_number);
                /// Read eeprom parameters start
                if (!GlobalVariables.Received_all_robot_settings)
                {
                    // Settings must be loaded before any replacement step. One fetch is attempted,
                    // and the flag is checked again afterwards instead of relying on a return
                    // value.
                    Get_robot_settings(200, LONG_TIME_FOR_ROBOT_RESPONSE);
                    if (!GlobalVariables.Received_all_robot_settings)
                    {
                        // Every failure branch in this method does the same three things: publish
                        // the message in a MainboardReplecementEvent, mark the process finished
                        // with that message, and return.
                        result = "Upload settings proccess failed, Please try again.";
                        Publish(new MainboardReplecementEvent(result, false, false));
                        Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, result);
                        return null;
                    }
                }

                // The same index is passed as both start and end, so only the mainboard serial
                // number string is requested. The check that follows relies on this read having
                // refreshed Robot_info.Mainboard_serial_number.
                int string_id_index = Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER");
                if (!Get_robot_eeprom_strings(string_id_index, string_id_index, LONG_TIME_FOR_ROBOT_RESPONSE) || Robot_info.Mainboard_serial_number == string.Empty)
                {
                    result = "The mainboard replacement process has failed due to a missing mainboard serial number.";
                    Logger.Log.InfoFormat("Mainboard Replacement - can't get mainboard serial number from index {0}!", string_id_index);
                    Publish(new MainboardReplecementEvent(result, false, false));
                    Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, result);
                    return null;
                }
                // A serial made of sixteen characters, each with code 255, is rejected the same
                // way as an empty one. The user sees the same message, but this case is logged as
                // an error.
                if (Robot_info.Mainboard_serial_number == ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString() + ((char)255).ToString())
                {
                    result = "The mainboard replacement process has failed due to a missing mainboard serial number.";
                    Logger.Log.Error("Mainboard Replacement - can't get mainboard serial number");
                    Publish(new MainboardReplecementEvent(result, false, false));
                    Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, result);
                    return null;
                }
                // Sends the robot serial, the robot type as a number, and the mainboard version
                // and serial to the priority service. The string it returns decides the next
                // steps, and it is later parsed as the software version number.
                result = PriorityAPI.Update_priority_parameters(serial_number, Robot_info.Robot_type.GetHashCode(), Robot_info.Mainboard_version, Robot_info.Mainboard_serial_number, PriorityAPI.PriorityUpadateParamsProcedure.Mainboard_replacement);

                Logger.Log.InfoFormat("Mainboard_replacement_result - {0}", result);
                // An empty reply, or a reply containing the unsuccessful-procedure text, stops the
                // process here. The reply itself becomes the user message.
                if (result == string.Empty || result.Contains("Replacement procedure was: Unsuccessful"))
                {
                    Publish(new MainboardReplecementEvent(result, false, false));
                    Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, result);
                    return null;
                }

                // Writes the robot's own serial number into the robot serial EEPROM string on the
                // new board.
                int api_eeprom_string_id_robot_serial_number_index = Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER");
                if(!Robot_api.Robot_set_eeprom_string(api_eeprom_string_id_robot_serial_number_index, serial_number))
                {
                    result = "The mainboard replacement process has failed." + Environment.NewLine + "Please try again";
                    Logger.Log.Debug("Set eeprom string fail 1");
                    Publish(new MainboardReplecementEvent(result, false, false));
                    Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, result);
                    return null;
                }
                int api_eeprom_param_software_version_index = Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_SOFTWARE_VERSION");
                // The service reply must be a plain unsigned number. For example, "5" gives 5. Any
                // other text throws, and the catch block at the end then reports the exception
                // message.
                uint software_version = uint.Parse(result);
                Logger.Log.InfoFormat("Software_version - {0}", software_version);
                // Stores the parsed number as the software version EEPROM parameter. The parameter
                // index is passed as a byte in this call.
                if(!Robot_api.Robot_set_eeprom_param((byte)api_eeprom_param_software_version_index, software_version, false, LONG_TIME_FOR_ROBOT_RESPONSE))
                {
                    result = "The mainboard replacement process has failed." + Environment.NewLine + "Please try again";
                    Logger.Log.Error("Set eeprom string fail 2");
                    Publish(new MainboardReplecementEvent(result, false, false));
                    Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, result);
                    return null;
                }
                // Only RX robots must answer a telemetry request within the short timeout. The
                // event is reset first so that an earlier signal cannot satisfy this wait.
                if (Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot)
                {
                    Robot_api.Api_params_returned.Reset();
                    Robot_api.Robot_get_telemetry();
                    if(!Robot_api.Api_params_returned.WaitOne(SHORT_TIME_FOR_ROBOT_RESPONSE))
                    {
                        result = "The mainboard replacement process has failed." + Environment.NewLine + "Please try again";
                        Logger.Log.ErrorFormat("RX get telemetry failed");
                        Publish(new MainboardReplecementEvent(result, false, false));
                        Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, result);
                        return null;
                    }
                }
                
                // RS, RC and RK robots get a hardware factory default followed by a long pause. RX
                // and RT robots get a robot model id written instead. Any other type, including
                // None, ends the process with "Invalid Robot Type".
                switch(Robot_info.Robot_type)
                {
                    case GlobalVariables.RobotType.RS_robot:
                    case GlobalVariables.RobotType.RC_robot:
                    case GlobalVariables.RobotType.RK_robot:
                        Robot_factory_default(RobotAPI.FactoryDefaultType.Factory_default_hardware);
                        Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);
                        break;
                    case GlobalVariables.RobotType.RX_robot:
                        int api_eeprom_param_robot_model_id_index = Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ROBOT_MODEL_ID");
                        // The model id equals the version up to 3 and is one less above that. So 2
                        // gives 2, 3 gives 3, 4 gives 3 and 7 gives 6.
                        uint robot_model_id = software_version;
                        if (software_version > 3)
                            robot_model_id = software_version - 1;
                        if(!Robot_api.Robot_set_eeprom_param(api_eeprom_param_robot_model_id_index, robot_model_id, false, LONG_TIME_FOR_ROBOT_RESPONSE))
                        {
                            result = "The mainboard replacement process has failed." + Environment.NewLine + "Please try again";
                            Publish(new MainboardReplecementEvent(result, false, false));
                            Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, result);
                            return null;
                        }
                        break;
                    case GlobalVariables.RobotType.RT_robot:
                        // Repeats the RX derivation using separate variable names, because all
                        // case blocks share one switch scope.
                        int api_eeprom_param_robot_model_id_index1 = Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ROBOT_MODEL_ID");
                        uint robot_model_id1 = software_version;
                        if (software_version > 3)
                            robot_model_id1 = software_version - 1;
                        if (!Robot_api.Robot_set_eeprom_param(api_eeprom_param_robot_model_id_index1, robot_model_id1, false, LONG_TIME_FOR_ROBOT_RESPONSE))
                        {
                            result = "The mainboard replacement process has failed." + Environment.NewLine + "Please try again";
                            Publish(new MainboardReplecementEvent(result, false, false));
                            Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, result);
                            return null;
                        }
                        break;
                    case GlobalVariables.RobotType.None:
                    default:
                        result = "Invalid Robot Type";
                        Publish(new MainboardReplecementEvent(result, false, false));
                        Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, result);
                        return null;
                }
                Logger.Log.InfoFormat("Set ble device name begin - serial number {0}", serial_number);
                // RK robots use Robot_set_ble_name, which is two timed sends. Every other type
                // that reaches this point goes through the three reconnect rounds below.
                if (Robot_info.Robot_type == GlobalVariables.RobotType.RK_robot)
                {
                    Robot_set_ble_name();
                }
                else
                {
                    // In each pass, one miscellaneous command is sent, then the BLE link is polled
                    // up to 20 times. Each poll sleeps wait_time and then waits up to wait_time,
                    // so one pass can take about 40 times wait_time plus the surrounding sleeps.
                    int wait_time = ROBOT_TELEMETRY_DEFAULT_TIME;
                    int retry = 20;
                    bool ble_connected = false;
                    // A round ends as soon as BLE connects. Otherwise it repeats only while no
                    // UART connection appears within wait_time. For RX robots the loop condition
                    // is always false, so they get exactly one pass per round.
                    do
                    {
                        Thread.Sleep(wait_time);
                        Robot_miscellaneous("bluetooth_mainboard_serial_number", new List<byte>());
                        for (int i = 0; i < retry; i++)
                        {
                            Thread.Sleep(wait_time);
                            if (Robot_api.Wait_for_ble_connection(wait_time))
                            {
                                ble_connected = true;
                                break;
                            }
                        }
                        if (ble_connected)
                            break;
                        Thread.Sleep(wait_time);
                    }
                    while (!Robot_api.Wait_for_uart_connection(wait_time) && !(Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot));
                    Thread.Sleep(wait_time);
                    // Clears the flag so the next round's break test starts from false and is not
                    // carried over from the previous round.
                    ble_connected = false;
                    // The second round sends the device name command instead of the mainboard
                    // serial number command, with the same retry rules.
                    do
                    {
                        Thread.Sleep(wait_time);
                        Robot_miscellaneous("bluetooth_device_name", new List<byte>());
                        for (int i = 0; i < retry; i++)
                        {
                            Thread.Sleep(wait_time);
                            if (Robot_api.Wait_for_ble_connection(wait_time))
                            {
                                ble_connected = true;
                                break;
                            }
                        }
                        if (ble_connected)
                            break;
                        Thread.Sleep(wait_time);
                    }
                    while (!Robot_api.Wait_for_uart_connection(wait_time) && !(Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot));
                    Thread.Sleep(wait_time);
                    ble_connected = false;
                    // The third round sends the device name command again, with the same 20 polls
                    // and the same UART and RX exit rules.
                    do
                    {
                        Thread.Sleep(wait_time);
                        Robot_miscellaneous("bluetooth_device_name", new List<byte>());
                        for (int i = 0; i < retry; i++)
                        {
                            Thread.Sleep(wait_time);
                            if(Robot_api.Wait_for_ble_connection(wait_time))
                            {
                                ble_connected = true;
                                break;
                            }
                        }
                        if (ble_connected)
                            break;
                        Thread.Sleep(wait_time);
                    }
                    while (!Robot_api.Wait_for_uart_connection(wait_time) && !(Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot));
                }
                Logger.Log.InfoFormat("Set ble device name finished - serial number {0}", serial_number);
                // Builds the success text with a calibration list that depends on the robot type.
                // RT robots match no branch, so their text ends after the "must be executed"
                // header.
                result = "Mainboard Replacement procedure Finished Successfully." + Environment.NewLine + 
                            "Factory default hardware was done." + Environment.NewLine +
                            "Note: These Calibrations must be executed:" + Environment.NewLine;
                if (Robot_info.Robot_type == GlobalVariables.RobotType.RS_robot)
                {
                    result += "1. Wire Calibration." + Environment.NewLine +
                        "2. Front Wheel Calibration." + Environment.NewLine +
                        "3. Bumper Calibration." + Environment.NewLine +
                        "4. Tilt Calibration.";
                }
                else if (Robot_info.Robot_type == GlobalVariables.RobotType.RC_robot)
                {
                    result += "1. Wire Calibration." + Environment.NewLine +
                        "2. Front Wheel Calibration." + Environment.NewLine +
                        "3. Tilt Calibration.";
                }
                else if (Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot)
                {
                    result += "1. Drive Calibration." + Environment.NewLine;
                }
                else if (Robot_info.Robot_type == GlobalVariables.RobotType.RK_robot)
                {
                    result += "1. Wire Calibration." + Environment.NewLine +
                              "2. Bumper Calibration." + Environment.NewLine +
                              "3. Tilt Calibration." + Environment.NewLine +
                              "4. Deck Level Sensor Calibration.";
                }
                // After the reset, the steps run in this order: publish success, report the
                // calibration state, read the EEPROM strings from 0 with end index -1, then close
                // the process with an empty message.
                Robot_reset(true);
                Publish(new MainboardReplecementEvent(result, false, false));
                Robot_check_calibration_state();
                Get_robot_eeprom_strings(0, -1, LONG_TIME_FOR_ROBOT_RESPONSE);
                Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, "");
            }
            catch (Exception ex)
            {
                // An exception closes the process with its own message. The published event,
                // however, carries the last value of result, which may be an earlier step's text
                // or empty.
                Proccess_update(GlobalVariables.ProcessType.Mainboard_replacement, true, ex.Message);
                Publish(new MainboardReplecementEvent(result, false, false));
                Catch_exception(ex, "Robot_mainboard_replacement");
            }
            return null;
        }
        
        /// <summary>
        /// procedure that Control software programming process
        /// </summary>
        public static async Task<Dictionary<int, int>> Robot_programming(GlobalVariables.RobotType robot_type, string baud_rate, string path = null, string com_port = null, bool verify = false)
        {
            // Maps result keys to result codes. For RK robots, keys 0, 1 and 3 are labelled
            // Controller, Monitor and UI below. Early failures return one entry, 4→7 or 1→7,
            // without any programming.
            Dictionary<int, int> result = new Dictionary<int, int>();
            // With no baud rate given, the communication device's current baud rate is used as
            // text.
            if (baud_rate == null) baud_rate = Robot_api.Communication_device.Get_baudrate().ToString();
            // If no usable path is given, the file named by
            // Robot_info.Software_update_version_path is taken from the local "Software Versions"
            // folder. It is downloaded first when it is absent or zero length.
            if (path == null || !File.Exists(path))
            {
                try
                {
                    string software_version_file_name = Path.GetFileName(Robot_info.Software_update_version_path);
                    // This assigns a Manager member rather than a local, so the chosen path stays
                    // visible to other Manager code after the call.
                    software_version_local_full_path = Application_local_folder_path + "Software Versions\\" + software_version_file_name;
                    if(!File.Exists(software_version_local_full_path) || new FileInfo(software_version_local_full_path).Length == 0)
                    {
                        long server_software_version_size = 0;
                        // If the file still has zero length after the download, the method
                        // publishes "File is missing." to the progress bar and returns {4:7}
                        // without calling Proccess_update.
                        await File_download_http(Robot_info.Software_update_version_path, software_version_local_full_path);
                        server_software_version_size = new FileInfo(software_version_local_full_path).Length;
                        if (server_software_version_size == 0)
                        {
                            Publish(new UpdateProgressBarEvent(GlobalVariables.ProcesState.file_download, 0, "File is missing."));
                            result.Add(4, 7);
                            return result;
                        }
                        else
                            Publish(new UpdateProgressBarEvent(GlobalVariables.ProcesState.file_download, 0, "File downloading"));
                    }
                    path = software_version_local_full_path;
                }
                catch (Exception)
                {
                    // Any exception while locating or downloading the file gives {1:7}. Unlike the
                    // zero-length case, this path also sends a ProgrammingResponseEvent and closes
                    // the process.
                    Publish(new ProgrammingResponseEvent(false, "File is missing"));
                    Proccess_update(GlobalVariables.ProcessType.Programming, false, "File is missing");
                    result.Add(1, 7);
                    return result;
                }
            }
            // Whatever programming returns, programmer mode is turned off, periodic communication
            // is restarted, and EEPROM strings 0 to 3 are read again.
            result = await Programming_new_software_verion(robot_type, baud_rate, path, com_port);

            Robot_api.Communication_device.Set_programmer_mode(false);
            Robot_enable_periodic_communication(true, 0);
            Get_robot_eeprom_strings(0, 3, LONG_TIME_FOR_ROBOT_RESPONSE);
            bool pass = true;
            // pass becomes false at the first entry that is not a success. For RK robots,
            // SuccessWithVerificationFail also counts as success. An empty dictionary leaves pass
            // true.
            foreach (KeyValuePair<int, int> item in result)
            {
                if (robot_type == GlobalVariables.RobotType.RK_robot)
                {
                    if (item.Value != (int)RkSoftwareProgrammer.RkSoftwareProgrammerResultType.Success && item.Value != (int)RkSoftwareProgrammer.RkSoftwareProgrammerResultType.SuccessWithVerificationFail)
                    {
                        pass = false;
                        break;
                    }
                }
                else{
                    if (item.Value != (int)RobotSoftwareProgrammer.RobotSoftwareProgrammerResultType.Success)
                    {
                        pass = false;
                        break;
                    }
                }
            }
            // The summary text is built only for RK robots; every other type closes the process
            // with an empty string. Casting to the enum prints its name, for example "Controller -
            // Success".
            string programming = "";
            if (robot_type == GlobalVariables.RobotType.RK_robot)
            {
                if (result.ContainsKey(0)) programming = programming + "Controller - " + (RkSoftwareProgrammer.RkSoftwareProgrammerResultType)result[0] + Environment.NewLine;
                if (result.ContainsKey(1)) programming = programming + "Monitor - " + (RkSoftwareProgrammer.RkSoftwareProgrammerResultType)result[1] + Environment.NewLine;
                if (result.ContainsKey(3)) programming = programming + "UI - " + (RkSoftwareProgrammer.RkSoftwareProgrammerResultType)result[3];
            }
            Proccess_update(GlobalVariables.ProcessType.Programming, pass, programming);
            return result;
        }

        public static void Robot_remote_control(bool mow_enable, bool down_enable, bool up_enable, bool right_enable, bool left_enable)
        {
            // Passes the five movement and mow flags to Robot_api unchanged.
            Robot_api.Remote_control_enable(mow_enable, down_enable, up_enable, right_enable, left_enable);
        }


        public static bool Robot_set_gsm_enable_flag(bool gsm_enable, int max_retry = 3)
        {
            // The gsm_enable flag is written as the EEPROM value 1 or 0.
            uint param_value = gsm_enable ? (uint)1 : (uint)0;
            short param_index = (short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM");
            // Each attempt writes the value, waits 400 ms, requests a read-back and compares it
            // with RobotAPI.Requested_eeprom_param_value. It returns true on the first match and
            // false after max_retry attempts. A max_retry of zero or less returns false without
            // sending anything.
            for (int i = 0; i < max_retry; i++)
            {
                Robot_api.Robot_set_eeprom_param(param_index, param_value, false, LONG_TIME_FOR_ROBOT_RESPONSE);
                Thread.Sleep(400);
                Robot_api.Robot_get_eeprom_param(param_index);
                if (RobotAPI.Requested_eeprom_param_value == param_value)
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Procedure that control the Verification type = Verify ROM CRC and Test software ROM CRC
        /// </summary>
        public static void Robot_check_rom_crc()
        {
            // With no stored CRC, a failure event is published first. The read and comparison
            // still run afterwards, so listeners can receive two events.
            if (!Robot_info.Rom_crc.HasValue)
                Publish(new RomCrcTestEvent(false, 0, "Unknown Rom CRC"));
            bool get_rom_crc = false;
            // Tries the ROM CRC request up to three times and stops at the first success.
            for (int i = 0; i < 3; i++)
            {
                if (Robot_api.Robot_get_rom_crc(true, ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME))
                {
                    get_rom_crc = true;
                    break;
                }
            }
            // The robot's CRC is taken from the first parameter of the stored rom_memory_test
            // response and cast to int. Compared with the nullable Rom_crc, a null stored value
            // never matches and ends as a mismatch.
            int get_rom_crc_int = (int)Robot_api.Response_info[Get_api_message_id("rom_memory_test", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter;
            if (!get_rom_crc)
                Publish(new RomCrcTestEvent(false, get_rom_crc_int, "No Connection to Robot", get_rom_crc));
            else if (Robot_info.Rom_crc == get_rom_crc_int)
                Publish(new RomCrcTestEvent(true, get_rom_crc_int, "", get_rom_crc));
            else
                Publish(new RomCrcTestEvent(false, get_rom_crc_int, "", get_rom_crc));
        }

        /// <summary>
        /// Procedure that control the Verification type = Prepare ROM CRC  
        /// </summary>
        public static void Robot_get_rom_crc()
        {
            // Rom_crc stays null if all three requests fail, so listeners receive the event with
            // no value in that case.
            GeneralEvent robot_general_event = new GeneralEvent();
            robot_general_event.Send_rom_crc = true;
            robot_general_event.Rom_crc = null;
            for (int i = 0; i < 3; i++)
            {
                if (Robot_api.Robot_get_rom_crc(true, ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME))
                {
                    robot_general_event.Rom_crc = (int)Robot_api.Response_info[Get_api_message_id("rom_memory_test", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter;
                    break;
                }
            }

            
            Publish(robot_general_event);
        }

        /// <summary>
        /// With parameters null, the loop runs over an empty list. For "Eeprom_param_set", each
        /// value is expanded by Convert_long_value_to_byte_array. For other messages only the low
        /// byte is kept, so 300 becomes 44.
        /// </summary>
        public static byte[] Robot_api_message(string api_message_name, List<uint> parameters = null, int parameter_id = 0, byte bitmap = 0, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            List<byte> api_parameters = new List<byte>();
            int api_message_id = Get_index_of_enum_value("ApiMessageId", api_message_name);
            foreach (uint parameter in parameters ?? new List<uint>())
            {
                if (api_message_name == "Eeprom_param_set")
                {
                    api_parameters.AddRange(GlobalFunctions.Convert_long_value_to_byte_array(parameter).ToList());
                }
                else
                {
                    api_parameters.Add((byte)parameter);
                }
            }
            return Robot_api.Robot_send_api_message(api_message_id, api_parameters, parameter_id, bitmap, wait_for_ack, max_waiting_time);
        }
        public static void Robot_check_calibration_state()
        {
            // Publishes the calibration state as Robot_api currently returns it.
            Publish(new CalibrationStateEvent(Robot_api.Get_calibrations_state()));
        }

        /// <summary>
        /// Both commands are sent even if the first one fails, with waiting_time ms between them.
        /// The result is true only when both sends succeed.
        /// </summary>
        public static bool Robot_set_ble_name(int waiting_time = 5000)
        {
            bool result = true;
            if(!Robot_api.Robot_send_miscellaneous(Get_index_of_enum_value("MiscellaneousType", "bluetooth_mainboard_serial_number"), new List<byte>(), false, SHORT_TIME_FOR_ROBOT_RESPONSE))
                result = false;            
            Thread.Sleep(waiting_time);
            if (!Robot_api.Robot_send_miscellaneous(Get_index_of_enum_value("MiscellaneousType", "bluetooth_device_name"), new List<byte>(), false, SHORT_TIME_FOR_ROBOT_RESPONSE))
                result = false;
            return result;
        }
        /// <summary>
        /// Only RS, RC and RK robots send the two-byte command. None, RT and any type not listed,
        /// such as RX, do nothing.
        /// </summary>
        public static void Set_signal_type(GlobalVariables.SignalTypes signal_type)
        {
            switch (Robot_info.Robot_type)
            {
                case GlobalVariables.RobotType.RS_robot:
                case GlobalVariables.RobotType.RC_robot:
                case GlobalVariables.RobotType.RK_robot:
                    // signal_type, band_pass_filter_gain
                    Robot_miscellaneous("coprocessor_set_wire_signal_type", new List<byte> { (byte)signal_type.GetHashCode(), 60 });
                    break;
                case GlobalVariables.RobotType.None:
                    break;
                case GlobalVariables.RobotType.RT_robot:
                    
                    break;
            }
        }

        public static void Get_sd_card_files_name()
        {
            // Both SD card reads first call Robot_enable_periodic_communication(true, 25000) and
            // only then send the request. Deletion below skips that step.
            Robot_enable_periodic_communication(true, 25000);
            Robot_api.Get_sd_card_files_name();
        }

        public static void Get_sd_card_files_content(string file_name)
        {
            Robot_enable_periodic_communication(true, 25000);
            // The single name is wrapped in a list because the Robot_api call takes a list of file
            // names.
            List<string> files_name = new List<string> { file_name };
            Robot_api.Get_sd_card_files_content(files_name);
        }

        public static void Delete_sd_card_files(List<string> files_name)
        {
            Robot_api.Delete_sd_card_file(files_name);
        }
        /// <summary>
        /// Polls Robot_dummy with the short timeout and yields 10 ms between polls. It stops when
        /// the robot answers or after max_waiting_time ms, and -1 means no limit.
        /// </summary>
        public static async Task Wait_for_robot_response(bool publish_response = true, int max_waiting_time = 60000)
        {
            try
            {
                Stopwatch waiting_time = new Stopwatch();
                waiting_time.Restart();
                while (!Robot_dummy(SHORT_TIME_FOR_ROBOT_RESPONSE) && (max_waiting_time == -1 || waiting_time.ElapsedMilliseconds < max_waiting_time))
                {
                    await Task.Delay(10);
                }
                waiting_time.Stop();
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Wait_for_robot_response");
            }
            // The event is published even after a timeout or an exception, so receiving it does
            // not mean the robot answered.
            if(publish_response)
                Publish(new RobotResponseEvent());
        }

        public static List<GlobalVariables.SoftwareVerions> Get_software_version_table()
        {
            // Never returns null; when no table is loaded, callers get a new empty list.
            if (GlobalVariables.Software_version_table != null) return GlobalVariables.Software_version_table; else return new List<GlobalVariables.SoftwareVerions>();
        }

        public static void Erase_operation_log_data()
        {
            // Erases the log on the robot, reads the EEPROM parameters again, then publishes both
            // log tables together.
            Robot_api.Erase_operation_log();
            Get_robot_eeprom_parameters(false, 0, -1, -1, 200);
            Publish(new OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(), Robot_api.Get_battery_run_time_log_table()));
        }

        public static void Erase_battery_run_time_log_data()
        {
            // Same order as the operation log erase: erase the battery run time log, read the
            // EEPROM parameters again, then publish both tables.
            Robot_api.Erase_battery_run_time_log();
            Get_robot_eeprom_parameters(false, 0, -1, -1, 200);
            Publish(new OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(), Robot_api.Get_battery_run_time_log_table()));
        }
        
        public static void Get_lawn_options_data()
        {
            // Publishes the lawn options table, its info and its alternative info together in one
            // event.
            Publish(new LawnOptionsResponseEvent(Robot_api.Get_lawn_options_table(), Robot_api.Get_lawn_options_info(), Robot_api.Get_lawn_options_alternative_info()));
        }

        public static void Get_operation_log_data()
        {
            Publish(new OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(), Robot_api.Get_battery_run_time_log_table()));
        }

        /// <summary>
        /// The two overloads differ only by info type, and each forwards to the matching Robot_api
        /// overload.
        /// </summary>
        public static bool Send_lawn_options_data(GlobalVariables.LawnOptionsInfo lawn_options_info)
        {
            return Robot_api.Send_lawn_options_info(lawn_options_info);
        }

        public static bool Send_lawn_options_data(GlobalVariables.LawnOptionsAlternativeInfo lawn_options_alt_info)
        {
            return Robot_api.Send_lawn_options_info(lawn_options_alt_info);
        }
        public static bool Save_user_setting()
        {
            try
            {
                // Copies each user setting's value from the EEPROM parameter whose id equals the
                // setting's Param_index. Any exception returns false and leaves the settings
                // already copied in place.
                for (int i = 0; i < GlobalVariables.User_settings_dictionary.Count(); i++)
                    GlobalVariables.User_settings_dictionary[i].Param_value = GlobalVariables.Eeprom_param_values.Find(eeprom => eeprom.Parameter_id == GlobalVariables.User_settings_dictionary[i].Param_index).Parameter_value;
                return true;
            }
            catch (Exception ex)
            {
                Catch_exception(ex, "Save_user_setting");
                return false;
            }
        }

        #region private functions

        private static bool Find_robot_configuration()
        {
            // Works only when a version table exists and the robot is connected; otherwise it
            // returns false.
            if (GlobalVariables.Software_version_table != null && Robot_info.Is_connected)
            {
                try
                {
                    // Picks the first entry with the same numeric robot type whose mainboard
                    // versions include this board's version. With no match, the existing
                    // configuration is kept, but the event is still published and true is
                    // returned.
                    GlobalVariables.SoftwareVerions matching_software_version = GlobalVariables.Software_version_table.Find(software_version => software_version.Robot_type == Robot_info.Robot_type.GetHashCode() && software_version.Mainboard_versions.Contains(Robot_info.Mainboard_version));
                    if (matching_software_version != null && matching_software_version.Configuration != null)
                        Robot_info.Robot_configuration = matching_software_version.Configuration;
                    Publish(new RobotConfigurationEvent(Robot_info.Robot_type, Robot_info.Robot_configuration));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Flattens the message parameters into byte positions. range1 gets consecutive byte
        /// indexes and range2 gets the matching byte values. For example, a Byte followed by a
        /// Short uses indexes 0, then 1 and 2.
        /// </summary>
        public static string Get_testing_param_to_change(int api_message_id, GlobalVariables.ApiMessageCommandType Selected_api_message)
        {
            List<GlobalVariables.DBComplexStringParse> modifed_params = new List<GlobalVariables.DBComplexStringParse>();
            GlobalVariables.DBComplexStringParse complex_param;
            int range_id = 0;
            foreach (GlobalVariables.ApiMessageParameterType api_param in Selected_api_message.Parameters)
            {
                complex_param = new GlobalVariables.DBComplexStringParse();
                switch (api_param.Type)
                {
                    case GlobalVariables.ApiMessageParameterType.ParameterType.Byte:
                        complex_param.range1.Add(range_id);
                        complex_param.range2.Add(api_param.Calculated_value);
                        range_id += 1;
                        break;
                    case GlobalVariables.ApiMessageParameterType.ParameterType.Short:
                        for (int j = 0; j < 2; j++)
                        {
                            complex_param.range1.Add(range_id);
                            range_id += 1;
                        }
                        // The value is split into two bytes by the helper, and range2 keeps them
                        // in the order the helper returns.
                        byte[] short_data = GlobalFunctions.Convert_short_value_to_byte_array((short)api_param.Calculated_value);
                        complex_param.range2.Add(short_data[0]);
                        complex_param.range2.Add(short_data[1]);
                        break;
                    case GlobalVariables.ApiMessageParameterType.ParameterType.Long:
                        for (int j = 0; j < 4; j++)
                        {
                            complex_param.range1.Add(range_id);
                            range_id += 1;
                        }
                        // The value is cast to uint and split into four bytes, which are stored in
                        // the helper's order alongside four consecutive indexes.
                        byte[] long_data = GlobalFunctions.Convert_long_value_to_byte_array((uint)api_param.Calculated_value);
                        complex_param.range2.Add(long_data[0]);
                        complex_param.range2.Add(long_data[1]);
                        complex_param.range2.Add(long_data[2]);
                        complex_param.range2.Add(long_data[3]);
                        break;
                }
                modifed_params.Add(complex_param);
            }
            // Parameters of other types still add an empty entry to the list, but no byte index is
            // used for them.
            return GlobalFunctions.Convert_db_complex_list_to_string(modifed_params);
        }
        #endregion
    }
}
