/*
 * Supports the robot debug tools. It forwards EEPROM and name queries to Robot_api and edits the
 * raw-data filter held in RobotAPI.Debug_Raw_data_filter. It also decides which debug parameters
 * are shown, and it records debug rows into two session text files under Temp and, when enabled,
 * an Excel workbook. The text files are named after Start_application_date_time and are created by
 * Add_debug_row_to_text_file. Save_debug_file later moves them to the user's chosen location. The
 * Excel side starts with Init_debug_excel_param, which creates the workbook and the user selection
 * table. Add_debug_row_to_excel fills them, and Save_debug_file writes them out once
 * Debug_selection_data_to_save has been emptied.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Newtonsoft.Json.Linq;
using Server.Events;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using static Server.GlobalVariables;

namespace Server
{
    public static partial class Manager
    {
        public static Dictionary<int, string> Get_robot_eeprom_string_names()
        {
            return Robot_api.Get_eeprom_string_names();
        }

        public static Dictionary<int, string> Get_robot_miscellaneous_names()
        {
            return Robot_api.Get_miscellaneous_names();
        }

        public static Dictionary<int, string> Get_robot_api_messages_names()
        {
            return Robot_api.Get_api_messages_names();
        }

        /// <summary>
        /// Builds the list from the BitNormalType enum of the matching robot family, in
        /// Enum.GetValues order. Any robot type not listed in the switch returns an empty list.
        /// </summary>
        public static List<string> Get_robot_bits(RobotType robot_type)
        {
            List<string> robot_bits_list = new List<string>();

            switch (robot_type)
            {
                case RobotType.RS_robot:
                    foreach (var state in Enum.GetValues(typeof(RsAPI.BitNormalType)))
                    {
                        robot_bits_list.Add(state.ToString());
                    }
                    break;
                case RobotType.RC_robot:
                    foreach (var state in Enum.GetValues(typeof(RcAPI.BitNormalType)))
                    {
                        robot_bits_list.Add(state.ToString());
                    }
                    break;
                case RobotType.RX_robot:
                    foreach (var state in Enum.GetValues(typeof(RxAPI.BitNormalType)))
                    {
                        robot_bits_list.Add(state.ToString());
                    }
                    break;
                case RobotType.RT_robot:
                    foreach (var state in Enum.GetValues(typeof(RtAPI.BitNormalType)))
                    {
                        robot_bits_list.Add(state.ToString());
                    }
                    break;
                default:
                    break;
            }

            return robot_bits_list;
        }

        public static bool Get_robot_debug_enable()
        {
            return Robot_get_debug_enable;
        }

        /// <summary>
        /// Passes every argument straight to Robot_api and returns its result unchanged.
        /// </summary>
        public static bool Set_robot_eeprom_param(int param_id, uint param_value, bool wait_for_ack = false, int max_waiting_time = LONG_TIME_FOR_ROBOT_RESPONSE)
        {
            return Robot_api.Robot_set_eeprom_param(param_id, param_value, wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// After a successful write, Get_robot_eeprom_strings is called with the written id as both
        /// of its first two arguments. Its result is not used, and true is returned either way. A
        /// failed write skips that call and returns false.
        /// </summary>
        public static bool Set_robot_eeprom_string(int eeprom_string_id, string eeprom_string_value)
        {
            if (Robot_api.Robot_set_eeprom_string(eeprom_string_id, eeprom_string_value))
            {
                Get_robot_eeprom_strings(eeprom_string_id, eeprom_string_id, LONG_TIME_FOR_ROBOT_RESPONSE);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The date/time is sent for every robot type. Only RC robots then wait 200 ms and get a
        /// fake button press. That press's byte index is looked up by name in FakeButtonPressType.
        /// </summary>
        public static void Set_robot_date_time(DateTime? date_time = null)
        {
            Robot_api.Set_robot_date_time(date_time);

            if(Robot_info.Robot_type == RobotType.RC_robot)
            {
                Thread.Sleep(200);
                Robot_fake_button_press((byte)Get_index_of_enum_value("FakeButtonPressType", "button_stop_cancel"));
            }
        }

        public static void Set_robot_debug_misc_bitmap(uint param_value)
        {
            Robot_api.Robot_set_debug_misc_bitmap(param_value);
        }

        /// <summary>
        /// A null argument leaves that setting untouched. The three Robot_api flags are only
        /// assigned when Robot_api exists. start_debug goes to Robot_debug_enable whether or not
        /// Robot_api is null.
        /// </summary>
        public static void Set_debug_parameters(bool? start_debug = null, bool? add_debug_timestamp = null, bool? debug_selection_enable = null, bool? debug_graph_enable = null, bool clear_all = false)
        {
            if(start_debug != null)
                Robot_debug_enable((bool)start_debug);

            if (Robot_api != null && add_debug_timestamp != null)
                Robot_api.Add_timestamp = (bool)add_debug_timestamp;

            if (Robot_api != null && debug_selection_enable != null)
                Robot_api.Debug_selection_enable = (bool)debug_selection_enable;

            if (Robot_api != null && debug_graph_enable != null)
                Robot_api.Debug_graph_enable = (bool)debug_graph_enable;

            if(clear_all)
            {
                // clear_all only touches rows of the current robot type that have at least one
                // shown parameter. The end result is the same as hiding every parameter of that
                // robot type.
                List<DebugInfoType> debug_types_with_visible_param = Debug_info_Table.FindAll(current_debug_type => current_debug_type.Robot_type == Robot_info.Robot_type && current_debug_type.Debug_data.Where(x => x.Show_param).Count() > 0);
                foreach(DebugInfoType current_debug_type in debug_types_with_visible_param)
                {
                    List<DebugInfoType.DebugParametersType>visible_params = current_debug_type.Debug_data.FindAll(current_param => current_param.Show_param);

                    foreach(DebugInfoType.DebugParametersType current_param in visible_params)
                    {
                        current_param.Show_param = false;
                    }
                }
            }
        }

        /// <summary>
        /// Filter entries are keyed by debug type and row number. An existing entry gets param_id
        /// appended without any duplicate check, so adding the same id twice lists it twice.
        /// </summary>
        public static void Add_debug_filter(int debug_type, int row_id, int param_id)
        {
            DebugFilter.Param param = RobotAPI.Debug_Raw_data_filter.Parameters.Find(a => a.Debug_type == debug_type && a.Row_number == row_id);
            if (param != null)
                param.Param_ids.Add(param_id);
            else
            {
                param = new DebugFilter.Param(debug_type, row_id, new List<int> { param_id});
                RobotAPI.Debug_Raw_data_filter.Parameters.Add(param);
            }
        }

        /// <summary>
        /// params_id is a per-parameter check list, and the position of each true entry becomes a
        /// parameter id. For example, [false, true, true] gives [1, 2]. The result replaces the
        /// entry's whole id list. An all-false list leaves an entry with no ids.
        /// </summary>
        public static void Update_debug_filter(int debug_type, int row_id,List<bool> params_id)
        {
            var param = RobotAPI.Debug_Raw_data_filter.Parameters.Find(a => a.Debug_type == debug_type && a.Row_number == row_id);
            var Params_selected = params_id.Select((b, i) => new { Index = i, Val = b }).Where(o => o.Val == true).Select(o => o.Index).ToList();
            if (param != null)
                param.Param_ids = Params_selected;
            else
            {
                param = new DebugFilter.Param(debug_type, row_id, Params_selected);
                RobotAPI.Debug_Raw_data_filter.Parameters.Add(param);
            }

            // Deletes this session's unfiltered temp file after the filter changes, so unfiltered
            // data recorded under the old filter is dropped. A failed delete is ignored.
            if (File.Exists(Application_local_folder_path + "Temp\\unfiltered_" + Start_application_date_time + ".txt"))
                try { File.Delete(Application_local_folder_path + "Temp\\unfiltered_" + Start_application_date_time + ".txt"); } catch (Exception e) { }
        }

        /// <summary>
        /// Only an entry that already holds param_id is matched. Removing its last id removes the
        /// whole entry rather than leaving an empty one.
        /// </summary>
        public static void Remove_debug_filter(int debug_type, int row_id, int param_id)
        {
            var param = RobotAPI.Debug_Raw_data_filter.Parameters.Find(a => a.Debug_type == debug_type && a.Row_number == row_id && a.Param_ids.Contains(param_id));
            if (param != null)
            {
                if (param.Param_ids.Count == 1)
                    RobotAPI.Debug_Raw_data_filter.Parameters.Remove(param);
                else
                    param.Param_ids.Remove(param_id);
            }
        }

        /// <summary>
        /// Sets the same flag as Add_debug_header_filter.
        /// </summary>
        public static void Debug_set_show_header_filter(bool show_headers)
        {
            RobotAPI.Debug_Raw_data_filter.Show_header = show_headers;
        }

        /// <summary>
        /// Replaces the whole filter object, so all entries and the header flag go back to their
        /// defaults.
        /// </summary>
        public static void Clear_debug_filter()
        {
            RobotAPI.Debug_Raw_data_filter = new DebugFilter();
        }

        public static void Add_debug_header_filter(bool show_headers)
        {
            RobotAPI.Debug_Raw_data_filter.Show_header = show_headers;
        }

        public static DebugFilter Get_debug_filter()
        {            
            return RobotAPI.Debug_Raw_data_filter;
        }

        /// <summary>
        /// Only the first debug row of the current robot type and debug id that has a parameter
        /// with this name is changed, even if other rows share the name. When no row matches,
        /// indexing [0] throws, and Catch_exception handles it.
        /// </summary>
        public static void Set_robot_gebug_parameter_visibility(int debug_type, string param_name, bool is_enable)
        {
            try
            {
                List<DebugInfoType> list_of_types_with_param = Debug_info_Table.FindAll(current_debug_type => current_debug_type.Robot_type == Robot_info.Robot_type && current_debug_type.Debug_id == debug_type);
                DebugInfoType debug_info_type = list_of_types_with_param.Where(current_row => current_row.Debug_data.Find(current_param => current_param.Name == param_name) != null).ToList()[0];
                debug_info_type.Debug_data.Find(current_param => current_param.Name == param_name).Show_param = is_enable;
            }
            catch (Exception exception)
            {
                Catch_exception(exception, "Set_robot_gebug_parameter_visibility");
            }
        }

        /// <summary>
        /// Sends the bitmap request first and then waits on Eeprom_params_received. On success the
        /// value is read from RobotAPI.Requested_eeprom_param_value. A timeout returns 0, which
        /// looks the same as a real bitmap of 0.
        /// </summary>
        public static uint Get_debug_bitmap()
        {
            uint bitmap = 0;
            // The wait is bounded by LONG_TIME_FOR_ROBOT_RESPONSE.
            Get_robot_debug_misc_bitmap();

            if (Robot_api.Eeprom_params_received.WaitOne(LONG_TIME_FOR_ROBOT_RESPONSE))
            {
                bitmap = (uint)RobotAPI.Requested_eeprom_param_value;
                Logger.Log.InfoFormat("Begin to load {0}", bitmap);
                // Listeners get the same value as an int. In an unchecked context, bitmaps above
                // int.MaxValue become negative; for example, 0x80000000 becomes -2147483648.
                Publish(new EepromParameterResponseEvent((short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"), (int)bitmap, "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"), false);
            }
            else
            {
                Logger.Log.Info("Bitmap not found!");
            }

            return bitmap;
        }

        /// <summary>
        /// Queues the row only when both the row and the queue exist. The pause event is still set
        /// whenever Excel is enabled, even if nothing was queued.
        /// </summary>
        public static void Add_new_debug_line_to_excel_file(DebugInfoType debug_info)
        {
            if(debug_info != null && Debug_selection_data_to_save != null)
                Debug_selection_data_to_save.Add(debug_info);

            if (Enable_excel_file)
                Robot_background_thread_pause_event.Set();
        }

        public static void Init_debug_excel_param()
        {
            try
            {
                // A new workbook: its first sheet takes the user selection table, each debug row
                // type gets a sheet of its own (Add_debug_row_to_excel).
                Debug_selection_data_to_save = new List<DebugInfoType>();
                Debug_user_selection_table = new DataTable();
                Debug_user_selection_table.Columns.Add("Time Stamp");
                Debug_excel = new ExcelAPI();
                Debug_excel.Create_excel_application("User Selection");
                Sheets_name = new Dictionary<string, int> { { "User Selection", 1 } };
                // Stays true until Add_debug_row_to_excel writes a row. While it is true,
                // Save_debug_file skips the Excel save.
                Excel_file_empty = true;

                // Deletes the session text files so a new workbook also starts a fresh text
                // recording.
                if (File.Exists(Application_local_folder_path + "Temp\\" + Start_application_date_time + ".txt"))
                    File.Delete(Application_local_folder_path + "Temp\\" + Start_application_date_time + ".txt");

                if (File.Exists(Application_local_folder_path + "Temp\\unfiltered_" + Start_application_date_time + ".txt"))
                    File.Delete(Application_local_folder_path + "Temp\\unfiltered_" + Start_application_date_time + ".txt");
            }
            catch (Exception exception)
            {
                Catch_exception(exception, "Init_debug_excel_param");
            }
        }

        /// <summary>
        /// The workbook is opened only long enough to copy the sheet into a DataTable and is
        /// released before publishing. If anything throws, nothing is published and Catch_exception
        /// is called.
        /// </summary>
        public static void Import_from_excel(string file_path, string sheet_name)
        {
            try
            {
                DataTable imported_data = new DataTable();
                ExcelAPI excel = new ExcelAPI();

                excel.Create_excel_application("sheet1");
                imported_data = excel.Get_sheet_data_to_data_table(file_path, sheet_name);
                excel.Release_excel();

                Publish(new LanguageTableEvent(imported_data), false);
            }
            catch (Exception exception)
            {
                Catch_exception(exception, "Import_from_excel");
            }
        }

        /// <summary>
        /// Builds a one-sheet workbook from data_table and saves it, overwriting any existing file.
        /// Any exception is passed to Catch_exception and reported as false.
        /// </summary>
        public static bool Export_to_excel(DataTable data_table, string sheet_name, string file_path, string file_name)
        {
            try
            {
                ExcelAPI excel = new ExcelAPI();
                excel.Create_excel_application(sheet_name);
                excel.Add_table(data_table, 1, sheet_name);
                excel.Save_excel(file_path, file_name, true);
                excel.Release_excel();
            }
            catch (Exception exception)
            {
                Catch_exception(exception, "Export_to_excel");
                return false;
            }

            return true;
        }

        public static void Save_debug_file(string file_path, string file_name, bool override_file)
        {
            /*kept here for making the auto start debug feature work*/
            Set_debug_parameters(start_debug: false);
            // Collects the status text that is published as the final progress event.
            string res = string.Empty;

            try
            {
                /*Move Text File From Temp To Desired Location And Name On User Computer*/
                if (File.Exists(Application_local_folder_path + "Temp\\" + Start_application_date_time + ".txt"))
                {
                    Move_File(Application_local_folder_path + "Temp\\" + Start_application_date_time + ".txt", file_path + "\\" + file_name + ".txt", true);
                    res += "Text File Saved" + Environment.NewLine;
                }
                else
                    res += "There is no text file to save.";

                if (File.Exists(Application_local_folder_path + "Temp\\unfiltered_" + Start_application_date_time + ".txt"))
                {
                    string filter_params_data = "";
                    // Before the move, adds one line per current filter entry to the end of the
                    // unfiltered file, listing the entry's fields and its parameter ids.
                    foreach (var f in RobotAPI.Debug_Raw_data_filter.Parameters)
                    { filter_params_data += "Debug Type = " + f.Debug_type.ToString();
                        filter_params_data += ", Row Number = " + f.Row_number.ToString();
                        filter_params_data += ", Parameters = " + f.Row_number.ToString();
                        foreach (var d in f.Param_ids)
                        {
                            filter_params_data += " " + d.ToString();
                        }
                        filter_params_data += Environment.NewLine;
                    }
                    File.AppendAllText(Application_local_folder_path + "Temp\\unfiltered_" + Start_application_date_time + ".txt", filter_params_data);
                    /*Move Text File From Temp To Desired Location And Name On User Computer*/
                    Move_File(Application_local_folder_path + "Temp\\unfiltered_" + Start_application_date_time + ".txt", file_path + "\\" + "Filtered_" + file_name + ".txt", true);
                    res += "Unfiltered text File Saved";
                }
                else
                    res += "There is no unfiltered text file to save.";
            }
            catch (Exception ex) { res = "Error, Text File Not Saved"; }

            // The workbook is only written when Excel is enabled and at least one debug row has
            // reached it since it was created.
            if (Enable_excel_file && !Excel_file_empty)
            {
                // Loops with no timeout, publishing the remaining row count, until the queued rows
                // are removed elsewhere.
                while(Debug_selection_data_to_save.Count() != 0)
                {
                    Publish(new UpdateProgressBarEvent(ProcesState.in_process, Double.NaN, "Left Rows: "+ Debug_selection_data_to_save.Count().ToString()), false);
                }

                // The user selection table is written into sheet 1 only now, after all queued rows
                // have been added to it.
                Debug_excel.Add_table(Debug_user_selection_table, Sheets_name["User Selection"], "User Selection");
                // Joining and re-splitting the path lets file_name carry subfolders. For example,
                // file_path "C:\a" with file_name "sub\x" saves as "x" in "C:\a\sub".
                Debug_excel.Save_excel(Path.GetDirectoryName(file_path + "\\" + file_name), Path.GetFileName(file_path + "\\" + file_name), override_file);
                Debug_excel.Release_excel();
                res += Environment.NewLine + "Excel File Saved";
            }

            Publish(new UpdateProgressBarEvent(ProcesState.finish, Double.NaN, res), false);
        }

        /// <summary>
        /// Does nothing if no workbook was ever created.
        /// </summary>
        public static void Release_excel_file()
        {
            if (Debug_excel != null)
            {
                Debug_excel.Release_excel();

                /*update the parameters so we wont write data to the excel (mistake since file was closed)*/
                Excel_file_empty = true;
            }
        }

        /// <summary>
        /// Returns the parameter names of every row with this debug id for the current robot type,
        /// concatenated in table order. Names repeated across rows appear more than once. A null
        /// table returns an empty list.
        /// </summary>
        public static List<string> Get_robot_all_debug_parameters(int debug_type)
        {
            if (Debug_info_Table != null)
                return Debug_info_Table.FindAll(selected_debug=> selected_debug.Robot_type == Robot_info.Robot_type && selected_debug.Debug_id == debug_type).SelectMany(debug_data => debug_data.Debug_data.Select(names => names.Name)).ToList();
            else return new List<string>();
        }

        /// <summary>
        /// Each call appends to both session files. If the first append fails, the second is not
        /// attempted, and the error goes to Catch_exception.
        /// </summary>
        public static void Add_debug_row_to_text_file(string row_data, string unfiltered_raw_data)
        {
            try
            {
                /*adding robot S/N and time to the first row*/
                if (!File.Exists(Application_local_folder_path + "Temp\\" + Start_application_date_time + ".txt"))
                    File.AppendAllText(Application_local_folder_path + "Temp\\" + Start_application_date_time + ".txt", "Robot S/N " + Robot_info.Robot_serial_number + Environment.NewLine + "Date " + DateTime.Now.ToString("d/M/yyyy HH:mm:ss") + Environment.NewLine + Environment.NewLine);

                /*add filtered data*/
                File.AppendAllText(Application_local_folder_path + "Temp\\" + Start_application_date_time + ".txt", row_data);

                /*add unfiltered data*/
                File.AppendAllText(Application_local_folder_path + "Temp\\unfiltered_" + Start_application_date_time + ".txt", unfiltered_raw_data);
            }
            catch (Exception exception)
            {
                Catch_exception(exception, "Add_debug_row_to_text_file");
            }
        }

        /// <summary>
        /// Each debug name and row number gets its own sheet; for example, name A with row number 2
        /// goes to sheet "A_2". Sheets_name maps each sheet name to the index returned by
        /// Create_new_sheet. Any exception is swallowed without logging.
        /// </summary>
        public static void Add_debug_row_to_excel(DebugInfoType debug_info_type)
        {
            try
            {
                if (debug_info_type == null)
                    return;

                Excel_file_empty = false;
                List<string> data_to_enter = new List<string>();
                string worksheet_name = debug_info_type.Debug_name + "_" + debug_info_type.Debug_row_number.ToString();

                /*create new sheet for each debug name and row number*/
                if (!Sheets_name.ContainsKey(worksheet_name))
                {
                    // A new sheet first gets a header row: "Time Stamp" followed by the parameter
                    // names in Debug_data order. Later data rows must follow that same order.
                    Sheets_name.Add(worksheet_name, Debug_excel.Create_new_sheet(worksheet_name));
                    data_to_enter.Add("Time Stamp");
                    data_to_enter.AddRange(debug_info_type.Debug_data.Select(param => param.Name));
                    Debug_excel.Add_row(Sheets_name[worksheet_name], data_to_enter, true);
                    data_to_enter = new List<string>();
                }

                /*add row to the new worksheet*/
                data_to_enter.Add(debug_info_type.Time_stamp);
                // Every value goes to the sheet row. Values of shown parameters are also copied
                // into the user selection table.
                foreach (DebugInfoType.DebugParametersType param in debug_info_type.Debug_data)
                {
                    data_to_enter.Add(param.Value);
                    /*creating debug remote control excel*/
                    if (param.Show_param)
                    {
                        /*check if timestamp exist in last row of data table*/
                        if (Debug_user_selection_table.Rows.Count == 0 || (Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1]["Time Stamp"]).ToString() != debug_info_type.Time_stamp)
                        {
                            Debug_user_selection_table.Rows.Add();
                            ((DataRow)(Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1]))["Time Stamp"] = debug_info_type.Time_stamp;
                        }

                        /*check if column with the params name exist*/
                        if (!Debug_user_selection_table.Columns.Contains(param.Name))
                            Debug_user_selection_table.Columns.Add(param.Name);

                        /*enter param to last raw of data table and matched colomun*/
                        ((DataRow)(Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1]))[param.Name] = param.Value;
                    }
                }

                /*enter the data to excel*/
                Debug_excel.Add_row(Sheets_name[worksheet_name], data_to_enter, true);
            }
            catch (Exception exception)
            {
            }
        }

        public static void Set_debug_window_view_configuration(bool debug_show_params_window, bool debug_show_raw_data_window, bool debug_show_selection_window, bool debug_show_graph_window)
        {
            // The four flags take effect in memory at once and are also saved to the user settings
            // for later sessions.
            Debug_show_params_window = debug_show_params_window;
            Debug_show_raw_data_window = debug_show_raw_data_window;
            Debug_show_selection_window = debug_show_selection_window;
            Debug_show_graph_window = debug_show_graph_window;

            Properties.Settings.Default.Debug_window_show_params = debug_show_params_window;
            Properties.Settings.Default.Debug_window_show_raw_data = debug_show_raw_data_window;
            Properties.Settings.Default.Debug_window_show_selection = debug_show_selection_window;
            Properties.Settings.Default.Debug_window_show_graph = debug_show_graph_window;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();
        }

        /// <summary>
        /// Returns early when the value is unchanged, so an open workbook is never re-created or
        /// released twice. Enabling creates a fresh workbook and deletes the session text files
        /// through Init_debug_excel_param; disabling releases the workbook.
        /// </summary>
        public static void Enable_debug_excel_file(bool enable)
        {
            if (Enable_excel_file == enable)
                return;

            Enable_excel_file = enable;

            Properties.Settings.Default.Enable_excel_file = enable;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();

            if (enable)
            {
                Init_debug_excel_param();
            }
            else
            {
                Release_excel_file();
            }
        }

        /// <summary>
        /// Unlike the Excel and sleep-mode setters, this setter also publishes the full window
        /// configuration, carrying every current flag.
        /// </summary>
        public static void Enable_debug_auto_start(bool enable)
        {
            if (Debug_auto_start_enable == enable)
                return;

            Debug_auto_start_enable = enable;
            Properties.Settings.Default.debug_auto_start_enable = enable;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();
            Publish(new DebugWindowConfigurationEvent(Debug_show_params_window, Debug_show_raw_data_window, Debug_show_selection_window, Debug_show_graph_window, Enable_excel_file, Debug_auto_start_enable, Robot_sleep_mode_enable), false);
        }

        /// <summary>
        /// Returns early when unchanged; otherwise stores the flag and saves it to the user
        /// settings without publishing an event.
        /// </summary>
        public static void Enable_robot_sleep_mode(bool enable)
        {
            if (Robot_sleep_mode_enable == enable)
                return;

            Robot_sleep_mode_enable = enable;
            Properties.Settings.Default.Robot_sleep_mode_enable = enable;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();
        }

        /// <summary>
        /// Collects every line containing "auto oper stop 1:", prefixed with the file name.
        /// ReadAllLines errors are not caught here.
        /// </summary>
        public static List<string> Serach_stop_operation(string file_path)
        {
            string[] lines = System.IO.File.ReadAllLines(file_path);
            var lines_with_stop_oper = lines.Where(l => l.Contains("auto oper stop 1:")).ToList();
            // indexes runs in parallel with lines_with_stop_oper, holding each match's position in
            // the file.
            var indexes = lines.Select((s, i) => new { Str = s, Index = i }).Where(x => x.Str.Contains("auto oper stop 1:")).Select(x => x.Index).ToList();

            for (int i = 0; i < lines_with_stop_oper.Count(); i++)
            {
                if (lines_with_stop_oper[i].Contains("T"))
                    lines_with_stop_oper[i] = Path.GetFileName(file_path) + " " + lines_with_stop_oper[i];
                else
                {
                    // Matches without a "T" are joined with the line that follows them in the
                    // file, using the position recorded in indexes; the file's last line has none.
                    lines_with_stop_oper[i] = Path.GetFileName(file_path) + " " + lines_with_stop_oper[i] + (indexes[i] + 1 < lines.Length ? lines[indexes[i] + 1] : "");
                }
            }

            return lines_with_stop_oper;
        }
    }
}
