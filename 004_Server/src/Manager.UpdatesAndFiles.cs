/*
 * Works out whether the connected robot, or a robot identified by an ESB code, needs a software
 * update, by matching its reported versions against the shared software-version table, and stores
 * the chosen version's CRC, memory size, download path and configuration in Robot_info. It also
 * writes and reloads per-robot CSV snapshots of EEPROM and user settings, and publishes results
 * and user notifications through the shared Publisher, deduplicated by static message lists. Other
 * helpers manage local folders, zip files and log cleanup, record process statistics in a remote
 * database, and send feedback mail with recent logs zipped under a size limit.
 */
using System;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using BLELib;
using log4net;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Management;
using System.IO.Compression;
using System.Windows;
using Newtonsoft.Json;
using static Server.GlobalVariables;
using Server.Properties;
using Server.Events;
using Server.API;
using System.Runtime.CompilerServices;
using Prism.Events;
using System.Security;
using Path = System.IO.Path;
using Version = System.Version;
using System.Net.NetworkInformation;

namespace Server
{
    public static partial class Manager
    {
		#region Methods

		#region public

		/// <summary>
		/// Gets the software update event.
		/// </summary>
		/// <returns>The software update event.</returns>
		/// <param name="selected_esb">If it's a formatted robot the software update by selected esb.</param>
		public static SoftwareUpdatesEvent Get_Software_Update_Event(string selected_esb = null, RobotType robot_type = RobotType.None)
        {
            // When no robot type is passed, the connected robot's own type is used; an explicit
            // type first refreshes the robot configuration before the table lookups below.
            if (robot_type == RobotType.None)
                robot_type = Manager.Robot_info.Robot_type;
            else
                Get_robot_configuration();

            // Without a version table no lookup can succeed, so an error event is returned before
            // any robot state is read or changed.
            if (GlobalVariables.Software_version_table is null || GlobalVariables.Software_version_table.Count == 0)
                return new SoftwareUpdatesEvent(true, false, "there is no Connection to the sql server or local DB", "");

            /* If no connection. */
            bool is_error = true;
            // The four results start as a failure and are overwritten by whichever branch below
            // matches; their final values become the returned event.
            bool have_update = false;
            string desc = string.Empty;
            string path = string.Empty;

            // Table lookups replace this default, and Find returns null when no row matches, so
            // each branch checks for null before reading the row.
            SoftwareVerions current_robot_detail = new SoftwareVerions();

            // RK robots follow a separate path further down, which also checks bootloader, UI,
            // monitor and Bluetooth versions; every other robot type is matched here on software
            // release and test ids only.
            if (robot_type != RobotType.RK_robot)
            {
                // A connected robot is matched on the versions it reports itself; an unconnected
                // robot can only be matched through the ESB code passed in.
                if (Robot_info.Is_connected)
                {
                    // A mainboard version of 0 makes the lookup use the robot's software release
                    // id; any other value is matched against each row's list of supported
                    // mainboard versions.
                    if (Robot_info.Mainboard_version == 0)
                    {
                        // The first row with the same client, project, robot type and release id
                        // gives the target test id for this robot.
                        current_robot_detail = GlobalVariables.Software_version_table.Find(current_version => current_version.Client_id == (int)Client_type
                                                     && current_version.Project_id == Project_id
                                                     && current_version.Robot_type == (int)robot_type
                                                     && current_version.software_version_release_id == Robot_info.Software_release_id);

                        if (current_robot_detail is null)
                        {
                            is_error = true;
                            have_update = false;
                            desc = "Unknown path";
                            path = string.Empty;
                        }
                        else if (Robot_info.Software_test_id != current_robot_detail.software_version_test_id)
                        {
                            // Same release but a different test id means an update: with release 3
                            // and a table test id of 7, the path becomes "3.7".
                            is_error = false;
                            have_update = true;
                            desc = string.Empty;
                            path = current_robot_detail.software_version_release_id + "." + current_robot_detail.software_version_test_id;
                        }
                        else
                        {
                            is_error = false;
                            have_update = false;
                            desc = string.Empty;
                            path = string.Empty;
                        }
                    }
                    else
                    {
                        // belal_res collects the reply of the mainboard-version API call, or a
                        // validation message, and is added to desc in every outcome below.
                        string belal_res = string.Empty;

                        if (Manager.Network_connection)
                        {
                            // Only letters, digits and spaces pass; the regex also matches an
                            // empty string, so emptiness is checked on its own in the conditions
                            // below.
                            Regex regexItem = new Regex("^[a-zA-Z0-9 ]*$");

                            // The API is called only when the robot serial is non-empty and passes
                            // the regex and the mainboard serial is non-empty; otherwise belal_res
                            // explains which serial was rejected.
                            if (Robot_info.Robot_serial_number != string.Empty && regexItem.IsMatch(Robot_info.Robot_serial_number) && Robot_info.Mainboard_serial_number != string.Empty)
                                belal_res = PriorityAPI.Update_priority_mainboard_version(Robot_info.Robot_serial_number, (int)robot_type, Robot_info.Mainboard_serial_number, Robot_info.Mainboard_version);
                            else if (Robot_info.Robot_serial_number == string.Empty || !regexItem.IsMatch(Robot_info.Robot_serial_number))
                                belal_res += "Invalid Robot Serial Number";
                            else
                                belal_res += "Invalid Mainboard Serial Number";
                        }

                        // Picks the first row whose supported mainboard versions include the
                        // version the robot reports.
                        current_robot_detail = GlobalVariables.Software_version_table.Find(current_version => current_version.Client_id == (int)Client_type
                                                     && current_version.Project_id == Project_id
                                                     && current_version.Robot_type == (int)robot_type
                                                     && current_version.Mainboard_versions.Contains(Robot_info.Mainboard_version));

                        if (current_robot_detail is null)
                        {
                            is_error = true;
                            have_update = false;
                            // The API reply is appended after the reason so the user sees both.
                            desc = "Unsupported Mainboard Version" + System.Environment.NewLine + belal_res;
                            path = string.Empty;
                        }
                        else if (Robot_info.Software_test_id == 255 && Robot_info.Software_release_id != current_robot_detail.software_version_release_id)
                        {
                            // A test id of 255 is handled on its own: it counts as needing an
                            // update only when the release id differs from the table row.
                            is_error = false;
                            have_update = true;
                            desc = belal_res;
                            path = current_robot_detail.software_version_release_id + "." + current_robot_detail.software_version_test_id;
                        }
                        else if (Robot_info.Software_release_id != current_robot_detail.software_version_release_id
                                || (Robot_info.Software_release_id == current_robot_detail.software_version_release_id
                                    && Robot_info.Software_test_id != 255
                                    && Robot_info.Software_test_id != current_robot_detail.software_version_test_id))
                        {
                            // A different release, or the same release with a test id that is not
                            // 255 and differs, means an update. Robot 4.1 against table 4.2 gives
                            // path "4.2", while robot 4 with test 255 against 4.2 lands in the
                            // no-update branch.
                            is_error = false;
                            have_update = true;
                            desc = belal_res;
                            path = current_robot_detail.software_version_release_id + "." + current_robot_detail.software_version_test_id;
                        }
                        else
                        {
                            // Versions match, so no update is offered, but the API reply is still
                            // passed on in desc.
                            is_error = false;
                            have_update = false;
                            desc = belal_res;
                            path = string.Empty;
                        }
                    }
                }
                else if (selected_esb != null)
                {
                    // With no connected robot the ESB code alone selects the row: the first row
                    // for this client and project whose esb contains the code. Robot type is not
                    // part of this match.
                    current_robot_detail = GlobalVariables.Software_version_table.Find(current_version => current_version.Client_id == (int)Client_type && current_version.Project_id == Project_id && current_version.esb.Contains(selected_esb));

                    if (current_robot_detail is null)
                    {
                        is_error = true;
                        have_update = false;
                        desc = "Invalid ESB";
                        path = string.Empty;
                    }
                    else
                    {
                        is_error = false;
                        have_update = true;
                        desc = string.Empty;
                        path = current_robot_detail.software_version_release_id + "." + current_robot_detail.software_version_test_id;
                    }
                }
                else
                {
                    // Neither a connected robot nor an ESB code gives nothing to match, so the
                    // call fails with a retry message.
                    is_error = true;
                    have_update = false;
                    desc = "Process has failed, Try again.";
                    path = string.Empty;
                }
            }
            else
            {
                if (Robot_info.Is_connected)
                {
                    // A connected RK robot is matched on mainboard version; a null result is
                    // handled after the telemetry refresh below.
                    current_robot_detail = GlobalVariables.Software_version_table.Find(current_version => current_version.Client_id == (int)Client_type
                                                 && current_version.Project_id == Project_id
                                                 && current_version.Robot_type == (int)robot_type
                                                 && current_version.Mainboard_versions.Contains(Robot_info.Mainboard_version));
                }
                else if (selected_esb != null)
                {
                    // FindLast takes the last matching row for this ESB, unlike the first match
                    // used for other robot types.
                    current_robot_detail = GlobalVariables.Software_version_table.FindLast(current_version => current_version.Client_id == (int)Client_type
                                                 && current_version.Project_id == Project_id
                                                 && current_version.Robot_type == (int)robot_type
                                                 && current_version.esb.Contains(selected_esb));

                    if (current_robot_detail is null)
                    {
                        is_error = true;
                        have_update = false;
                        desc = "Invalid ESB";
                        path = string.Empty;
                        return new SoftwareUpdatesEvent(is_error, have_update, desc, path);
                    }
                    // No robot is connected, so the required bootloader versions come from the
                    // table row. The comparisons below then see the robot as already up to date on
                    // bootloaders.
                    Robot_info.Controller_bootloader_version = current_robot_detail.Controller_bootloader_version;
                    Robot_info.Ui_bootloader_version = current_robot_detail.Ui_bootloader_version;
                    is_error = false;
                    have_update = true;
                    desc = string.Empty;
                    // RK robots use the row's stored Software_version_path as the path instead of
                    // building it from release and test ids.
                    path = current_robot_detail.Software_version_path;
                }
                else
                {
                    is_error = true;
                    have_update = false;
                    desc = "Process has failed, Try again.";
                    path = string.Empty;
                    // Returns at once because the telemetry step below needs either a connected
                    // robot or a matched ESB row.
                    return new SoftwareUpdatesEvent(is_error, have_update, desc, path);
                }

                /*call telemetry to get bootloader versions */
                Get_robot_telemetry();
                // Get_robot_telemetry refreshes the bootloader and BLE versions in Robot_info; the
                // 450 ms pause lets them arrive before they are compared.
                Thread.Sleep(450);

                // Also covers a connected RK robot whose mainboard version matched no row.
                if (current_robot_detail is null)
                {
                    is_error = true;
                    have_update = false;
                    desc = "Invalid robot parameters";
                    path = string.Empty;
                }
                else if ((!(Robot_info.Controller_bootloader_version >= current_robot_detail.Controller_bootloader_version && Robot_info.Ui_bootloader_version >= current_robot_detail.Ui_bootloader_version) && current_robot_detail.Must_update_bootloader)
                         || (Robot_info.BLE_software_id < current_robot_detail.BLE_version && current_robot_detail.Must_update_ble))
                {
                    // A mandatory bootloader or Bluetooth update blocks the software update:
                    // is_error is set and desc lists each firmware that is below the required
                    // version, one per line.
                    is_error = true;
                    have_update = false;
                    desc = "";
                    if (current_robot_detail.Must_update_bootloader)
                    {
                        if (Robot_info.Controller_bootloader_version < current_robot_detail.Controller_bootloader_version)
                            desc += "Controller Firmware update required." + System.Environment.NewLine;
                        if (Robot_info.Ui_bootloader_version < current_robot_detail.Ui_bootloader_version)
                            desc += "UI Firmware update required." + System.Environment.NewLine;
                    }
                    if (Robot_info.BLE_software_id < current_robot_detail.BLE_version && current_robot_detail.Must_update_ble)
                        desc += "Bluetooth Firmware update required." + System.Environment.NewLine;
                }
                else if (Robot_info.Software_release_id != current_robot_detail.software_version_release_id || Robot_info.Software_test_id != current_robot_detail.software_version_test_id || current_robot_detail.ui_version != Robot_info.UI_software_id || current_robot_detail.monitor_version != Robot_info.Monitor_test_id)
                {
                    // Any difference in software release, test, UI or monitor version offers the
                    // update; the firmware lines are only warnings here and do not block it.
                    desc = "";

                    if (Robot_info.Controller_bootloader_version < current_robot_detail.Controller_bootloader_version)
                        desc = "Controller Firmware not updated." + System.Environment.NewLine;
                    if (Robot_info.Ui_bootloader_version < current_robot_detail.Ui_bootloader_version)
                        desc = "UI Firmware not updated." + System.Environment.NewLine;
                    if (Robot_info.BLE_software_id < current_robot_detail.BLE_version)
                        desc += "Bluetooth Firmware not updated." + System.Environment.NewLine;

                    // Unlike the blocking case above, this path returns success with an update,
                    // and desc carries the warnings.
                    is_error = false;
                    have_update = true;
                    path = current_robot_detail.Software_version_path;
                }
                else
                {
                    // Everything matches; desc may still warn about an outdated controller or UI
                    // bootloader, with the controller warning taking precedence.
                    is_error = false;
                    have_update = false;
                    desc = string.Empty;
                    path = string.Empty;
                    if (Robot_info.Controller_bootloader_version < current_robot_detail.Controller_bootloader_version)
                    {
                        desc = "Controller Firmware not updated.";
                    }
                    else if (Robot_info.Ui_bootloader_version < current_robot_detail.Ui_bootloader_version)
                    {
                        desc = "UI Firmware not updated.";
                    }
                }
            }

            // A false is_error is only set in branches where a row was found, so
            // current_robot_detail is non-null here. The stored values are later used by the
            // update process.
            if (!is_error)
            {
                Robot_info.Rom_crc = current_robot_detail.Rom_crc;
                Robot_info.Cpu_memory_size = current_robot_detail.cpu_memory_size;
                // The full download location is the HTTP server folder prefix joined to the row's
                // relative version path.
                Robot_info.Software_update_version_path = Http_server_folder_path + current_robot_detail.Software_version_path;
                Robot_info.Robot_configuration = current_robot_detail.Configuration;
            }

            return new SoftwareUpdatesEvent(is_error, have_update, desc, path);
        }

