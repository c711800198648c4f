using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Management;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using Server.Events;
using System.Windows.Forms;
using Newtonsoft.Json;
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// This function load the table "Departure Disable Reasons" from Database, and publish the with Publish function
        /// </summary>
        public static void Get_departure_disable_reasons_table(string columns = "*", string condition = "")
        {
            /// Database query
            DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Departure Disable Reasons]" + condition, 240);
            Publish(new LanguageTableEvent(null, null, null, null, data_table), false);
        }

        /// <summary>
        /// This function load the table "Operation Stop States" from Database, and publish the with Publish function
        /// </summary>
        public static void Get_operation_stop_states_table(string columns = "*", string condition = "")
        {
            /// Database query
            DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Operation Stop States]" + condition, 240);
            Publish(new LanguageTableEvent(null, null, null, null, null, null, null, null, data_table), false);
        }

        /// <summary>
        /// This function load the table "Operation Stop Event Types" from Database, and publish the with Publish function
        /// </summary>
        public static void Get_operation_stop_event_types_table(string columns = "*", string condition = "")
        {
            /// Database query
            DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Operation Stop Event Types]" + condition, 240);
            Publish(new LanguageTableEvent(null, null, null, null, null, null, null, null, null, data_table), false);
        }

        /// <summary>
        /// This function load the table "Software Version" from Database, and publish the with Publish function
        /// </summary>
        public static void Get_software_version_table(string columns = "*", string condition = "")
        {
            Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
            /// Database query
            DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [Software Version]" + condition, 240);
            Publish(new ServerSettingEvent(data_table), false);
        }

        /// <summary>
        /// This function load the table "OperationData" from Database, and publish the with Publish function
        /// </summary>
        public static void Get_robot_opreation_data_table(string robot_type, string robot_serial, string condition = "", string num_of_result = "10")
        {
            /// Database query
            DataTable data_table = Database_api.Send_query("SELECT TOP " + num_of_result + "  * FROM [SW_ROBOT_OPERATION_DATA].[dbo].[OperationData_" + robot_type + "]" + condition, 240);
            Publish(new ServerSettingEvent(null, null, data_table), false);
        }

        /// <summary>
        /// This function load the table "Robot Operation Data Per Robot Type" from Database, and publish the with Publish function
        /// </summary>
        public static void Get_robot_opreation_data_per_robot_type_table(string robot_type)
        {
            /// Database query
            DataTable data_table = Database_api.Send_query("SELECT * FROM [SW_ROBOT_OPERATION_DATA].[dbo].[Robot Operation Data Per Robot Type]" +
                                                                          "Where [Robot Type] =" + robot_type, 240);
            Publish(new ServerSettingEvent(null, null, null, data_table), false);
        }

        /// <summary>
        /// This function check if connection to the history data database is ok
        /// </summary>
        /// <returns>if connection ok</returns>
        public static bool Check_history_data_connection()
        {
            try
            {
                Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
                bool data_history_connection_status = Database_api.Connect("3",false);
                Logger.Log.InfoFormat("Data History check Connection result - {0}", data_history_connection_status.ToString());
                return data_history_connection_status;
            }
            catch (Exception Ex)
            {
               return false;
            }
        }


        /// <summary>
        /// thid functin will try to get robot data from priority, and will return if sucssed of failed
        /// </summary>
        /// <returns></returns>
        public static bool Check_priority_connection()
        {
            try
            {
                List<string> PriorityResponsForRobot = API.PriorityAPI.Get_all_robot_data_from_priority("RC1751024068",3000);
                Logger.Log.InfoFormat("Data History priority Connection begin to check - {0}", PriorityResponsForRobot[0]);
                
                if (PriorityResponsForRobot[0] == "The operation has timed out")
                {
                    return false;
                }
                if (PriorityResponsForRobot[0].Split('=')[1] == "220")
                {
                    return false;
                }
                if (PriorityResponsForRobot[0].Split('=')[1] == "250")
                {
                    return false;
                }
                if (PriorityResponsForRobot[0]== "The remote name could not be resolved: 'testersmain.example'")
                {
                    return false;
                }
                return true;

            }
            catch (Exception Ex)
            {
                return false;
            }

           
        }


        /// <summary>
        /// thid functin will try to file in priority for robot (no need to open robot), and will return true if found (robot off) and false if not found (connect or wrong serial number)
        /// </summary>
        /// <returns></returns>
        public static bool Check_robot_serial_vs_priority(string robot_serial_number = null)
        {
            try
            {
                if (robot_serial_number == null)
                {
                    if (Robot_info.Is_connected)
                        robot_serial_number = Robot_info.Robot_serial_number;
                    else
                        return false;
                }
                
                List<string> PriorityResponsForRobot = API.PriorityAPI.Get_all_robot_data_from_priority(robot_serial_number,3000);

                if (PriorityResponsForRobot[0] == "The remote name could not be resolved: 'testersmain.example'")
                {
                    return false;
                }

                switch (PriorityResponsForRobot[1])
                {
                    case "ErrorMsg=No Data Found":
                    case "ErrorMsg=Parameter input is not valid":
                    case "ErrorMsg=You are not authorized to use this service,please contact Northwind Mowers .":
                        return false;

                    default:
                        return true;
                }

            }
            catch (Exception Ex)
            {
                return false;
            }

        }

        /// <summary>
        /// thid functin will try to find the robot type in priority by serial number, and if not found will take it from the serial number itself
        /// </summary>
        /// <returns></returns>
        public static GlobalVariables.RobotType Check_robot_type_vs_priority(string robot_serial_number = null)
        {
            GlobalVariables.RobotType robot_type = GlobalVariables.RobotType.None;
            try
            {
                List<string> PriorityResponsForRobot = API.PriorityAPI.Get_all_robot_data_from_priority(robot_serial_number);
                if ( PriorityResponsForRobot.Count() > 19)
                {

                    switch (PriorityResponsForRobot[19])
                    {
                        case "Platform=RS Robot":
                            robot_type = GlobalVariables.RobotType.RS_robot;
                            break;
                        case "Platform=RC Robot":
                            robot_type = GlobalVariables.RobotType.RC_robot;
                            break;
                        case "Platform=RX Robot":
                            robot_type = GlobalVariables.RobotType.RX_robot;
                            break;

                        case "Platform=RK Robot":
                            robot_type = GlobalVariables.RobotType.RK_robot;
                            break;
                        default:
                            if (robot_serial_number.Contains("RS"))
                            {
                                robot_type = GlobalVariables.RobotType.RS_robot;
                            }
                            else if (robot_serial_number.Contains("RC"))
                            {
                                robot_type = GlobalVariables.RobotType.RC_robot;
                            }
                            else if (robot_serial_number.Contains("RX"))
                            {
                                robot_type = GlobalVariables.RobotType.RX_robot;
                            }
                            else if (robot_serial_number.Contains("RK"))
                            {
                                robot_type = GlobalVariables.RobotType.RK_robot;
                            }
                            break;
                    }


                }
                else
                {
                    if (robot_serial_number.Contains("RS") || robot_serial_number.StartsWith("S"))
                    {
                        robot_type = GlobalVariables.RobotType.RS_robot;
                    }
                    else if (robot_serial_number.Contains("RC")|| robot_serial_number.StartsWith("C"))
                    {
                        robot_type = GlobalVariables.RobotType.RC_robot;
                    }
                    else if (robot_serial_number.Contains("RX") || robot_serial_number.StartsWith("X"))
                    {
                        robot_type = GlobalVariables.RobotType.RX_robot;
                    }
                    else if (robot_serial_number.Contains("RK") || robot_serial_number.StartsWith("K"))
                    {
                        robot_type = GlobalVariables.RobotType.RK_robot;
                    }
                }
                Logger.Log.InfoFormat("Robot_serial_number = {0}, robot_type = {1}", robot_serial_number, robot_type.ToString());

                return robot_type ;

            }
            catch (Exception Ex)
            {
                return robot_type;
            }

        }

        /// <summary>
        /// collects the needed data from the log history and publish it
        /// </summary>
        /// <param name="robot_serial_number">The serial number of the robot</param>
        /// <param name="robot_type">The type of the robot</param>
        public static void Get_history_data(string robot_serial_number,GlobalVariables.RobotType robot_type,int operation_count = -1)
        {
            try
            {
                Logger.Log.InfoFormat("Robot_serial_number = {0}, Robot Type = {1}", robot_serial_number, robot_type.ToString());

                switch (robot_type)
                {
                    case GlobalVariables.RobotType.RS_robot:
                    case GlobalVariables.RobotType.RC_robot:

                        Data_History.DataHistoryAPI rs_data_history = new Data_History.RsDataHistoryAPI(robot_serial_number);
                        if (robot_type == GlobalVariables.RobotType.RC_robot) rs_data_history = new Data_History.RcDataHistoryAPI(robot_serial_number);

                        rs_data_history.Get_departure_disable_reasons();
                        Logger.Log.InfoFormat("Get_departure_disable_reasons, {0}", rs_data_history.Departure_disable_reasons.Count.ToString());

                        rs_data_history.Get_near_wire_end_reasons();
                        Logger.Log.InfoFormat("Get_near_wire_end_reasons, {0}", rs_data_history.Near_wire_end_reasons.Count.ToString());

                        rs_data_history.Get_stop_reasons();
                        Logger.Log.InfoFormat("Get_stop_reasons, {0}", Server.GlobalVariables.Robot_stop_reasons.Count.ToString());

                        rs_data_history.Get_zones_area();
                        Logger.Log.InfoFormat("Get_zones_area, {0}", rs_data_history.Zones_area.Count.ToString());

                        rs_data_history.Get_robot_operations(operation_count);
                        Logger.Log.InfoFormat("Finished, {0}  operations", rs_data_history.History_parameters.Count.ToString());

                        Publish(new RobotHistoryEvent(robot_type, rs_data_history, null, true), false);
                        break;
                    case GlobalVariables.RobotType.RK_robot:

                        Data_History.RkDataHistoryAPI rk_data_history = new Data_History.RkDataHistoryAPI(robot_serial_number);
                        rk_data_history.Get_robot_operations(operation_count);

                        Publish(new RobotHistoryEvent(robot_type, default(Data_History.DataHistoryAPI),rk_data_history, true), false);

                        break;

                    default:
                        Publish(new RobotHistoryEvent(robot_type, new Data_History.DataHistoryAPI(robot_serial_number), null, false), false);
                        break;

                }

            }
            catch (Exception ex) { Catch_exception(ex, "Get_history_data", 10130, ""); }
        }

        /// <summary>
        /// Creates a CSV report of the operations in the given path
        /// </summary>
        /// <param name="operations_info"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string Create_history_data_report(List<Data_History.RkDataHistoryAPI.OperationInfo> operations_info,string path)
        {
            string error_message = "";
            try
            {
                List<Data_History.RkDataHistoryAPI.OperationsReport> operations = new List<Data_History.RkDataHistoryAPI.OperationsReport>();

                operations_info=operations_info.OrderBy(a=>a.General.Email_recived_date_time).ToList();

                for (int i = 0; i < operations_info.Count; i++)
                {
                    Data_History.RkDataHistoryAPI.OperationsReport operation = new Data_History.RkDataHistoryAPI.OperationsReport(operations_info[i]);

                    operation.Temp_decrease_during_oper = operation.Go_to_base_battery_temp - operation.Battery_temp_when_operation_started;

                    if (i > 0)
                        operation.Battery_rise_temp = operation.Max_charging_battery_temp - operations.Last().Go_to_base_battery_temp;

                    operations.Add(operation);
                }

                using (FileStream file = new FileStream(path + ".csv", FileMode.OpenOrCreate)) { };

                using (StreamWriter writer = new StreamWriter(path + ".csv"))
                {
                    CsvWriter csv_writer = new CsvWriter(writer, CultureInfo.InvariantCulture);
                    ((CsvHelper.Configuration.ISerializerConfiguration)csv_writer.Configuration).Delimiter = ",";

                    csv_writer.WriteField("Robot");
                    csv_writer.WriteField("Model");
                    csv_writer.WriteField("Email Receive date");
                    csv_writer.WriteField("Email Receive time");
                    csv_writer.WriteField("Operation ID");
                    csv_writer.WriteField("Email ID");
                    csv_writer.WriteField("GTB reason");
                    csv_writer.WriteField("Charging start time");
                    csv_writer.WriteField("Operation duration [Min]");
                    csv_writer.WriteField("Max battery temp during charging [C]");
                    csv_writer.WriteField("Battery temp when operation started[C]");
                    csv_writer.WriteField("Battery temp when the robot returned to the base [C]");
                    csv_writer.WriteField("Max charge current[A]");
                    csv_writer.WriteField("Charging duration [Min]");
                    csv_writer.WriteField("Temperature change during charging [C]");
                    csv_writer.WriteField("Temperature change during operation [C]");
                    csv_writer.WriteField("Delayed departure [Min]");
                    csv_writer.NextRecord();

                    foreach (Data_History.RkDataHistoryAPI.OperationsReport operation in operations.OrderByDescending(a => a.Email_recived_date_time))
                    {
                        csv_writer.WriteField(operation.Robot_serial_number);
                        csv_writer.WriteField(operation.Robot_model);
                        csv_writer.WriteField(operation.Email_recived_date_time.Date.ToString("dd/MM/yyyy"));
                        csv_writer.WriteField(operation.Email_recived_date_time.ToString("HH:mm"));
                        csv_writer.WriteField(operation.Operation_id.ToString());
                        csv_writer.WriteField(operation.Email_id.ToString());
                        if (operation.Go_to_base_reason != null)
                            csv_writer.WriteField(operation.Go_to_base_reason.User_message + "[" + operation.Go_to_base_reason.Stop_reason_id.ToString() + "]");
                        else
                            csv_writer.WriteField("");
                        csv_writer.WriteField(operation.Charge_start_date_time.ToString("HH:mm"));
                        csv_writer.WriteField(operation.Operation_duration.TotalMinutes.ToString());
                        csv_writer.WriteField(operation.Max_charging_battery_temp.ToString());
                        csv_writer.WriteField(operation.Battery_temp_when_operation_started.ToString());
                        csv_writer.WriteField(operation.Go_to_base_battery_temp.ToString());
                        csv_writer.WriteField(operation.Max_charging_current.ToString());
                        csv_writer.WriteField(operation.Charging_duration.TotalMinutes.ToString());
                        csv_writer.WriteField(operation.Battery_rise_temp > 0? "+"+ operation.Battery_rise_temp.ToString():operation.Battery_rise_temp.ToString());
                        csv_writer.WriteField(operation.Temp_decrease_during_oper > 0 ? "+" + operation.Temp_decrease_during_oper.ToString() : operation.Temp_decrease_during_oper.ToString());
                        csv_writer.WriteField(operation.Charge_suspended_duration.TotalMinutes.ToString());

                        csv_writer.NextRecord();
                    }

                }

            }
            catch (Exception ex) { error_message = ex.Message; }

            return error_message;
        }

