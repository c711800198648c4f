using Server.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace Server
{
    public static partial class Manager
    {
        public static void Load_debug_file(GlobalVariables.RobotType robot_type, string file_path = null, TimeSpan? time_span = null, int time_range = 5)
        {
            if (file_path == null)
            {
                OpenFileDialog dialog = new OpenFileDialog();
                string defaultDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                DirectoryInfo _dp = new DirectoryInfo(defaultDir);
                if (_dp.Exists)
                {
                    dialog.InitialDirectory = defaultDir;
                }
                dialog.Filter = "Log files (*.txt)|*.txt|SD files (*.sd)|*.sd|All files (*.*)|*.*";
                dialog.ShowDialog();
                if (dialog.FileName != null && dialog.FileName != String.Empty) file_path = dialog.FileName;
            }
            if (file_path != null)
            {
                Events.DebugFileAnalizeEvent event_to_publish = new Events.DebugFileAnalizeEvent();

                List<GlobalVariables.DebugFileDataType> debug_file_data = new List<GlobalVariables.DebugFileDataType>();
                List<GlobalVariables.DebugFileParamType> debug_parameters = new List<GlobalVariables.DebugFileParamType>();
                List<GlobalVariables.DebugFileParamvaluesType> param_values = new List<GlobalVariables.DebugFileParamvaluesType>();

                DateTime date_time = new DateTime();
                List<string> all_debud_headers = (from debug in GlobalVariables.Debug_info_Table where debug.Robot_type == robot_type select debug.Debug_string).Distinct().ToList();

                GlobalVariables.DebugFileDataType debug_info;
                GlobalVariables.DebugFileParamType debug_param;
                GlobalVariables.DebugFileParamvaluesType debug_file_param_values;

                // Blank lines are stripped and "\r\r\n" is collapsed before splitting on
                // Environment.NewLine, so every element is one log line.
                List<string> log_data = Regex.Replace(File.ReadAllText(file_path), "^\\s+$[\\r\\n]*", string.Empty, RegexOptions.Multiline).Replace("\r\r\n", "\r\n").Split(new string[] { Environment.NewLine }, StringSplitOptions.None).ToList();

                // Rows without a " T*" timestamp are the ones Fix_sd_card_debug must repair. Slot
                // 0 of each list holds a title row, which the fixer skips.
                List<string> fixed_debugs = log_data.FindAll(f => f.Split(new string[] { " T*" }, StringSplitOptions.None).Count() < 2);
                List<string> unfixed_debugs = new List<string>();
                fixed_debugs.Insert(0, "Fixed Rows");
                unfixed_debugs.Add("Unfixed Rows");
                // Must run before the 100/200/freestyle split. It stamps or removes rows in
                // log_data and sets date_time from an SD "Date" header.
                Fix_sd_card_debug(ref fixed_debugs, ref log_data, ref date_time, ref unfixed_debugs);

                // Lines starting with "100 " are structured parameter rows. Their layout is "100
                // <type> <row> <values...> T*<time>".
                List<string> all_new_debugs = log_data.Where(debug => debug.StartsWith("100 ")).ToList();
                List<string> undefined_debugs = log_data.Where(debug => debug.StartsWith("200 ")).ToList();
                // Freestyle rows are non-empty lines that are not "100 " rows and whose text
                // before " T*" doesn't match a known debug header for this robot type.
                List<string> freesyle_debug = log_data.Except(all_new_debugs).ToList().Where(debug => debug != string.Empty && !all_debud_headers.Any(header => debug != string.Empty && header == (!debug.Contains(" T*") ? debug : debug.Remove(debug.IndexOf(" T*"))))).ToList();
                // Throws if any freestyle row lacks " T*" or has a malformed time. After the
                // fixer, every remaining row is expected to carry one.
                List<DateTime> freestyle_date_times = freesyle_debug.Select(freestyle => DateTime.ParseExact(freestyle.Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None)).ToList(); ;

                DateTime start_time = date_time;
                // Without a date from an SD header, the freestyle times stay time-of-day on the
                // default date.
                if (start_time != new DateTime())
                {
                    if (time_span != null && time_span != new TimeSpan())
                    {
                        for (int i = 0; i < freestyle_date_times.Count; i++)
                        {
                            // Only rows within ±time_range minutes of time_span get the file date.
                            // With time_span 10:30 and range 5, a row at 10:33 is kept, and one at
                            // 10:40 keeps the default date and is dropped just after this loop.
                            if (freestyle_date_times[i].TimeOfDay.TotalMinutes < time_span.Value.TotalMinutes + time_range && freestyle_date_times[i].TimeOfDay.TotalMinutes > time_span.Value.TotalMinutes - time_range)
                            {
                                freestyle_date_times[i] = date_time.Add(freestyle_date_times[i].TimeOfDay);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < freestyle_date_times.Count; i++)
                        {
                            freestyle_date_times[i] = date_time.Add(freestyle_date_times[i].TimeOfDay);
                        }
                    }

                    // This also runs when time_span is null, since null differs from an empty
                    // TimeSpan. When every row was re-dated above, that is harmless.
                    if (time_span != new TimeSpan())
                    {
                        for (int i = freestyle_date_times.Count - 1; i >= 0; i--)
                        {
                            if (freestyle_date_times[i].Date != date_time.Date)
                            {
                                freestyle_date_times.RemoveAt(i);
                                freesyle_debug.RemoveAt(i);
                            }
                        }
                    }
                }
                
                // "auto oper stop:" rows get their numeric reason, taken after character 15,
                // swapped for the matching user message. Rows with no matching reason are kept as
                // is. A non-numeric tail throws out of this call.
                List<string> free_style = freesyle_debug.Select((p) => p.Split(new string[] { " T*" }, StringSplitOptions.None)[0]).Select(p => !(p.Contains("auto oper stop:") && GlobalVariables.Robot_stop_reasons != null && GlobalVariables.Robot_stop_reasons.Find(stop => stop.Robot_type == robot_type && stop.Stop_reason_id == int.Parse(p.Substring(15).Replace(" ", "").ToString())) != null) ? p : "auto oper stop: " + GlobalVariables.Robot_stop_reasons.Find(stop => stop.Robot_type == robot_type && stop.Stop_reason_id == int.Parse(p.Substring(15).Replace(" ", "").ToString())).User_message).ToList();
                // ZipAll pairs times with texts. The filter above drops entries from both
                // lists together, so they stay aligned.
                List<GlobalVariables.DateTimeStringPair> singles = freestyle_date_times.ZipAll(free_style, (a, b) => new GlobalVariables.DateTimeStringPair(a, b)).ToList();
                if (time_span != null && date_time != new DateTime()) singles.RemoveAll(x => x.DateTime.Date != date_time);

                if (all_new_debugs.Count > 0)
                {
                    // Field 1 of a "100 " row is the debug type id. Ids that aren't integers are
                    // skipped below.
                    List<string> all_debug_types = all_new_debugs.Select(types => types.Split(' ')[1]).Distinct().ToList();

                    foreach (string debug_type_id in all_debug_types)
                    {
                        int debug_id;
                        if (!int.TryParse(debug_type_id, out debug_id))
                        {
                            continue;
                        }
                        debug_parameters = new List<GlobalVariables.DebugFileParamType>();
                        debug_info = new GlobalVariables.DebugFileDataType();

                        List<GlobalVariables.DebugInfoType> debug_info_name = GlobalVariables.Debug_info_Table.FindAll(debug => debug.Robot_type == robot_type && debug.Debug_id == debug_id);


                        debug_info.Debug_name = (debug_info_name.Count > 0 ? debug_info_name[0].Debug_name : "New debug");

                        DateTime temp_time = new DateTime();
                        // Times are only time of day, so each backwards step counts as a midnight
                        // rollover and pushes later samples one more day ahead.
                        int day_cnt = 0;

                        foreach (string debug in all_new_debugs.FindAll(type => type.Split(' ')[1] == debug_type_id))
                        {
                            try
                            {
                                List<string> sub_debug = debug.Split(new string[] { " T*" }, StringSplitOptions.None).ToList();
                                if (sub_debug.Count < 2)
                                {
                                    continue;
                                }
                                // A trailing space before " T*" would otherwise add an empty last
                                // parameter.
                                if (sub_debug[0].EndsWith(" ")) sub_debug[0] = sub_debug[0].Remove(sub_debug[0].Length - 1);
                                List<string> parameters = sub_debug[0].Split(' ').ToList();

                                DateTime time_stamp;
                                // Rows with an unparsable stamp are skipped.
                                if (!DateTime.TryParseExact(sub_debug[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None, out time_stamp)) continue;
                                if (time_stamp < temp_time)
                                {
                                    day_cnt++;
                                }

                                if (date_time != new DateTime()) time_stamp = date_time.Add(time_stamp.TimeOfDay);
                                temp_time = time_stamp;

                                debug_param = new GlobalVariables.DebugFileParamType();

                                // Fields 0–2 are the marker, type and row number, so values start
                                // at index 3. Param_id is the field index and the default name is
                                // 1-based, so index 3 becomes "Param 1".
                                for (int i = 3; i < parameters.Count; i++)
                                {
                                    debug_file_param_values = new GlobalVariables.DebugFileParamvaluesType();
                                    debug_file_param_values.Timestamp = time_stamp.AddDays(day_cnt);
                                    debug_file_param_values.Value_string = parameters[i];
                                    double.TryParse(parameters[i], out debug_file_param_values.Value);
                                    // A series is keyed by row number and field position, so each
                                    // column of each row builds its own time series.
                                    debug_param = debug_parameters.Find(parameter => parameter.Row_id == parameters[2] && parameter.Param_id == i);
                                    if (debug_param == null)
                                    {
                                        debug_param = new GlobalVariables.DebugFileParamType();
                                        GlobalVariables.DebugInfoType test = debug_info_name.Find(name => name.Debug_row_number.ToString() == parameters[2]);
                                        // Names come from the table's Debug_data by position when
                                        // the row has that many entries.
                                        if (test != null && test.Debug_data.Count() > i - 3) debug_param.Name = test.Debug_data[i - 3].Name;
                                        else debug_param.Name = "Param " + (i - 2);
                                        debug_param.Row_id = parameters[2];
                                        debug_param.Param_id = i;
                                        debug_param.Values.Add(debug_file_param_values);
                                        debug_parameters.Add(debug_param);
                                    }
                                    else
                                    {
                                        debug_param.Values.Add(debug_file_param_values);
                                    }
                                }
                                // Reassigning the same list on every row is idempotent. A type
                                // whose rows all fail still gets added, with Debug_parameters
                                // unset.
                                debug_info.Debug_parameters = debug_parameters;
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        debug_file_data.Add(debug_info);
                    }
                }
                event_to_publish.Undefined_debug_file_data = singles;
                event_to_publish.Standard_debug_file_data = debug_file_data;
                event_to_publish.Fixed_debugs = fixed_debugs;
                event_to_publish.Unfixed_debugs = unfixed_debugs;
                // auto_stop_time_span is set only when a real window was given, so the subscriber
                // can tell that filtered output is in use.
                if (time_span != null && time_span != new TimeSpan()) event_to_publish.auto_stop_time_span = (TimeSpan)time_span;
                Publish(event_to_publish, false);
            }
        }

        public static void Fix_sd_card_debug(ref List<string> fixed_debugs, ref List<string> log_data, ref DateTime date_time, ref List<string> unfixed_debugs)
        {
            // Walks the rows that had no " T*" stamp, from index 1 because index 0 holds the
            // "Fixed Rows" header. Each row ends up either stamped in log_data, removed, or moved
            // to unfixed_debugs, and fixed_debugs[i] gets " => " plus the result. The loop can
            // skip header rows that were stamped in the "Date " branch.
            for (int i = 1; i < fixed_debugs.Count; i++)
            {
                bool removed = false;
                string fixed_debug = fixed_debugs[i];
                // Finds the first equal line, so two identical unstamped lines both resolve to the
                // first one's position.
                int debug_index = log_data.IndexOf(fixed_debug);
                // On an SD-card header, the serial-number line is stamped with the time field of
                // the next line plus ":00", so it sorts before the date line.
                if ((log_data.IndexOf(fixed_debug) == 0) && fixed_debug.StartsWith("Robot S/N "))
                {
                    try
                    {
                        string[] sp_sn_line = log_data[1].Split(' ');
                        string[] sp_date = sp_sn_line[1].Split('/');
                        // Uses log_data[1] split on spaces: field 1 is the date and field 2 is the
                        // time. A date line that is too short throws, and the error is only
                        // logged, leaving this row unstamped.
                        log_data[0] = log_data[0] + "  T*" + sp_sn_line[2] + ":00";
                    }
                    catch (Exception ex)
                    {
                        Catch_exception(ex, "Fix_sd_card_debug");
                    }

                }
                else if ((log_data.IndexOf(fixed_debug) == 1) && fixed_debug.StartsWith("Date "))
                {
                    try
                    {
                        string[] split_date_line = log_data[1].Split(' ');
                        string[] split_date = split_date_line[1].Split('/');
                        // Gives the header block seconds 01, 02, 03 off the same clock time so the
                        // block keeps its order. Reset Info reuses :03.
                        log_data[1] = log_data[1] + " T*" + split_date_line[2] + ":01";
                        if (log_data[2].Contains("Robot Info") && !log_data[2].Contains(" T*"))
                        {
                            log_data[2] = log_data[2] + " T*" + split_date_line[2] + ":02";
                            // Skips the header rows this branch already stamped. This assumes they
                            // sit next in fixed_debugs, right after the Date row.
                            i++;
                        }
                        if (log_data[3].Contains("File Info") && !log_data[3].Contains(" T*"))
                        {
                            log_data[3] = log_data[3] + " T*" + split_date_line[2] + ":03";
                            i++;
                        }
                        if (log_data[4].Contains("Reset Info") && !log_data[4].Contains(" T*"))
                        {
                            log_data[4] = log_data[4] + " T*" + split_date_line[2] + ":03";
                            i++;
                        }
                        // The date is read as day/month/year from the "Date" line. This date later
                        // anchors every time of day in the file, and if it stays default no
                        // anchoring happens.
                        date_time = new DateTime(Convert.ToInt16(split_date[2]), Convert.ToInt16(split_date[1]), Convert.ToInt16(split_date[0]));
                    }
                    catch (Exception ex)
                    {
                        Catch_exception(ex, "Fix_sd_card_debug");
                    }
                }
                else if (!(!fixed_debug.StartsWith(" T*") && (!fixed_debug.StartsWith(" T*".Replace(" ", "")) || fixed_debug.Length >= 14) && !(fixed_debug == string.Empty)) || fixed_debug == " ")
                {
                    log_data.Remove(fixed_debug);
                    removed = true;
                }
                else if (fixed_debug.Split(new string[] { " T*".Replace(" ", "") }, StringSplitOptions.None).Count() == 2)
                {
                    log_data[debug_index] = fixed_debug.Replace(" T*".Replace(" ", ""), " T*");
                }
                else if (!fixed_debug.Contains(" T*"))
                {
                    try
                    {
                        if (log_data[debug_index].Contains("bumper"))
                        {

                        }
                        // On the last line, the stamp is the midpoint between the two lines before
                        // it. For example, 10:00:00:00 and 10:00:02:00 give 10:00:01:00. This
                        // needs at least two earlier stamped lines, otherwise it throws and lands
                        // in unfixed.
                        if (debug_index + 1 == log_data.Count)
                        {
                            DateTime timestamp1 = DateTime.ParseExact(log_data[debug_index - 2].Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            DateTime timestamp2 = DateTime.ParseExact(log_data[debug_index - 1].Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            log_data[debug_index] = log_data[debug_index] + " T*" + (timestamp1 + new TimeSpan((timestamp2 - timestamp1).Ticks / 2)).ToString("HH:mm:ss:ff");
                        }
                        else if (!log_data[debug_index + 1].Contains("T"))
                        {
                            string[] split_time = log_data[debug_index - 1].Split('*');
                            log_data[debug_index] = log_data[debug_index] + " T*" + split_time[1];
                        }
                        else if (log_data[debug_index + 1].StartsWith("T"))
                        {
                            
                            DateTime timestamp1 = DateTime.ParseExact(log_data[debug_index - 1].Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            DateTime timestamp2 = DateTime.ParseExact(log_data[debug_index + 1].Remove(0,2), "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            log_data[debug_index] = log_data[debug_index] + " T*" + (timestamp1 + new TimeSpan((timestamp2 - timestamp1).Ticks / 2)).ToString("HH:mm:ss:ff");
                        }
                        else
                        {
                            // This is the general case: the midpoint of the neighbours' " T*"
                            // stamps. Any parse failure sends the row to the catch.
                            DateTime timestamp1 = DateTime.ParseExact(log_data[debug_index - 1].Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            DateTime timestamp2 = DateTime.ParseExact(log_data[debug_index + 1].Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            log_data[debug_index] = log_data[debug_index] + " T*" + (timestamp1 + new TimeSpan((timestamp2 - timestamp1).Ticks / 2)).ToString("HH:mm:ss:ff");
                        }

                    }
                    catch (Exception ex)
                    {
                        // A row that can't be stamped is moved out of log_data so later ParseExact
                        // calls on freestyle rows don't meet a line with no stamp.
                        unfixed_debugs.Add(fixed_debug);
                        log_data.Remove(fixed_debug);
                        removed = true;
                    }

                }
                else
                {
                    unfixed_debugs.Add(fixed_debug);
                    log_data.Remove(fixed_debug);
                    removed = true;
                }
                // debug_index was taken before any removal, so for removed rows it can point at a
                // different line. That is why removed rows report a fixed text.
                if (removed) fixed_debugs[i] = fixed_debugs[i] + " => Removed.";
                else fixed_debugs[i] = fixed_debugs[i] + " => " + log_data[debug_index];
            }

        }

        public static List<string> Cut_debug_by_time_stamp(string file_path, string auto_stop, int time_range = 5)
        {
            string[] all_log_lines = File.ReadAllLines(file_path);

            // First() throws when no line contains auto_stop. The lines are returned uncut
            // whatever the index is.
            var auto_stop_line_number = (from s in all_log_lines
                                         .Select((str, i) => new { Str = str, Index = i })
                                         where s.Str.Contains(auto_stop)
                                         select s.Index).ToList().First();
            return all_log_lines.ToList();
        }

        public static void Enable_ble_debug(bool enable)
        {
            // BLE debug is only sent over a BLE link and to RX or RT robots, and other cases do
            // nothing. It is sent without waiting for an ack.
            if (Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.BLE && 
                (Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot || Robot_info.Robot_type == GlobalVariables.RobotType.RT_robot))
                Robot_api.Robot_send_miscellaneous((int)GlobalVariables.MiscellaneousType.set_ble_debug, new List<byte>() { Convert.ToByte(enable) }, false, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
        }

        public static void Analayze_navigation_debug(List<double> robot_state)
        {
            // Replaces the whole dictionary. robot_state must hold at least 15 values in this
            // fixed order, otherwise it throws partway through.
            GlobalVariables.RobotState.Robot_sensors_state = new Dictionary<int, double>();
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Navigation_trajetory, robot_state[0]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Navigation_mode, robot_state[1]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Guided_angle, robot_state[2]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Navigation_angle, robot_state[3]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Wheel_speed, robot_state[4]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Battery_level, robot_state[5]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Battery_charging, robot_state[6]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Drive_motor_current, robot_state[7]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Mow_motor, robot_state[8]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Orientation_count, robot_state[9]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Line_count, robot_state[10]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Crossing_count, robot_state[11]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Stages, robot_state[12]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Home_reason, robot_state[13]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotSensorsStatesMembers.Docking_state, robot_state[14]);
        }

        public static bool Robot_miscellaneous(string miscellaneous_type, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = Manager.SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            int misc_type_index = Get_index_of_enum_value("MiscellaneousType", miscellaneous_type);
            int output;
            // Accepts either an enum name or a raw numeric id. When neither matches, -1 is sent as
            // the type.
            if (misc_type_index == -1 && int.TryParse(miscellaneous_type, out output)) misc_type_index = output;
            bool response = Robot_api.Robot_send_miscellaneous(misc_type_index, parameters, wait_for_ack, max_waiting_time);

            // Without ack waiting the send result is ignored and true is returned.
            if (wait_for_ack) return response;
            else return true;
        }

        public async static Task Robot_factory_default(RobotAPI.FactoryDefaultType factory_default_type, bool wait_for_ack = false, int max_waiting_time = Manager.LONG_TIME_FOR_ROBOT_RESPONSE, bool show_message_to_user = false, object sender = null)
        {
            // The flag stays set during the reconnect wait. An exception before the reset below
            // leaves it true.
            Factory_deafult_is_on = true;
            // The hardcoded 2500 ms timeout is used, and max_waiting_time is ignored.
            bool ack = Robot_api.Factory_default_performe(factory_default_type, wait_for_ack, 2500);
            string message = string.Empty;
            if (show_message_to_user)
            {
                if (ack == true) message = "Factory default " + GlobalFunctions.Convert_enum_item_to_string(factory_default_type.ToString()) + " success.";
                else message = "Factory defalt " + GlobalFunctions.Convert_enum_item_to_string(factory_default_type.ToString()) + " failed.";
                Publish(new Events.FactoryDefaultEvent(ack, message, factory_default_type, sender), false);
            }
            else Publish(new Events.GeneralEvent(null, null, ack), false);
            await Manager.Wait_for_robot_response(false, Manager.ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME);
            Logger.Log.InfoFormat("Factory default {0} {1}", GlobalFunctions.Convert_enum_item_to_string(factory_default_type.ToString()), ack);

            // EEPROM patches run after reconnect, because the factory default resets the robot's
            // settings.
            Robot_patches();
            Factory_deafult_is_on = false;


            // After a factory default, RK robots need their clock set again once they are back up.
            // The 350 ms pause comes before the date write.
            if (Robot_get_type(false, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE) == GlobalVariables.RobotType.RK_robot)
            {
                await Wait_for_robot_response(false, 20000);
                Thread.Sleep(350);
                Set_robot_date_time();

                
            }
            Proccess_update(GlobalVariables.ProcessType.Factory_default, ack, message);

        }

        public static void Robot_patches()
        {
            // Only RK robots with software test id 167 get the two boundary-recorder direction
            // values forced to 0. Each write gets up to 10 tries of 1.5 s.
            if (Robot_info.Robot_type == GlobalVariables.RobotType.RK_robot && Robot_info.Software_test_id == 167)
            {
                for (int i = 0; i < 10; i++)
                {
                    if (Set_robot_eeprom_param((int)GlobalVariables.EepromParamsType.EEPROM_ADR_BOUNDARY_RECORDER_DIRECTION_BACK, 0, true, 1500)) break;
                }
                for (int i = 0; i < 10; i++)
                {
                    if (Set_robot_eeprom_param((int)GlobalVariables.EepromParamsType.EEPROM_ADR_BOUNDARY_RECORDER_DIRECTION_FRONT, 0, true, 1500)) break;
                }
            }
        }

        public static bool Robot_reset(bool wait_for_wake_up, bool wait_for_ack = false, int max_waiting_time = Manager.SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            bool ack = Robot_api.Reset(wait_for_ack, max_waiting_time);
            if (wait_for_wake_up)
            {
                // Waits out the reboot before polling, then gives the robot 3 s to answer a dummy
                // request. That result is not returned.
                Thread.Sleep(Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
                Manager.Robot_dummy(3 * 1000);
            }
            return ack;
        }

        public static bool Robot_dummy(int max_waiting_time = Manager.SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return Robot_api.Dummy(max_waiting_time);
        }

        public static void Final_test_enable()
        {
            Robot_api.Final_test_enable();
        }

        public static GlobalVariables.RobotType Robot_get_type(bool wait_for_ack = false, int max_waiting_time = Manager.SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return Robot_api.Robot_get_type(wait_for_ack, max_waiting_time);
        }

        public static void Robot_fake_button_press(byte button_index)
        {
            bool button_pressed = false;
            // Only one 3 s attempt is made, and a miss is logged but not reported to the caller.
            for (int i = 0; i < 1; i++)
            {
                if (Robot_api.Robot_fake_button_press(button_index, 3 * 1000))
                {
                    button_pressed = true;
                    break;
                }
                else Logger.Log.InfoFormat("Fake button Not recived - index = {0}", button_index);
            }
        }
        public static void Robot_mow_motors_enable(ushort time, byte left_pwm, byte right_pwm, byte left_direction, byte right_direction, bool stop_button_respond)
        {
            Robot_api.Mow_motors_enable(time, left_pwm, right_pwm, left_direction, right_direction, stop_button_respond, false, Manager.LONG_TIME_FOR_ROBOT_RESPONSE);
        }

        public static void Robot_drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm, bool stop_button_respond)
        {
            Robot_api.Drive_motors_enable(left_direction, right_direction, left_pwm, right_pwm, stop_button_respond, false, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
        }
    }
}