        /// <summary>
		/// analize the softwaremanager bini results.
		/// </summary>
		/// <returns>The software update event.</returns>
		/// <param name="result">Result.</param>
		static SoftwareUpdatesEvent Analize_software_update_result(List<string> result)
        {
            // Expects at least three "key=value" lines in a fixed order: error flag, update flag
            // and description. Only the text between the first and second '=' is kept, and
            // bool.Parse throws if that text is not "True" or "False".
            bool is_error = bool.Parse(result[0].Split('=')[1]);
            bool have_update = bool.Parse(result[1].Split('=')[1]);
            string desc = string.Empty;

            if (result[2] != string.Empty)
                desc = result[2].Split('=')[1];

            return new SoftwareUpdatesEvent(is_error, have_update, desc, "");
        }

        /// <summary>
		/// Saves the robot eeprom to local file.
		/// </summary>
		/// <returns><c>true</c>, if robot eeprom to file was saved, <c>false</c> otherwise.</returns>
		public static bool Save_robot_eeprom_to_file()
        {
            try
            {
                // The timestamp in the name, down to the second, keeps each snapshot separate; two
                // saves within the same second append to one file.
                string file_name = Application_local_folder_path + "Temp\\" + Robot_info.Robot_serial_number + " - " + DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss") + ".csv";
                string values = string.Empty;

                foreach (APIEepromParameterType data in GlobalVariables.Eeprom_param_values)
                {
                    // Each EEPROM parameter becomes one row: id, name, default value, current
                    // value.
                    values += data.Parameter_id + "," + data.Parameter_name + "," + data.Parameter_default_value + "," + data.Parameter_value + Environment.NewLine;
                }

                // AppendAllText creates the file if missing; a failure such as a missing Temp
                // folder is logged and reported as false.
                File.AppendAllText(file_name, values);
                return true;
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
                return false;
            }
        }