/// <summary>
/// This function send request for all docking station parameters
/// Each parameter returned in data receive callback
/// </summary>
        public static bool Get_docking_station_parameters()
         {
             if (Docking_station_api == null)
                 return false;
    
             bool success = Docking_station_api.Get_docking_station_parameters();
    
             if (success)
                 Publish(new DeviceResponseEvent(Docking_station_api.Response_info, GlobalVariables.DeviceType.Docking_station), false);
    
             return success;
         }


        public static bool Docking_station_Set_signal_type(DockingStationAPI.WireSignalType wires_signal)
        {
            if (Docking_station_api == null)
                return false;

            return Docking_station_api.Set_signal_type(wires_signal);
        }

        /// <summary>
        /// This function Ate_set_garden_parameters
        /// </summary>
        /// <param name="garden_length">Ate_set_garden_parameters</param>
        public static bool Set_garden_parameters(AteAPI.GardenType garden_type, AteAPI.GardenLength garden_length, AteAPI.WireThickness wire_thicknes = AteAPI.WireThickness.One_ohm, bool open = true)
        {
            if (Ate_api == null)
                return false;

            return Ate_api.Ate_config_garden(garden_type, garden_length, wire_thicknes, open);
        }

        /// <summary>
        /// This function sends task to ate to control the motors
        /// </summary>
        /// <param name="Motor_left_direction"> left motor direction - forward, backward</param>
        /// <param name="motor_right_direction"> right motor direction - forward, backward</param>
        /// <param name="Left_pwm"> left motor speed in pwm, 0-100 </param>
        /// <param name="Right_pwm"> right motor speed in pwm, 0-100 </param>
        public static bool Motor_parameters(AteAPI.MotorDirection Motor_left_direction,AteAPI.MotorDirection motor_right_direction, int Left_pwm, int Right_pwm)
        {
            if (Ate_api == null)
                return false;
            Ate_api.Drive_motors_enable((byte)Motor_left_direction, (byte)motor_right_direction, (byte)Left_pwm, (byte)Right_pwm, true, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
            return true;
        }

        /// <summary>
        /// This function set leds state - on/off
        /// </summary>
        /// <param name="bit_map"> bit map of the leds to set </param> 
        /// <param name="state"> all state on/off </param> 
        public static bool Led_state(int bit_map, bool state)
        {
            if (Ate_api == null)
                return false;

            return Ate_api.Open_leds(bit_map, state);
        }

        /// <summary>
        /// This function set garden state to direct open (high)
        /// </summary>
        /// <param name="state"> state - on/off </param>
        public static bool Garden_dirct(bool state)
        {
            if (Ate_api == null)
                return false;

            return Ate_api.capsize_garden(state);
        }

        /// <summary>
        /// This function send request for all ATE parameters
        /// Each parameter returned in data receive callback
        /// </summary>
        public static bool Get_ate_parameter()
        {
            if (Ate_api == null)
                return false;
            

            bool success = Ate_api.Get_ate_parameters();

            if (success)
                Publish(new DeviceResponseEvent(Ate_api.Response_info,GlobalVariables.DeviceType.Ate), false);

            return success;
        }

        /// <summary>
        /// This function switch pneumatic piston
        /// </summary>
        /// <param name="Pneumatic_piston"> piston to switch</param>
        /// <param name="open"> close or open piston</param>
        public static bool Switch_pneumatic_pistons(AteAPI.PneumaticPistons Pneumatic_piston, bool open)
        {
            if (Ate_api == null)
                return false;

            bool success = Ate_api.Switch_pneumatic_pistons(Pneumatic_piston, open);

            if(success)
                Publish(new DeviceResponseEvent(Ate_api.Response_info, GlobalVariables.DeviceType.Ate), false);

            return success;
        }


        /// <summary>
        /// This function switch high amper relay
        /// </summary>
        /// <param name="high_amper_relay"> relay to switch</param>
        /// <param name="open"> close or open relay</param>
        public static bool Switch_high_amper_relay(AteAPI.HighAmperRelays high_amper_relay, bool open)
        {
            if (Ate_api == null)
                return false;

            bool success = Ate_api.Switch_high_amper_relays(high_amper_relay, open);

            if(success)
                Publish(new DeviceResponseEvent(Ate_api.Response_info, GlobalVariables.DeviceType.Ate), false);

            return success;
        }

        /// <summary>
        /// This function switch output relay
        /// </summary>
        /// <param name="output_relay"> relay to switch</param>
        /// <param name="open"> close or open relay</param>
        public static bool Switch_output_relay(AteAPI.OutputRealys output_relay, bool open)
        {
            if (Ate_api == null)
                return false;

            bool success = Ate_api.Switch_high_amper_relays(output_relay, open);

            if (success)
                Publish(new DeviceResponseEvent(Ate_api.Response_info, GlobalVariables.DeviceType.Ate), false);

            return success;
        }

        public static void Kill_ble_java_script_process()
        {
            try
            {
                //in case of zombie bgscript, got to kill it from app side
                Process[] procesesByName = System.Diagnostics.Process.GetProcessesByName("RobotoolsJavaScriptBle");
                foreach (Process item in procesesByName)
                {
                    item.Kill();
                }
            }
            catch (Exception ex) { Catch_exception(ex, "Kill BLE Process Failed", 10357, ""); }
        }

        /// <summary>
        /// get the robotools ble zip from the robotools local folder and extract it in folder of robotools ble 
        /// (which is located under the robotools local folder)
        /// </summary>
        /// <returns></returns>
        public static bool Extract_ble_zip()
        {
            try
            {
                if (Directory.Exists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Robotools Ble\\"))
                {
                    Extract_zip_file(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Robotools Ble V2.zip", GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Robotools Ble\\");
                }
                else
                    return false;
            }
            catch (Exception ex) { Catch_exception(ex, "Extract_ble_zip", 10374, ""); return false; }
            return true;  
        }
    }
}
