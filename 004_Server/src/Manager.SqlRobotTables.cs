/*
 * Turns DataTables read from SQL Server into the in-memory lists kept in shared static fields, and
 * manages the translation dictionary used by the UI. The fields cover software versions, debug
 * info, robot user messages, edge end, no-depart, near-wire end and stop reasons, zone areas, mail
 * configurations and translation users. Each Insert_* loader replaces its list with a new empty
 * one before reading rows; on an exception it sends a notification, sets Network_connection to
 * false and hands the exception to Catch_exception. Translations are restored from the settings
 * JSON by Load_default_app_translations, rebuilt from the Translations table and saved back by
 * Get_selected_language, and extended by Insert_new_traslations and Update_traslation_data_base.
 * Several methods change the shared Database_api.Database_initial_catalog before querying, so the
 * catalog in effect is whichever one the last caller set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using static Server.GlobalVariables;
using System.Reflection;
using System.Data.Sql;
using System.Net.NetworkInformation;
using System.Timers;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace Server
{
    public static partial class Manager
    {
        #region SQL Table columns functions
        /// <summary>
        /// Only ClientID, ProjectID and the bootloader and BLE columns are checked with
        /// Columns.Contains, so the table may lack them. Any other column that is absent makes the
        /// DataRow indexer throw, and the catch below handles it. The (int) and (bool) casts are
        /// unboxing casts, so each column must hold exactly an int or a bit; a bigint or smallint
        /// column raises InvalidCastException.
        /// </summary>
        public static void Insert_software_versions_table_to_list(DataTable data_table)
        {
            // The list is replaced before the try, so if a row fails the list keeps only the rows
            // converted before it.
            Software_version_table = new List<SoftwareVerions>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    SoftwareVerions software_version = new SoftwareVerions();

                    if (data_table.Columns.Contains("ClientID") && row["ClientID"] != DBNull.Value)
                        software_version.Client_id = (int)row["ClientID"];

                    if (data_table.Columns.Contains("ProjectID") && row["ProjectID"] != DBNull.Value)
                        software_version.Project_id = (int)row["ProjectID"];

                    if (row["Robot Type"] != DBNull.Value)
                        software_version.Robot_type = (int)row["Robot Type"];

                    if (row["Configuration"] != DBNull.Value)
                        software_version.Configuration = (int)row["Configuration"];

                    if (row["Mainboard Versions"] != DBNull.Value)
                        software_version.Mainboard_versions = GlobalFunctions.Convert_db_string_format_to_List_int(row["Mainboard Versions"].ToString());

                    if (row["Software Version Path"] != DBNull.Value)
                        software_version.Software_version_path = row["Software Version Path"].ToString();

                    if (row["Software Version Release Id"] != DBNull.Value)
                        software_version.software_version_release_id = (int)row["Software Version Release Id"];

                    if (row["Software Version Test Id"] != DBNull.Value)
                        software_version.software_version_test_id = (int)row["Software Version Test Id"];

                    if (row["ESB"] != DBNull.Value)
                        software_version.esb = GlobalFunctions.Convert_db_string_format_to_List(row["ESB"].ToString());

                    if (row["Comments"] != DBNull.Value)
                        software_version.comments = row["Comments"].ToString();

                    if (row["ROM CRC"] != DBNull.Value)
                        software_version.Rom_crc = (int)row["ROM CRC"];

                    if (row["Cpu Memory Size"] != DBNull.Value)
                        software_version.cpu_memory_size = (RobotCpuMemorySize)Enum.Parse(typeof(RobotCpuMemorySize), row["Cpu Memory Size"].ToString());


                    if (row["Monitor Version"] != DBNull.Value)
                        software_version.monitor_version = (int)row["Monitor Version"];

                    if (row["UI Version"] != DBNull.Value)
                        software_version.ui_version = (int)row["UI Version"];

                    if (data_table.Columns.Contains("Controller Bootloader Version") && row["Controller Bootloader Version"] != DBNull.Value)
                        software_version.Controller_bootloader_version = (int)row["Controller Bootloader Version"];

                    if (data_table.Columns.Contains("UI Bootloader Version") && row["UI Bootloader Version"] != DBNull.Value)
                        software_version.Ui_bootloader_version = (int)row["UI Bootloader Version"];

                    if (data_table.Columns.Contains("Must Update Bootloader Version") && row["Must Update Bootloader Version"] != DBNull.Value)
                        software_version.Must_update_bootloader = (bool)row["Must Update Bootloader Version"];


                    if (data_table.Columns.Contains("BLE Version") && row["BLE Version"] != DBNull.Value)
                        software_version.BLE_version = (int)row["BLE Version"];

                    if (data_table.Columns.Contains("Must Update BLE Version") && row["Must Update BLE Version"] != DBNull.Value)
                        software_version.Must_update_ble = (bool)row["Must Update BLE Version"];


                    Software_version_table.Add(software_version);
                }
                // Publishes only after every row converted, carrying both the raw table and the
                // built list; an exception skips the publish.
                Publish(new Events.ServerSettingEvent(data_table, Software_version_table, null, null), false);
            }
            catch (Exception ex)
            {
                // Setting Network_connection to false also makes Get_selected_language return
                // early until the flag is set again.
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;

                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name, 9211, "Insert software version");
            }
        }
        /// <summary>
        /// Builds one DebugInfoType per row, collects its numbered Param columns, and then counts
        /// how many rows share each debug id.
        /// </summary>
        public static void Insert_debug_info_table_to_list(DataTable data_table)
        {
            // Replaced before the try, so an exception leaves a partly filled list with no
            // Debug_row_count values set.
            Debug_info_Table = new List<DebugInfoType>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    DebugInfoType debug_info = new DebugInfoType();

                    if (row["product family id"] != DBNull.Value)
                        debug_info.Robot_type = (RobotType)row["product family id"];

                    if (row["Debug Type"] != DBNull.Value)
                        debug_info.Debug_id = (int)row["Debug Type"];

                    if (row["Debug Name"] != DBNull.Value)
                        debug_info.Debug_name = row["Debug Name"].ToString();

                    if (row["Row Prefix"] != DBNull.Value)
                        debug_info.Row_prefix = row["Row Prefix"].ToString();

                    if (row["Debug Row Number"] != DBNull.Value)
                        debug_info.Debug_row_number = (int)row["Debug Row Number"];

                    if (row["Debug Row Param Count"] != DBNull.Value)
                        debug_info.Debug_row_param_count = (int)row["Debug Row Param Count"];

                    if (row["Debug String"] != DBNull.Value)
                        debug_info.Debug_string = row["Debug String"].ToString();

                    if (row["Debug Group Name"] != DBNull.Value)
                        debug_info.Debug_gruop_name = row["Debug Group Name"].ToString();

                    // Reads Param 1 up to Param DEBUG_MAX_PARAM in order and stops at the first
                    // null. Example: Param 1 = "a", Param 2 = null, Param 3 = "c" gives Debug_data
                    // with only "a".
                    for (int i = 1; i <= DEBUG_MAX_PARAM; i++)
                    {
                        if (row["Param " + i] != DBNull.Value)
                        {
                            // Marks a parameter whose name already appeared earlier in the same
                            // row; the first occurrence stays false. Example: names "x", "y", "x"
                            // give Is_duplicated false, false, true.
                            bool is_duplicated = debug_info.Debug_data.Find(name => name.Name == row["Param " + i].ToString()) != null;

                            debug_info.Debug_data.Add(new DebugInfoType.DebugParametersType() { Name = row["Param " + i].ToString(), Is_duplicated = is_duplicated });
                        }
                        else
                        {
                            break;
                        }
                    }

                    Debug_info_Table.Add(debug_info);
                }

                // Runs after all rows are loaded so the counts see the whole table. Example: three
                // entries with Debug_id 5 each get Debug_row_count 3, whatever their Robot_type.
                // The cost grows with the square of the row count.
                for (int i = 0; i < Debug_info_Table.Count(); i++)
                {
                    Debug_info_Table[i].Debug_row_count = Debug_info_Table.FindAll(same_debug_type => same_debug_type.Debug_id == Debug_info_Table[i].Debug_id).Count();
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;

                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name, 9278, "Insert debug info");
            }
        }
        /// <summary>
        /// Builds Robot_user_messages from the robot message rows; any null cell leaves that field
        /// at its default.
        /// </summary>
        public static void Insert_robot_user_messages_table_to_list(DataTable data_table)
        {
            Robot_user_messages = new List<RobotUserMessageType>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    RobotUserMessageType message = new RobotUserMessageType();

                    if (row["Message Type"] != DBNull.Value)
                        message.Message_type = (RobotMessageType)row["Message Type"];

                    if (row["Robot Type"] != DBNull.Value)
                        message.Robot_type = (RobotType)row["Robot Type"];

                    if (row["Message Id"] != DBNull.Value)
                        message.Message_id = (int)row["Message Id"];

                    if (row["Message"] != DBNull.Value)
                        message.Message = row["Message"].ToString();

                    Robot_user_messages.Add(message);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;

                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name, 9311, "Insert Robot User Messages");
            }
        }
        /// <summary>
        /// Maps each edge end reason id to its description; a row with both cells null still adds
        /// an entry with default values.
        /// </summary>
        public static void Insert_robot_edge_end_reasons_table_to_list(DataTable data_table)
        {
            Robot_edge_end_reasons = new List<EdgeEndReason>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    EdgeEndReason edge_end_reason = new EdgeEndReason();

                    if (row["edge end reason id"] != DBNull.Value)
                        edge_end_reason.Id = (int)row["edge end reason id"];

                    if (row["edge end reason description"] != DBNull.Value)
                        edge_end_reason.Edge_end_reason = row["edge end reason description"].ToString();


                    Robot_edge_end_reasons.Add(edge_end_reason);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;

                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name, 9338, "Insert_robot_edge_end_reasons_table_to_list");
            }
        }
        /// <summary>
        /// Builds Robot_no_depart_reasons, keyed by robot type and departure disable reason id,
        /// with short and long descriptions.
        /// </summary>
        public static void Insert_robot_no_depart_reasons_table_to_list(DataTable data_table)
        {
            Robot_no_depart_reasons = new List<NoDepartReason>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    NoDepartReason no_depart_reason = new NoDepartReason();

                    if (row["product family type"] != DBNull.Value)
                        no_depart_reason.Robot_type = (RobotType)row["product family type"];

                    if (row["ds departure disable reason id"] != DBNull.Value)
                        no_depart_reason.Disable_reason_id = (int)row["ds departure disable reason id"];

                    if (row["RMS ds departure disable reason short description"] != DBNull.Value)
                        no_depart_reason.Disable_reason_short_description = row["RMS ds departure disable reason short description"].ToString();

                    if (row["RMS ds departure disable reason description"] != DBNull.Value)
                        no_depart_reason.Disable_reason_description = row["RMS ds departure disable reason description"].ToString();

                    Robot_no_depart_reasons.Add(no_depart_reason);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;

                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name, 9372, "Insert_robot_no_depart_reasons_table_to_list");
            }
        }
        /// <summary>
        /// Maps each near-wire end reason id to its description.
        /// </summary>
        public static void Insert_robot_edge_near_wire_end_reasons_table_to_list(DataTable data_table)
        {
            Robot_edge_near_wire_end_reasons = new List<EdgeNearWireEndReason>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    EdgeNearWireEndReason edge_near_wire_end_reasons = new EdgeNearWireEndReason();

                    if (row["near wire end reason id"] != DBNull.Value)
                        edge_near_wire_end_reasons.End_reason_id = (int)row["near wire end reason id"];

                    if (row["near wire end reason description"] != DBNull.Value)
                        edge_near_wire_end_reasons.Description = row["near wire end reason description"].ToString();

                    Robot_edge_near_wire_end_reasons.Add(edge_near_wire_end_reasons);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;

                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name, 9399, "Insert_robot_no_depart_reasons_table_to_list");
            }
        }
        /// <summary>
        /// Builds Robot_stop_reasons, pairing each stop reason with its robot type, operation
        /// status, user message and alert value.
        /// </summary>
        public static void Insert_robot_stop_reasons_table_to_list(DataTable data_table)
        {
            Robot_stop_reasons = new List<RobotStopReason>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    RobotStopReason robot_stop_reasons = new RobotStopReason();

                    if (row["product family type"] != DBNull.Value)
                        robot_stop_reasons.Robot_type = (RobotType)row["product family type"];

                    if (row["stop reason id"] != DBNull.Value)
                        robot_stop_reasons.Stop_reason_id = (int)row["stop reason id"];

                    if (row["stop reason description"] != DBNull.Value)
                        robot_stop_reasons.Stop_reason_descripition = row["stop reason description"].ToString();

                    if (row["operation status id"] != DBNull.Value)
                        robot_stop_reasons.Operation_status_id = (int)row["operation status id"];

                    if (row["user message"] != DBNull.Value)
                        robot_stop_reasons.User_message = row["user message"].ToString();

                    if (row["Stop Alert"] != DBNull.Value)
                        robot_stop_reasons.Stop_alert = (short)row["Stop Alert"];

                    Robot_stop_reasons.Add(robot_stop_reasons);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;

                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name, 9439, "Insert_robot_stop_reasons_table_to_list");
            }
        }
        /// <summary>
        /// Unlike the other loaders, the list is created inside the try, but a failure still leaves
        /// the rows added so far.
        /// </summary>
        public static void Insert_robot_zones_area_table_to_list(DataTable data_table)
        {
            try
            {
                Robot_zones_area = new List<ZonesAreaType>();

                foreach (DataRow row in data_table.Rows)
                {
                    ZonesAreaType zones_area = new ZonesAreaType();

                    if (row["zone area id"] != DBNull.Value)
                        zones_area.Zones_id = (int)row["zone area id"];

                    if (row["area square meter"] != DBNull.Value)
                        zones_area.Area_square_meter = row["area square meter"].ToString();

                    if (row["area square feet"] != DBNull.Value)
                        zones_area.Area_square_feet = row["area square feet"].ToString();

                    if (row["area square meter min"] != DBNull.Value)
                        zones_area.Min_area_square_meter = (int)row["area square meter min"];

                    if (row["area square feet min"] != DBNull.Value)
                        zones_area.Min_area_square_feet = (int)row["area square feet min"];

                    if (row["area square meter max"] != DBNull.Value)
                        zones_area.Max_area_square_meter = (int)row["area square meter max"];

                    if (row["area square feet max"] != DBNull.Value)
                        zones_area.Max_area_square_feet = (int)row["area square feet max"];

                    // (255) Represents Product family type all
                    if (row["product family type"] != DBNull.Value)
                    {
                        // Any value other than 255 is cast straight to RobotType; a null cell
                        // leaves Robot_type at its default.
                        if ((int)row["product family type"] == 255)
                        {
                            zones_area.Robot_type = RobotType.None;
                        }
                        else
                        {
                            zones_area.Robot_type = (RobotType)row["product family type"];
                        }
                    }

                    Robot_zones_area.Add(zones_area);
                }

            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;

                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name, 9494, "Insert_robot_zones_area_table_to_list");
            }
        }
        #endregion


        #region SQL functions
        /// <summary>
        /// Tries each entry of Sql_server_dns_list in order, and the first one that passes
        /// Check_sql_connection becomes the new Database_api. The path is Dns_path and Port joined
        /// with no separator. Returns the table's current identity from that server, or -1 when
        /// Remote_sql_server_connection is false.
        /// </summary>
        public static int Sql_get_current_identity(string table_name)
        {
            foreach (var dns_path in Sql_server_dns_list)
            {
                if (Check_sql_connection(dns_path.Dns_path, dns_path.User_name, dns_path.Password, dns_path.Port))
                {
                    Database_api = new API.SqlAPI(false)
                    {
                        Database_path = dns_path.Dns_path + dns_path.Port,
                        Database_username = dns_path.User_name,
                        Database_password = dns_path.Password,
                        Database_initial_catalog = Local_sql_server_path.Default_db
                    };

                    Remote_sql_server_connection = true;
                    // Stops at the first reachable server, so later entries are tried only when
                    // earlier ones fail.
                    break;
                }
            }
            // Runs after the loop whichever server was chosen, so the identity query always uses
            // SW_TESTING instead of Local_sql_server_path.Default_db.
            Database_api.Database_initial_catalog = "SW_TESTING";

            if (Remote_sql_server_connection)
                return Database_api.Get_current_identity(table_name);
            else
                return -1;
        }
        /// <summary>
        /// Builds Mails_configuration from the table. Every column is optional here because each
        /// read checks Columns.Contains first. There is no try, so a bad cast reaches the caller.
        /// </summary>
        public static void Get_mail_configurations(DataTable data_table)
        {
            Mails_configuration = new List<MailConfigurationType>();

            foreach (DataRow row in data_table.Rows)
            {
                MailConfigurationType mails_configuration = new MailConfigurationType();

                if (data_table.Columns.Contains("Application Type") && row["Application Type"] != DBNull.Value)
                    mails_configuration.Application_type = row["Application Type"].ToString();
                if (data_table.Columns.Contains("Feedback Type") && row["Feedback Type"] != DBNull.Value)
                    mails_configuration.Feedback_type = (MailFeedbackType)row["Feedback Type"];
                if (data_table.Columns.Contains("Source Mail") && row["Source Mail"] != DBNull.Value)
                    mails_configuration.Source_mail = row["Source Mail"].ToString();
                if (data_table.Columns.Contains("User Name") && row["User Name"] != DBNull.Value)
                    mails_configuration.User_name = row["User Name"].ToString();
                if (data_table.Columns.Contains("Password") && row["Password"] != DBNull.Value)
                    mails_configuration.Password = row["Password"].ToString();
                if (data_table.Columns.Contains("Port") && row["Port"] != DBNull.Value)
                    mails_configuration.Port = (int)row["Port"];
                if (data_table.Columns.Contains("Smtp") && row["Smtp"] != DBNull.Value)
                    mails_configuration.Smtp = row["Smtp"].ToString();
                if (data_table.Columns.Contains("Mail Adresses") && row["Mail Adresses"] != DBNull.Value)
                    mails_configuration.Mail_adresses = new List<string>(row["Mail Adresses"].ToString().Split(','));
                if (data_table.Columns.Contains("Max Size") && row["Max Size"] != DBNull.Value)
                    mails_configuration.Max_size = (int)row["Max Size"];

                Mails_configuration.Add(mails_configuration);
            }
        }
        /// <summary>
        /// Builds Robotools_translate_users, one entry per user, with its permission and language
        /// flags. Each column is optional, and each flag column must be a SQL bit.
        /// </summary>
        public static void Get_robotools_translate_users(DataTable data_table)
        {
            Robotools_translate_users = new List<RobotoolsTranslateUserType>();

            foreach (DataRow row in data_table.Rows)
            {
                RobotoolsTranslateUserType robotools_translate_user = new RobotoolsTranslateUserType();

                if (data_table.Columns.Contains("User Name") && row["User Name"] != DBNull.Value)
                    robotools_translate_user.User_name = row["User Name"].ToString();
                if (data_table.Columns.Contains("Password") && row["Password"] != DBNull.Value)
                    robotools_translate_user.Password = row["Password"].ToString();
                if (data_table.Columns.Contains("Active") && row["Active"] != DBNull.Value)
                    robotools_translate_user.Active = (bool)row["Active"];
                if (data_table.Columns.Contains("Translate Tab") && row["Translate Tab"] != DBNull.Value)
                    robotools_translate_user.Translate_tab = (bool)row["Translate Tab"];
                if (data_table.Columns.Contains("Version Managemant Tab") && row["Version Managemant Tab"] != DBNull.Value)
                    robotools_translate_user.Version_managemant_tab = (bool)row["Version Managemant Tab"];
                if (data_table.Columns.Contains("Packer Tab") && row["Packer Tab"] != DBNull.Value)
                    robotools_translate_user.Packer_tab = (bool)row["Packer Tab"];
                if (data_table.Columns.Contains("User Cofirm Version Type") && row["User Cofirm Version Type"] != DBNull.Value)
                    robotools_translate_user.User_confirm_version_type = (UserConfirmVersionType)row["User Cofirm Version Type"];
                if (data_table.Columns.Contains("Update Data General Tables") && row["Update Data General Tables"] != DBNull.Value)
                    robotools_translate_user.Update_data_general_tables = (bool)row["Update Data General Tables"];
                if (data_table.Columns.Contains("Admin Managment") && row["Admin Managment"] != DBNull.Value)
                    robotools_translate_user.Admin_managment = (bool)row["Admin Managment"];
                if (data_table.Columns.Contains("Admin Name") && row["Admin Name"] != DBNull.Value)
                    robotools_translate_user.Admin_name = row["Admin Name"].ToString();
                if (data_table.Columns.Contains("German") && row["German"] != DBNull.Value)
                    robotools_translate_user.German = (bool)row["German"];
                if (data_table.Columns.Contains("Danish") && row["Danish"] != DBNull.Value)
                    robotools_translate_user.Danish = (bool)row["Danish"];
                if (data_table.Columns.Contains("French") && row["French"] != DBNull.Value)
                    robotools_translate_user.French = (bool)row["French"];
                if (data_table.Columns.Contains("Italian") && row["Italian"] != DBNull.Value)
                    robotools_translate_user.Italian = (bool)row["Italian"];
                if (data_table.Columns.Contains("Norwegian") && row["Norwegian"] != DBNull.Value)
                    robotools_translate_user.Norwegian = (bool)row["Norwegian"];
                if (data_table.Columns.Contains("Swedish") && row["Swedish"] != DBNull.Value)
                    robotools_translate_user.Swedish = (bool)row["Swedish"];
                if (data_table.Columns.Contains("Dutch") && row["Dutch"] != DBNull.Value)
                    robotools_translate_user.Dutch = (bool)row["Dutch"];
                if (data_table.Columns.Contains("Spanish") && row["Spanish"] != DBNull.Value)
                    robotools_translate_user.Spanish = (bool)row["Spanish"];
                if (data_table.Columns.Contains("English Validation") && row["English Validation"] != DBNull.Value)
                    robotools_translate_user.English_validation = (bool)row["English Validation"];
                if (data_table.Columns.Contains("Language Option") && row["Language Option"] != DBNull.Value)
                    robotools_translate_user.Language_option = (bool)row["Language Option"];
                if (data_table.Columns.Contains("Export To Excel") && row["Export To Excel"] != DBNull.Value)
                    robotools_translate_user.Export_to_excel = (bool)row["Export To Excel"];
                if (data_table.Columns.Contains("Controller Column") && row["Controller Column"] != DBNull.Value)
                    robotools_translate_user.Controller_column = (bool)row["Controller Column"];
                if (data_table.Columns.Contains("Delete Rows") && row["Delete Rows"] != DBNull.Value)
                    robotools_translate_user.Delete_rows = (bool)row["Delete Rows"];
                if (data_table.Columns.Contains("First Validation") && row["First Validation"] != DBNull.Value)
                    robotools_translate_user.First_validation = (bool)row["First Validation"];


                Robotools_translate_users.Add(robotools_translate_user);
            }

            // Publishes the raw table in the second slot and the user list in the third, which
            // tells subscribers this is user data rather than translations.
            Publish(new Events.LanguageTableEvent(null, data_table, Robotools_translate_users));
        }
        /// <summary>
        /// Does nothing when the language is already selected. Otherwise it stores the choice in
        /// the settings, reloads the translations and announces the change.
        /// </summary>
        public static void Select_language(LanguagesType language)
        {
            if (language == Selected_language)
                return;

            Selected_language = language;

            // Saves the enum's GetHashCode, which for an int-based enum equals its numeric value.
            Properties.Settings.Default.Selected_language = language.GetHashCode();
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();

            // Reloads before publishing so subscribers see the new dictionary. When
            // Network_connection is false, Get_selected_language returns at once, and the event
            // goes out with the previous dictionary.
            Get_selected_language(language);
            Publish(new Events.SelectedLanguageChangedEvent(language));
        }
        /// <summary>
        /// Restores Languages_dictionary from the JSON saved by Get_selected_language, so
        /// translations are available before any database query.
        /// </summary>
        public static void Load_default_app_translations()
        {
            // Load the json formated translations
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            jsonSettings.Formatting = Formatting.Indented;
            // Uses the same formatting and contract resolver as the save in Get_selected_language;
            // the two must match for the stored text to read back.
            jsonSettings.ContractResolver = new DictionaryAsArrayResolver();

            string languages_string = Properties.Settings.Default.Traslation_jason;

            try
            {
                Languages_dictionary = JsonConvert.DeserializeObject<Dictionary<GlobalVariables.TranslationRowType, string>>(languages_string, jsonSettings);
            }
            catch (Exception e)
            {
                Catch_exception(e, MethodInfo.GetCurrentMethod().Name, 0, "Error parsing json file");
            }
            finally
            {
                // If the dictionary is still null after deserialization, it gets an empty one so
                // later lookups and Add calls have a target. On an exception, any earlier
                // dictionary is kept unchanged.
                if (Languages_dictionary == null)
                    Languages_dictionary = new Dictionary<GlobalVariables.TranslationRowType, string>();
            }
        }
        /// <summary>
        /// For non-Dev users, queues the key on New_translation_keys. It then signals
        /// Robot_background_thread_pause_event so a thread waiting on it can proceed.
        /// </summary>
        public static void Add_language_key(GlobalVariables.TranslationRowType translation_row)
        {
            if (User_type != GlobalVariables.UserType.Dev) // If the user is not a Devaloper - then it's a standard robotools user and the translation report is not necessary
            {
                New_translation_keys.Add(translation_row);
                Robot_background_thread_pause_event.Set();
            }
        }
        /// <summary>
        /// Rebuilds Languages_dictionary from the Translations table for one language, then saves
        /// it as JSON in the settings for the next start.
        /// </summary>
        public static void Get_selected_language(LanguagesType selected_language)
        {
            try
            {
                // Leaves the current dictionary untouched while Network_connection is false.
                if (!Network_connection)
                    return;

                // Get data from SQL table
                Database_api.Database_initial_catalog = "SW_ROBOTOOLS";

                DataTable data_table = Database_api.Send_query("SELECT * FROM Translations", 240);

                // Needs both the English column and a column named by the enum value; for example,
                // LanguagesType.German needs a "German" column. If either is missing, neither the
                // dictionary nor the saved JSON changes.
                if (data_table.Columns.Contains("English") && data_table.Columns.Contains(selected_language.ToString()))
                {
                    // Replaced before the loop, so an exception on a later row leaves a partial
                    // dictionary that is not saved.
                    Languages_dictionary = new Dictionary<GlobalVariables.TranslationRowType, string>();

                    foreach (DataRow row in data_table.Rows)
                    {
                        // A null cell becomes "" through DBNull.ToString, so untranslated rows map
                        // to an empty string.
                        string translation = row[selected_language.ToString()].ToString() != string.Empty ? row[selected_language.ToString()].ToString() : "",
                            source_string = row["English"].ToString(),
                            controller_name = row["Controller Name"].ToString();

                        // Unboxed as double, so Max Width must be a SQL float column; a null cell
                        // gives -1. Font Size below follows the same rule.
                        double max_width = row["Max Width"] != DBNull.Value ? (double)row["Max Width"] : -1;
                        // Read with no null check, so a null Index throws and the catch below logs
                        // it.
                        int index = (int)row["Index"];
                        string font_weight = row["Font Weight"].ToString(),
                                font_family = row["Font Family"].ToString(),
                                font_style = row["Font Style"].ToString(),
                                font_stretch = row["Font Stretch"].ToString();
                        double font_size = row["Font Size"] != DBNull.Value ? (double)row["Font Size"] : -1;
                        int english_validation = row["English Validation"] != DBNull.Value ? ((bool)row["English Validation"] ? 1 : 0) : -1;

                        TranslationRowType key = new TranslationRowType(source_string, controller_name, max_width, font_weight,
                                                                        font_family, font_style, font_stretch, font_size, index);

                        // When a key equal to an earlier one (by TranslationRowType's equality)
                        // appears again, the first row's translation is kept.
                        if (!Languages_dictionary.ContainsKey(key))
                        {
                            Languages_dictionary.Add(key, translation);
                        }
                    }

                    // Save the json formated translations
                    JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
                    jsonSettings.Formatting = Formatting.Indented;
                    jsonSettings.ContractResolver = new DictionaryAsArrayResolver();

                    Properties.Settings.Default.Traslation_jason = string.Empty;
                    // Serialized with the same settings that Load_default_app_translations reads
                    // with, so the next start can restore this dictionary offline.
                    Properties.Settings.Default.Traslation_jason = JsonConvert.SerializeObject(Languages_dictionary, jsonSettings);
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
            }
            catch (Exception ex)
            {
                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name, 9755, "Get Translation Table");
            }
        }
        /// <summary>
        /// Adds a new row to the Translations table for a source text not yet known, then records
        /// the key locally with an empty translation. Every exception is caught and dropped without
        /// logging.
        /// </summary>
        public static void Insert_new_traslations(GlobalVariables.TranslationRowType new_translation_key)
        {
            try
            {
                // If the new translation key is already added, skip
                if (Languages_dictionary.Keys.FirstOrDefault(key => key.Source_string == new_translation_key.Source_string && key.Controller_name == new_translation_key.Controller_name) != null)
                {
                    return;
                }

                Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
                // Infinity or NaN widths are written as an empty value; any finite width, 0
                // included, is written as its number text.
                string max_width = !double.IsInfinity(new_translation_key.Max_witdh) && !double.IsNaN(new_translation_key.Max_witdh) ? new_translation_key.Max_witdh.ToString() : "";

                // Columns and values line up by position. The list {0, 2} gives the positions of
                // English and Controller Name in that column array, the same two fields the
                // duplicate check above uses.
                Database_api.Add_row("Translations",
                    new string[] { LanguagesType.English.ToString(), "Max Width", "Controller Name", "Font Weight", "Font Family", "Font Style", "Font Stretch", "Font Size"},
                    new string[] { new_translation_key.Source_string, max_width, new_translation_key.Controller_name, new_translation_key.Font_weight,
                                   new_translation_key.Font_family, new_translation_key.Font_style, new_translation_key.Font_stretch, new_translation_key.Font_size.ToString()},
                false, true, new List<int>() { 0, 2 });

                // Records the key with an empty translation so later calls for the same text and
                // controller return early.
                Languages_dictionary.Add(new_translation_key, "");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Rewrites the stored width and font fields of an existing Translations row, then records
        /// the key locally with an empty translation. Exceptions are dropped.
        /// </summary>
        private static void Update_traslation_data_base(GlobalVariables.TranslationRowType new_translation_key)
        {
            try
            {
                // Update only keys whose source string is already known
                if (Languages_dictionary.Keys.FirstOrDefault(key => key.Source_string == new_translation_key.Source_string) != null)
                {
                    Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
                    // Unlike Insert_new_traslations, a width of 0 is also written as empty, along
                    // with infinity and NaN.
                    string max_width = !double.IsInfinity(new_translation_key.Max_witdh) && !double.IsNaN(new_translation_key.Max_witdh) && new_translation_key.Max_witdh != 0 ? new_translation_key.Max_witdh.ToString() : "";

                    string[] columns = new string[] { LanguagesType.English.ToString(), "Max Width", "Controller Name", "Font Weight", "Font Family", "Font Style", "Font Stretch", "Font Size"},
                             values = new string[] {new_translation_key.Source_string, max_width, new_translation_key.Controller_name, new_translation_key.Font_weight,
                                                    new_translation_key.Font_family, new_translation_key.Font_style, new_translation_key.Font_stretch, new_translation_key.Font_size.ToString() };

                    // The row to update is found by English text and Controller Name together,
                    // while the check above looks at Source_string only.
                    List<string> conditions_columns = new List<string>() {
                            LanguagesType.English.ToString(), "Controller Name"},
                        conditions_values = new List<string>() {
                            new_translation_key.Source_string, new_translation_key.Controller_name };

                    Database_api.Update_row("Translations", columns, values, conditions_columns, conditions_values);
                    Languages_dictionary.Add(new_translation_key, "");
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Joins columns and condition into the SQL text as given, so a condition must carry its
        /// own leading space and keyword. Example: " WHERE [Index] = 3" gives "SELECT * FROM
        /// [SW_ROBOTOOLS].[dbo].[Translations] WHERE [Index] = 3". The table name is fully
        /// qualified, so the current Database_initial_catalog does not matter.
        /// </summary>
        public static void Get_language_table(string columns = "*", string condition = "")
        {
            DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_ROBOTOOLS].[dbo].[Translations]" + condition, 240);
            // The translations table goes in the first slot of LanguageTableEvent; the slot a
            // table occupies tells subscribers which table arrived.
            Publish(new Events.LanguageTableEvent(data_table));
        }
        /// <summary>
        /// Queries the Stop Reasons table with the same column and condition joining as
        /// Get_language_table.
        /// </summary>
        public static void Get_stop_reasons_table(string columns = "*", string condition = "")
        {
            DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Stop Reasons]" + condition, 240);
            // The stop reasons table goes in the fourth slot.
            Publish(new Events.LanguageTableEvent(null, null, null, data_table));
        }
        /// <summary>
        /// Queries the Robot Messages table in SW_ROBOTOOLS, using the same joining rules.
        /// </summary>
        public static void Get_robot_messages_table(string columns = "*", string condition = "")
        {
            DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_ROBOTOOLS].[dbo].[Robot Messages]" + condition, 240);
            // The robot messages table goes in the sixth slot.
            Publish(new Events.LanguageTableEvent(null, null, null, null, null, data_table));
        }
        /// <summary>
        /// Queries the Edge Near Wire End Reasons table in SW_DATA_GENERAL.
        /// </summary>
        public static void Get_edge_near_wire_end_reasons_table(string columns = "*", string condition = "")
        {
            DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Edge Near Wire End Reasons]" + condition, 240);
            // The near-wire end reasons table goes in the eighth slot, after the edge end reasons
            // slot.
            Publish(new Events.LanguageTableEvent(null, null, null, null, null, null, null, data_table));
        }
        /// <summary>
        /// Queries the Edge End Reasons table in SW_DATA_GENERAL.
        /// </summary>
        public static void Get_edge_end_reasons_table(string columns = "*", string condition = "")
        {
            DataTable data_table = Database_api.Send_query("SELECT " + columns + " FROM [SW_DATA_GENERAL].[dbo].[Edge End Reasons]" + condition, 240);
            // The edge end reasons table goes in the seventh slot, one before the near-wire table.
            Publish(new Events.LanguageTableEvent(null, null, null, null, null, null, data_table));

        }

        #endregion
    }
}