        /// <summary>
		/// Saves the robot setting.
		/// </summary>
		/// <returns><c>true</c>, if robot setting was saved, <c>false</c> otherwise.</returns>
		public static bool Save_robot_setting()
        {
            try
            {
                // Uses the same "serial - timestamp.csv" naming that Get_robot_settings_List and
                // Load_robot_settings rely on.
                string file_name = Application_local_folder_path + "User Settings\\" + Robot_info.Robot_serial_number + " - " + DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss") + ".csv";
                string values = string.Empty;

                foreach (UserSettingType data in GlobalVariables.User_settings_dictionary)
                {
                    // Three columns: index, name, value. Load_robot_settings reads column 0 as the
                    // parameter id and column 2 as the value.
                    values += data.Param_index + "," + data.Param_name + "," + data.Param_value + Environment.NewLine;
                }

                File.AppendAllText(file_name, values);
                return true;
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
                return false;
            }
        }

        /// <summary>
		/// Gets the robot settings list.
		/// </summary>
		/// <returns>The robot settings list.</returns>
		/// <param name="get_dates_only">If set to <c>true</c> get dates only.</param>
		public static Dictionary<string, string> Get_robot_settings_List(bool get_dates_only = true)
        {
            // Maps a display key to the full path of each saved settings file for the current
            // robot.
            Dictionary<string, string> robot_data = new Dictionary<string, string>();

            DirectoryInfo directory = new DirectoryInfo(Manager.Application_local_folder_path + "User Settings\\");
            FileInfo[] files = directory.GetFiles();

            foreach (var file in files)
            {
                // Matches on the serial-number prefix only, so the list depends on Robot_info
                // already holding the serial.
                if (file.Name.StartsWith(Robot_info.Robot_serial_number))
                {
                    // With dates only, the key is the timestamp left after removing "serial - "
                    // and ".csv", e.g. "2024.01.05_10.20.30"; otherwise the key is the file name
                    // without its extension.
                    if (get_dates_only)
                        robot_data.Add(file.Name.Replace(Manager.Robot_info.Robot_serial_number + " - ", "").Replace(".csv", ""), Manager.Application_local_folder_path + "User Settings\\" + file.Name);
                    else
                        robot_data.Add(file.Name.Replace(".csv", ""), Manager.Application_local_folder_path + "User Settings\\" + file.Name);
                }
            }

            return robot_data;
        }

