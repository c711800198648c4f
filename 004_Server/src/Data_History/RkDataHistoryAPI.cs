/*
 * Loads one robot's stored operation history from a SQL table and turns each row into a nested
 * OperationInfo record covering general, robot, charge, depart, scan, edge, base-search, motor,
 * tilt and bumper data. Get_robot_operations builds and sends the query, then hands the DataTable
 * to Get_history_raw_data. That method creates a fresh record per row in the shared Operation_info
 * field and fills it by calling the Get_*_info helpers in a fixed order, because later helpers
 * read values that earlier ones wrote. Most columns are 16-bit codes that are used as they are,
 * split into bit fields, paired into 32-bit values, or turned into absolute times relative to the
 * Sunday of the week. After parsing, the list is stamped with last-software-update times and sort
 * indexes and returned newest first, and OperationsReport flattens one record into a summary row.
 */
using Server.Data_History;
using static Server.Logger;
using static Server.GlobalVariables;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace Server.Data_History
{
    /// <summary>
    /// Per-robot reader: one instance is bound to a serial number, and its public fields (list,
    /// existence flag, timeout flag) are refreshed by each call to Get_robot_operations and read
    /// back by the caller afterwards.
    /// </summary>
    public class RkDataHistoryAPI
    {
        /// <summary>
        /// Fully qualified database, schema and table that the SELECT in Get_robot_operations reads
        /// from; it is concatenated into the query text as is.
        /// </summary>
        public string Operation_data_final_table_name;

        /// <summary>
        /// Set to RK_robot by the constructor; the query below does not filter on it, because rows
        /// are selected only by serial number.
        /// </summary>
        public GlobalVariables.RobotType Robot_type;
        /// <summary>
        /// Result list; it is replaced with a new list on every parse and replaced again by the two
        /// sorting passes, so callers should take the returned reference rather than keep an older
        /// one.
        /// </summary>
        public List<OperationInfo> Operation_info_list;
        /// <summary>
        /// Scratch record for the row being parsed; Get_history_raw_data assigns a new instance per
        /// row, and every private Get_* helper writes into this field instead of taking it as a
        /// parameter.
        /// </summary>
        private OperationInfo Operation_info;
        /// <summary>
        /// Threshold compared with Controller_sw_version_test in Get_scan_info: at or above it
        /// mowing duration comes from a dedicated column, below it the value is derived from
        /// base-search and mowing start times.
        /// </summary>
        private const int NEW_SW_VERSION = 555;
        /// <summary>
        /// Reset to false at the start of each Get_robot_operations call and set to true only when
        /// the query returned at least one row.
        /// </summary>
        public bool Robot_data_exist;
        public string Robot_serial_number;
        /// <summary>
        /// Set to true when the database call returns null; nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool Timeout_expired;
       
        /// <summary>
        /// Only stores the serial number and fixed table name and prepares an empty list; no
        /// database work happens until Get_robot_operations is called.
        /// </summary>
        public RkDataHistoryAPI(string robot_serial_number) 
        {
            Robot_type = GlobalVariables.RobotType.RK_robot;
            Operation_info_list = new List<OperationInfo>();
            Operation_data_final_table_name = "[SW_ROBOT_OPERATION_DATA].[dbo].[OperationData_RK]";
            Robot_serial_number = robot_serial_number;
        }

        /// <summary>
        /// Returns the parsed history for Robot_serial_number, newest first. operation_count -1
        /// (the default) returns every row; any other value limits the query with TOP. On a null
        /// result from the database the method returns early without parsing or sorting.
        /// </summary>
        public List<OperationInfo> Get_robot_operations(int operation_count = -1)
        {
            DataTable data_table = new DataTable();
            int query_timeout = 30;
            Robot_data_exist = false;

            // Example: operation_count 50 gives "TOP (50)", so the query begins SELECT TOP (50) *;
            // -1 gives an empty string and no limit.
            string top_operation = (operation_count == -1) ? "" : "TOP (" + operation_count + ")";
            // Each single quote in the serial number is doubled so it stays inside the quoted SQL
            // literal; a null serial number becomes an empty string and matches only rows with an
            // empty serial.
            string safe_serial_number = (Robot_serial_number ?? "").Replace("'", "''");
            // Ordering by Operation Id descending matters when TOP is used: it makes the limit
            // keep the highest operation ids rather than an arbitrary subset.
            string query_string = "SELECT "+ top_operation + " * FROM " + Operation_data_final_table_name + " Where [Robot Serial Number]= '" + safe_serial_number + "' Order By [Operation Id] DESC";

            // The 30-second timeout is passed to the database layer; a null return is treated
            // below as a timeout.
            data_table = Manager.Database_api.Send_query(query_string, query_timeout);

            // On a null table the returned list is whatever the instance already holds: empty
            // after construction, or the result of an earlier successful call.
            if (data_table == null)
            {
                Timeout_expired = true;
                return Operation_info_list;
            }
            if(data_table.Rows.Count >0)
                Robot_data_exist = true;

            // The order of these three calls matters: the raw parse builds the list, the
            // software-update pass sorts it oldest first to walk versions forward in time, and the
            // sort-id pass then re-sorts newest first and numbers the records.
            Get_history_raw_data(data_table);
            Clac_last_sw_update();
            Clac_sort_id();

            return Operation_info_list;
        }

        /// <summary>
        /// Sorts the list newest first by email receive time and writes each record's position into
        /// General.Sort_id.
        /// </summary>
        private void Clac_sort_id()
        {
            try
            {
                Operation_info_list = Operation_info_list.OrderByDescending(param => param.General.Email_recived_date_time).ToList();
                // The loop stops before index 0, so the newest record keeps its Sort_id; records
                // are new each parse, so that value is the int default 0. Example with three
                // records: Sort_id values end up 0, 1, 2 from newest to oldest.
                for (int index = Operation_info_list.Count - 1; index > 0; index--)
                {
                    Operation_info_list[index].General.Sort_id = index;
                }
            }
            catch (Exception e)
            {
                // An exception here is logged through Manager and the list is left as the last
                // successful assignment.
                Manager.Catch_exception(e, "Clac_sort_id");
            }
        }

        /// <summary>
        /// Walks the records in time order and gives each one the receive time of the earliest
        /// record since Controller_sw_version_test last changed.
        /// </summary>
        private void Clac_last_sw_update()
        {
            try
            {
                OperationInfo last_operation_info = new OperationInfo();
                DateTime last_update_time = new DateTime();

                // Ascending order is required so the walk below moves forward in time; on an empty
                // list the [0] access below throws, and the handler logs it.
                Operation_info_list = Operation_info_list.OrderBy(param => param.General.Email_recived_date_time).ToList();
                last_update_time = Operation_info_list[0].General.Email_recived_date_time;
                last_operation_info = Operation_info_list[0];
                for (int index = 0; index < Operation_info_list.Count(); index++)
                {
                    // Only the test version number is compared; a change in
                    // Controller_sw_version_main alone does not start a new update period.
                    // Example: versions 550, 550, 560, 560 with receive times t1 to t4 give
                    // Last_software_update values t1, t1, t3, t3.
                    if (Operation_info_list[index].Robot.Controller_sw_version_test != last_operation_info.Robot.Controller_sw_version_test)
                    {
                        last_update_time = Operation_info_list[index].General.Email_recived_date_time;
                    }
                    Operation_info_list[index].Robot.Last_software_update = last_update_time;
                    last_operation_info = Operation_info_list[index];
                }
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e, "Clac_last_sw_update");
            }
        }

        /// <summary>
        /// Turns a raw count into a duration in seconds: 90 becomes 1 minute 30 seconds.
        /// </summary>
        private TimeSpan Get_time_duration_from_short_value(short time_count)
        {
            return new TimeSpan(0, 0, time_count);
        }
        /// <summary>
        /// Adds time_count minutes to the given date, which defaults to the first day of year 1; 90
        /// gives 01:30 on that day.
        /// </summary>
        private DateTime Get_date_time_from_short_value(short time_count, int year = 1, int month = 1, int day = 1)
        {
            DateTime date_time = new DateTime(year, month, day);
            date_time = date_time.AddMinutes((double)time_count);
            return date_time;
        }

        /// <summary>
        /// Returns the unsigned field from bit start_index to bit stop_index inclusive: the value
        /// is shifted right and masked with 2^(width)-1. Example: bitmap 160 (binary 1010 0000),
        /// bits 5 to 7: 160 &gt;&gt; 5 = 5, mask 7, result 5. The short is sign-extended before the
        /// shift, so reading bit 15 of a negative value still yields 1.
        /// </summary>
        private int Get_bit_from_short_value(short bitmap, int start_index, int stop_index)
        {
            return ((bitmap >> start_index) & (int)(Math.Pow(2, (double)(stop_index - start_index + 1)) - 1));
        }

        /// <summary>
        /// Parses every row into a new list and returns it; it is virtual, so a derived reader can
        /// replace the whole row mapping. A row whose helper throws is logged and skipped, so the
        /// list may hold fewer records than the table has rows.
        /// </summary>
        public virtual List<OperationInfo> Get_history_raw_data(DataTable data_table)
        {
            Operation_info_list = new List<OperationInfo>();

            foreach (DataRow row in data_table.Rows)                                   //goes over rows one by one and adds the operation into list of operation INFO (Operation_info_list)
            {
                // A new record per row is required because the helpers only assign fields that are
                // present; reusing one instance would carry values from the previous row into rows
                // where a column is NULL.
                Operation_info = new OperationInfo();

                try
                {
                    // Helper order carries data between them: general info sets the operation
                    // start and end times that robot info and base search use, robot info sets
                    // Robot.Type and the controller version that depart, base search and scan
                    // read, and base search sets the start time that scan needs for older
                    // software.
                    Get_operation_general_info(row);
                    Get_robot_info(row);
                    Get_charge_info(row);
                    Get_depart_info(row);
                    Get_operation_start(row);
                    Get_base_search_info(row);
                    Get_scan_info(row);
                    Get_edge_info(row);                    
                    Get_automatic_operation_end_info(row);
                    Get_ds_info(row);
                    Get_mow_info(row);
                    Get_drive_event(row);
                    Get_wire_info(row);
                    Get_front_wheel_info(row);

                    Get_tilt_info(row);                  
                    Get_bumper_info(row);

                    // A record with a matched stop reason is marked stuck, and one without is
                    // marked as returned to base; the reason is left null when Param 6 is absent
                    // or no matching reason exists in the global list.
                    if(Operation_info.General.Operation_stop_reason==null)
                        Operation_info.General.Operation_status = RobotOperationStatus.Return_to_base;
                    else
                        Operation_info.General.Operation_status = RobotOperationStatus.stuck;

                    Operation_info_list.Add(Operation_info);
                }                
                catch(Exception e)
                {
                    // A throw from any helper lands here, the row is not added, and parsing
                    // continues with the next row.
                    Manager.Catch_exception(e, "Get_history_raw_data");
                    Log.FatalFormat("Falure to get Hisory - {0}", e.Message);
                }
            }

            return Operation_info_list;
        }

        /// <summary>
        /// Fills General: email identifiers and receive time, operation id, 32-bit cycle counter,
        /// weekly-coded ready, start and end times, duration, stop reason, back-docking distance
        /// and cycle index. Each block logs and rethrows, so any bad column drops the row.
        /// </summary>
        private void Get_operation_general_info(DataRow row)
        {
            try
            {
                if (row["Email ID"] != DBNull.Value)
                {
                    // Unboxing requires the column's exact stored type (int here, short, DateTime
                    // or Int64 elsewhere); a column of any other type throws InvalidCastException
                    // even when the value would fit.
                    Operation_info.General.Email_id = (int)row["Email ID"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Email Retry Number"] != DBNull.Value)
                {
                    Operation_info.General.Email_retry_number = (short)row["Email Retry Number"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Email Receive Date"] != DBNull.Value)
                {
                    Operation_info.General.Email_recived_date_time = (DateTime)row["Email Receive Date"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Operation Id"] != DBNull.Value)
                {
                    // The column holds a 64-bit value; it is unboxed as Int64 and then narrowed to
                    // int, so ids beyond the int range wrap.
                    Operation_info.General.Operation_id = (int)(Int64)row["Operation Id"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                // Two 16-bit columns form one 32-bit counter, high word first. The low word goes
                // through ushort so a negative short does not sign-extend over the high word:
                // Param 177 = 1 and Param 178 = -1 (0xFFFF) give 65536 | 65535 = 131071.
                if (row["Param 177"] != DBNull.Value && row["Param 178"]!=DBNull.Value)
                    Operation_info.General.Operation_cycle = (short)row["Param 177"] << 16 |( (ushort)(short)row["Param 178"]);
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Operation Date"] != DBNull.Value)
                {
                    DateTime tmpDate = (DateTime)row["Operation Date"];
                    // -1 marks an unset time. The stored values are minutes from the start of the
                    // week; multiplying by 60 gives the seconds argument that the weekly
                    // conversion expects, anchored to the week of Operation Date.
                    if (row["Param 97"] != DBNull.Value && (short)row["Param 97"] != -1)
                    {
                        Operation_info.General.Ready_for_operation_date_time = Clac_date_time_from_date_and_time_short_value(tmpDate, (short)row["Param 97"] * 60);
                    }
                    if (row["Param 3"] != DBNull.Value && (short)row["Param 3"] != -1)
                        Operation_info.General.Operation_start_date_time = Clac_date_time_from_date_and_time_short_value(tmpDate, (short)row["Param 3"] * 60);
                    if (row["Param 4"] != DBNull.Value && (short)row["Param 4"] != -1)
                        Operation_info.General.Operation_end_date_time = Clac_date_time_from_date_and_time_short_value(tmpDate, (short)row["Param 4"] * 60);
                    // Duration is computed only when both start and end codes are present and not
                    // -1; otherwise it stays a zero TimeSpan.
                    if (row["Param 3"] != DBNull.Value && (short)row["Param 3"] != -1 && row["Param 4"] != DBNull.Value && (short)row["Param 4"] != -1)
                    {
                        Operation_info.General.Operation_duration = Operation_info.General.Operation_end_date_time - Operation_info.General.Operation_start_date_time;
                    }
                }
                else
                {
                    Major_data_missing();
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 6"] != DBNull.Value)
                {
                    // The stop reason id is read before the lookup so it can be used both in the
                    // fallback record and in the search.
                    int id = (short)row["Param 6"];
                    if (GlobalVariables.Robot_stop_reasons == null)
                    {
                        // When the global reason list has not been loaded, a bare reason carrying
                        // only the robot type and id is created, so the status check in
                        // Get_history_raw_data still sees a non-null reason.
                        Operation_info.General.Operation_stop_reason = new RobotStopReason()
                        {
                            Robot_type = GlobalVariables.RobotType.RK_robot,
                            Stop_reason_id = id
                        };
                    }
                    else
                    {
                        // The lookup matches on both the row's Family Type and the id, because the
                        // same id can mean different reasons for different robot families; with no
                        // match the stop reason stays null.
                        var tmp = GlobalVariables.Robot_stop_reasons.Find(stop => (int)stop.Robot_type == (short)row["Family Type"] && stop.Stop_reason_id == id);
                        if (tmp != null)
                            Operation_info.General.Operation_stop_reason = tmp;
                    }
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if(row["Param 272"] != DBNull.Value)
                {
                    Operation_info.General.Back_docking_distance =  (short)row["Param 272"];
                }
                if (row["Operation Cycle Index"] != DBNull.Value)
                {
                    Operation_info.General.Operation_cycle_index = (short)row["Operation Cycle Index"];
                }
            }
            catch(Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Robot: identity, family and model, software and board versions, total work time,
        /// robot clock, user settings, weekly program and per-zone settings. Runs after general
        /// info because the robot clock is placed relative to the operation start.
        /// </summary>
        private void Get_robot_info(DataRow row)
        {
            try
            {
                if (row["Robot Serial Number"] != DBNull.Value)
                {
                    Operation_info.Robot.Serial_number = row["Robot Serial Number"].ToString();
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Family Type"] != DBNull.Value)
                {
                    // The short family code is cast straight to the enum; a code with no named
                    // member is kept as its numeric value.
                    Operation_info.Robot.Type = (GlobalVariables.RobotType)(short)row["Family Type"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 285"] != DBNull.Value)
                {
                    Operation_info.Robot.Model_id = (short)row["Param 285"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 284"] != DBNull.Value)
                {
                    Operation_info.Robot.Brand_id = (short)row["Param 284"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                // Main and test controller versions are set only together, so
                // Controller_sw_version_test stays 0 (below NEW_SW_VERSION) when either column is
                // missing.
                if (row["Software Version"] != DBNull.Value && row["Param 207"] != DBNull.Value)
                {
                    Operation_info.Robot.Controller_sw_version_main = (int)row["Software Version"];
                    Operation_info.Robot.Controller_sw_version_test = (short)row["Param 207"];
                }
                if (row["Param 230"] != DBNull.Value && row["Param 231"] != DBNull.Value)
                {
                    Operation_info.Robot.Monitor_sw_version_main = (short)row["Param 230"];
                    Operation_info.Robot.Monitor_sw_version_test = (short)row["Param 231"];
                }
                if (row["Param 229"] != DBNull.Value)
                {
                    Operation_info.Robot.UI_sw_version = (short)row["Param 229"];
                }
                if (row["Param 232"] != DBNull.Value)
                {
                    Operation_info.Robot.BLE_sw_version = (short)row["Param 232"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Mainboard Version"] != DBNull.Value)
                {
                    Operation_info.Robot.Mainboard_version = (short)row["Mainboard Version"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            int time_in_sec;
            try
            {
                if (row["Param 54"] != DBNull.Value && row["Param 55"] != DBNull.Value)
                {
                    // Total work time in seconds is split over two columns, high word first.
                    // Example: Param 54 = 1 and Param 55 = 0x86A0 give 65536 + 34464 = 100000
                    // seconds, about 27.8 hours; zero or negative totals leave the default.
                    time_in_sec = (short)row["Param 54"] << 16 | (ushort)(short)row["Param 55"];
                    if (time_in_sec > 0)
                        Operation_info.Robot.Robot_total_work_time = new TimeSpan(0, 0, time_in_sec);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                // The Time column is treated as seconds from the start of the week and placed in
                // the week of the operation start; the guard skips rows whose start time was never
                // set, so the conversion is not run on the default date.
                if (row["Time"] != DBNull.Value && Operation_info.General.Operation_start_date_time != new DateTime())
                {
                    Operation_info.Robot.Time = Clac_date_time_from_date_and_time_short_value(Operation_info.General.Operation_start_date_time, (int)(Int64)row["Time"]);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 105"] != DBNull.Value)
                {
                    // Any nonzero code counts as enabled.
                    Operation_info.Robot.Settings.Turbo_mode_enable = (((short)row["Param 105"]) == 0 ? 0 : 1) != 0;
                }
                if (row["Param 51"] != DBNull.Value)
                {
                    // These two flags are inverted: a cleared bit 8 (child lock) or bit 9
                    // (anti-theft) means enabled, and a set bit means disabled.
                    Operation_info.Robot.Settings.Child_lock_enable = (Get_bit_from_short_value((short)row["Param 51"], 8, 8) == 0 ? 1 : 0) != 0;
                    Operation_info.Robot.Settings.Anti_theft_enable = (Get_bit_from_short_value((short)row["Param 51"], 9, 9) == 0 ? 1 : 0) != 0;
                }
                if (row["Param 298"] != DBNull.Value)
                {
                    Operation_info.Robot.Settings.Anti_theft_code = (short)row["Param 298"];
                }
                if (row["Param 215"] != DBNull.Value)
                {
                    Operation_info.Robot.Settings.Signal_type = (SignalTypes)(short)row["Param 215"];
                }
                if (row["Param 28"] != DBNull.Value)
                {
                    // Bits 5 to 7 of Param 28 hold the schedule state: all three clear gives "On",
                    // any set gives "Off". Bits 0 to 4 of the same column are the User3 area code
                    // read further below.
                    Operation_info.Robot.Settings.Schedule_on_off = (Get_bit_from_short_value((short)row["Param 28"], 5, 7) == 0 ? "On" : "Off");
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 43"] != DBNull.Value)
                {
                    // Bits 0 to 6 of Param 43 map Monday to Sunday in order; the array index is
                    // the Days enum value, so the enum members must run from 0 without gaps to
                    // stay inside the array.
                    Operation_info.Robot.Program_settings.Program_enable[(int)Days.Monday] = ((Get_bit_from_short_value((short)row["Param 43"], 0, 0) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Program_settings.Program_enable[(int)Days.Tuesday] = ((Get_bit_from_short_value((short)row["Param 43"], 1, 1) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Program_settings.Program_enable[(int)Days.Wednesday] = ((Get_bit_from_short_value((short)row["Param 43"], 2, 2) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Program_settings.Program_enable[(int)Days.Thursday] = ((Get_bit_from_short_value((short)row["Param 43"], 3, 3) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Program_settings.Program_enable[(int)Days.Friday] = ((Get_bit_from_short_value((short)row["Param 43"], 4, 4) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Program_settings.Program_enable[(int)Days.Saturday] = ((Get_bit_from_short_value((short)row["Param 43"], 5, 5) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Program_settings.Program_enable[(int)Days.Sunday] = ((Get_bit_from_short_value((short)row["Param 43"], 6, 6) == 0 ? 0 : 1) != 0);
                }
                // Bit 15 of Param 44 switches the first inactive window on; with it clear, neither
                // bound of that window is set and both stay null.
                if (row["Param 44"] != DBNull.Value && Get_bit_from_short_value((short)row["Param 44"], 15, 15) != 0)
                {
                    // Bits 0 to 14 are minutes after midnight, placed on today's date as taken
                    // from the server clock, not on the operation date. Example: a code of 0x81E0
                    // sets bit 15 and 480 minutes, giving 08:00 today.
                    Operation_info.Robot.Program_settings.Inactive_hours_1_from = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddMinutes((ushort)Get_bit_from_short_value((short)row["Param 44"], 0, 14));
                }
                if (row["Param 45"] != DBNull.Value && row["Param 44"] != DBNull.Value && Get_bit_from_short_value((short)row["Param 44"], 15, 15) != 0)
                {
                    // The end of the window is a plain minute count in Param 45, added to today's
                    // midnight in the same way, and is read only while the flag in Param 44 is
                    // set.
                    Operation_info.Robot.Program_settings.Inactive_hours_1_to = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddMinutes((short)row["Param 45"]);
                }
                if (row["Param 46"] != DBNull.Value && Get_bit_from_short_value((short)row["Param 46"], 15, 15) != 0)
                {
                    // The second window follows the same scheme, with Param 46 holding both the
                    // enable bit and the start minute and Param 47 holding the end minute.
                    Operation_info.Robot.Program_settings.Inactive_hours_2_from = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddMinutes((ushort)Get_bit_from_short_value((short)row["Param 46"], 0, 14));
                }
                else
                {
                        // When the second window is off or Param 46 is missing, its start is set
                        // back to null explicitly.
                        Operation_info.Robot.Program_settings.Inactive_hours_2_from = new DateTime?();
                }
                if (row["Param 47"] != DBNull.Value && Get_bit_from_short_value((short)row["Param 46"], 15, 15) != 0)
                {
                    Operation_info.Robot.Program_settings.Inactive_hours_2_to = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddMinutes((short)row["Param 47"]);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 8"] != DBNull.Value)
                {
                    // The active zone code is cast straight to the Zones enum.
                    Operation_info.Robot.Zone_settings.Active_zone = (Zones)(short)row["Param 8"];
                }
                if (row["Param 342"] != DBNull.Value)
                {
                    // Bits 0 to 6 of Param 342 enable the seven zones in the order Front, Left,
                    // Right, Back, User1, User2, User3; each block below runs only for a zone
                    // whose bit is set, so the arrays keep their defaults for disabled zones.
                    Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.Front] = ((Get_bit_from_short_value((short)row["Param 342"], 0, 0) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.Left] = ((Get_bit_from_short_value((short)row["Param 342"], 1, 1) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.Right] = ((Get_bit_from_short_value((short)row["Param 342"], 2, 2) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.Back] = ((Get_bit_from_short_value((short)row["Param 342"], 3, 3) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.User1] = ((Get_bit_from_short_value((short)row["Param 342"], 4, 4) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.User2] = ((Get_bit_from_short_value((short)row["Param 342"], 5, 5) == 0 ? 0 : 1) != 0);
                    Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.User3] = ((Get_bit_from_short_value((short)row["Param 342"], 6, 6) == 0 ? 0 : 1) != 0);
                }
                // Shared holder for the area lookups below; each zone block overwrites it.
                ZonesAreaType match;
                if (Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.Front] == true)
                {
                    if (row["Param 22"] != DBNull.Value)
                    {
                        // For Front the area code is bits 3 to 7 of Param 22 and is looked up
                        // among the RK entries of the global area table. On a match the zone's
                        // maximum area in square meters is stored as text; otherwise the whole raw
                        // column value is stored instead, not just the 5-bit code.
                        match = Robot_zones_area.Find(area => area.Zones_id == Get_bit_from_short_value((short)row["Param 22"], 3, 7) && area.Robot_type == RobotType.RK_robot);
                        if (match != null)
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.Front] = match.Max_area_square_meter.ToString();
                        else
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.Front] = ((short)row["Param 22"]).ToString();
                    }
                    if (row["Param 42"] != DBNull.Value)
                    {
                        // Param 42 packs base-station enables in bits 0 to 2 and edge enables in
                        // bits 3 to 5 for Front, Left and Right; Front uses bits 0 and 3.
                        Operation_info.Robot.Zone_settings.Base_station_enable[(int)Zones.Front] = ((Get_bit_from_short_value((short)row["Param 42"], 0, 0) == 0 ? 0 : 1) != 0);
                        Operation_info.Robot.Zone_settings.Edge_enable[(int)Zones.Front] = ((Get_bit_from_short_value((short)row["Param 42"], 3, 3) == 0 ? 0 : 1) != 0);
                    }
                    if (row["Param 183"] != DBNull.Value && row["Param 184"] != DBNull.Value)
                    {
                        // Required mowing time is a 32-bit second count split over a column pair,
                        // high word first, using the same ushort step as the other pairs so the
                        // low word does not sign-extend.
                        Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Front] = new TimeSpan(0, 0, (short)row["Param 183"] << 16 | (ushort)(short)row["Param 184"]);
                    }
                    if (row["Param 30"] != DBNull.Value)
                    {
                        // Actual mowing time is stored in minutes, unlike the required time, which
                        // is in seconds.
                        Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.Front] = new TimeSpan(0, (short)row["Param 30"], 0);
                    }
                    if (row["Param 356"] != DBNull.Value)
                    {
                        // Mowing debt is in minutes; the zero branch stores an explicit zero
                        // TimeSpan, which equals the default.
                        if ((short)row["Param 356"] != 0)
                            Operation_info.Robot.Zone_settings.Mowing_hour_debt[(int)Zones.Front] = new TimeSpan(0, (short)row["Param 356"], 0);
                        else
                            Operation_info.Robot.Zone_settings.Mowing_hour_debt[(int)Zones.Front] = new TimeSpan();
                    }
                    // Completion is actual / required × 100, truncated to an int, and computed
                    // only when a required time is known, so a zero requirement never divides.
                    // Example: actual 90 minutes (5400 s) against required 7200 s gives 75.
                    if (Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Front].TotalSeconds != 0)
                        Operation_info.Robot.Zone_settings.Mowing_hour_completed[(int)Zones.Front] = (int)((Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.Front].TotalSeconds / Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Front].TotalSeconds) * 100);
                    // Bits 0 to 6 of Param 82 are the island enables in the same zone order as
                    // Param 342; Front reads bit 0.
                    if (row["Param 82"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Islands_enable[(int)Zones.Front] = ((Get_bit_from_short_value((short)row["Param 82"], 0, 0) == 0 ? 0 : 1) != 0);
                    // Bits 0 to 2 of Param 1 are the near-wire-follow enables for Front, Left and
                    // Right; bit 3 of the same column is read in Get_operation_start as the
                    // automatic-start flag.
                    if (row["Param 1"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Near_wire_follow_enable[(int)Zones.Front] = ((Get_bit_from_short_value((short)row["Param 1"], 0, 0) == 0 ? 0 : 1) != 0);
                    // Near-wire-follow maximum distances sit in consecutive columns Param 85 to
                    // Param 91, one per zone in zone order.
                    if (row["Param 85"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Near_wire_follow_max_distance[(int)Zones.Front] = (short)row["Param 85"];
                }
                if (Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.Left] == true)
                {
                    if (row["Param 23"] != DBNull.Value)
                    {
                        // From Left onward the whole column value is the lookup code, not a bit
                        // field as for Front and User3.
                        match = Robot_zones_area.Find(area => area.Zones_id == (short)row["Param 23"] && area.Robot_type == RobotType.RK_robot);
                        if (match != null)
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.Left] = match.Max_area_square_meter.ToString();
                        else
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.Left] = ((short)row["Param 23"]).ToString();
                    }
                    if (row["Param 42"] != DBNull.Value)
                    {
                        // Left takes bit 1 of Param 42 for the base station and bit 4 for the
                        // edge.
                        Operation_info.Robot.Zone_settings.Base_station_enable[(int)Zones.Left] = ((Get_bit_from_short_value((short)row["Param 42"], 1, 1) == 0 ? 0 : 1) != 0);
                        Operation_info.Robot.Zone_settings.Edge_enable[(int)Zones.Left] = ((Get_bit_from_short_value((short)row["Param 42"], 4, 4) == 0 ? 0 : 1) != 0);
                    }
                    if (row["Param 185"] != DBNull.Value && row["Param 186"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Left] = new TimeSpan(0, 0, (short)row["Param 185"] << 16 | (ushort)(short)row["Param 186"]);
                    }
                    if (row["Param 31"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.Left] = new TimeSpan(0, (short)row["Param 31"], 0);
                    }
                    if (Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Left].TotalSeconds != 0)
                        Operation_info.Robot.Zone_settings.Mowing_hour_completed[(int)Zones.Left] = (int)((Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.Left].TotalSeconds / Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Left].TotalSeconds) * 100);
                    if (row["Param 82"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Islands_enable[(int)Zones.Left] = ((Get_bit_from_short_value((short)row["Param 82"], 1, 1) == 0 ? 0 : 1) != 0);
                    if (row["Param 1"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Near_wire_follow_enable[(int)Zones.Left] = ((Get_bit_from_short_value((short)row["Param 1"], 1, 1) == 0 ? 0 : 1) != 0);
                    if (row["Param 86"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Near_wire_follow_max_distance[(int)Zones.Left] = (short)row["Param 86"];
                }
                if (Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.Right] == true)
                {
                    if (row["Param 24"] != DBNull.Value)
                    {
                        match = Robot_zones_area.Find(area => area.Zones_id == (short)row["Param 24"] && area.Robot_type == RobotType.RK_robot);
                        if (match != null)
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.Right] = match.Max_area_square_meter.ToString();
                        else
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.Right] = ((short)row["Param 24"]).ToString();
                    }

                    if (row["Param 42"] != DBNull.Value)
                    {
                        // Right takes bit 2 for the base station and bit 5 for the edge, the last
                        // two bits of that layout.
                        Operation_info.Robot.Zone_settings.Base_station_enable[(int)Zones.Right] = ((Get_bit_from_short_value((short)row["Param 42"], 2, 2) == 0 ? 0 : 1) != 0);
                        Operation_info.Robot.Zone_settings.Edge_enable[(int)Zones.Right] = ((Get_bit_from_short_value((short)row["Param 42"], 5, 5) == 0 ? 0 : 1) != 0);
                    }
                    if (row["Param 187"] != DBNull.Value && row["Param 188"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Right] = new TimeSpan(0, 0, (short)row["Param 187"] << 16 | (ushort)(short)row["Param 188"]);
                    }
                    if (row["Param 32"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.Right] = new TimeSpan(0, (short)row["Param 32"], 0);
                    }
                    if (Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Right].TotalSeconds != 0)
                        Operation_info.Robot.Zone_settings.Mowing_hour_completed[(int)Zones.Right] = (int)((Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.Right].TotalSeconds / Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Right].TotalSeconds) * 100);
                    if (row["Param 82"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Islands_enable[(int)Zones.Right] = ((Get_bit_from_short_value((short)row["Param 82"], 2, 2) == 0 ? 0 : 1) != 0);
                    if (row["Param 1"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Near_wire_follow_enable[(int)Zones.Right] = ((Get_bit_from_short_value((short)row["Param 1"], 2, 2) == 0 ? 0 : 1) != 0);
                    if (row["Param 87"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Near_wire_follow_max_distance[(int)Zones.Right] = (short)row["Param 87"];
                }
                // Back and the user zones carry no base-station or edge flags; instead they read a
                // subzone distance from Param 56 to Param 59.
                if (Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.Back] == true)
                {
                    if (row["Param 25"] != DBNull.Value)
                    {
                        match = Robot_zones_area.Find(area => area.Zones_id == (short)row["Param 25"] && area.Robot_type == RobotType.RK_robot);
                        if (match != null)
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.Back] = match.Max_area_square_meter.ToString();
                        else
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.Back] = ((short)row["Param 25"]).ToString();
                    }
                    if (row["Param 56"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Subzone_distance[(int)Zones.Back] = (short)row["Param 56"];
                    }
                    if (row["Param 189"] != DBNull.Value && row["Param 190"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Back] = new TimeSpan(0, 0, (short)row["Param 189"] << 16 | (ushort)(short)row["Param 190"]);
                    }
                    if (row["Param 33"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.Back] =  new TimeSpan(0, (short)row["Param 33"], 0);
                    }
                    if (row["Param 357"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_debt[(int)Zones.Back]  = new TimeSpan(0, (short)row["Param 357"], 0);
                    }
                    if (row["Param 82"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Islands_enable[(int)Zones.Back] = ((Get_bit_from_short_value((short)row["Param 82"], 3, 3) == 0 ? 0 : 1) != 0);

                    // Same truncated percentage as the Front zone, here using the Param 189 and
                    // 190 pair and Param 33.
                    if (Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Back].TotalSeconds != 0)
                        Operation_info.Robot.Zone_settings.Mowing_hour_completed[(int)Zones.Back] = (int)((Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.Back].TotalSeconds / Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.Back].TotalSeconds) * 100);
                    if (row["Param 88"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Near_wire_follow_max_distance[(int)Zones.Back] = (short)row["Param 88"];
                }
                if (Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.User1] == true)
                {
                    if (row["Param 26"] != DBNull.Value)
                    {
                        match = Robot_zones_area.Find(area => area.Zones_id == (short)row["Param 26"] && area.Robot_type == RobotType.RK_robot);
                        if (match != null)
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.User1] = match.Max_area_square_meter.ToString();
                        else
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.User1] = ((short)row["Param 26"]).ToString();
                    }
                    if (row["Param 57"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Subzone_distance[(int)Zones.User1] = (short)row["Param 57"];
                    }
                    if (row["Param 191"] != DBNull.Value && row["Param 192"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.User1] = new TimeSpan(0, 0, (short)row["Param 191"] << 16 | (ushort)(short)row["Param 192"]);
                    }
                    if (row["Param 34"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.User1] = new TimeSpan(0, (short)row["Param 34"], 0);
                    }
                    if (row["Param 358"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_debt[(int)Zones.User1]  = new TimeSpan(0, (short)row["Param 358"], 0);
                    }
                    if (Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.User1].TotalSeconds != 0)
                        Operation_info.Robot.Zone_settings.Mowing_hour_completed[(int)Zones.User1] = (int)((Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.User1].TotalSeconds / Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.User1].TotalSeconds) * 100);
                    if (row["Param 82"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Islands_enable[(int)Zones.User1] = ((Get_bit_from_short_value((short)row["Param 82"], 4, 4) == 0 ? 0 : 1) != 0);
                    if (row["Param 89"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Near_wire_follow_max_distance[(int)Zones.User1] = (short)row["Param 89"];
                }
                if (Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.User2] == true)
                {
                    if (row["Param 27"] != DBNull.Value)
                    {
                        match = Robot_zones_area.Find(area => area.Zones_id == (short)row["Param 27"] && area.Robot_type == RobotType.RK_robot);
                        if (match != null)
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.User2] = match.Max_area_square_meter.ToString();
                        else
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.User2] = ((short)row["Param 27"]).ToString();
                    }
                    if (row["Param 58"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Subzone_distance[(int)Zones.User2] = (short)row["Param 58"];
                    }
                    if (row["Param 193"] != DBNull.Value && row["Param 194"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.User2] = new TimeSpan(0, 0, (short)row["Param 193"] << 16 | (ushort)(short)row["Param 194"]);
                    }
                    if (row["Param 35"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.User2] = new TimeSpan(0, (short)row["Param 35"], 0);
                    }
                    if (row["Param 359"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_debt[(int)Zones.User2]  = new TimeSpan(0, (short)row["Param 359"], 0);
                    }
                    if (Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.User2].TotalSeconds != 0)
                        Operation_info.Robot.Zone_settings.Mowing_hour_completed[(int)Zones.User2] = (int)((Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.User2].TotalSeconds / Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.User2].TotalSeconds) * 100);
                    if (row["Param 82"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Islands_enable[(int)Zones.User2] = ((Get_bit_from_short_value((short)row["Param 82"], 5, 5) == 0 ? 0 : 1) != 0);
                    if (row["Param 90"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Near_wire_follow_max_distance[(int)Zones.User2] = (short)row["Param 90"];
                }
                if (Operation_info.Robot.Zone_settings.Program_enable[(int)Zones.User3] == true)
                {
                    if (row["Param 28"] != DBNull.Value)
                    {
                        // User3 takes its area code from bits 0 to 4 of Param 28, the column whose
                        // bits 5 to 7 hold the schedule state; with no match the full raw value of
                        // Param 28 is stored.
                        match = Robot_zones_area.Find(area => area.Zones_id == Get_bit_from_short_value((short)row["Param 28"], 0, 4) && area.Robot_type == RobotType.RK_robot);
                        if (match != null)
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.User3] = match.Max_area_square_meter.ToString();
                        else
                            Operation_info.Robot.Zone_settings.Zones_area[(int)Zones.User3] = ((short)row["Param 28"]).ToString();
                    }
                    if (row["Param 59"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Subzone_distance[(int)Zones.User3] = (short)row["Param 59"];
                    }
                    if (row["Param 195"] != DBNull.Value && row["Param 196"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.User3] = new TimeSpan(0, 0, (short)row["Param 195"] << 16 | (ushort)(short)row["Param 196"]);
                    }
                    if (row["Param 36"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.User3] = new TimeSpan(0, (short)row["Param 36"], 0);
                    }
                    if (row["Param 360"] != DBNull.Value)
                    {
                        Operation_info.Robot.Zone_settings.Mowing_hour_debt[(int)Zones.User3] = new TimeSpan(0, (short)row["Param 360"], 0);
                    }
                    if (Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.User3].TotalSeconds != 0)
                        Operation_info.Robot.Zone_settings.Mowing_hour_completed[(int)Zones.User3] = (int)((Operation_info.Robot.Zone_settings.Mowing_hour_actual[(int)Zones.User3].TotalSeconds / Operation_info.Robot.Zone_settings.Mowing_hour_required[(int)Zones.User3].TotalSeconds) * 100);
                    if (row["Param 82"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Islands_enable[(int)Zones.User3] = ((Get_bit_from_short_value((short)row["Param 82"], 6, 6) == 0 ? 0 : 1) != 0);
                    if (row["Param 91"] != DBNull.Value)
                        Operation_info.Robot.Zone_settings.Near_wire_follow_max_distance[(int)Zones.User3] = (short)row["Param 91"];
                }

            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Charge: summary readings, charge start time, up to four staged phases with
        /// per-stage battery data, suspension counters and the battery-ready time, then derives
        /// each stage's end and duration from the stages that ran.
        /// </summary>
        private void Get_charge_info(DataRow row)
        {
            try
            {
                if (row["Param 219"] != DBNull.Value)
                {
                    Operation_info.Charge.Charge_detect_temperature = (short)row["Param 219"];
                }
                if (row["Param 9"] != DBNull.Value)
                {
                    Operation_info.Charge.Max_temperature = (short)row["Param 9"];
                }
                if (row["Param 250"] != DBNull.Value)
                {
                    Operation_info.Charge.Max_current = (short)row["Param 250"];
                }
                if (row["Param 287"] != DBNull.Value)
                {
                    Operation_info.Charge.Start_capacity = (short)row["Param 287"];
                }
                if (row["Param 286"] != DBNull.Value)
                {
                    Operation_info.Charge.Charging_problems = (short)row["Param 286"];
                }
                if (row["Param 340"] != DBNull.Value)
                {
                    Operation_info.Charge.Start_voltage = (short)row["Param 340"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }

            // The charge date stays at the default when Param 204 is absent, 0 or -1; stage start
            // times below are still anchored to this value.
            DateTime charge_date= new DateTime();
            // This block sits outside any try, so a failed cast here skips the per-field log and
            // goes straight to the row-level handler, which drops the row.
            if (row["Param 204"] != DBNull.Value && (short)row["Param 204"] != 0 && (short)row["Param 204"] != -1)
            {
                // Param 204 is a day count from the fixed base date, giving the calendar day of
                // the charge.
                charge_date = Clac_date_time_from_date_short_value((short)row["Param 204"]); 
                // Param 211 holds minutes from the start of the week; it is turned into seconds
                // and placed in the week containing the charge date.
                Operation_info.Charge.Start_date_time = Clac_date_time_from_date_and_time_short_value(charge_date, (short)row["Param 211"] * 60);
            }

            try
            {
                // Stage start columns are stored as int and use both 0 and 65535 as "not run";
                // only a real value marks the stage as executed and sets its start time.
                if (row["Charge Stage 1 Start Time"] != DBNull.Value && (int)row["Charge Stage 1 Start Time"] != 0 && (int)row["Charge Stage 1 Start Time"] != 65535)
                {
                    Operation_info.Charge.Stage1.execute = true;
                    Operation_info.Charge.Stage1.Start_date_time = Clac_date_time_from_date_and_time_short_value(charge_date, (int)row["Charge Stage 1 Start Time"] * 60);
                }
                if (row["Param 341"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage1.Battery.Voltage = (short)row["Param 341"];
                }
                if (row["Param 319"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage1.Battery.Max_temperaure = (short)row["Param 319"];
                }
                if (row["Param 323"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage1.Battery.Min_current = (short)row["Param 323"];
                }
                if (row["Param 324"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage1.Battery.Max_current = (short)row["Param 324"];
                }
                if (row["Param 325"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage1.Battery.AVG_current = (short)row["Param 325"];
                }
                if (row["Param 335"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage1.Battery.Min_voltage = (short)row["Param 335"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Charge Stage 2 Start Time"] != DBNull.Value && (int)row["Charge Stage 2 Start Time"] != 0 && (int)row["Charge Stage 2 Start Time"] != 65535)
                {
                    Operation_info.Charge.Stage2.execute = true;
                    Operation_info.Charge.Stage2.Start_date_time = Clac_date_time_from_date_and_time_short_value(charge_date, (int)row["Charge Stage 2 Start Time"] * 60);
                }
                if (row["Param 233"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage2.Battery.Capacity = (short)row["Param 233"];
                }
                if (row["Param 234"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage2.Battery.Voltage = (short)row["Param 234"];
                }
                if (row["Param 235"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage2.Battery.Percent = (short)row["Param 235"];
                }
                if (row["Param 243"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage2.Battery.WSOC = (short)row["Param 243"];
                }
                if (row["Param 320"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage2.Battery.Max_temperaure = (short)row["Param 320"];
                }
                if (row["Param 326"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage2.Battery.Min_current = (short)row["Param 326"];
                }
                if (row["Param 327"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage2.Battery.Max_current = (short)row["Param 327"];
                }
                if (row["Param 328"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage2.Battery.AVG_current = (short)row["Param 328"];
                }
                if (row["Param 336"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage2.Battery.Min_voltage = (short)row["Param 336"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Charge Stage 3 Start Time"] != DBNull.Value && (int)row["Charge Stage 3 Start Time"] != 0 && (int)row["Charge Stage 3 Start Time"] != 65535)
                {
                    Operation_info.Charge.Stage3.execute = true;
                    Operation_info.Charge.Stage3.Start_date_time = Clac_date_time_from_date_and_time_short_value(charge_date, (int)row["Charge Stage 3 Start Time"] * 60);
                }
                if (row["Param 237"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage3.Battery.Voltage = (short)row["Param 237"];
                }
                if (row["Param 236"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage3.Battery.Capacity = (short)row["Param 236"];
                }
                if (row["Param 238"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage3.Battery.Percent = (short)row["Param 238"];
                }
                if (row["Param 244"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage3.Battery.WSOC = (short)row["Param 244"];
                }
                if (row["Param 321"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage3.Battery.Max_temperaure = (short)row["Param 321"];
                }
                if (row["Param 329"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage3.Battery.Min_current = (short)row["Param 329"];
                }
                if (row["Param 330"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage3.Battery.Max_current = (short)row["Param 330"];
                }
                if (row["Param 331"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage3.Battery.AVG_current = (short)row["Param 331"];
                }
                if (row["Param 337"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage3.Battery.Min_voltage = (short)row["Param 337"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                // Stage 4's start comes from a short column and is skipped for 0 and -1.
                if (row["Param 311"] != DBNull.Value && (short)row["Param 311"] != 0 && (short)row["Param 311"] != 65535 && (short)row["Param 311"] != -1)
                {
                    Operation_info.Charge.Stage4.execute = true;
                    Operation_info.Charge.Stage4.Start_date_time = Clac_date_time_from_date_and_time_short_value(charge_date, (short)row["Param 311"] * 60);
                }
                if (row["Param 246"] != DBNull.Value)
                {
                    // Stage 4 duration is stored in minutes and gives a provisional end time; the
                    // chaining below replaces that end and duration with the battery-ready time
                    // when it is known.
                    Operation_info.Charge.Stage4.Duration = new TimeSpan(0, (short)row["Param 246"], 0);
                    Operation_info.Charge.Stage4.End_date_time = Operation_info.Charge.Stage4.Start_date_time + Operation_info.Charge.Stage4.Duration;
                }
                if (row["Param 322"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage4.Battery.Max_temperaure = (short)row["Param 322"];
                }
                if (row["Param 332"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage4.Battery.Min_current = (short)row["Param 332"];
                }
                if (row["Param 333"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage4.Battery.Max_current = (short)row["Param 333"];
                }
                if (row["Param 334"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage4.Battery.AVG_current = (short)row["Param 334"];
                }
                if (row["Param 338"] != DBNull.Value)
                {
                    Operation_info.Charge.Stage4.Battery.Min_voltage = (short)row["Param 338"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                // Suspension time (minutes) and suspension count are both skipped when they hold
                // the -1 marker.
                if (row["Param 307"] != DBNull.Value && (short)row["Param 307"] != -1)
                {
                    Operation_info.Charge.Suspended_duration = new TimeSpan(0, (short)row["Param 307"], 0);
                }
                if (row["Param 306"] != DBNull.Value && (short)row["Param 306"] != -1)
                {
                    Operation_info.Charge.Suspended_events = (short)row["Param 306"];
                }
                // The battery-ready time reuses Param 97, the same code general info turns into
                // the ready-for-operation time, but anchors it to the charge date; it is computed
                // only when a charge start exists.
                if (row["Param 97"] != DBNull.Value && (short)row["Param 97"] != -1 && Operation_info.Charge.Start_date_time != new DateTime())
                {
                    Operation_info.Charge.Battery_ready_date_time = Clac_date_time_from_date_and_time_short_value(charge_date, (short)row["Param 97"] * 60);
                    // Total charge duration is ready time minus charge start; it stays null when
                    // either is missing.
                    Operation_info.Charge.Duration = Operation_info.Charge.Battery_ready_date_time - Operation_info.Charge.Start_date_time;
                }
                // Each executed stage ends where the next executed stage starts, and the last
                // executed stage ends at battery ready. Example: stages 1 and 3 ran, 2 and 4 did
                // not, so stage 1 ends at stage 3's start and stage 3 ends at battery ready.
                if (Operation_info.Charge.Stage1.execute == true)
                {
                    if (Operation_info.Charge.Stage2.execute == true)
                        Operation_info.Charge.Stage1.End_date_time = Operation_info.Charge.Stage2.Start_date_time;
                    else if(Operation_info.Charge.Stage3.execute == true)
                        Operation_info.Charge.Stage1.End_date_time = Operation_info.Charge.Stage3.Start_date_time;
                    else if (Operation_info.Charge.Stage4.execute == true)
                        Operation_info.Charge.Stage1.End_date_time = Operation_info.Charge.Stage4.Start_date_time;
                    else
                    {
                        if (Operation_info.Charge.Battery_ready_date_time != null)
                            Operation_info.Charge.Stage1.End_date_time = (DateTime)Operation_info.Charge.Battery_ready_date_time;
                    }
                    // Duration is computed only when an end was found; a stage with no later stage
                    // and no ready time keeps a zero duration.
                    if (Operation_info.Charge.Stage1.End_date_time != new DateTime())
                        Operation_info.Charge.Stage1.Duration = Operation_info.Charge.Stage1.End_date_time - Operation_info.Charge.Stage1.Start_date_time;
                }
                if (Operation_info.Charge.Stage2.execute == true)
                {
                    if (Operation_info.Charge.Stage3.execute == true)
                        Operation_info.Charge.Stage2.End_date_time = Operation_info.Charge.Stage3.Start_date_time;
                    else if (Operation_info.Charge.Stage4.execute == true)
                        Operation_info.Charge.Stage2.End_date_time = Operation_info.Charge.Stage4.Start_date_time;
                    else
                    {
                        if (Operation_info.Charge.Battery_ready_date_time != null)
                            Operation_info.Charge.Stage2.End_date_time = (DateTime)Operation_info.Charge.Battery_ready_date_time;
                    }
                    if (Operation_info.Charge.Stage2.End_date_time != new DateTime())
                        Operation_info.Charge.Stage2.Duration = Operation_info.Charge.Stage2.End_date_time - Operation_info.Charge.Stage2.Start_date_time;
                }
                if (Operation_info.Charge.Stage3.execute == true)
                {
                    if (Operation_info.Charge.Stage4.execute == true)
                        Operation_info.Charge.Stage3.End_date_time = Operation_info.Charge.Stage4.Start_date_time;
                    else
                    {
                        if (Operation_info.Charge.Battery_ready_date_time != null)
                            Operation_info.Charge.Stage3.End_date_time = (DateTime)Operation_info.Charge.Battery_ready_date_time;
                    }
                    if (Operation_info.Charge.Stage3.End_date_time != new DateTime())
                        Operation_info.Charge.Stage3.Duration = Operation_info.Charge.Stage3.End_date_time - Operation_info.Charge.Stage3.Start_date_time;
                }
                if (Operation_info.Charge.Stage4.execute == true)
                {
                    if (Operation_info.Charge.Battery_ready_date_time != null)
                        Operation_info.Charge.Stage4.End_date_time = (DateTime)Operation_info.Charge.Battery_ready_date_time;

                    if (Operation_info.Charge.Stage4.End_date_time != new DateTime())
                        Operation_info.Charge.Stage4.Duration = Operation_info.Charge.Stage4.End_date_time - Operation_info.Charge.Stage4.Start_date_time;
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Depart: time to reach the subzone, the last no-depart reason and the full set of
        /// no-depart reasons decoded from a 32-bit mask. Unlike most helpers its handler only logs,
        /// so a failure here keeps the row.
        /// </summary>
        private void Get_depart_info(DataRow row)
        {
            try
            {
                if (row["Param 93"] != DBNull.Value)                                   // leaving charge sation duration
                {
                    // The stored unit is 4 seconds: a value of 30 gives 120 seconds.
                    Operation_info.Depart.Go_to_subzone_duration = new TimeSpan(0, 0, (short)row["Param 93"] * 4);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 7"] != DBNull.Value)
                {
                    // The last no-depart reason is looked up by id within the robot type set by
                    // Get_robot_info; with no match the field is left null.
                    Operation_info.Depart.No_depart_reason_last = GlobalVariables.Robot_no_depart_reasons.Find(reason => reason.Robot_type == Operation_info.Robot.Type && reason.Disable_reason_id==(short)row["Param 7"] );
                }
                if (row["Param 74"] != DBNull.Value && row["Param 75"] != DBNull.Value)
                {
                    // A new list is created only when both mask columns are present; otherwise
                    // No_depart_reasons stays null instead of empty.
                    Operation_info.Depart.No_depart_reasons = new List<NoDepartReason>();
                    long index = (long)1;
                    // Param 74 is the high word and Param 75 the low word of a mask in which bit n
                    // means reason id n.
                    int reasons = (short)row["Param 74"] << 16 | (ushort)(short)row["Param 75"];
                    List<NoDepartReason> relevant_reasons = GlobalVariables.Robot_no_depart_reasons.FindAll(reason => reason.Robot_type == Operation_info.Robot.Type);
                    if (relevant_reasons != null)
                    {
                        // Bits are tested from bit 0 up to one less than the number of reasons
                        // known for this robot type; index doubles each pass to select the next
                        // bit. Example: mask 0b101 with three known reasons adds reasons 0 and 2.
                        for (int id = 0; id < relevant_reasons.Count; id++)
                        {
                            if ((reasons & index) != 0)
                            {
                                NoDepartReason tmp = GlobalVariables.Robot_no_depart_reasons.Find(r => r.Disable_reason_id == id && r.Robot_type == Operation_info.Robot.Type);
                                if (tmp != null)
                                    Operation_info.Depart.No_depart_reasons.Add(tmp);
                            }
                            index = index << 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
            }
        }

        /// <summary>
        /// Fills Operation_start: derives the start mode from the automatic and from-base flags and
        /// copies the starting battery readings, ignoring -1 markers.
        /// </summary>
        private void Get_operation_start(DataRow row)
        {
            try
            {
                // Bit 3 of Param 1 is the automatic-start flag; bits 0 to 2 of the same column are
                // zone near-wire flags.
                if (row["Param 1"] != DBNull.Value)
                    Operation_info.Operation_start.Start_automatic = (Get_bit_from_short_value((short)row["Param 1"], 3, 3) == 0 ? 0 : 1) != 0;
                if (row["Param 61"] != DBNull.Value)
                    Operation_info.Operation_start.Start_from_base = (((short)row["Param 61"] == 0 ? 0 : 1) != 0 );
                // Both flags are nullable, so the start mode is set only when both columns were
                // present; each of the four combinations maps to one mode.
                if (Operation_info.Operation_start.Start_automatic != null && Operation_info.Operation_start.Start_from_base != null)
                {
                    if (Operation_info.Operation_start.Start_automatic == true)
                    {
                        if (Operation_info.Operation_start.Start_from_base == true)
                            Operation_info.Operation_start.Start_mode = RobotOperationStartMode.Auto_from_base;
                        else
                            Operation_info.Operation_start.Start_mode = RobotOperationStartMode.Auto_from_lawn;
                    }
                    else
                    {
                        if (Operation_info.Operation_start.Start_from_base == true)
                            Operation_info.Operation_start.Start_mode = RobotOperationStartMode.Menual_from_base;
                        else
                            Operation_info.Operation_start.Start_mode = RobotOperationStartMode.Menual_from_lawn;
                    }
                }
                // Every starting battery value treats -1 as not recorded and leaves the default 0
                // in that case.
                if (row["Param 223"] != DBNull.Value && (short)row["Param 223"] != -1)
                {
                    Operation_info.Operation_start.Battery.Voltage = (short)row["Param 223"];
                }
                if (row["Param 223"] != DBNull.Value && (short)row["Param 223"] != -1)
                {
                    Operation_info.Operation_start.Battery.Voltage = (short)row["Param 223"];
                }
                if (row["Param 312"] != DBNull.Value && (short)row["Param 312"] != -1)
                {
                    Operation_info.Operation_start.Battery.Capacity_calc = (short)row["Param 312"];
                }
                if (row["Param 226"] != DBNull.Value && (short)row["Param 226"] != -1)
                {
                    Operation_info.Operation_start.Battery.Capacity = (short)row["Param 226"];
                }
                if (row["Param 247"] != DBNull.Value && (short)row["Param 247"] != -1)
                {
                    Operation_info.Operation_start.Battery.Percent = (short)row["Param 247"];
                }
                if (row["Param 248"] != DBNull.Value && (short)row["Param 248"] != -1)
                {
                    Operation_info.Operation_start.Battery.WSOC = (short)row["Param 248"];
                }
                if (row["Param 353"] != DBNull.Value && (short)row["Param 353"] != -1)
                {
                    Operation_info.Operation_start.Battery.Max_temperaure = (short)row["Param 353"];
                }
                // The cell-difference value has no -1 check, so a stored -1 is copied as is.
                if (row["Param 339"] != DBNull.Value)
                {
                    Operation_info.Operation_start.Battery.Cells_max_diffrence = ((short)row["Param 339"]);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Scan: mowing start time, scan duration and mowing duration. It must run after
        /// Get_robot_info, which supplies the software version, and after Get_base_search_info,
        /// which supplies the older fallback's base-search start.
        /// </summary>
        private void Get_scan_info(DataRow row)  //Time of station leaving with out depart reason
        {
            try
            {
                if (row["Operation Date"] != DBNull.Value && row["Param 94"] != DBNull.Value && (short)row["Param 94"] != -1)
                {
                    // Param 94 is minutes from the start of the week and is placed in the week of
                    // Operation Date, the same anchoring that general info uses.
                    Operation_info.Scan.Mowing_start_date_time = Clac_date_time_from_date_and_time_short_value((DateTime)row["Operation Date"], (short)row["Param 94"] * 60);
                }
                else
                {
                    Major_data_missing();
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 11"] != DBNull.Value)
                {
                    // Scan duration is stored in minutes.
                    Operation_info.Scan.Duration = new TimeSpan(0, (short)row["Param 11"], 0);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                // The source of mowing duration depends on the controller test version read in
                // Get_robot_info; a missing version reads as 0 and takes the older path.
                if (Operation_info.Robot.Controller_sw_version_test >= NEW_SW_VERSION)             // SW new version - mowing time (param 348)
                {
                    if (row["Param 348"] != DBNull.Value && (short)row["Param 348"] != -1)
                    {
                        // Newer software stores mowing time in 4-second units: 900 gives 3600
                        // seconds, one hour.
                        Operation_info.Scan.Mowing_duration = new TimeSpan(0, 0, ((short)row["Param 348"]) * 4);
                    }
                }
                else                                                                                  // SW old version -  Operation_info.Scan.Mowing_duration = Operation_info.Scan.Mowing_start_date_time - base search start date and time
                {
                    // Older software has no such column, so mowing time is taken as the span from
                    // mowing start to base-search start, and only when both times are set.
                    if (Operation_info.Base_search.Start_date_time != new DateTime() && Operation_info.Base_search.Start_date_time != null && Operation_info.Scan.Mowing_start_date_time != new DateTime())
                    {
                        Operation_info.Scan.Mowing_duration = (TimeSpan)(Operation_info.Base_search.Start_date_time - Operation_info.Scan.Mowing_start_date_time);
                    }
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Edge: durations in minutes, distance, quarter count and the set of edge end
        /// reasons decoded from a 32-bit mask.
        /// </summary>
        private void Get_edge_info(DataRow row)
        {
            try
            {
                if (row["Param 79"] != DBNull.Value)
                {
                    Operation_info.Edge.Mowing_duration = new TimeSpan(0, (short)row["Param 79"], 0);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 78"] != DBNull.Value)
                {
                    Operation_info.Edge.Duration = new TimeSpan(0, (short)row["Param 78"], 0);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 21"] != DBNull.Value)
                {
                    Operation_info.Edge.Distance = (short)row["Param 21"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 103"] != DBNull.Value && row["Param 104"] != DBNull.Value)
                {
                    // As with the depart mask, the list is created only when both mask columns
                    // exist and stays null otherwise.
                    Operation_info.Edge.End_reasons = new List<EdgeEndReason>();
                    long index = (long)1;
                    // Param 103 is the high word and Param 104 the low word; bit n means the edge
                    // end reason whose Id is n.
                    int reasons = (short)row["Param 103"] << 16 | (ushort)(short)row["Param 104"];
                    // The loop bound is the size of the whole global edge-end list, which here is
                    // not filtered by robot type.
                    for (int id = 0; id < GlobalVariables.Robot_edge_end_reasons.Count; id++)
                    {
                        if ((reasons & index) != (long)0)
                        {
                            EdgeEndReason tmp = GlobalVariables.Robot_edge_end_reasons.Find(r => r.Id==id);
                            if (tmp != null)
                                Operation_info.Edge.End_reasons.Add(tmp);
                        }
                        index = index << 1;
                    }
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 76"] != DBNull.Value)
                {
                    Operation_info.Edge.Quarters = (short)row["Param 76"];
                }

            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Base_search: battery readings on entry, start time and duration, near-wire
        /// tracking settings and end reasons, on-wire and to-wire times, go-to-base and halt
        /// reasons and halt time.
        /// </summary>
        private void Get_base_search_info(DataRow row)
        {
            try
            {
                if (row["Param 225"] != DBNull.Value)
                {
                    Operation_info.Base_search.Battery.Voltage = (short)row["Param 225"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 228"] != DBNull.Value)
                {
                    Operation_info.Base_search.Battery.Capacity = (short)row["Param 228"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 245"] != DBNull.Value)
                {
                    Operation_info.Base_search.Battery.Capacity_calc = (short)row["Param 245"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 257"] != DBNull.Value)
                {
                    Operation_info.Base_search.Battery.WSOC = (short)row["Param 257"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 343"] != DBNull.Value)
                {
                    Operation_info.Base_search.Battery.Percent = (short)row["Param 343"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 256"] != DBNull.Value)
                {
                    Operation_info.Base_search.Battery.Cells_max_diffrence = (short)row["Param 256"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                // The start column is an int with 65535 meaning not recorded.
                if (row["Base Search Start Time"] != DBNull.Value && (int)row["Base Search Start Time"] != 65535)
                {
                    // The start code, in minutes, is anchored to the week of the operation start
                    // time that general info set earlier, then duration runs up to the operation
                    // end.
                    Operation_info.Base_search.Start_date_time = Clac_date_time_from_date_and_time_short_value(Operation_info.General.Operation_start_date_time, (int)row["Base Search Start Time"] * 60);
                    Operation_info.Base_search.Duration = Operation_info.General.Operation_end_date_time - (DateTime)Operation_info.Base_search.Start_date_time;
                }
                else
                {
                    Major_data_missing();
                }
            }
            catch (Exception e)
            {
                // This handler only logs, so a bad base-search start leaves Start_date_time and
                // Duration null and the row is kept.
                Catch_operation_data_exception(e);
            }
            try                                                                         // Near wire following: following max. distance from wire (Bit 0:3) For wire tracking
            {
                if (row["Param 53"] != DBNull.Value)
                {
                    // Param 53 carries two 4-bit fields: bits 0 to 3 here and bits 4 to 7 in the
                    // next block.
                    Operation_info.Base_search.Near_wire_following_max_track_number = Get_bit_from_short_value((short)row["Param 53"], 0, 3);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                 throw e;
            }
            try                                                                        //  Bit 4:7 distance from wire following number tracks
            {
                if (row["Param 53"] != DBNull.Value)
                {
                    Operation_info.Base_search.Near_wire_following_track_number = Get_bit_from_short_value((short)row["Param 53"], 4, 7);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 98"] != DBNull.Value)
                {
                    Operation_info.Base_search.Near_wire_following_distance = (short)row["Param 98"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 101"] != DBNull.Value && row["Param 102"] != DBNull.Value)
                {
                    Operation_info.Base_search.Near_wire_end_reasons = new List<EdgeNearWireEndReason>();
                    long index = (long)1;
                    // Param 101 is the high word and Param 102 the low word; bit n means the
                    // near-wire end reason with End_reason_id n, tested across the whole global
                    // list.
                    int reasons = (short)row["Param 101"] << 16 | (ushort)(short)row["Param 102"];
                    for (int id = 0; id < GlobalVariables.Robot_edge_near_wire_end_reasons.Count; id++)
                    {
                        if ((reasons & index) != (long)0)
                        {
                            EdgeNearWireEndReason tmp = GlobalVariables.Robot_edge_near_wire_end_reasons.Find(r => r.End_reason_id==id);
                            if (tmp!=null)
                                Operation_info.Base_search.Near_wire_end_reasons.Add(tmp);
                        }
                        index = index << 1;
                    }
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 10"] != DBNull.Value)            //ON WIRE
                {
                    // On-wire time is stored directly in seconds, unlike the 4-second units of
                    // halt time.
                    Operation_info.Base_search.On_wire_duration = new TimeSpan(0, 0, (short)row["Param 10"]);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try                                     // To wire (on the way to the base witch GPS)
            {
                if (Operation_info.Base_search.Duration != null)
                {
                    // Both values are nullable, so the subtraction gives null whenever either the
                    // total duration or the on-wire time is missing.
                    Operation_info.Base_search.To_wire_duration = Operation_info.Base_search.Duration - Operation_info.Base_search.On_wire_duration;
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 5"] != DBNull.Value)
                {
                    int id = (short)row["Param 5"];
                    // Go-to-base and halt reasons are both looked up in the stop-reason list by
                    // the robot type from Get_robot_info and the stored id; with no match the
                    // field is left null.
                    RobotStopReason match = GlobalVariables.Robot_stop_reasons.Find(stop => stop.Robot_type == Operation_info.Robot.Type && stop.Stop_reason_id == id);
                    if (match != null)
                        Operation_info.Base_search.Go_to_base_reason = match;
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 180"] != DBNull.Value)
                {
                    int halt_id = (short)row["Param 180"];
                    var match = GlobalVariables.Robot_stop_reasons.Find(halt => halt.Robot_type == Operation_info.Robot.Type && halt.Stop_reason_id == halt_id);
                    if (match != null)
                        Operation_info.Base_search.Halt_reason = match;
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 95"] != DBNull.Value)
                {
                    // Halt time is stored in 4-second units: 15 gives one minute.
                    Operation_info.Base_search.Halt_time = new TimeSpan(0, 0, (short)row["Param 95"] * 4);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Operation_end battery readings taken when the operation finished, skipping any
        /// value marked -1.
        /// </summary>
        private void Get_automatic_operation_end_info(DataRow row)
        {
            try
            {
                if (row["Param 224"] != DBNull.Value && (short)row["Param 224"] != -1)
                {
                    Operation_info.Operation_end.Battery.Voltage = (short)row["Param 224"];
                }
                if (row["Param 313"] != DBNull.Value && (short)row["Param 313"] != -1)
                {
                    Operation_info.Operation_end.Battery.Capacity_calc = (short)row["Param 313"];
                }
                if (row["Param 227"] != DBNull.Value && (short)row["Param 227"] != -1)
                {
                    Operation_info.Operation_end.Battery.Capacity = (short)row["Param 227"];
                }
                if (row["Param 344"] != DBNull.Value && (short)row["Param 344"] != -1)
                {
                    Operation_info.Operation_end.Battery.WSOC = (short)row["Param 344"];
                }
                if (row["Param 345"] != DBNull.Value && (short)row["Param 345"] != -1)
                {
                    Operation_info.Operation_end.Battery.Percent = (short)row["Param 345"];
                }
                if (row["Param 346"] != DBNull.Value && (short)row["Param 346"] != -1)
                {
                    Operation_info.Operation_end.Battery.Cells_max_diffrence = (short)row["Param 346"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills DS: the detected RSSI level and a valid-signal flag that is true for any nonzero
        /// code.
        /// </summary>
        private void Get_ds_info(DataRow row)
        {
            try
            {
                if (row["Param 273"] != DBNull.Value)
                {
                    Operation_info.DS.Detect_RSSI_level = (short)row["Param 273"];
                }
                if (row["Param 99"] != DBNull.Value)
                {
                    Operation_info.DS.Valid_signal = ((short)row["Param 99"] == 0 ? 0 : 1) != 0;
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Mow with the event count and the single cutting motor's temperatures, current,
        /// speed, RPM settings and deck height.
        /// </summary>
        private void Get_mow_info(DataRow row)
        {
            try
            {
                if (row["Param 242"] != DBNull.Value)
                {
                    Operation_info.Mow.Driver_problem_events = (short)row["Param 242"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }

            try
            {
                if (row["Param 252"] != DBNull.Value)
                {
                    Operation_info.Mow.Right.AVG_temperature = (short)row["Param 252"];
                }
                if (row["Param 293"] != DBNull.Value)
                {
                    Operation_info.Mow.Right.Max_temperature = (short)row["Param 293"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 210"] != DBNull.Value)
                {
                    Operation_info.Mow.Right.Over_current_event = (short)row["Param 210"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 288"] != DBNull.Value)
                {
                    Operation_info.Mow.Right.Over_heat_event = (short)row["Param 288"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 182"] != DBNull.Value)
                {
                    Operation_info.Mow.Right.AVG_current = (short)row["Param 182"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 254"] != DBNull.Value)
                {
                    Operation_info.Mow.Right.AVG_speed = (short)row["Param 254"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 52"] != DBNull.Value)
                {
                    // Param 52 packs two 4-bit settings: bits 0 to 3 for eco mode here, and bits 4
                    // to 7 for normal mode in the next block.
                    Operation_info.Mow.Right.Eco_mode_rpm = Get_bit_from_short_value((short)row["Param 52"], 0, 3);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 52"] != DBNull.Value)
                {
                    Operation_info.Mow.Right.Normal_mode_rpm = Get_bit_from_short_value((short)row["Param 52"], 4, 7);
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 296"] != DBNull.Value)
                {
                    Operation_info.Mow.Right.Deck_height = (short)row["Param 296"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Drive: overall driver and speed events plus per-wheel over-current counts and
        /// average currents, left from the even-numbered columns and right from the odd ones.
        /// </summary>
        private void Get_drive_event(DataRow row)
        {
            try
            {
                if (row["Param 240"] != DBNull.Value)
                {
                    Operation_info.Drive.Driver_problem_events = (short)row["Param 240"];

                }
                if (row["Param 73"] != DBNull.Value)
                {
                    Operation_info.Drive.Overcurrent_speed_events = (short)row["Param 73"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 12"] != DBNull.Value)
                {
                    Operation_info.Drive.Left.Over_current_event = (short)row["Param 12"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 13"] != DBNull.Value)
                {
                    Operation_info.Drive.Right.Over_current_event = (short)row["Param 13"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 16"] != DBNull.Value)
                {
                    Operation_info.Drive.Left.AVG_current = (short)row["Param 16"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 17"] != DBNull.Value)
                {
                    Operation_info.Drive.Right.AVG_current = (short)row["Param 17"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Wire with the count of no-signal events; the four per-sensor objects are not
        /// populated from the row.
        /// </summary>
        private void Get_wire_info(DataRow row)
        {
            try
            {
                if (row["Param 15"] != DBNull.Value)
                {
                    Operation_info.Wire.No_signal_events = (short)row["Param 15"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Front_wheel with the slippage event count.
        /// </summary>
        private void Get_front_wheel_info(DataRow row)
        {
            try
            {
                if (row["Param 14"] != DBNull.Value)
                {
                    Operation_info.Front_wheel.Slippage_events = (short)row["Param 14"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Tilt with the average angles and the slope, tilt and lift event counts.
        /// </summary>
        private void Get_tilt_info(DataRow row)
        {
            try
            {
                if (row["Param 19"] != DBNull.Value)
                {
                    Operation_info.Tilt.Vertical_angle_avg = (short)row["Param 19"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 20"] != DBNull.Value)
                {
                    Operation_info.Tilt.Horizontal_angle_avg = (short)row["Param 20"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 218"] != DBNull.Value)
                {
                    Operation_info.Tilt.Slope_events = (short)row["Param 218"];
                }
                if (row["Param 354"] != DBNull.Value)
                {
                    Operation_info.Tilt.Tilt_events = (short)row["Param 354"];
                }
                if (row["Param 355"] != DBNull.Value)
                {
                    Operation_info.Tilt.Lift_events = (short)row["Param 355"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        /// <summary>
        /// Fills Bumper: the rear bumper is enabled for any nonzero Param 213, and Param 18 is the
        /// event count.
        /// </summary>
        private void Get_bumper_info(DataRow row)
        {
            try
            {
                if (row["Param 213"] != DBNull.Value)
                {
                    Operation_info.Bumper.Rear_enable = (((short)row["Param 213"]) == 0 ? 0 : 1) != 0;
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
            try
            {
                if (row["Param 18"] != DBNull.Value)
                {
                    Operation_info.Bumper.Events = (short)row["Param 18"];
                }
            }
            catch (Exception e)
            {
                Catch_operation_data_exception(e);
                throw e;
            }
        }

        
        /// <summary>
        /// Writes only the exception message at error level; callers then rethrow, so the row-level
        /// handler logs the same failure again.
        /// </summary>
        private void Catch_operation_data_exception(Exception e)
        {
            Log.ErrorFormat("DataHistoryRK - Parameter exeption, error - {0}", e.Message);
        }

        private void Major_data_missing()
        {
        }

        private TimeSpan Get_time_span_from_short(short time)
        {
            return new TimeSpan();
        }

        /// <summary>
        /// Turns a seconds-from-start-of-week code into an absolute time: it finds the Sunday of
        /// the week containing date and adds the seconds. The name says seconds from last Sunday,
        /// and callers pass minutes × 60.
        /// </summary>
        private DateTime Clac_date_time_from_date_and_time_short_value(DateTime date , int seconds_from_last_sunday)
        {
            TimeSpan seconds_from_start_of_day = new TimeSpan(0, 0, seconds_from_last_sunday);                                  

            // DayOfWeek numbers Sunday as 0, so week_day is the number of days to step back from
            // date to reach that week's Sunday.
            int week_day = ((int)new DateTime(date.Year, date.Month, date.Day).DayOfWeek - (int)DayOfWeek.Sunday);

            // Only the Saturday branch changes week_day; codes above six or seven days fall
            // through and are still added to the Sunday, so they can land in the following week.
            if (seconds_from_last_sunday > (7 * 24 * 60 * 60))
            {
            }
            else if (week_day == (int)DayOfWeek.Saturday && seconds_from_last_sunday < 1 * 24 * 60 * 60)
            {
                week_day = -1;                  // mismatch between rk week day counting to others - for example sunday is 0
            }
            else if (seconds_from_last_sunday > 6 * 24 * 60 * 60 && seconds_from_last_sunday < 7 * 24 * 60 * 60)
            {
            }
            // Example: date on a Wednesday (week_day 3) and code 176400 seconds (2 days 1 hour)
            // give the preceding Sunday plus 2 days 1 hour, which is Tuesday 01:00. For a Saturday
            // date with a code under one day, week_day -1 moves the anchor forward to the next
            // Sunday.
            return date.Date.AddDays(-week_day) + seconds_from_start_of_day;
        }

        /// <summary>
        /// Adds a signed day count to the fixed base date; 366 lands exactly one calendar year
        /// later because the base year is a leap year, and negative counts go back before it.
        /// </summary>
        private DateTime Clac_date_time_from_date_short_value(short days_from_1_1_2000)
        {
            DateTime t = new DateTime(2000, 1, 1);
            t = t.AddDays((double)days_from_1_1_2000);
            return t;
        }
        /// <summary>
        /// One parsed operation. Every section object is created up front so the parsing helpers
        /// can assign nested fields without null checks.
        /// </summary>
        public class OperationInfo
        {
            public OperationInfo()
            {
                General = new GeneralInfo();
                Robot = new RobotInfo();

                Depart = new DepartInfo();
                Operation_start = new OperationStartInfo();
                Scan = new ScanInfo();
                Edge = new EdgeInfo();
                Base_search = new BaseSearchInfo();
                Operation_end = new OperationEndInfo();
                Charge = new ChargeInfo();
                Battery = new BatteryInfo();
                Mow = new MowInfo();
                Drive = new DriveInfo();
                Wire = new WireInfo();
                Front_wheel = new FrontWheelInfo();
                Bumper = new BumperInfo();
                Tilt = new TiltInfo();
                GSM = new GSMInfo();
                DS = new DSInfo();
            }
            public GeneralInfo General { get; set; }
            public RobotInfo Robot { get; set; }
            public ChargeInfo Charge { get; set; }
            public DepartInfo Depart { get; set; }
            public OperationStartInfo Operation_start { get; set; }
            public ScanInfo Scan { get; set; }
            public EdgeInfo Edge { get; set; }
            public BaseSearchInfo Base_search { get; set; }
            public OperationEndInfo Operation_end { get; set; }
            public BatteryInfo Battery { get; set; }
            public MowInfo Mow { get; set; }
            public DriveInfo Drive { get; set; }
            public WireInfo Wire { get; set; }
            public FrontWheelInfo Front_wheel { get; set; }
            public BumperInfo Bumper { get; set; }
            public TiltInfo Tilt { get; set; }
            public GSMInfo GSM { get; set; }
            public DSInfo DS { get; set; }

            /// <summary>
            /// General facts for one operation; date fields hold the default DateTime when the row
            /// lacked their source column.
            /// </summary>
            public class GeneralInfo
            {
                /// <summary>
                /// Position in the newest-first list, written by Clac_sort_id.
                /// </summary>
                public int Sort_id { get; set; }
                public DateTime Email_recived_date_time { get; set; }
                public int Email_id { get; set; }
                public int Email_retry_number { get; set; }
                public int Operation_cycle { get; set; }
                public int Operation_id { get; set; }
                public DateTime Ready_for_operation_date_time { get; set; }
                public DateTime Operation_start_date_time { get; set; }
                public DateTime Operation_end_date_time { get; set; }
                public TimeSpan Operation_duration { get; set; }
                public RobotStopReason Operation_stop_reason { get; set; }
                public int Operation_cycle_index { get; set; }
                public int Back_docking_distance { get; set; }

                public RobotOperationStatus Operation_status { get; set; }
            }

            public class RobotInfo
            {
                public RobotInfo()
                {
                    Settings = new SettingsInfo();
                    Zone_settings = new ZoneSettingsInfo();
                    Program_settings = new ProgramSettingsInfo();
                }
                public DateTime Time { get; set; }
                public string Serial_number { get; set; }
                public GlobalVariables.RobotType Type { get; set; }
                public int Model_id { get; set; }
                public int Brand_id { get; set; }
                public int Controller_sw_version_main { get; set; }
                public int Controller_sw_version_test { get; set; }
                public int Monitor_sw_version_main { get; set; }
                public int Monitor_sw_version_test { get; set; }
                public int UI_sw_version { get; set; }
                public int BLE_sw_version { get; set; }
                public int Mainboard_version { get; set; }
                public TimeSpan Robot_total_work_time { get; set; }
                /// <summary>
                /// Receive time of the first record since the controller test version last changed,
                /// written by Clac_last_sw_update.
                /// </summary>
                public DateTime Last_software_update { get; set; }

                public SettingsInfo Settings { get; set; }
                public class SettingsInfo
                {
                    public bool Turbo_mode_enable { get; set; }
                    public bool Child_lock_enable { get; set; }
                    public bool Anti_theft_enable { get; set; }
                    public int Anti_theft_code { get; set; }
                    public SignalTypes Signal_type { get; set; }
                    public string Schedule_on_off { get; set; }
                }

                public ZoneSettingsInfo Zone_settings { get; set; }
                public ProgramSettingsInfo Program_settings { get; set; }
                public class ProgramSettingsInfo
                {

                    public bool[] Program_enable { get; set; }                              // enable array per day (mon ,tue ,..., sun)
                    public DateTime? Inactive_hours_1_from { get; set; }                    // mandatory
                    public DateTime? Inactive_hours_1_to { get; set; }                      // mandatory 
                    public DateTime? Inactive_hours_2_from { get; set; }                    // optional
                    public DateTime? Inactive_hours_2_to { get; set; }                      // optional
                    public ProgramSettingsInfo()
                    {
                        // One slot per name in the Days enum, indexed by the enum value.
                        Program_enable = new bool[Enum.GetNames(typeof(GlobalVariables.Days)).Length];
                    }
                }

                /// <summary>
                /// Per-zone settings held as parallel arrays, each indexed by the Zones enum value;
                /// slots for disabled zones keep false, null, zero TimeSpan or null string.
                /// </summary>
                public class ZoneSettingsInfo
                {
                    public Zones Active_zone { get; set; }
                    public bool[] Program_enable { get; set; }
                    public string[] Zones_area { get; set; }
                    public bool[] Base_station_enable { get; set; }
                    public bool[] Edge_enable { get; set; }
                    public int?[] Subzone_distance { get; set; }
                    public TimeSpan[] Mowing_hour_required { get; set; }
                    public TimeSpan[] Mowing_hour_actual { get; set; }
                    public TimeSpan[] Mowing_hour_debt { get; set; }
                    public int?[] Mowing_hour_completed { get; set; }

                    public int?[] Mowing_frequncy { get; set; }
                    public bool[] Near_wire_follow_enable { get; set; }
                    public int?[] Near_wire_follow_max_distance { get; set; }
                    public int?[] Near_wire_follow_min_distance { get; set; }
                    public bool[] Islands_enable { get; set; }

                    public ZoneSettingsInfo()
                    {
                        // Every array gets one slot per name in the Zones enum, so adding a zone
                        // member grows all of them together.
                        Program_enable = new bool[Enum.GetNames(typeof(Zones)).Length];
                        Zones_area = new string[Enum.GetNames(typeof(Zones)).Length];
                        Base_station_enable = new bool[Enum.GetNames(typeof(Zones)).Length];
                        Edge_enable = new bool[Enum.GetNames(typeof(Zones)).Length];
                        Subzone_distance = new int?[Enum.GetNames(typeof(Zones)).Length];
                        Mowing_hour_required = new TimeSpan[Enum.GetNames(typeof(Zones)).Length];
                        Mowing_hour_actual = new TimeSpan[Enum.GetNames(typeof(Zones)).Length];
                        Mowing_hour_completed = new int?[Enum.GetNames(typeof(Zones)).Length];
                        Mowing_hour_debt = new TimeSpan[Enum.GetNames(typeof(Zones)).Length];
                        Mowing_frequncy = new int?[Enum.GetNames(typeof(Zones)).Length];
                        Islands_enable = new bool[Enum.GetNames(typeof(Zones)).Length];
                        Near_wire_follow_enable = new bool[Enum.GetNames(typeof(Zones)).Length];
                        Near_wire_follow_max_distance = new int?[Enum.GetNames(typeof(Zones)).Length];
                        Near_wire_follow_min_distance = new int?[Enum.GetNames(typeof(Zones)).Length];
                    }
                }
            }

            /// <summary>
            /// Mowing data for one operation; only the right-hand cutting motor is present and
            /// populated.
            /// </summary>
            public class MowInfo
            {
                public MowInfo()
                {
                    Right = new Motor();
                }
                public int Driver_problem_events { get; set; }
                public Motor Right { get; set; }
                public class Motor
                {
                    public TimeSpan Total_work_time { get; set; }
                    public int Over_current_event { get; set; }
                    public int Over_heat_event { get; set; }
                    public int AVG_current { get; set; }
                    public int AVG_speed { get; set; }
                    public int AVG_temperature { get; set; }
                    public int Max_temperature { get; set; }
                    public int Eco_mode_rpm { get; set; }
                    public int Normal_mode_rpm { get; set; }
                    public int Deck_height { get; set; }
                }
            }

            public class TiltInfo
            {
                public int Vertical_angle_avg { get; set; }         // param 19
                public int Horizontal_angle_avg { get; set; }       // param 20
                public int Slope_events { get; set; }
                public int Tilt_events { get; set; }
                public int Lift_events { get; set; }
            }

            /// <summary>
            /// Wire data; the four sensor objects have no members and are not filled.
            /// </summary>
            public class WireInfo
            {
                public WireInfo()
                {
                    Front_left = new Sensor();
                    Front_Right = new Sensor();
                    Rear_left = new Sensor();
                    Rear_right = new Sensor();
                }
                public int No_signal_events { get; set; }
                public Sensor Front_left { get; set; }
                public Sensor Front_Right { get; set; }
                public Sensor Rear_left { get; set; }
                public Sensor Rear_right { get; set; }

                public class Sensor
                {
                }
            }

            public class FrontWheelInfo
            {
                public int Slippage_events { get; set; }
            }

            /// <summary>
            /// Drive wheel data with separate left and right motor summaries.
            /// </summary>
            public class DriveInfo
            {
                public DriveInfo()
                {
                    Left = new Motor();
                    Right = new Motor();
                }
                public int Overcurrent_speed_events { get; set; }
                public int Driver_problem_events { get; set; }
                public Motor Left { get; set; }
                public Motor Right { get; set; }

                public class Motor
                {
                    public int Over_current_event { get; set; }
                    public int AVG_current { get; set; }
                }
            }

            public class BumperInfo
            {
                public BumperInfo()
                {
                    Front_left = new Sensor();
                    Front_Right = new Sensor();
                    Rear_left = new Sensor();
                    Rear_right = new Sensor();
                }
                public int Events { get; set; }
                public bool Rear_enable { get; set; }
                public Sensor Front_left { get; set; }
                public Sensor Front_Right { get; set; }
                public Sensor Rear_left { get; set; }
                public Sensor Rear_right { get; set; }

                public class Sensor
                {
                }
            }

            /// <summary>
            /// Battery readings in the row's raw stored units; the same type is reused for
            /// operation start, base search, operation end and each charge stage, and each context
            /// fills only some members.
            /// </summary>
            public class BatteryInfo
            {
                public int Voltage { get; set; }
                public int Capacity_calc { get; set; }
                public int Capacity { get; set; }
                public int WSOC { get; set; }
                public int Percent { get; set; }
                public int Max_temperaure { get; set; }
                public int Min_current { get; set; }
                public int Max_current { get; set; }
                public int AVG_current { get; set; }
                public int Min_voltage { get; set; }
                public int Cell_1_voltage { get; set; }
                public int Cell_2_voltage { get; set; }
                public int Cell_3_voltage { get; set; }
                public int Cell_4_voltage { get; set; }
                public int Cell_5_voltage { get; set; }
                public int Cells_max_diffrence { get; set; }
            }

            public class GSMInfo
            {
                public string Sim_id { get; set; }
            }

            public class DSInfo
            {
                public bool Valid_signal { get; set; }
                public int Detect_RSSI_level { get; set; }
            }
            
            /// <summary>
            /// Charge data for one operation; the nullable members stay null when their source
            /// column or a required start time was missing.
            /// </summary>
            public class ChargeInfo
            {
                public ChargeInfo()
                {
                    Stage1 = new StageInfo();
                    Stage2 = new StageInfo();
                    Stage3 = new StageInfo();
                    Stage4 = new StageInfo();
                }
                public DateTime Start_date_time { get; set; }
                public DateTime? Battery_ready_date_time { get; set; }
                public TimeSpan? Duration { get; set; }
                public TimeSpan? Suspended_duration { get; set; }
                public int Suspended_events { get; set; }
                public int Start_capacity { get; set; }       
                public int Max_temperature { get; set; }        
                public int Charge_detect_temperature { get; set; }
                public int Charging_problems { get; set; }
                public int Max_current { get; set; }
                public int Start_voltage { get; set; }
                public StageInfo Stage1 { get; set; }
                public StageInfo Stage2 { get; set; }
                public StageInfo Stage3 { get; set; }
                public StageInfo Stage4 { get; set; }

                /// <summary>
                /// One charging stage; execute is true only when a real start time was read, and
                /// the stage-chaining code reads it to decide which later start ends an earlier
                /// stage.
                /// </summary>
                public class StageInfo
                {
                    public DateTime Start_date_time { get; set; }
                    public DateTime End_date_time { get; set; }
                    public TimeSpan Duration { get; set; }
                    public BatteryInfo Battery { get; set; }
                    public bool execute { get; set; }
                    public StageInfo()
                    {
                        Battery = new BatteryInfo();
                    }
                }
            }
   
            public class DepartInfo
            {
                public TimeSpan Go_to_subzone_duration { get; set; }                                                                // Exit time from base with find signal (could take more then 5 min)
                public NoDepartReason No_depart_reason_last { get; set; }                                                            // last does operation complete  (1:3 find wire 1:5 too long to fin wire)
                public List<GlobalVariables.NoDepartReason> No_depart_reasons { get; set; }                                              // operation complete reasons list, !! multiply reasons possible for the same operation   
            }

            public class OperationStartInfo
            {
                public DateTime Start { get; set; }                                      //mow start time (scan time)
                public BatteryInfo Battery { get; set; }
                /// <summary>
                /// Nullable flags separate "column missing" from false; Start_mode is derived only
                /// when both are known.
                /// </summary>
                public bool? Start_automatic { get; set; }
                public bool? Start_from_base { get; set; }
                public RobotOperationStartMode? Start_mode { get; set; }
                public OperationStartInfo()
                {
                    Battery = new BatteryInfo();
                }
            }

            /// <summary>
            /// Scan data; Mowing_duration is nullable because neither source may be available.
            /// </summary>
            public class ScanInfo
            {
                public DateTime Mowing_start_date_time { get; set; }
                public TimeSpan Duration { get; set; }                              // Time that take the ROBOT to scan                                           after depart
                public TimeSpan? Mowing_duration { get; set; }                      // Time mowing by robot
            }

            /// <summary>
            /// Edge data; End_reasons stays null unless both mask columns were present.
            /// </summary>
            public class EdgeInfo
            {
                public TimeSpan Duration { get; set; }
                public TimeSpan Mowing_duration { get; set; }
                public int Distance { get; set; }
                public List<EdgeEndReason> End_reasons { get; set; }
                public int Quarters { get; set; }
            }

            /// <summary>
            /// Base search data; Start_date_time and Duration are nullable and stay null when the
            /// start code is missing or its block fails.
            /// </summary>
            public class BaseSearchInfo
            {
                public int Near_wire_following_distance { get; set; }                                     // Distance from wire in near wire following(go to base)
                public int Near_wire_following_max_track_number { get; set; }                                    // Number of whole screens operation at near wire following UNITS - 0.1 meter  (param 53)
                public int Near_wire_following_track_number { get; set; }
                public DateTime? Start_date_time { get; set; }                            // start date time of base serarch (GPS if the operation start from lawn  OR on wire if start from base) 
                public TimeSpan? Duration { get; set; }                                   // time take to finish base search operation  robot GPS (start operation) to near wire serach - on wire - base search
                public TimeSpan? To_wire_duration { get; set; }                           // time take to get to wire after start - on the way (rubber pieces)
                public TimeSpan? On_wire_duration { get; set; }                           // time take to get to wire after start - on the wire  (medal pieces search)
                public RobotStopReason Go_to_base_reason { get; set; }                    // reason to stop the operation and goo to base 
                public RobotStopReason Halt_reason { get; set; }                          // reason to robot halt in case the problem could not be solved by robot                     ---> statistic table
                public TimeSpan Halt_time { get; set; }                                   // time that robot was halt (multiple times of 4)
                public List<EdgeNearWireEndReason> Near_wire_end_reasons { get; set; }    // reasons that caused to stop near wire

                public BatteryInfo Battery { get; set; }

                public BaseSearchInfo()
                {
                    Battery = new BatteryInfo();
                }

            }

            /// <summary>
            /// Battery readings at the end of the operation.
            /// </summary>
            public class OperationEndInfo
            {
                public BatteryInfo Battery { get; set; }

                public OperationEndInfo()
                {
                    Battery = new BatteryInfo();
                }
            }
        }

        /// <summary>
        /// Flat summary of one OperationInfo with the fields used for operation and charging
        /// reports.
        /// </summary>
        public class OperationsReport
        {
            public string Robot_serial_number { get; set; }
            public int Robot_model { get; set; }
            public DateTime Email_recived_date_time { get; set; }
            public int Email_id { get; set; }
            public int Operation_id { get; set; }
            /// <summary>
            /// Filled from the scan's mowing duration, not from General.Operation_duration.
            /// </summary>
            public TimeSpan Operation_duration { get; set; }
            public RobotStopReason Go_to_base_reason { get; set; }
            public int Go_to_base_battery_temp { get; set; }
            public int Max_charging_battery_temp { get; set; }
            public int Max_charging_current { get; set; }
            public TimeSpan Charging_duration { get; set; }
            public int Battery_rise_temp { get; set; }
            public int Temp_decrease_during_oper { get; set; }
            public TimeSpan Charge_suspended_duration { get; set; }
            public DateTime Charge_start_date_time { get; set; }
            public int Battery_temp_when_operation_started { get; set; }

            /// <summary>
            /// Copies values from the parsed record; nullable sources are copied only when present,
            /// so missing ones leave zero TimeSpans. Battery_rise_temp and
            /// Temp_decrease_during_oper are not set here and stay 0.
            /// </summary>
            public OperationsReport(OperationInfo operation_info)
            {
                Robot_serial_number = operation_info.Robot.Serial_number;
                Robot_model = operation_info.Robot.Model_id;
                Email_recived_date_time = operation_info.General.Email_recived_date_time;
                Email_id = operation_info.General.Email_id;
                Operation_id = operation_info.General.Operation_id;
                if (operation_info.Scan.Mowing_duration != null)
                    Operation_duration = (TimeSpan)operation_info.Scan.Mowing_duration;
                Go_to_base_reason = operation_info.Base_search.Go_to_base_reason;
                // The go-to-base battery temperature is taken from the charge-detect temperature
                // in the charge section.
                Go_to_base_battery_temp = operation_info.Charge.Charge_detect_temperature;
                Max_charging_battery_temp = operation_info.Charge.Max_temperature;
                Max_charging_current = operation_info.Charge.Max_current;
                Charge_start_date_time = operation_info.Charge.Start_date_time;
                // The starting battery temperature is the maximum temperature recorded at
                // operation start.
                Battery_temp_when_operation_started = operation_info.Operation_start.Battery.Max_temperaure;
                if (operation_info.Charge.Suspended_duration != null)
                    Charge_suspended_duration = (TimeSpan)operation_info.Charge.Suspended_duration;
                if (operation_info.Charge.Duration != null)
                    Charging_duration = (TimeSpan)operation_info.Charge.Duration;
            }
        }
    }
}
