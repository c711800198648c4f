/*
 * Finds, connects, replaces and releases robots and measuring devices, checks which remote and
 * local data stores can be reached, and decides whether the background thread may enter each of
 * its states. Find_robot sets the search flags and wakes the connection thread.
 * Robot_connection_test and Set_robot_type build a robot API object, store it in Robot_api and in
 * the Devices array, read the EEPROM strings and publish a change event. Nearly every method reads
 * or writes static state of the partial Manager class, such as Robot_api, Devices, Robot_info, the
 * connection flags and the pause events, so the order of calls changes the outcome.
 * Check_network_connection clears every connection flag, then tests file servers, SQL servers and
 * a priority link in turn, and picks the Database_api that later table work uses.
 */
using Server.API;
using Server.Events;
using Server.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
    using static GlobalVariables;

    public static partial class Manager
    {
        #region Sql server recovery config

        /// <summary>
        /// Handles only the head of Remote_sql_server_stored_procedures_to_backup and then removes
        /// it, so each call copies one item. The list must not be empty, because First() throws
        /// InvalidOperationException on an empty sequence.
        /// </summary>
        static void Backup_To_SQLExpress_stored_procedures()
        {
            // The local SQL Express file is named after the queued item's catalog, for example
            // LOCAL_ROBOTOOLS_SQL_SERVER_PATH plus "Main.mdf" for a catalog named Main.
            string db_src_path = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_stored_procedures_to_backup.First().Database_initial_catalog + ".mdf");
            DatabaseAPI sql_db_api = new SqlAPI(true)
            {
                Database_path = db_src_path,
                Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL
            };
            string table_name = Remote_sql_server_stored_procedures_to_backup.First().Table_name;
            // The time is read through sql_db_api, which points at the local file, and the log
            // line below reports it as the local update time next to the item's remote
            // Last_modify.
            DateTime remote_last_udpate_time = sql_db_api.Get_last_updated_date_time(table_name, DataBaseItemType.STORED_PROCEDURE);
            Logger.Log.InfoFormat("Local Db Test: Table name - {0}, local db last update - {1}, remote db last update - {2}", table_name, remote_last_udpate_time.ToString(), Remote_sql_server_stored_procedures_to_backup.First().Last_modify);
            // This changes the catalog of the shared Database_api, and the change stays in place
            // after the method returns, so later users of Database_api see this catalog.
            Database_api.Database_initial_catalog = Remote_sql_server_stored_procedures_to_backup.First().Database_initial_catalog;
            // Create_table is handed the remote Database_api as its source, so the stored
            // procedure is built in the local database from the remote one.
            sql_db_api.Create_table(Database_api, table_name, DataBaseItemType.STORED_PROCEDURE);
            // The head is removed only after Create_table returns, so if an earlier step throws,
            // the same item stays at the head for the next call.
            Remote_sql_server_stored_procedures_to_backup.Remove(Remote_sql_server_stored_procedures_to_backup.First());
        }

        #endregion Sql server empty tables
        /// <summary>
        /// Logic for moving backgrownd thread state machin forward
        /// </summary>
        /// <param name="requsted_state"></param>
        static bool Backgrownd_thread_state_is_vaild(BackgroundThreadState requsted_state)
        {
            // A budget of zero means the current state has used up its retries. The budget is
            // reset to 10 and the request is refused once, whatever state was asked for.
            if (Backgrownd_thread_state_max_retry == 0)
            {
                Backgrownd_thread_state_max_retry = 10;
                return false;
            }
            // Each case that allows the state sets a fresh budget when the thread is entering it
            // (Background_thread_state differs) and lowers the budget by one when it stays. For
            // example, Search_robot_configuration sets 20 on entry, the next 20 repeats count it
            // down to 0, and the 22nd request in a row returns false.
            switch (requsted_state)
            {
                // Start never passes through here. It falls to the final false.
                case BackgroundThreadState.Start:
                    break;
                case BackgroundThreadState.Search_robot_configuration:
                    // Configuration search is allowed only while a robot is connected and its
                    // configuration has not yet been received.
                    if (Robot_info.Is_connected && !Robot_info.Robot_configuration_recived)
                    {
                        if (Background_thread_state != requsted_state) Backgrownd_thread_state_max_retry = 20;
                        else Backgrownd_thread_state_max_retry--;
                        return true;
                    }
                    break;
                case BackgroundThreadState.Get_settings:
                    if (Robot_get_setting_enable && Robot_info.Is_connected)
                    {
                        if (Background_thread_state != requsted_state) Backgrownd_thread_state_max_retry = 10;
                        else Backgrownd_thread_state_max_retry--;
                        return true;
                    }
                    break;
                case BackgroundThreadState.Renew_network_connection:
                    // Renewing the link is allowed only while there is no network and fewer than 3
                    // renew attempts have been counted.
                    if (!Network_connection && Renew_communication_retry < 3)
                    {
                        if (Background_thread_state != requsted_state) Backgrownd_thread_state_max_retry = 10;
                        else Backgrownd_thread_state_max_retry--;
                        return true;
                    }
                    break;
                case BackgroundThreadState.Insert_new_traslations:
                    if (Network_connection && GlobalVariables.New_translation_keys.Count > 0)
                    {
                        if (Background_thread_state != requsted_state) Backgrownd_thread_state_max_retry = 10;
                        else Backgrownd_thread_state_max_retry--;
                        return true;
                    }
                    break;
                case BackgroundThreadState.Download_files_from_ftp_server:
                    if (Remote_files_server_connection && Remote_server_files_to_download.Count() > 0)
                    {
                        // File downloads get LONG_TIME_FOR_ROBOT_RESPONSE as their budget instead
                        // of a small fixed count.
                        if (Background_thread_state != requsted_state) Backgrownd_thread_state_max_retry = LONG_TIME_FOR_ROBOT_RESPONSE;
                        else Backgrownd_thread_state_max_retry--;
                        return true;
                    }
                    else Publish(new ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, "", Network_connection, Work_offline, false, null, null, false, GlobalVariables.All_clients_test_list));
                    break;
                case BackgroundThreadState.Update_remote_sql_data:
                    // Uploading local tables and refreshing the local database (next case) are
                    // allowed only for the Robotools client and only while the remote SQL server
                    // is reachable.
                    if (Remote_sql_server_connection && Local_sql_server_tables_to_upload.Count() > 0 && Client_type == ClientType.Robotools)
                    {
                        if (Background_thread_state != requsted_state) Backgrownd_thread_state_max_retry = 50;
                        else Backgrownd_thread_state_max_retry--;
                        return true;
                    }
                    break;
                case BackgroundThreadState.Update_loacl_db:
                    // Any one of the three backup queues (tables, user defined tables, stored
                    // procedures) having items is enough to allow this state.
                    if (Remote_sql_server_connection && (Remote_sql_server_tables_to_backup.Count() > 0 || Remote_sql_server_user_defined_tables_to_backup.Count() > 0 || Remote_sql_server_stored_procedures_to_backup.Count() > 0) && Client_type == ClientType.Robotools)
                    {
                        if (Background_thread_state != requsted_state) Backgrownd_thread_state_max_retry = 50;
                        else Backgrownd_thread_state_max_retry--;
                        return true;
                    }
                    break;
                case BackgroundThreadState.Download_ixviro_files:
                    if (!Ixviro_files_exist)
                    {
                        if (Background_thread_state != requsted_state) Backgrownd_thread_state_max_retry = 10;
                        else Backgrownd_thread_state_max_retry--;
                        return true;
                    }
                    break;
                case BackgroundThreadState.Save_debug_param:
                    if (Enable_excel_file && Debug_selection_data_to_save != null && Debug_selection_data_to_save.Count() > 0)
                    {
                        if (Background_thread_state != requsted_state) Backgrownd_thread_state_max_retry = 10;
                        else Backgrownd_thread_state_max_retry--;
                        return true;
                    }
                    break;
                case BackgroundThreadState.Build_api_message:
                    // Building API messages is allowed only for a Robotests client whose
                    // Project_id matches the SW_admin project and only while Api_messages is
                    // empty, so it runs again only after that list has been emptied.
                    if (Client_type == ClientType.Robotests && Project_id == RobotestsProjectType.SW_admin.GetHashCode() && Api_messages.Count == 0)
                    {
                        if (Background_thread_state != requsted_state) Backgrownd_thread_state_max_retry = 10;
                        else Backgrownd_thread_state_max_retry--;
                        return true;
                    }
                    break;
                case BackgroundThreadState.Finish:
                    // Finish is always allowed and resets the budget to 20 without checking the
                    // current state.
                    Backgrownd_thread_state_max_retry = 20;
                    return true;

            }
            return false;

        }

        /// <summary>
        /// The Set_user_type function sets the value of a user type
        /// </summary>
        /// <param name="user_type">specifying the user type</param>
        public static void Set_user_type(UserType user_type)
        {
            User_type = user_type;
        }

        /// <summary>
        /// Looking for connected robot
        /// </summary>
        public static void Robot_lost_connection()
        {
            // The counter is shared state, and Set_robot_type also sets it back to 0 after a
            // connect.
            robot_lost_connection = 0;
            bool search_retry = true;
            // HTTP links get 300 ms per probe instead of 150 ms for the other connection types.
            int communicaton_delay = 150;
            if (Robot_api.Get_robot_connection_type() == ConnectionType.Http_client)
                communicaton_delay = 300;
            // Up to 7 rounds are made, and the loop stops early once a probe reports a robot type
            // other than None.
            while (robot_lost_connection < 7 && search_retry)
            {
                robot_lost_connection++;
                Logger.Log.ErrorFormat("Robot Lost Connection index - {0}, check connection time -{1}", robot_lost_connection, Robot_Check_connection_time);
                // In normal mode each round makes one probe. With robot debug on or factory
                // default on, a round makes up to 8 probes 30 ms apart, about 240 ms of sleep on
                // top of the probe time.
                if (!Get_robot_debug_enable() && !Factory_deafult_is_on)
                {
                    if (Robot_get_type(true, communicaton_delay) != RobotType.None)
                    {
                        search_retry = false;

                    }
                }
                else
                {
                    for (int i = 0; i < 8; i++)
                    {
                        // While Factory_deafult_is_on is true, a probe that finds a robot still
                        // does not end the search, so the loop runs all its rounds.
                        if (Robot_get_type(true, communicaton_delay) != RobotType.None && !Factory_deafult_is_on)
                        {
                            search_retry = false;
                            break;
                        }
                        System.Threading.Thread.Sleep(30);
                    }
                }
            }
            // After every round has failed, one more probe with the short timeout decides the
            // type. If it returns None, Set_robot_type takes the disconnected path.
            if (search_retry)
            {
                Set_robot_type(Robot_get_type(false, SHORT_TIME_FOR_ROBOT_RESPONSE));
            }
        }

        /// <summary>
        /// Creates robot type object 
        /// </summary>
        /// <param name="robot_type">robot type object</param>
        static void Set_robot_type(RobotType robot_type, string port_name = null, bool get_strings = true)
        {
            // is_robot_change marks a different physical robot (checked by mainboard serial), and
            // robot_type_change marks a different robot type. Either one triggers the change event
            // at the end.
            bool is_robot_change = false;
            bool robot_type_change = false;
            // The old link is closed and both of its communication threads are stopped before
            // Robot_api is replaced, so the old object stops using the port.
            if (Robot_api != null)
            {
                if (Robot_api.Communication_device != null) Robot_api.Communication_device.Close("Set_robot_type");
                if (Robot_api.outgoing_communication_handler_thread != null) Robot_api.outgoing_communication_handler_thread.Abort();
                if (Robot_api.incoming_communication_buffer_handler_thread != null) Robot_api.incoming_communication_buffer_handler_thread.Abort();
            }
            // RobotType.None still builds an RsAPI, so Robot_api is never left null for any of the
            // listed types.
            switch (robot_type)
            {
                case RobotType.RS_robot:
                    Robot_api = new RsAPI(Devices[(int)DeviceType.Robot].Connection_type, port_name); break;
                case RobotType.RC_robot:
                    Robot_api = new RcAPI(Devices[(int)DeviceType.Robot].Connection_type, port_name); break;
                case RobotType.RX_robot:
                    Robot_api = new RxAPI(Devices[(int)DeviceType.Robot].Connection_type, port_name); break;
                case RobotType.RK_robot:
                    Robot_api = new RkAPI(Devices[(int)DeviceType.Robot].Connection_type, port_name); break;
                case RobotType.RT_robot:
                    Robot_api = new RtAPI(Devices[(int)DeviceType.Robot].Connection_type, port_name); break;
                case RobotType.None:
                    Robot_api = new RsAPI(Devices[(int)DeviceType.Robot].Connection_type, port_name);
                    break;
            }
            // A remote robot's new link resumes the session that Remote_access saved.
            if (Devices[(int)DeviceType.Robot].Connection_type == ConnectionType.Http_client)
                Robot_api.Communication_device.Update_port_parameters(Settings.Default.Remote_access_robot_serial_number, Settings.Default.Remote_access_staion_name, Settings.Default.Remote_access_session_id, true);
            // The comparison uses Robot_info.Robot_type from before this call. It has to come
            // before the lines below that overwrite it.
            if (robot_type != Robot_info.Robot_type)
            {
                robot_type_change = true;
            }
            // On None, the robot is marked disconnected, searching is switched back on, and an
            // empty EEPROM response event is published. Devices[Robot] keeps its previous object.
            if (robot_type == RobotType.None)
            {
                if (Devices[(int)DeviceType.Robot].Connection_type == ConnectionType.BLE)
                {
                    (Robot_api.Communication_device as BLE).Disconnect();
                }
                Robot_info.Robot_type = RobotType.None;
                Robot_info.Is_connected = false;
                Search_robot_enable = true;
                Publish(new EepromParametersResponseEvent(null, null, false, false, true));
            }
            else
            {
                // Only a found robot is stored in the Devices array, and the link is opened if it
                // is not open already.
                Devices[(int)DeviceType.Robot] = Robot_api;
                Robot_info.Robot_type = robot_type;
                Robot_info.Is_connected = true;
                if (!Robot_api.Communication_device.Is_open())
                {
                    Robot_api.Communication_device.Open(5, false);
                }
                // On a BLE link, an RK robot has debug turned off right after connecting.
                if (Devices[(int)DeviceType.Robot].Connection_type == ConnectionType.BLE && robot_type == RobotType.RK_robot)
                    Robot_api.debug_enable_disable(false);
                Logger.Log.Info("GET First EEprom String - Started");
                // Callers can skip this read by passing get_strings false, as
                // Robot_connection_test does before reading the strings itself. Up to 3 attempts
                // are made with 50 ms between them, and break skips the error log once an attempt
                // succeeds.
                if (get_strings)
                {
                    for (int index = 0; index < 3; index++)
                    {
                        if (Get_robot_eeprom_strings(1, 3, LONG_TIME_FOR_ROBOT_RESPONSE)) break;
                        else System.Threading.Thread.Sleep(50);
                        Logger.Log.ErrorFormat("GET First EEprom String failed on string number {0}", index);
                    }
                }
                // A change is flagged when no serial has been stored yet or when the mainboard
                // serial just read differs from the last one. Because && binds tighter than ||,
                // the three type clauses form a single alternative.
                if (last_mainboard_serial == null || last_mainboard_serial != Robot_info.Mainboard_serial_number || robot_type != Robot_info.Robot_type && robot_type != RobotType.None && Robot_info.Robot_type != RobotType.None)
                {
                    is_robot_change = true;
                }
                // Connection checking is restarted unless it is already enabled with a 2000 ms
                // period.
                if (!Robot_connection_enable || Robot_Check_connection_time != 2000) Robot_check_connection(true);
                robot_lost_connection = 0;
                Search_robot_enable = false;
                // The per-robot work runs only for a different robot: reading its configuration,
                // refreshing notifications, enabling settings reads, preparing the debug Excel
                // parameters and saving the port as most recently used.
                if (is_robot_change)
                {
                    Robot_info.Robot_configuration_recived = Find_robot_configuration();
                    Clear_notification();
                    Check_for_notifications();
                    Robot_enable_get_settings();
                    Init_debug_excel_param();
                    try
                    {
                        Update_setting_last_com();
                    }
                    catch (Exception) { }
                }
                // The stored serial is the baseline for the next call's change test.
                last_mainboard_serial = Robot_info.Mainboard_serial_number;
            }
            if (robot_type_change | is_robot_change)
            {
                Publish(new ConnectedRobotChangeEvent(Robot_info.Robot_type, Devices[(int)DeviceType.Robot].Connection_type));
            }
            Logger.Log.InfoFormat("Set Robot Type - {0}, robot connection state changed - {1}, robot_change - {2}", Robot_info.Robot_type.ToString(), robot_type_change, is_robot_change);
        }

        /// <summary>
        /// The Client_up function enabled the server communication with client software and set client version.
        /// </summary>
        /// <param name="client_type">The type of client application trying to connect</param>
        /// <param name="version">The version of client software</param>
        public static void Client_up(ClientType client_type, string app_name, string version, int project_id)
        {
            App_name = app_name;
            App_version = version;
            // Client type and project id are set before the pause event is released, so the thread
            // that wakes up already sees them.
            Set_client_type(client_type);
            Project_id = project_id;
            Robot_enable_periodic_communication(true);
            // Set the pause event to true => resume the thread that is waiting on WaitOne()
            Client_up_pause_event.Set();
            Logger.Log.InfoFormat("{0}:{1}  Version - {2}", App_name, client_type, version);
        }

        /// <summary>
        /// The method contains no await, so it runs synchronously and returns a completed task. It
        /// returns Network_connection, which ends true only when a file server, the remote SQL
        /// server and the priority link all respond.
        /// </summary>
        public static async Task<bool> Check_network_connection()
        {

            // Every flag is cleared first, so a failure at any later step leaves it false instead
            // of keeping an earlier result.
            Network_connection = false;
            Remote_files_server_connection = false;
            Remote_sql_server_connection = false;
            Local_sql_server_connection = false;
            Priotity_connection = false;
            Work_offline = false;
            string message = string.Empty;
            string connection_test = string.Empty;
            // Database_api starts as a remote SqlAPI with no settings, and a later step replaces
            // it only if some SQL check passes.
            Database_api = new SqlAPI(false);
            // The counter rises by one per call until it reaches 6 (for example 5 becomes 6), and
            // then stays there.
            if (Check_ftp_connection_timeout <= 5) Check_ftp_connection_timeout++;
            try
            {
                // The first HTTP entry that answers supplies the path and credentials, and its
                // Message is added to the report. With no HTTP list, only FTP can mark the file
                // server reachable.
                if (Http_server_dns_list != null && Http_server_dns_list.Count > 0)
                {
                    Http_server_folder_path = string.Empty;
                    Http_server_user_name = string.Empty;
                    Http_server_pass = string.Empty;
                    foreach (HttpParamType http_param in Http_server_dns_list)
                    {
                        if (Check_http_connection(http_param.Dns_path, http_param.User_name, http_param.Password))
                        {
                            Http_server_folder_path = http_param.Dns_path;
                            Http_server_user_name = http_param.User_name;
                            Http_server_pass = http_param.Password;
                            connection_test += http_param.Message;
                            Remote_files_server_connection = true;
                            break;
                        }
                    }
                    if (!Remote_files_server_connection) connection_test += "Remote server HTTP connection test fail." + Environment.NewLine;
                }
                else Remote_files_server_connection = false;
                // The FTP entries are tried even when HTTP already succeeded. The FTP failure text
                // is added only when neither HTTP nor FTP worked.
                Ftp_server_folder_path = string.Empty;
                Ftp_server_user_name = string.Empty;
                Ftp_server_pass = string.Empty;
                foreach (FtpParamType ftp_param in Ftp_server_dns_list)
                {
                    if (Check_ftp_connection(ftp_param.Dns_path, ftp_param.User_name, ftp_param.Password))
                    {
                        Ftp_server_folder_path = ftp_param.Dns_path;
                        Ftp_server_user_name = ftp_param.User_name;
                        Ftp_server_pass = ftp_param.Password;
                        connection_test += ftp_param.Message;
                        Remote_files_server_connection = true;
                        break;
                    }
                }
                if (!Remote_files_server_connection) connection_test += "Remote server FTP connection test fail." + Environment.NewLine;
            }
            catch (Exception ex)
            {
                Remote_files_server_connection = false;
                Network_connection = false;
            }
            try
            {
                // The first SQL server that answers becomes Database_api. Its path is the DNS path
                // and the port joined as text, for example "host," plus "1433" giving "host,1433"
                // if the entries are stored that way.
                foreach (SqlParamType sql_param in Sql_server_dns_list)
                {
                    if (Check_sql_connection(sql_param.Dns_path, sql_param.User_name, sql_param.Password, sql_param.Port))
                    {
                        Database_api = new SqlAPI(false)
                        {
                            Database_path = sql_param.Dns_path + sql_param.Port,
                            Database_username = sql_param.User_name,
                            Database_password = sql_param.Password,
                            Database_initial_catalog = Local_sql_server_path.Default_db
                        };
                        connection_test += sql_param.Message;
                        Remote_sql_server_connection = true;
                        break;
                    }
                }
                // When no remote SQL server responds, the local server is tried. Depending on
                // IsWorkingWithSQLExpress, the database API is either an OLE DB one or an SQL
                // Express one on the default database file.
                if (!Remote_sql_server_connection)
                {
                    connection_test += "SQL server connection test fail." + Environment.NewLine;
                    if (Check_local_sql_connection(Local_sql_server_path.Dns_path, Local_sql_server_path.User_name, Local_sql_server_path.Password))
                    {
                        Local_sql_server_connection = true;
                        if (!GlobalVariables.IsWorkingWithSQLExpress)
                        {
                            Database_api = new AccessOleDbAPI()
                            {
                                Database_path = Local_sql_server_path.Dns_path,
                                Database_username = Local_sql_server_path.User_name,
                                Database_password = Local_sql_server_path.Password,
                                Database_initial_catalog = Local_sql_server_path.Default_db
                            };
                        }
                        else 
                        {
                            string localDBPath = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Local_sql_server_path.Default_db + ".mdf");
                            Database_api = new SqlAPI(true)
                            {
                                Database_path = localDBPath,
                                Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL
                            };
                        }
                    }
                    else connection_test += "Local SQL connection test fail." + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                Remote_sql_server_connection = false;
                Network_connection = false;
            }
            try
            {


                // Online needs both a file server and the remote SQL server. Local SQL alone means
                // offline work and starts the renew stopwatch. Remote SQL without a file server
                // gives neither flag, but the tables are still read below.
                if (Remote_files_server_connection && Remote_sql_server_connection)
                {
                    Network_connection = true;
                }
                else if (Local_sql_server_connection)
                {
                    Work_offline = true;
                    Renew_network_communication_stopwatch.Start();
                }
                if (Remote_sql_server_connection || Work_offline)
                {
                    // The table, user defined table and stored procedure lists are read from
                    // whichever database Database_api points at.
                    Sql_server_get_tables(Database_api);
                    Sql_server_get_user_defined_tables(Database_api);
                    Sql_server_get_stored_procedures(Database_api);
                    if (Remote_sql_server_connection && GlobalVariables.IsWorkingWithSQLExpress)
                    {
                        DatabaseAPI db_api = new SqlAPI(true) { Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL };
                        // When the SQL Express tables that changed were removed, the local tables
                        // are queued for upload. Otherwise a local instance is created.
                        if (Remove_SQLExpress_changed_tables())
                        {
                            Get_local_tables_to_upload(db_api);
                        }
                        else db_api.CreateDBInstance();

                    }

                }
            }
            catch (Exception ex)
            {
                Network_connection = false;
                Work_offline = false;
                connection_test += "Get sql table error" + Environment.NewLine;
                Catch_exception(ex, "Check_network_connection");
                Publish(new ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, message, Network_connection, Work_offline, null, null, null, false, GlobalVariables.All_clients_test_list));
            }
            // The priority check runs last and can switch an online result back to offline.
            if (!Check_priority_connection())
            {
                connection_test += "Priority connection test fail.";
                Network_connection = false;
            }
            else
            {
                connection_test += "Priority connection test success.";
                Priotity_connection = true;
            }
            Logger.Log.InfoFormat("Test Connection {0}", connection_test);
            Publish(new ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, message, Network_connection, Work_offline, null, null, connection_test, false, GlobalVariables.All_clients_test_list));
            return Network_connection;
        }


        /// <summary>
        /// Sort and validate the list of com ports availabe to connect a robot
        /// </summary>
        static void Get_Comport_list()
        {
            // The available ports are queried before Get_ports_name is read.
            Robot_api.Communication_device.Get_available_port_names();
            // Duplicate names are dropped and the list is sorted before the recently used ports
            // are moved ahead.
            Search_robot_com_ports = new List<string>(new List<string>(Robot_api.Communication_device.Get_ports_name())).Distinct().ToList();
            Search_robot_com_ports.Sort();
            if (Settings.Default.Last_used_com_ports != null)
            {
                // Walking the saved ports from last to first and moving each one that is present
                // to the front keeps their saved order at the head. For example, sorted [COM1,
                // COM3, COM5] with saved [COM5, COM1] becomes [COM1, COM3, COM5] and then [COM5,
                // COM1, COM3].
                for (int i = Settings.Default.Last_used_com_ports.Count; i > 0; i--)
                {
                    if (Search_robot_com_ports.Contains(Settings.Default.Last_used_com_ports[i - 1]))
                    {
                        string temp = Search_robot_com_ports[Search_robot_com_ports.IndexOf(Settings.Default.Last_used_com_ports[i - 1])];
                        Search_robot_com_ports.Remove(Search_robot_com_ports[Search_robot_com_ports.IndexOf(Settings.Default.Last_used_com_ports[i - 1])]);
                        Search_robot_com_ports.Insert(0, temp);
                    }
                }
            }
        }
        /// <summary>
        /// Builds a device API for the given type and puts it in its slot of the Devices array. For
        /// a robot, Robot_info.Robot_type is set even when no API object is built.
        /// </summary>
        public static void Add_new_device(DeviceType deviceType, ConnectionType connection_type, RobotType robot_type, string com_port = null)
        {
            switch (deviceType)
            {
                case DeviceType.Robot:
                    Robot_info.Robot_type = robot_type;
                    switch (robot_type)
                    {
                        // None builds nothing, so the current Robot_api is stored in the robot
                        // slot again.
                        case RobotType.None:

                            break;
                        case RobotType.RS_robot:
                            Robot_api = new RsAPI(connection_type, com_port);
                            break;
                        case RobotType.RC_robot:
                            Robot_api = new RcAPI(connection_type, com_port);
                            break;
                        case RobotType.RX_robot:
                            Robot_api = new RxAPI(connection_type, com_port);
                            break;
                        case RobotType.RT_robot:
                            Robot_api = new RtAPI(connection_type, com_port);
                            break;
                        case RobotType.RK_robot:
                            Robot_api = new RkAPI(connection_type, com_port);
                            break;
                        case RobotType.RS232:   // a robot on a serial port whose type Robot_connection_test learns
                            Robot_api = new RsAPI(connection_type, com_port);
                            break;
                    }
                    Devices[(int)DeviceType.Robot] = Robot_api;
                    break;
                case DeviceType.Docking_station:
                    // Only the docking station object is told its own Device_type.
                    Docking_station_api = new DockingStationAPI(connection_type, com_port);
                    Docking_station_api.Device_type = deviceType;
                    Devices[(int)DeviceType.Docking_station] = Docking_station_api;
                    break;
                case DeviceType.Ate:
                    Ate_api = new AteAPI(connection_type, com_port);
                    Devices[(int)DeviceType.Ate] = Ate_api;
                    break;
                case DeviceType.Mulitimeter:
                    Multimeter_api = new MultimeterAPI(connection_type, com_port);
                    Devices[(int)DeviceType.Mulitimeter] = Multimeter_api;
                    break;

            }
        }

        /// <summary>
        /// Closes the link of a robot or multimeter entry. Any other device type, or an entry
        /// without a communication device, is left alone.
        /// </summary>
        public static void Release_device(DeviceType deviceType, ConnectionType connection_type)
        {
            if ((Devices[(int)deviceType] is RobotAPI) && (Devices[(int)deviceType] != null) && ((Devices[(int)deviceType] as RobotAPI).Communication_device != null))
                (Devices[(int)deviceType] as RobotAPI).Communication_device.Close("Release_device");
            else if ((Devices[(int)deviceType] is MultimeterAPI) && (Devices[(int)deviceType] != null) && ((Devices[(int)deviceType] as MultimeterAPI).Communication_device != null))
                (Devices[(int)deviceType] as MultimeterAPI).Communication_device.Close("Release_device");
        }
        /// <summary>
        /// Opening a port and enabling background communication with the robot and set the robot to short delay protocol passing a COM port number 
        /// </summary>
        /// <param name="search_robot">specify weather to Sreach New connected robot</param>
        /// <param name="com_port">specific COM port</param>
        public static void Find_robot(bool search_robot, string com_port = null, ConnectionType connection_type = ConnectionType.Serial_port)
        {
            // Choosing a BLE device empties the serial search list, resets the robot to None and
            // disconnects BLE before the chosen device name is stored for the connection thread.
            if (connection_type == ConnectionType.BLE)
            {
                Search_robot_com_ports = new List<string>();
                if (com_port != null)
                {
                    Set_robot_type(RobotType.None);
                    (Robot_api.Communication_device as BLE).Disconnect();
                    Ble_selected_device = com_port;
                }
            }
            else if (search_robot)
            {

                // An empty port leaves the search mode and port list as they were. "Auto" searches
                // every port, and any other name limits the search to that single port.
                if (com_port == null || com_port == string.Empty)
                {
                }
                else if (com_port == "Auto")
                {
                    Saerch_mode = SearchRobotComPortMode.all_ports;
                }
                else
                {
                    Saerch_mode = SearchRobotComPortMode.singel_port;
                    Search_robot_com_ports = new List<string>() { com_port };
                }
            }
            // Every path ends here: the robot is marked disconnected, the connection thread is
            // woken, and a None change event on the serial port type is published.
            Robot_info.Is_connected = false;

            Robot_info.Robot_type = RobotType.None;
            Robot_connection_thread_pause_event.Set();
            Search_robot_enable = search_robot;
            Publish(new ConnectedRobotChangeEvent(RobotType.None, ConnectionType.Serial_port));

        }

        /// <summary> 
        /// Enables the background connection of a client with a robot. This function should be called after successful connection with
        /// a robot.
        /// </summary>
        public static void Start_robot_communication()
        {
            // Starts the robot's periodic work in order: GSM setting read, debug bitmap report,
            // telemetry, connection checks, keep alive, sleep counter reset, a first telemetry
            // request, user messages, then the robot patches.
            Get_robot_eeprom_parameter_by_index((short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM"), 2);
            Publish(new EepromParameterResponseEvent((short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"), (int)Get_debug_bitmap(), "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"));
            Robot_enable_telemetry();                       //enables Robot periodic sampling and sends them as notifications.
            Robot_check_connection(true);
            Robot_enable_keep_alive(true);          //enables background communication to the connected robot which lasts untill connection is lost.
            Robot_reset_sleep_counter(true);
            Robot_api.Robot_get_telemetry();                //send robot_request_telemetry
            Robot_get_user_messages_enable(true);                   //get user messages
            // Searching is turned off before Robot_patches so the search does not restart while
            // patches run.
            Search_robot_enable = false;
            Robot_patches();
        }

        /// <summary>
        /// Tests the connection of a device on the given port
        /// </summary>
        public static bool Robot_connection_test(DeviceType device_type, string port_name)
        {
            bool result = false;
            // Up to two attempts are made. A robot API entry stops as soon as Find_robot reports a
            // type other than None, and a multimeter entry stops as soon as it answers.
            for (int i = 0; i < 2; i++)
            {
                if (Devices[(int)device_type] is RobotAPI)
                {
                    RobotType type = (Devices[(int)device_type] as RobotAPI).Find_robot(port_name);
                    if (type != RobotType.None)
                    {
                        result = true;
                        // A robot on BLE, or one whose type differs from the known type, goes
                        // through Set_robot_type without the string read. The EEPROM strings are
                        // then read below.
                        if (device_type == DeviceType.Robot && ((Devices[(int)device_type] as RobotAPI).Connection_type == ConnectionType.BLE || type != Robot_info.Robot_type))
                        {
                            Set_robot_type(type, port_name, false);

                        }
                        else
                        {
                            // A rig that answers stays a rig; only the robot becomes Robot_api.
                            if (device_type == DeviceType.Robot)
                            {
                                Robot_info.Is_connected = true;
                                Robot_api = Devices[(int)device_type] as RobotAPI;
                            }
                            (Devices[(int)device_type] as RobotAPI).Communication_device.Try_open();
                        }
                        // For the robot slot, the sleep counter is reset and strings 0 to 3 are
                        // read after a successful test, whichever branch ran.
                        if (device_type == DeviceType.Robot)
                        {
                            Robot_api.Robot_reset_sleep_counter(0);
                            Get_robot_eeprom_strings(0, 3, LONG_TIME_FOR_ROBOT_RESPONSE);
                        }
                        // The background thread is released only after a successful robot test. A
                        // multimeter test does not release it.
                        Robot_background_thread_pause_event.Set();
                        break;

                    }

                }
                else if (Devices[(int)device_type] is MultimeterAPI)
                {
                    result = (Devices[(int)device_type] as MultimeterAPI).Check_Connection(LONG_TIME_FOR_ROBOT_RESPONSE);
                    if (result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Update setting with com last com port used
        /// </summary>
        static void Update_setting_last_com()
        {
            // Keeps a most recently used list of ports in the application settings, and writes it
            // only when the current port is not already first.
            string com_port = Robot_api.Communication_device.Get_port_name();
            if (Settings.Default.Last_used_com_ports == null || Settings.Default.Last_used_com_ports.Count == 0)
            {
                Settings.Default.Last_used_com_ports = new System.Collections.Specialized.StringCollection() { com_port };
                Settings.Default.Save();
                Settings.Default.Upgrade();
            }

            else if (Settings.Default.Last_used_com_ports[0] != com_port)
            {
                // A port already in the list is moved to the front. A new port is inserted at the
                // front, and once the list holds MAX_PORTS_SETTING_TO_SAVE entries the last one is
                // dropped to keep that size. For example, with a limit of 3, [A, B, C] plus D
                // becomes [D, A, B].
                if (Settings.Default.Last_used_com_ports.Contains(com_port))
                {
                    Settings.Default.Last_used_com_ports.Remove(com_port);
                    Settings.Default.Last_used_com_ports.Insert(0, com_port);
                }
                else if (Settings.Default.Last_used_com_ports.Count == MAX_PORTS_SETTING_TO_SAVE)
                {
                    Settings.Default.Last_used_com_ports.Insert(0, com_port);
                    Settings.Default.Last_used_com_ports.RemoveAt(Settings.Default.Last_used_com_ports.Count - 1);
                }
                else Settings.Default.Last_used_com_ports.Insert(0, com_port);
                Settings.Default.Save();
                Settings.Default.Upgrade();
            }
        }

        /// <summary>
        /// The Server_get_com_setting function gets and sends the port number currently used by the server
        /// </summary>
        public static string Get_com_setting()
        {

            return Robot_api.Communication_device.Get_port_name();
        }


        /// <summary>
        /// Get all available service ports
        /// </summary>
        public static void Get_all_ports(DeviceType? device_type = null)
        {
            // With no type given, the current robot's link is used. A given type must index an
            // entry that is a RobotAPI, otherwise the cast yields null and the call throws.
            if (device_type == null)
            {
                Robot_api.Communication_device.Get_available_port_names();
            }
            else
            {
                (Devices[(int)device_type] as RobotAPI).Communication_device.Get_available_port_names();
            }
        }

        /// <summary>
        /// The Server_com_close function closes the currently used port and stops background communication with the robot.
        /// </summary>
        public static void Close_com_port(bool close)
        {
            // Closing also resets the connection pause event, so the connection thread blocks
            // until something sets the event again, such as Find_robot.
            if (close)
            {
                Robot_api.Communication_device.Close("Close_com_port");
                Robot_connection_thread_pause_event.Reset();

            }
            else
            {
                // Reopening turns periodic communication back on before opening the port.
                Robot_enable_periodic_communication(true);
                if (!Robot_api.Communication_device.Is_open())
                {
                    try { Robot_api.Communication_device.Open(5, false); }
                    catch (Exception ex) { if (ex.GetType().IsAssignableFrom(typeof(UnauthorizedAccessException))) Show_user_message("Open Comport", ex.Message); }
                }


            }

        }

        /// <summary>
        /// The Server_set_com_params function sets the currently selected COM port and COM port settings.
        /// </summary>
        /// <param name="robot_type">the type of robot</param>
        /// <param name="port">The port name</param>
        public static void Set_robot_params(RobotType robot_type, string port)
        {

            // The new API object is always on a serial port. For None, the existing Robot_api is
            // kept and only its port parameters are updated.
            switch (robot_type)
            {
                case RobotType.RS_robot:
                    Robot_api = new RsAPI(ConnectionType.Serial_port);
                    break;
                case RobotType.RC_robot:
                    Robot_api = new RcAPI(ConnectionType.Serial_port);
                    break;
                case RobotType.RK_robot:
                    Robot_api = new RkAPI(ConnectionType.Serial_port);
                    break;
                case RobotType.RX_robot:
                    Robot_api = new RxAPI(ConnectionType.Serial_port);
                    break;
                case RobotType.RT_robot:
                    Robot_api = new RtAPI(ConnectionType.Serial_port);
                    break;
                case RobotType.None:
                    break;
            }
            Robot_api.Communication_device.Update_port_parameters(port, DeviceType.Robot, robot_type);

        }

        /// <summary>
        /// Set the waiting time to robot get configuration.
        /// </summary>
        /// <param name="time">time in ms</param>
        public static void Set_connect_robot_wating_time(int time)
        {
            Robot_api.Communication_device.Robot_get_configuration_wait_time = time;
        }
        /// <summary>
        /// change the com port selection of a device
        /// </summary>
        /// <param name="device_type">specifies which device to change</param>
        /// <param name="port_name">name of com port </param>
        public static void Change_com_port(DeviceType device_type, string port_name)
        {
            // Robot API entries are reached through the Devices array, while the multimeter is
            // reached through the Multimeter_api field.
            if (Devices[(int)device_type] is RobotAPI)
            {
                (Devices[(int)device_type] as RobotAPI).Communication_device.Update_port_name(port_name);
                (Devices[(int)device_type] as RobotAPI).Communication_device.Try_open();
            }
            else if (device_type == DeviceType.Mulitimeter)
            {
                Multimeter_api.Communication_device.Update_port_name(port_name);
                Multimeter_api.Communication_device.Try_open();
            }
        }
        /// <summary>
        /// Start a test logics according to test type
        /// </summary>
        public static async Task Start_test(Test test, CancellationToken cancellation_token = default)
        {
            // Is_bit_test is cleared before the run, and the result is reported after the run has
            // finished.
            Is_bit_test = false;
            TestState testState = await Testing.Start_test(test, cancellation_token);
            // The rows written after each command of a None_saved run go to Test Results under the local folder.
            if (test.Test_mode == TestMode.None_saved && test.Save_to_file)
                Save_local_testing_file(test.Test_name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            // Only Finish_Success counts as success. Any other final state is reported as a
            // failure together with the state's name.
            if (testState == TestState.Finish_Success)
                Proccess_update(ProcessType.Test, true, test.Test_name + " - " + testState.ToString());
            else
                Proccess_update(ProcessType.Test, false, test.Test_name + " - " + testState.ToString());
        }

        /// <summary>
        /// Adding the selected test to the list/Replace test in the list
        /// </summary>
        public static void Add_temp_test(Test test)
        {
            // A test with the same id is replaced, and the replacement goes to the end of
            // Test_list rather than to the old position. Only the first match is removed.
            Test incompleteTest = GlobalVariables.Test_list.Find(t => t.Test_id == test.Test_id);
            if (incompleteTest != null)
                GlobalVariables.Test_list.Remove(incompleteTest);
            GlobalVariables.Test_list.Add(test);
        }
    }
}