        /// <summary>
		/// Loads the robot settings.
		/// </summary>
		/// <param name="path">Path.</param>
		public static void Load_robot_settings(string path = null)
        {
            try
            {
                if (path == null)
                {
                    // With no path, the last entry in the order GetFiles returned is used. If the
                    // robot has no saved files, Last() throws and the catch publishes failure.
                    path = Get_robot_settings_List(true).Last().Value;
                }
                StreamReader reader = new StreamReader(File.OpenRead(path));

                // Each parameter gets up to three write attempts before the load is given up.
                int tries = 3;
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    var values = line.Split(',');

                    int param_id;
                    // A non-numeric field leaves the parsed value at 0 rather than throwing, so
                    // malformed lines write to parameter 0.
                    int.TryParse(values[0], out param_id);

                    int param_value;
                    int.TryParse(values[2], out param_value);

                    // Stops retrying at the first successful write. A third failure publishes
                    // failure and returns; parameters written before it stay applied on the robot.
                    for (int i = 1; i <= tries; i++)
                    {
                        if (Set_robot_eeprom_param(param_id, (uint)param_value, true, LONG_TIME_FOR_ROBOT_RESPONSE) == false)
                        {
                            if (i == tries)
                            {
                                Manager.Publish(new LoadSettingsResultEvent(false), false);
                                return;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // Reached only when every line was written; an empty file also counts as success.
                Manager.Publish(new LoadSettingsResultEvent(true), false);
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
                // Any exception, including a missing file or a line with fewer than three fields,
                // ends in a failure event after logging.
                Manager.Publish(new LoadSettingsResultEvent(false), false);
            }
        }

        /// <summary>
		/// Publish the specified base_event.
		/// </summary>
		/// <param name="base_event">Base event.</param>
		/// <param name="new_task">If set to <c>true</c> new task.</param>
		public static void Publish(BaseEventArgs base_event, bool new_task = false)
        {
            // With new_task the event is published on a thread-pool task and this call returns
            // without waiting; exceptions in that task do not reach the caller.
            if (new_task)
            {
                Task publish_task = Task.Run(async () => {
                    Publisher.Instance.Publish(base_event);
                });
            }
            else
            {
                Publisher.Instance.Publish(base_event);
            }
        }

        /// <summary>
		/// Determines if is ble enabled.
		/// </summary>
		/// <returns><c>true</c> if is ble enabled; otherwise, <c>false</c>.</returns>
        public static bool Is_ble_enabled()
        {
            // Queries WMI for Plug and Play devices served by the Windows Bluetooth LE enumerator;
            // finding at least one counts as BLE being available.
            SelectQuery query = new SelectQuery(@"SELECT DeviceId FROM Win32_PnPEntity WHERE service='BthLEEnum'");
            ManagementObjectSearcher search = new ManagementObjectSearcher(query);
            return search.Get().Count > 0;
        }
        #endregion

        #region Dealer_info


        /// <summary>
		/// Loads the dealer info.
		/// </summary>
        static void Load_dealer_info()
        {
            // Replaces Dealer_info with a fresh instance that has only the built-in logo path set.
            Dealer_info = new DealerInfoType();
            Dealer_info.Logo_image_path = "\\Icons\\Veltevex Logo.png";
        }
        /// <summary>
		/// Sets the dealer info.
		/// </summary>
		/// <param name="dealer_detail">Dealer detail.</param>
		/// <param name="dealer_logo_path">Dealer logo path.</param>
        public static void Set_dealer_info(DealerDetails dealer_detail, string dealer_logo_path)
        {
            switch (dealer_detail)
            {
                case DealerDetails.logo_path:
                    // Only the logo detail is handled; the file is copied into "Company Settings"
                    // once and never overwritten if a file with that name is already there.
                    var file_name = Path.GetFileName(dealer_logo_path);
                    if (file_name != string.Empty && !File.Exists(Application_local_folder_path + "Company Settings\\" + file_name))
                        File.Copy(dealer_logo_path, Application_local_folder_path + "Company Settings\\" + file_name);

                    // The original path, not the copied file's path, is what Dealer_info and the
                    // saved settings keep.
                    Dealer_info.Logo_image_path = dealer_logo_path;
                    Settings.Default.Dealer_logo_image_path = dealer_logo_path;
                    break;
                default:
                    // Other detail types return before Settings are saved, so nothing is persisted
                    // for them.
                    return;
            }
            // Saves the logo path to the user settings so it survives restarts, then calls
            // Upgrade.
            Settings.Default.Save();
            Settings.Default.Upgrade();
        }

        /// <summary>
		/// Gets the dealer info.
		/// </summary>
		/// <returns>The dealer info.</returns>
        public static DealerInfoType Get_dealer_info()
        {
            return Dealer_info;
        }
        #endregion

        #region Notifications
        /// <summary>
		/// Clears the notification.
		/// </summary>
        public static void Clear_notification()
        {
            // The event with the clear flag set tells subscribers to empty their notification
            // display.
            Publish(new UserNotificationEvent("", "", "", "", true, ""));
            // Resetting the dedup lists lets the same messages be announced again after a clear.
            Notification_messages = new List<string>();
            Robot_messages = new List<string>();
            Robot_system_failures = new List<string>();
            Robot_stop_resons = new List<string>();
        }

        /// <summary>
		/// Check for notifications.
		/// </summary>
        public static async void Check_for_notifications()
        {
            var message = string.Empty;

            // Telemetry is turned on first, and the 200 ms delay gives it time to start before
            // version data is read.
            Robot_enable_telemetry();

            /* Wait for the telemetry to be enable. */
            await Task.Delay(200);

            /* Check if there is software version Update. */
            var software_updates_event = Get_Software_Update_Event();

            /* if there is an update add the message to the list and make an announcement. */
            if (software_updates_event.Have_update)
            {
                // The update message is added and published once; later checks find it in
                // Notification_messages and stay silent.
                message = "A new robot software is available";
                if (!Notification_messages.Contains(message))
                {
                    Notification_messages.Add(message);
                    Publish(new UserNotificationEvent(message, "", "", "", false, "Programming."));
                }
            }

            var stolen_robot_result = PriorityAPI.Check_stolen_robot_flag(Robot_info.Robot_serial_number);
            // The stolen flag counts only when the reply has exactly six entries and the sixth has
            // "True" after its '='; a null reply or any other count is ignored. This alert is not
            // deduplicated.
            if (stolen_robot_result != null && stolen_robot_result.Count() == 6 && stolen_robot_result[5].Split('=')[1] == "True")
            {
                message = "Alert: this robot has reported as stolen. Please communicate with VELTEVEX technical support for further information.";
                Publish(new UserNotificationEvent(message, "", "", "", false, ""));
            }
        }

        /// <summary>
		/// Send notifications.
		/// </summary>
		/// <param name="message">Message.</param>
        public static async void Send_notifications(string message)
        {
            // Notification_messages makes sure a given message is published at most once until
            // Clear_notification runs.
            if (!Notification_messages.Contains(message))
            {
                Notification_messages.Add(message);
                Publish(new UserNotificationEvent(message, "", "", "", false, ""));
            }
        }

        /// <summary>
		/// Sends the robot message notification.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="robot_message_type">Robot message type.</param>
        public static void Send_robot_message_Notification(string message, RobotMessageType robot_message_type)
        {
            // A message already shown as a general notification is not repeated as a robot
            // message.
            if (!Notification_messages.Contains(message))
            {
                switch (robot_message_type)
                {
                    case RobotMessageType.User_message:
                        if (!Robot_messages.Contains(message))
                        {
                            Robot_messages.Add(message);
                            // Status values such as "N/A", "Failure", "Passed" and "Wait" are
                            // still recorded in Robot_messages but never published.
                            if (message != "N/A" && message != "Failure" && message != "Passed" && message != "Wait")
                                Publish(new UserNotificationEvent("", message, "", "", false, ""));
                        }
                        break;
                    case RobotMessageType.System_failure:
                        if (!Robot_system_failures.Contains(message))
                        {
                            Robot_system_failures.Add(message);
                            // Each message type goes into its own slot of UserNotificationEvent:
                            // user messages second, system failures third, stop reasons fourth.
                            Publish(new UserNotificationEvent("", "", message, "", false, ""));
                        }
                        break;
                    case RobotMessageType.Stop_reason:
                        if (!Robot_stop_resons.Contains(message))
                        {
                            Robot_stop_resons.Add(message);
                            Publish(new UserNotificationEvent("", "", "", message, false, ""));
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region Operations
        public static void Last_robot_operation_get_tables()
        {
        }

        /// <summary>
		/// Catchs the exception.
		/// </summary>
		/// <param name="ex">Ex.</param>
		/// <param name="caller_name">Caller name.</param>
		/// <param name="line_number">Line number.</param>
		/// <param name="error_description">Error description.</param>
		public static void Catch_exception(Exception ex, [CallerMemberName] string caller_name = null, [CallerLineNumber] int line_number = 0, string error_description = "")
        {
            // CallerMemberName fills caller_name with the calling method's name, and exceptions
            // from these three methods are dropped without logging.
            switch(caller_name)
            {
                case "Get_all_files":
                case "Insert_priority_result_to_priority_robot_params":
                case "Init_debug_excel_param":
                    return;
                default:
                    break;
            }

            // Logs at fatal level with the caller's line number, supplied by CallerLineNumber, and
            // only the exception message, not the stack trace.
            Logger.Log.FatalFormat("EXCEPTION!!! Error - {0}, Line - {1}, method name - {2}, Exception - {3}", error_description, line_number, caller_name, ex.Message);
        }

        /// <summary>
		/// Show general message.
		/// </summary>
		/// <param name="header">Header.</param>
		/// <param name="message">Message.</param>
		/// <param name="image_path">Image path.</param>
        public static void Show_user_message(string header, string message, string image_path = null)
        {
            // Goes through Publish with its default, so subscribers handle the message on the
            // calling thread.
            Publish(new UserMessageEvent(header, message, image_path));
        }
        #endregion

        #region Local Files

        /// <summary>
		/// Validate the local folders of the application.
		/// </summary>
        public static void Validate_local_Folders()
        {
            /* Robotools */
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER);
            // Creates the application's local folder tree; each parent folder appears before its
            // subfolders.
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Robot Settings\\");
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Company Settings\\");
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Software Versions\\");
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "TroubleShootDocs\\");
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Test Images\\");
            DirectoryHelper.CreateDirectoryIfNotExists(DirectoryHelper.IconsPath);
			DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Button Icons\\Beta\\");
			DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Debug Files\\");
			DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Local DB\\");
            // TempPath has no trailing separator, so one is added here to match the other entries.
            DirectoryHelper.CreateDirectoryIfNotExists(DirectoryHelper.TempPath + "\\");
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Logs\\");
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "User Settings\\");
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Robotools Ble\\");

            /* RobotEsts */
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTESTS_LOCAL_FOLDER);
			DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTESTS_LOCAL_FOLDER + "Local DB\\");
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTESTS_LOCAL_FOLDER + "Logs\\");
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTESTS_LOCAL_FOLDER + "Temp\\");
            DirectoryHelper.CreateDirectoryIfNotExists(GlobalVariables.ROBOTESTS_LOCAL_FOLDER + "Test Results\\");


            /* Root folder */
			DirectoryHelper.CreateDirectoryIfNotExists("C:\\RenbeLio\\RndTools\\Project\\Files\\");
			// Fixed absolute folders on drive C, separate from the two application roots above.
			DirectoryHelper.CreateDirectoryIfNotExists("C:\\RenbeLio\\RndTools\\Project\\Files\\Temp\\");
			DirectoryHelper.CreateDirectoryIfNotExists("C:\\RenbeLio\\RndTools\\Project\\Files\\Logs\\");
        }

