/*
 * Runs the server's background robot work and its local database upkeep as static members that
 * share the global state. Connection_handler is an endless polling loop. While searching, it
 * probes each device by its connection type until a robot answers. Once connected, it sends
 * periodic telemetry, analog, connection-check, keep-alive, sleep-counter and message requests,
 * each gated by its own enable flag and stopwatch. Version checking reads a release table and
 * publishes an event; the download method fetches the setup file and publishes progress. The
 * database methods mirror remote tables, user-defined types and stored procedures into local
 * files, and upload stored test results, each call using up one list entry, so repeated calls
 * drain the lists.
 */
using Server.API;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using Server.Events;

namespace Server
{
    using static GlobalVariables;

    public static partial class Manager
    {
        /// <summary>
        /// Never returns. Each pass either searches for a robot (when Search_robot_enable is set)
        /// or, when connected and not programming, runs the periodic requests; it then checks
        /// network renewal and sleeps 25 ms. Each interval is checked only once per pass, so a 500
        /// ms task fires roughly every 500 to 525 ms, plus the time the pass itself takes.
        /// </summary>
        static void Connection_handler()
        {
            while (true)
            {
                // Blocks while the pause event is unsignaled, so another thread can halt the whole
                // loop, searching and polling alike, by resetting it.
                Robot_connection_thread_pause_event.WaitOne(Timeout.Infinite);
                // The extra delay is one-shot: it is slept once and then zeroed, so a value set
                // elsewhere postpones only the next pass.
                Thread.Sleep(Robot_connection_thread_delay_time);
                Robot_connection_thread_delay_time = 0;
                if (Search_robot_enable)
                {

                    // Each device in Devices is probed in turn, and null entries are skipped.
                    foreach (DeviceTypeAPI robot in Devices)
                    {
                        if (robot == null) continue;
                        switch (robot.Connection_type)
                        {
                            // Serial and USB devices share the same port scan.
                            case ConnectionType.Serial_port:
                            case ConnectionType.USB:
                                // In all-ports mode the port list is refreshed before every probe
                                // round. Once a robot is found the mode switches to a single port,
                                // so later searches retry only that port.
                                if (Saerch_mode == SearchRobotComPortMode.all_ports)	// search all COM ports
                                    Get_Comport_list();
                                foreach (string com_port in Search_robot_com_ports)
                                {
                                    // Each port is probed on its own, so a failure on one port is
                                    // logged and the scan goes on to the next port.
                                    try
                                    {
                                        RobotType type = Robot_api.Find_robot(com_port);
                                        if (RobotType.None != type)
                                        {
                                            // The found port becomes the only port to search. The
                                            // foreach still walks the old list object, and the
                                            // break below leaves it at once.
                                            Saerch_mode = SearchRobotComPortMode.singel_port;
                                            Search_robot_com_ports = new List<string>() { com_port };
                                            Set_robot_type(type, com_port);
                                            Start_robot_communication();
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // On failure the robot type is cleared and searching stays
                                        // enabled, so the next pass probes again.
                                        Set_robot_type(RobotType.None);

                                        Search_robot_enable = true;
                                        Robot_info.Is_connected = false;
                                        Catch_exception(ex);
                                    }
                                }
                                break;
                            case ConnectionType.Http_client:
                                try
                                {
                                    // The HTTP client is probed with an empty port name, and the
                                    // result is stored through Set_robot_type even when it is
                                    // None.
                                    RobotType type = Robot_api.Find_robot("");
                                    Set_robot_type(type);
                                    if (RobotType.None != type)
                                    {
                                        // After a hit, searching is switched off here. The
                                        // connection check and sleep counter calls run, and
                                        // telemetry is requested before the settings, with a 30 ms
                                        // pause between the two requests.
                                        Search_robot_enable = false;
                                        Robot_check_connection(true);
                                        Robot_reset_sleep_counter(true, 0);
                                        Robot_api.Robot_get_telemetry();
                                        Thread.Sleep(30);
                                        Get_robot_settings();
                                        Robot_get_setting_enable = false;

                                    }
                                }
                                catch (Exception ex)
                                {
                                    Set_robot_type(RobotType.None);

                                    Search_robot_enable = true;
                                    Robot_info.Is_connected = false;
                                    Catch_exception(ex);
                                }
                                break;
                            case ConnectionType.BLE:
                                // This branch acts only when the communication device is a BLE
                                // object and a device name has been selected; otherwise nothing is
                                // done for this device.
                                var ble = Robot_api.Communication_device as BLE;
                                if (ble == null) break;

                                if (Ble_selected_device == string.Empty) //Do not search
                                    break;
                                else
                                {
                                    RobotType type = Robot_api.Find_robot(Ble_selected_device);
                                    // The 150 ms pause follows every BLE probe, hit or miss.
                                    Thread.Sleep(150);
                                    if (RobotType.None != type)
                                    {
                                        Set_robot_type(type, "");

                                        // Once the type is set, a miscellaneous command is sent
                                        // whose index is looked up by name in MiscellaneousType.
                                        // The first group of types gets final_test_beep with no
                                        // data, the second group gets audio_test with the data
                                        // bytes 8 and 6, and other types get no command.
                                        switch (Robot_info.Robot_type)
                                        {
                                            case RobotType.M051:
                                            case RobotType.M051BootLoader:
                                                Robot_api.Robot_send_miscellaneous(Get_index_of_enum_value("MiscellaneousType", "final_test_beep"), new List<Byte>());
                                                break;
                                            case RobotType.MobyLE:
                                            case RobotType.Moby_BL:
                                            case RobotType.Moby_BL_2:
                                                Robot_api.Robot_send_miscellaneous(Get_index_of_enum_value("MiscellaneousType", "audio_test"), new List<Byte>() { 8, 6 });
                                                break;
                                        }
                                        Start_robot_communication();

                                    }
                                }
                                break;
                        }
                    }
                }
                else if (!Programming_mode)    //Connected to robot; paused while a robot is programmed
                {
                    // Each periodic request follows the same pattern: its enable flag must be set
                    // and its stopwatch must have reached the interval. The stopwatch restarts
                    // before the request, so intervals run start to start and a slow request does
                    // not push the next one later.
                    if (Robot_telemetry_enable && (telemetry_connection_stopwatch.ElapsedMilliseconds >= Robot_telemetry_time))
                    {
                        telemetry_connection_stopwatch.Restart();
                        Get_robot_telemetry();
                    }
                    // Analog readings use their own stopwatch and interval, independent of
                    // telemetry.
                    if (Robot_analog_data_enable && (analog_reading_connection_stopwatch.ElapsedMilliseconds >= Robot_analog_data_time))
                    {
                        analog_reading_connection_stopwatch.Restart();
                        Get_robot_analog_data();
                    }
                    if (Robot_connection_enable && (check_connection_stopwatch.ElapsedMilliseconds >= Robot_Check_connection_time))
                    {
                        check_connection_stopwatch.Restart();
                        // The connection check passes its own interval as the timeout. For
                        // example, with 1000 the type is requested about once a second with a 1000
                        // timeout, and a None answer is handled as a lost robot.
                        if (RobotType.None == Robot_get_type(true, Robot_Check_connection_time))
                        {
                            Robot_lost_connection();
                        }
                    }
                    // The connector keep-alive runs on its own interval, independent of the
                    // connection check.
                    if (Robot_connector_keep_alive_enable && (keep_alive_connector_connection_stopwatch.ElapsedMilliseconds >= Robot_connector_keep_alive_time))
                    {
                        keep_alive_connector_connection_stopwatch.Restart();
                        Robot_api.Robot_connector_keep_alive();
                    }

                    // The sleep counter is reset only while sleep mode is off. The log line
                    // records the interval and the battery state read through the TelemetryIndex
                    // lookup.
                    if (!Robot_sleep_mode_enable && Robot_reset_sleep_counter_enable && (reset_sleep_counter_stopwatch.ElapsedMilliseconds >= Robot_reset_sleep_counter_time))
                    {
                        reset_sleep_counter_stopwatch.Restart();
                        Robot_api.Robot_reset_sleep_counter();
                        Logger.Log.InfoFormat("Reset Sleep Counter, Sleep Counter - {0}, battery State - {1}",
                            Robot_reset_sleep_counter_time.ToString(),
                            Get_robot_telemetry_by_index(Get_index_of_enum_value("TelemetryIndex", "battery_state"), true));
                    }

                    // User messages are fetched on their own interval once the flag is set.
                    if (Robot_get_messages_enable && (get_robot_messages_stopwatch.ElapsedMilliseconds >= Robot_get_messages_time))
                    {
                        get_robot_messages_stopwatch.Restart();
                        Robot_api.Robot_get_user_messages();
                    }

                }
                // Runs on every pass, searching or connected. When the network is down and offline
                // work is on, every 30 seconds the retry counter is zeroed and the background
                // thread's pause event is set.
                if (!Network_connection && Work_offline && (Renew_network_communication_stopwatch.ElapsedMilliseconds >= 30 * 1000))
                {
                    Renew_network_communication_stopwatch.Restart();
                    Renew_communication_retry = 0;
                    Robot_background_thread_pause_event.Set();
                }
                Thread.Sleep(25);
            }
        }
        /// <summary>
        /// Uses WMI to look for a system driver with the given description. If one exists nothing
        /// more is done. Otherwise a watcher is started that polls for newly created PnP entities
        /// every 2 seconds (the WITHIN 2 clause) and checks their string properties.
        /// </summary>
        static void Install_BLE_Driver()
        {
            SelectQuery winquery = new SelectQuery("Win32_SystemDriver");
            winquery.Condition = "Description = 'CSR8510 A10'";
            ManagementObjectSearcher searcher1 = new ManagementObjectSearcher(winquery);
            ManagementObjectCollection drvicelist = searcher1.Get();
            if (drvicelist.Count == 0)
            {
                WqlEventQuery insertQuery = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent  " + "WITHIN 2 " + "WHERE TargetInstance ISA 'Win32_PnPEntity'");

                ManagementEventWatcher insertWatcher = new ManagementEventWatcher(insertQuery);
                // The handler runs for each new PnP entity and scans only string-typed properties.
                // A value equal to the generic radio name launches the installer. A value equal to
                // the driver description stops the watcher, so no further events are handled.
                insertWatcher.EventArrived += new EventArrivedEventHandler((s, e) =>
                {
                    try
                    {
                        ManagementBaseObject inst = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                        foreach (PropertyData addedProperty in inst.Properties)
                        {
                            if (addedProperty.Type == CimType.String)
                            {
                                if (addedProperty.Value != null && addedProperty.Value.ToString() == "Generic Bluetooth Radio")
                                {
                                    // A hidden cmd.exe with redirected input is started and given
                                    // the installer path in the local tools folder as a command
                                    // line. Closing standard input ends the shell's input, and
                                    // Close releases the process handle without waiting for the
                                    // installer.
                                    Process process = new Process();
                                    process.StartInfo.FileName = "cmd.exe";
                                    process.StartInfo.RedirectStandardInput = true;
                                    process.StartInfo.RedirectStandardOutput = true;
                                    process.StartInfo.CreateNoWindow = true;
                                    process.StartInfo.UseShellExecute = false;
                                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                    process.Start();
                                    process.StandardInput.WriteLine("\"" + GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "USBdriver.exe");
                                    process.StandardInput.Flush();
                                    process.StandardInput.Close();
                                    process.Close();
                                    // Only the first matching property launches the installer for
                                    // a given device.
                                    break;
                                }
                                else
                                {
                                    if (addedProperty.Value != null && addedProperty.Value.ToString() == "CSR8510 A10")
                                        insertWatcher.Stop();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors in the handler are logged and do not stop the watcher.
                        Catch_exception(ex);
                    }
                });
                insertWatcher.Start();
            }
        }
        /// <summary>
        /// Only the two client types that have release tables are checked; any other type returns
        /// without a lookup.
        /// </summary>
        private static void Check_for_new_version(GlobalVariables.ClientType client_type)
        {
            if (client_type == GlobalVariables.ClientType.Robotools || client_type == GlobalVariables.ClientType.Robotests)
            {
                string DownloadUrl = null;
                DataTable versions_table = null;

                // Sets the catalog on the shared Database_api object, so later users of that
                // object see this catalog as well.
                Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
                // The table is chosen from the global Client_type, while the row filter and type
                // string below use the client_type parameter.
                if (Client_type == GlobalVariables.ClientType.Robotools)
                    versions_table = Database_api.Get_table("SWReleases");
                else if (Client_type == GlobalVariables.ClientType.Robotests)
                    versions_table = Database_api.Get_table("SWReleasesRobotests");
                System.Version max_version = null;
                bool IsMandatory = false;
                string type = null;
                // The row's UserType column is compared with the user type name for one client
                // type. For the other, it is compared with the project id converted to its project
                // type enum name.
                if (client_type == GlobalVariables.ClientType.Robotools)
                    type = User_type.ToString();
                else if (client_type == GlobalVariables.ClientType.Robotests)
                    type = ((RobotestsProjectType)Project_id).ToString();
                // Rows are not compared by version: every row whose UserType and ClientType match
                // overwrites the result, so the last matching row in table order is reported. A
                // Version that fails to parse leaves curr_version null, and IsMandatory must read
                // true or false or bool.Parse throws.
                foreach (System.Data.DataRow version in versions_table.Rows)
                {
                    System.Version.TryParse(version["Version"].ToString(), out System.Version curr_version);
                    if (version["UserType"].ToString() == type.ToString() && version["ClientType"].ToString() == client_type.ToString())
                    {
                        max_version = curr_version;
                        DownloadUrl = version["DownloadLink"].ToString();
                        IsMandatory = bool.Parse(version["IsMandatory"].ToString());
                    }
                }
                if (max_version != null && max_version != RegistryHelper.GetAppVersion(User_type, client_type))
                    EventAggregator.GetEvent<NewVersionAvailableEvent>().Publish(new NewVersionAvailableEvent(max_version.ToString(), DownloadUrl, IsMandatory));
            }
        }
        /// <summary>
        /// Downloads the setup file from the link in the event and reports progress through
        /// UpdateProgressBarEvent: init at 0, in_process with each percentage, and finish at 100
        /// with the setup file path. The returned task is not awaited here, so completion is
        /// reported only through the callback.
        /// </summary>
        public static void Download_and_Install_new_version(CancellationToken token, NewVersionAvailableEvent newVersionArgs)
        {
            DataTable versions_table = null;

            Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
            if (Client_type == GlobalVariables.ClientType.Robotools)
                versions_table = Database_api.Get_table("SWReleases");
            else if (Client_type == GlobalVariables.ClientType.Robotests)
                versions_table = Database_api.Get_table("SWReleasesRobotests");

            string setupFile = null;
            // GetTempPath ends with a separator, so plain concatenation gives a subfolder of the
            // temp folder. The file name is the client type name followed by Setup.exe.
            DirectoryHelper.CreateDirectoryIfNotExists(System.IO.Path.GetTempPath() + "VELTEVEX");
            setupFile = System.IO.Path.GetTempPath() + "VELTEVEX\\" + Client_type.ToString() + "Setup.exe";

            // Any earlier file is deleted first, so the size check in the completion callback
            // cannot pass on an old copy.
            if (File.Exists(setupFile))
            {
                File.Delete(setupFile);
            }
            Publish(new UpdateProgressBarEvent(GlobalVariables.ProcesState.init, 0, newVersionArgs.Version.ToString()));
            // The expected size is requested before the download starts; the completion callback
            // reads its Result.
            var filesise = HttpAPI.File_size(newVersionArgs.SetupPath, Http_server_user_name, Http_server_pass);
            var task = HttpAPI.File_download(
                newVersionArgs.SetupPath,
                setupFile,
                Http_server_user_name,
                Http_server_pass,
                token,
                new System.Action<object, System.ComponentModel.AsyncCompletedEventArgs>((o, e) => //Async Complete action
                {

                    // Finish is published only when the file exists and its length equals the
                    // server-reported size. After a cancelled or short download, no further event
                    // is published.
                    if (File.Exists(setupFile) && (filesise.Result == new FileInfo(setupFile).Length))
                    {
                        Publish(new UpdateProgressBarEvent(GlobalVariables.ProcesState.finish, 100, setupFile));
                    }

                }),
                new System.Action<object, System.Net.DownloadProgressChangedEventArgs>((o, e) => //Progess change action
                {
                    Publish(new UpdateProgressBarEvent(GlobalVariables.ProcesState.in_process, e.ProgressPercentage, newVersionArgs.Version.ToString()));
                })
                );
        }
        /// <summary>
        /// Makes sure every database named in Local_Database_files_to_create has an .mdf file in
        /// the local SQL folder. A first pass only looks for a missing file, so when all exist no
        /// instance is created. Otherwise the instance is created once and only the missing
        /// databases are built: with A and B listed and only B.mdf missing, only B is created.
        /// Errors are logged and not rethrown.
        /// </summary>
        private static void CreateLocalDBFiles()
        {
            try
            {
                if (Local_Database_files_to_create.Count > 0)
                {
                    bool is_file_missing = false;
                    foreach (string file_name in Local_Database_files_to_create)
                    {
                        string file_path = Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, file_name + ".mdf");
                        if (!File.Exists(file_path))
                        {
                            is_file_missing = true;
                            break;
                        }
                    }
                    if (!is_file_missing)
                        return;
                    DatabaseAPI db_api = new API.SqlAPI(true)
                    {
                        Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL
                    };
                    db_api.CreateDBInstance();
                    foreach (string file_name in Local_Database_files_to_create)
                    {
                        string file_path = Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, file_name + ".mdf");
                        if (!File.Exists(file_path))
                        {
                            db_api.Database_path = file_path;
                            db_api.Create_new_database(file_name, GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
            }

        }
        /// <summary>
        /// Uploads one stored test result per call. It sends the first ClientTestResult row, the
        /// detail rows with the same ClientTestResultID, and for each detail the first BIT row with
        /// the same ClientTestResultDetailsID. All of these go into table-valued parameters and are
        /// sent in one stored procedure call.
        /// </summary>
        private  static void Upload_Local_Tables_To_Remote_DB()
        {
            // Each of the three table names must be present in the upload list; indexing the
            // filtered list at 0 throws otherwise.
            DataTable client_test_result_table = Local_sql_server_tables_to_upload.Where(x => x.Table_name == "ClientTestResult").ToList()[0].Table;
            DataTable client_test_result_details_table = Local_sql_server_tables_to_upload.Where(x => x.Table_name == "ClientTestResultDetails").ToList()[0].Table;
            DataTable bit_test_result_table = Local_sql_server_tables_to_upload.Where(x => x.Table_name == "BITTestResult").ToList()[0].Table;
            try
            {
                if (client_test_result_table != null && client_test_result_table.Rows.Count > 0)
                {
                    SQLTestingTableType sql_tables = new SQLTestingTableType();
                    int ClientTestResultID = int.Parse(client_test_result_table.Rows[0]["ClientTestResultID"].ToString());
                    sql_tables.TVP_client_test_result.Rows.Add(sql_tables.TVP_client_test_result.NewRow());
                    // The column loop is driven by the parameter tables, so each of their column
                    // names must also exist in the local table. DateTime values are sent as
                    // strings in the form yyyy-MM-dd HH:mm:ss:fff, with a colon before the
                    // milliseconds.
                    foreach (DataColumn column in sql_tables.TVP_client_test_result.Columns)
                    {
                        if (client_test_result_table.Columns[column.ColumnName].DataType == typeof(DateTime))
                        {
                            sql_tables.TVP_client_test_result.Rows[0][column.ColumnName] = ((DateTime)client_test_result_table.Rows[0][column.ColumnName]).ToString("yyyy-MM-dd HH:mm:ss:fff");
                        }
                        else
                        {
                            sql_tables.TVP_client_test_result.Rows[0][column.ColumnName] = client_test_result_table.Rows[0][column.ColumnName];
                        }
                    }

                    foreach (DataRow row in client_test_result_details_table.Rows)
                    {
                        if (row["ClientTestResultID"].ToString() == ClientTestResultID.ToString())
                        {
                            // Each matching detail adds a new last row, which the column loop then
                            // fills through the index Rows.Count - 1.
                            sql_tables.TVP_client_test_result_details.Rows.Add(sql_tables.TVP_client_test_result_details.NewRow());
                            foreach (DataColumn column in sql_tables.TVP_client_test_result_details.Columns)
                            {
                                if (client_test_result_details_table.Columns[column.ColumnName].DataType == typeof(DateTime))
                                {
                                    sql_tables.TVP_client_test_result_details.Rows[sql_tables.TVP_client_test_result_details.Rows.Count - 1][column.ColumnName] = ((DateTime)row[column.ColumnName]).ToString("yyyy-MM-dd HH:mm:ss:fff");
                                }
                                else
                                {
                                    sql_tables.TVP_client_test_result_details.Rows[sql_tables.TVP_client_test_result_details.Rows.Count - 1][column.ColumnName] = row[column.ColumnName];
                                }
                            }
                            foreach (DataRow row1 in bit_test_result_table.Rows)
                            {
                                if (row1["ClientTestResultDetailsID"].ToString() == row["ClientTestResultDetailsID"].ToString())
                                {
                                    sql_tables.TVP_bit_test_result.Rows.Add(sql_tables.TVP_bit_test_result.NewRow());
                                    foreach (DataColumn column in sql_tables.TVP_bit_test_result.Columns)
                                    {
                                        if (bit_test_result_table.Columns[column.ColumnName].DataType == typeof(DateTime))
                                        {
                                            sql_tables.TVP_bit_test_result.Rows[sql_tables.TVP_bit_test_result.Rows.Count - 1][column.ColumnName] = ((DateTime)row1[column.ColumnName]).ToString("yyyy-MM-dd HH:mm:ss:fff");
                                        }
                                        else
                                        {
                                            sql_tables.TVP_bit_test_result.Rows[sql_tables.TVP_bit_test_result.Rows.Count - 1][column.ColumnName] = row1[column.ColumnName];
                                        }
                                    }

                                    // Only the first BIT row per detail is copied.
                                    break;
                                }
                            }
                        }
                    }
                    // The client id is taken from the copied result row.
                    int Client_ID = int.Parse(sql_tables.TVP_client_test_result.Rows[0]["ClientID"].ToString());
                    Run_insert_client_test_result_stored_procedure(
                        Client_ID,
                        sql_tables.TVP_client_test_result,
                        sql_tables.TVP_client_test_result_details,
                        sql_tables.TVP_bit_test_result);
                    // The uploaded row is removed only after the stored procedure returns, so a
                    // failure leaves it as the first row for a later call. With three stored
                    // results, three calls upload them and the fourth takes the else branch.
                    client_test_result_table.Rows.RemoveAt(0);
                }
                else
                {
                    // With no result rows left, every table in the upload list is emptied in the
                    // local testing database file and the list itself is cleared.
                    string database_path = Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, "SW_TESTING.mdf");
                    DatabaseAPI database_api = new API.SqlAPI(true)
                    {
                        Database_path = database_path,
                        Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL
                    };
                    foreach (LocalDatabaseBackupType obj in Local_sql_server_tables_to_upload)
                    {
                        database_api.Delete_all_records(obj.Table_name);
                    }
                    Local_sql_server_tables_to_upload.Clear();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
        /// <summary>
        /// Performs one backup step per call in a fixed order: regular tables first, then
        /// user-defined types once no tables remain, then stored procedures once both lists are
        /// empty.
        /// </summary>
        private static void Backup_To_SQL_Express()
        {
            if (Remote_sql_server_tables_to_backup.Count > 0)
                Backup_To_SQLExpress_tables();
            else if (Remote_sql_server_user_defined_tables_to_backup.Count > 0)
                Backup_To_SQLExpress_User_defined_tables();
            else if (Remote_sql_server_stored_procedures_to_backup.Count > 0)
                Backup_To_SQLExpress_stored_procedures();
        }
        /// <summary>
        /// Handles only the first entry of the table backup list. Its local copy is dropped when it
        /// is older than the remote Last_modify, and the entry is then removed either way. The list
        /// must not be empty, since First throws on an empty list.
        /// </summary>
        private static void Remove_SQLExpress_tables()
        {
            string database_path = Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_tables_to_backup.First().Database_initial_catalog + ".mdf");
            // The local file is named after the entry's catalog, while the connection uses the SQL
            // Express initial catalog.
            DatabaseAPI database_api = new API.SqlAPI(true)
            {
                Database_path = database_path,
                Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL

            };
            string table_name = Remote_sql_server_tables_to_backup.First().Table_name;
            DateTime last_update_time = database_api.Get_last_updated_date_time(table_name, DataBaseItemType.TABLE);
            if (last_update_time < Remote_sql_server_tables_to_backup.First().Last_modify)
            {
                database_api.Delete_table(table_name);
            }
            Remote_sql_server_tables_to_backup.Remove(Remote_sql_server_tables_to_backup.First());
        }
        /// <summary>
        /// Handles only the first table backup entry, and removes it at the end in every case.
        /// </summary>
        private static void Backup_To_SQLExpress_tables()
        {
            string database_path = Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_tables_to_backup.First().Database_initial_catalog + ".mdf");
            DatabaseAPI database_api = new API.SqlAPI(true)
            {
                Database_path = database_path,
                Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL

            };
            string table_name = Remote_sql_server_tables_to_backup.First().Table_name;
            DateTime last_update_time = database_api.Get_last_updated_date_time(table_name, DataBaseItemType.TABLE);
            DateTime last_update_time_structure = database_api.Get_last_updated_structure_date_time(table_name);

            Logger.Log.InfoFormat("Local Db Test - Table name - {0}, local db last update - {1}, remote db last update - {2}",
                table_name,
                last_update_time.ToString(),
                Remote_sql_server_tables_to_backup.First().Last_modify);

            // With Update set and a local timestamp earlier than the remote Last_modify, the table
            // is dropped, recreated and refilled from the entry's Table. A properties event then
            // reports the remaining count, which still includes this entry. Equal or later local
            // timestamps leave the table alone.
            if ((last_update_time < Remote_sql_server_tables_to_backup.First().Last_modify) && Remote_sql_server_tables_to_backup.First().Update)
            {
                database_api.Delete_table(table_name);
                // The shared Database_api is pointed at the entry's catalog before Create_table
                // receives it, and keeps that catalog afterwards.
                Database_api.Database_initial_catalog = Remote_sql_server_tables_to_backup.First().Database_initial_catalog;
                database_api.Create_table(Database_api, table_name, DataBaseItemType.TABLE, !Remote_sql_server_tables_to_backup.First().Update);
                database_api.Backup_sql_table_to_local_db(Remote_sql_server_tables_to_backup.First().Table, table_name, true);
                Publish(new ServerPropertiesEvent(Test_list, Software_version_table, null, null, Work_offline, true, Remote_sql_server_tables_to_backup.Count, null, true, All_clients_test_list));
            }
            else if ((last_update_time_structure < Remote_sql_server_tables_to_backup.First().Last_modify_structure) && !Remote_sql_server_tables_to_backup.First().Update)
            {
                database_api.Delete_table(table_name);
                Database_api.Database_initial_catalog = Remote_sql_server_tables_to_backup.First().Database_initial_catalog;
                database_api.Create_table(Database_api, table_name, DataBaseItemType.TABLE, !Remote_sql_server_tables_to_backup.First().Update);
            }
            Remote_sql_server_tables_to_backup.Remove(Remote_sql_server_tables_to_backup.First());
        }
        /// <summary>
        /// Handles the first user-defined type entry: the '@' is stripped from its name, the local
        /// timestamp is read only for the log line, and the type is created unconditionally before
        /// the entry is removed.
        /// </summary>
        private static void Backup_To_SQLExpress_User_defined_tables()
        {
            string database_path = Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_user_defined_tables_to_backup.First().Database_initial_catalog + ".mdf");
            DatabaseAPI database_api = new API.SqlAPI(true)
            {
                Database_path = database_path,
                Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL

            };
            string table_name = Remote_sql_server_user_defined_tables_to_backup.First().Table_name.Replace("@", "");
            DateTime last_update_time = database_api.Get_last_updated_date_time(table_name, DataBaseItemType.USER_DEFINED_TYPE);

            Logger.Log.InfoFormat("Local Db Test- Table name - {0}, local db last update - {1}, remote db last update - {2}",
                table_name,
                last_update_time.ToString(),
                Remote_sql_server_user_defined_tables_to_backup.First().Last_modify);

            Database_api.Database_initial_catalog = Remote_sql_server_user_defined_tables_to_backup.First().Database_initial_catalog;
            database_api.Create_table(Database_api, table_name, DataBaseItemType.USER_DEFINED_TYPE);

            Remote_sql_server_user_defined_tables_to_backup.Remove(Remote_sql_server_user_defined_tables_to_backup.First());
        }
        /// <summary>
        /// Decides whether local stored procedures and user-defined types are stale. If any listed
        /// procedure's local timestamp is older than its remote Last_modify, all listed procedures
        /// are dropped. The same test then runs for types, but is_updated carries over, so a stale
        /// procedure also drops all listed types. When nothing is stale both lists are cleared, so
        /// Backup_To_SQL_Express skips them.
        /// </summary>
        private static bool Remove_SQLExpress_changed_tables()
        {
            try
            {
                bool is_updated = false;
                if (Remote_sql_server_stored_procedures_to_backup.Count > 0)
                {
                    string database_path = Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_stored_procedures_to_backup.First().Database_initial_catalog + ".mdf");
                    // A missing local file returns false before either list is touched.
                    if (!File.Exists(database_path))
                        return false;
                    DatabaseAPI database_api = new API.SqlAPI(true)
                    {
                        Database_path = database_path,
                        Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL
                    };

                    foreach (LocalDatabaseBackupType table in Remote_sql_server_stored_procedures_to_backup)
                    {
                        DateTime last_update_time = database_api.Get_last_updated_date_time(table.Table_name, DataBaseItemType.STORED_PROCEDURE);
                        if (last_update_time < table.Last_modify)
                        {
                            is_updated = true;
                            break;
                        }
                    }
                    if (is_updated)
                    {
                        foreach (LocalDatabaseBackupType table in Remote_sql_server_stored_procedures_to_backup)
                        {
                            database_api.Delete_table(table.Table_name, DataBaseItemType.STORED_PROCEDURE);
                        }
                    }
                }
                if (Remote_sql_server_user_defined_tables_to_backup.Count > 0)
                {
                    string database_path = Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_user_defined_tables_to_backup.First().Database_initial_catalog + ".mdf");
                    DatabaseAPI database_api = new API.SqlAPI(true)
                    {
                        Database_path = database_path,
                        Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL
                    };

                    foreach (LocalDatabaseBackupType table in Remote_sql_server_user_defined_tables_to_backup)
                    {
                        DateTime last_update_time = database_api.Get_last_updated_date_time(table.Table_name, DataBaseItemType.USER_DEFINED_TYPE);
                        if (last_update_time < table.Last_modify)
                        {
                            is_updated = true;
                            break;
                        }
                    }
                    if (is_updated)
                    {
                        foreach (LocalDatabaseBackupType table in Remote_sql_server_user_defined_tables_to_backup)
                        {
                            // Types are dropped by name with the '@' removed, while the timestamp
                            // lookup above uses the name as listed.
                            database_api.Delete_table(table.Table_name.Replace("@", ""), DataBaseItemType.USER_DEFINED_TYPE);
                        }
                    }
                }
                if (!is_updated)
                {
                    Remote_sql_server_stored_procedures_to_backup.Clear();
                    Remote_sql_server_user_defined_tables_to_backup.Clear();
                }
                return true;
            }
            catch(Exception ex)
            {
                // The error is logged with this method's name and a message, and false is
                // returned.
                Catch_exception(ex, nameof(Remove_SQLExpress_changed_tables), 3694, "Error in deleting unrelevant local DB files");
                return false;
            }
        }

    }

}