        /// <summary>
		/// Checks for IXVIRO local files.
		/// </summary>
        public static void Check_for_local_files()
        {
            // The programmer files count as missing when the folder is absent.
            if (!Directory.Exists("C:\\RenbeLio\\IXVIRO Software Programmer\\"))
            {
                Ixviro_files_exist = false;
            }
            else
            {
                Func<string, long> fileLength = new Func<string, long>(t => new FileInfo(t).Length);
                // Adds up the byte sizes of every file under the folder, subfolders included, and
                // compares the total with one fixed expected size. When the total matches,
                // Ixviro_files_exist is left as it was.
                if (Directory.GetFiles("C:\\RenbeLio\\IXVIRO Software Programmer\\", "*", SearchOption.AllDirectories).Sum(fileLength) != 7352572)
                {
                    Ixviro_files_exist = false;
                    // A size mismatch removes the whole folder, read-only files included.
                    ForceDeleteDirectory("C:\\RenbeLio\\IXVIRO Software Programmer\\");
                }
            }
        }

        /// <summary>
		/// Delete all the files in the specified directory.
		/// </summary>
		/// <param name="directory_path">Directory path.</param>
        public static void Delete_all_files(string directory_path)
        {
            // Empties the folder but keeps the folder itself.
            DirectoryInfo dir = new DirectoryInfo(directory_path);

            foreach (FileInfo file in dir.GetFiles())
            {
                file.Delete();
            }

            // Each subfolder is emptied first because DirectoryInfo.Delete without recursion
            // throws on a folder that still has content.
            foreach (DirectoryInfo subDirectory in dir.GetDirectories())
            {
                Delete_all_files(subDirectory.FullName);
                subDirectory.Delete();
            }
        }

        /// <summary>
		/// Delete the directory in the specified path.
		/// </summary>
		/// <param name="path">Path.</param>
        public static void ForceDeleteDirectory(string path)
        {
            // Setting the attributes to Normal clears read-only flags on the root, and the loop
            // below clears them on everything inside, so the recursive delete is not refused.
            var directory = new DirectoryInfo(path) { Attributes = FileAttributes.Normal };

            foreach (var info in directory.GetFileSystemInfos("*", SearchOption.AllDirectories))
            {
                info.Attributes = FileAttributes.Normal;
            }

            // Recursive delete of the folder and all its contents; throws if the path does not
            // exist.
            directory.Delete(true);
        }

        /// <summary>
		/// Extract zipped file.
		/// </summary>
		/// <param name="zip_path">Zip path.</param>
		/// <param name="extract_path">Extract path.</param>
        public static void Extract_zip_file(string zip_path, string extract_path)
        {
            try
            {
                ZipFile.ExtractToDirectory(zip_path, extract_path);
                // ExtractToDirectory also throws when a target file already exists.
                Logger.Log.InfoFormat("Unzipping to {0}", zip_path + extract_path);

            }
            catch (Exception ex)
            {
                // Logged, then handed on so that the caller sees the extraction failed.
                Manager.Catch_exception(ex);
                throw;
            }

        }

        /// <summary>
		/// Move the source file to the destination file.
		/// </summary>
		/// <param name="source_file_path">Source file path.</param>
		/// <param name="destination_file_path">Destination file path.</param>
		/// <param name="delete_source_file">If set to <c>true</c> delete source file.</param>
        public static void Move_File(string source_file_path, string destination_file_path, bool delete_source_file)
        {
            // Copy overwrites the destination, and the source is deleted only after the copy
            // succeeded, so a failed copy leaves the source in place.
            File.Copy(source_file_path, destination_file_path, true);
            if (delete_source_file)
                File.Delete(source_file_path);
        }
        #endregion

        #region Feedback
        
        /// <summary>
		/// Send the update event to the database.
		/// </summary>
		/// <param name="process_type">Process type.</param>
		/// <param name="pass">If set to <c>true</c> pass.</param>
		/// <param name="process_details">Process details.</param>
		public static void Proccess_update(ProcessType process_type, bool pass, string process_details = "")
        {
			// The row always goes out with a log id of 0.
			int log_id = 0;

			/* Insert log to software statistics DB table. */
			List<string> columns = new List<string>() { "ClientID",
														"ProjectID",
														"AppVersion",
														"RobotType",
														"ProcessID",
														"Pass",
														"RobotSerialNumber",
														"ProcessDetails",
														"LogID"
															};

			// For enums, GetHashCode returns the underlying integer value, so client, robot type
			// and process are stored as their numeric codes in the same order as the column list.
			List<string> values = new List<string> { Client_type.GetHashCode().ToString(),
														Project_id.ToString(),
														App_version,
														Robot_info.Robot_type.GetHashCode().ToString(),
														process_type.GetHashCode().ToString(),
														pass.ToString(),
														Robot_info.Robot_serial_number,
														process_details,
														log_id.ToString(),
															};

			// The shared Database_api catalog is switched to the statistics database before the
			// insert; this stays in effect for later calls on the same object.
			Database_api.Database_initial_catalog = "SW_APP_STATISTICS";

            // The row is written asynchronously, and only while a remote SQL server connection
            // exists; otherwise nothing is recorded.
            if(Remote_sql_server_connection)
				Database_api.Add_row("[AppStatistics]", columns.ToArray(), values.ToArray(), is_async: true);
        }

 
        /// <summary>
		/// Open or show debug file.
		/// </summary>
        public static void Open_debug_file()
        {
        }

        /// <summary>
		/// Send the feedback.
		/// </summary>
		/// <param name="subject">Subject.</param>
		/// <param name="message">Message.</param>
		/// <param name="attach_logs">Attach logs.</param>
		/// <param name="type">Type of mail configuration to send.</param>
		public async static void Send_Feedback(string subject, string message, bool attach_logs, string type)
        {
            try
            {
                // Every outcome, including errors, is reported through a SendFeedbackResponseEvent
                // instead of a return value, since the method is async void.
                var connection = await Check_network_connection();

                if (!connection)
                {
                    Publish(new SendFeedbackResponseEvent(false, "Please Make Sure Your PC is Connected to the network."));
                    return;
                }

                /* Get the configuration setting. */
                Selected_mail_configuration = Mails_configuration.Find(mail_conf => mail_conf.Application_type.ToUpper() == App_name.ToUpper()
                                                                       && mail_conf.Feedback_type == (MailFeedbackType)Enum.Parse(typeof(MailFeedbackType), type));

                /* Get the mail api. */
                if (Send_feedback_mail_api is null)
                    Send_feedback_mail_api = new MailAPI(Selected_mail_configuration.Source_mail,
                                                        Selected_mail_configuration.User_name,
                                                        Selected_mail_configuration.Password,
                                                        Selected_mail_configuration.Smtp,
                                                        Selected_mail_configuration.Port);
                // The mail API is created once from the first chosen configuration and reused;
                // Release_mail is called before each new send.
                Send_feedback_mail_api.Release_mail();

                /* Collect all the files to send in the mail. */
                List<string> files = new List<string>();

				// With attach_logs, a telemetry snapshot and the newest log files are zipped and
				// attached.
				if (attach_logs)
                {
                    /* Generate system view file from the telemetry. */
					File.AppendAllText(Application_local_folder_path + "Temp\\system_view.txt", DateTime.Now.ToString() + System.Environment.NewLine);

                    // Writes one "name: value" line per telemetry index, taken from the last
                    // telemetry response Robot_api holds. The file is appended to, not replaced.
                    foreach (var telemetry in Get_enum_as_list("TelemetryIndex"))
                    {
                        var value = Robot_api.Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry")].api_parameters[Get_index_of_enum_value("TelemetryIndex", telemetry)].parameter;
                        File.AppendAllText(Application_local_folder_path + "Temp\\system_view.txt", telemetry + ": " + value + System.Environment.NewLine);
                    }

                    // The snapshot's size counts toward the attachment limit together with the
                    // zip.
                    long system_view_file_size = new System.IO.FileInfo(Application_local_folder_path + "Temp\\system_view.txt").Length;

                    /* Compress the files. and get the size of the zip file. */
					DirectoryInfo directory = new DirectoryInfo(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "Logs\\");

                    /* Send the max logs files that will not surpass (max_size). */
					for (int logs_file_count = 3; logs_file_count >= 1; logs_file_count--)
					{
						List<string> files_to_attach = new List<string>();
						// Takes the newest logs_file_count log files by last write time: three
						// first, then two, then one, until the zip and snapshot fit.
						files_to_attach.AddRange(directory.GetFiles().OrderByDescending(f => f.LastWriteTime).Take(logs_file_count).Select(n => n.FullName).ToList());
						Extract_files_to_zip(files_to_attach);
						long zip_file_size = new FileInfo(DirectoryHelper.TempPath + "\\zip temp.zip").Length;
                        
                        // Both sizes together must stay under Max_size: a 400 KB zip plus a 10 KB
                        // snapshot against a 1 MB limit attaches three logs at the first pass.
                        if (zip_file_size + system_view_file_size < Selected_mail_configuration.Max_size)
                        {
							files.Add(DirectoryHelper.TempPath + "\\zip temp.zip");
							files.Add(Application_local_folder_path + "Temp\\system_view.txt");
                            break;
                        }
                        /*Cant attach logs files.*/
                        else if(logs_file_count == 1)
                        {
                            // If even the single newest log is too large, no files are attached
                            // and the sizes are written into the HTML message instead.
                            message += "</br>Erorr : The logs files bigger from valid size</br>" +
                                       "Zip file size :" + zip_file_size + "</br>" +
                                       "System view file size :" + system_view_file_size;
                        }
					}
                }


                List<string> mail_address = new List<string>();

                // In debug mode the mail goes to one fixed debug address instead of the configured
                // recipient list.
                if (Get_debug_mode())
                {
                    mail_address.Add("debug.recipient@mail.example");
                }
                else
                    mail_address = Selected_mail_configuration.Mail_adresses;

                /* Send mail. */
                Send_mail(Send_feedback_mail_api, mail_address, subject, message, null, files, "Ariel", "15");

                // Removes the zip staging folder and zip file after sending.
                if (attach_logs)
                {
                    Directory.Delete(DirectoryHelper.TempPath + "\\zip temp", true);
                    File.Delete(DirectoryHelper.TempPath + "\\zip temp.zip");
                    File.Delete(DirectoryHelper.TempPath + "\\system_view.txt");
                }

                // Success is reported once Send_mail returns without throwing.
                Publish(new SendFeedbackResponseEvent(true, "Thank you for your feedback!"));

            }
            catch (Exception ex)
            {
                Catch_exception(ex);
                // An unknown feedback type name, a missing mail configuration or any send error
                // all end here, with the exception message shown to the user.
                Publish(new SendFeedbackResponseEvent(false, ex.Message));
            }
        }

        /// <summary>
        /// Validates the email address.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid email the specified email; otherwise, <c>false</c>.</returns>
        /// <param name="email">Email.</param>
        public static bool Validate_Email_address(string email)
        {
            // Delegates format checking to MailAPI.
            return MailAPI.Is_valid_email(email);
        }

        /// <summary>
        /// Send mail.
        /// </summary>
        /// <param name="mail_api">Mail api.</param>
        /// <param name="mail_address">Mail address.</param>
        /// <param name="subject">Subject.</param>
        /// <param name="message">Message.</param>
        /// <param name="cc_address">Cc address.</param>
        /// <param name="attached_file">Attached file.</param>
        public static void Send_mail(MailAPI  mail_api, List<string> mail_address, string subject, string message = "", List<string> cc_address = null, List<string> attached_files = null, string font = "Ariel", string font_size = "30" )
        {
            // Passes every argument straight to the given MailAPI instance.
            mail_api.Send_Mail(mail_address, subject, message , cc_address, attached_files, font, font_size);
        }

        /// <summary>
		/// Extract files to zip.
		/// </summary>
		/// <param name="files_to_attach">Files to attach.</param>
        public static void Extract_files_to_zip(List<string> files_to_attach)
        {
			try
			{
				// The staging folder is recreated empty so files from an earlier zip are not
				// packed again.
				if (Directory.Exists(DirectoryHelper.TempPath + "\\zip temp"))
				{
					Directory.Delete(DirectoryHelper.TempPath + "\\zip temp", true);
				}
				Directory.CreateDirectory(DirectoryHelper.TempPath + "\\zip temp");
				foreach (string file in files_to_attach)
				{
					// Copies without overwrite; two inputs with the same file name make the second
					// copy throw.
					File.Copy(file, DirectoryHelper.TempPath + "\\\\zip temp\\" + Path.GetFileName(file));
				}

				// CreateFromDirectory will not overwrite, so an older zip is removed first.
				if (File.Exists(DirectoryHelper.TempPath + "\\zip temp.zip"))
				{
					File.Delete(DirectoryHelper.TempPath + "\\zip temp.zip");
				}
				// Any exception in this method is ignored, so the caller then reads whatever zip
				// exists; FileInfo.Length throws if there is none.
				ZipFile.CreateFromDirectory(DirectoryHelper.TempPath + "\\zip temp", DirectoryHelper.TempPath + "\\zip temp.zip");
			}
			catch (Exception)
			{
			}
        }

        /// <summary>
		/// Delete old log files that passed the valid date from the directory_path (DEBUG DIRECTORY ONLY).
		/// </summary>
		/// <param name="directory_path">Directory containes the log files.</param>
        /// <param name="days_before">Valid date for keeping files.</param>
		public static void Delete_old_log_file(string directory_path, int days_before)
        {
            try
            {
                // Errors are logged and not rethrown; a failed delete stops the loop and leaves
                // the remaining old files in place.
                var directory = new DirectoryInfo(directory_path);
                List<string> files = new List<string>();
                // The cutoff is now minus days_before, by creation time: with 7, only files
                // created more than seven days ago are deleted.
                files.AddRange(directory.GetFiles().Where(n => n.CreationTime < DateTime.Now.AddDays(-days_before)).Select(n => n.FullName).ToList());
                foreach (var file in files)
                    File.Delete(file);
            }
            catch (Exception ex)
            {
                // Logging goes through Catch_exception, so the method name appears in the fatal
                // log line.
                Catch_exception(ex);
            }
        }
        #endregion
        #endregion
    }
}
