/*
 * Builds the per-client configuration that the rest of the manager reads, and switches the robot
 * link between the local serial port and a remote HTTP session. Set_client_type empties and
 * refills shared static lists: HTTP, FTP and SQL endpoints, folders to fetch, and the tables,
 * user-defined table types and stored procedures to back up or upload. It has to run before any
 * code that reads those lists. Remote_access pauses robot search, keep-alive and the sleep
 * counter, swaps the connection type on Devices[0] and Robot_api, and opens the HTTP device. It
 * saves the session values to Settings and publishes a RemoteAccessEvent with the outcome. The
 * remaining methods forward timer values to the HTTP device, match the robot configuration against
 * a list, and publish a software update event.
 */
using CsvHelper;
using log4net.Core;
using log4net.Repository.Hierarchy;
using log4net.Util;
using Server.Events;
using Server.Properties;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using static Server.GlobalVariables;
using static Server.Logger;

namespace Server
{
    /// <summary>
    /// Manager class is used as an interface to the server.
    /// it conatins all thae functions that the server support.
    /// </summary>
    public static partial class Manager
    {
        #region Configurations Functions
        /// <summary>
        /// This function is mendatory step to be taken in every new client GUI.
        /// this function contains all the parameters (including UUID´s and paths) the server need according to the client.
        /// the paramerts list contain remote servers DNS list, DB tables update, software version location, and local paths. 
        /// </summary>
        /// <param name="client_type">the client that is currently using the server</param>
        public static void Set_client_type(ClientType client_type)
        {
            // Client_type is stored before anything else, so it holds the new value even when the
            // switch falls to the default case and every list stays empty.
            Client_type = client_type;

            // Each list is replaced with a new empty instance rather than cleared. A second call
            // for another client therefore drops all entries these lists got from the earlier
            // call. The local SQL entry is reset to an all-empty parameter set and the application
            // folder to an empty string; for an unknown client type these reset values are what
            // remain.
            Db_tables_to_backup = new List<DbTablesType>();
            Db_store_procedures_to_backup = new List<DbTablesType>();
            Db_user_defined_tables_to_backup = new List<DbTablesType>();
            Db_local_db_tables_to_upload = new List<DbTablesType>();
            Http_server_dns_list = new List<HttpParamType>();
            Ftp_server_dns_list = new List<FtpParamType>();
            Sql_server_dns_list = new List<SqlParamType>();
            Local_sql_server_path = new SqlParamType("", "", "", "", "", "");
            Folders_to_download_from_remote_server = new List<string>();
            Application_local_folder_path = string.Empty;

            // Each case appends its entries in order. For every endpoint list the main server
            // comes first, followed by backup 1 and backup 2, as the constant names read.
            switch (client_type)
            {
                case ClientType.Robotools:
                    #region Robotools Static Parameters
                    //--------------------------------------------
                    // PARAMETERS for File Server Communication
                    //--------------------------------------------
                    Http_server_dns_list.Add(new HttpParamType(HTTP_ROBOTOOLS_SERVER_DNS_MAIN + "/rt/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, HTTP_ROBOTOOLS_CLIENT_USERNAME, HTTP_ROBOTOOLS_CLIENT_PASSWORD));
                    // Every HTTP entry joins a base address with the same path suffix and carries
                    // a success text ending in a newline, plus the shared client user name and
                    // password constants.
                    Http_server_dns_list.Add(new HttpParamType(HTTP_ROBOTOOLS_SERVER_DNS_BACKUP1 + "/rt/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, HTTP_ROBOTOOLS_CLIENT_USERNAME, HTTP_ROBOTOOLS_CLIENT_PASSWORD));
                    Http_server_dns_list.Add(new HttpParamType(HTTP_ROBOTOOLS_SERVER_DNS_BACKUP2 + "/rt/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, HTTP_ROBOTOOLS_CLIENT_USERNAME, HTTP_ROBOTOOLS_CLIENT_PASSWORD));

                    // FTP entries take the server constants as they are, with no path suffix
                    // appended, unlike the HTTP entries above.
                    Ftp_server_dns_list.Add(new FtpParamType(FTP_ROBOTOOLS_SERVER_DNS_MAIN, "Remote server FTP connection test success." + Environment.NewLine, FTP_ROBOTOOLS_CLIENT_USERNAME, FTP_ROBOTOOLS_CLIENT_PASSWORD));
                    Ftp_server_dns_list.Add(new FtpParamType(FTP_ROBOTOOLS_SERVER_DNS_BACKUP1, "Remote server FTP connection test success." + Environment.NewLine, FTP_ROBOTOOLS_CLIENT_USERNAME, FTP_ROBOTOOLS_CLIENT_PASSWORD));
                    Ftp_server_dns_list.Add(new FtpParamType(FTP_ROBOTOOLS_SERVER_DNS_BACKUP2, "Remote server FTP connection test success." + Environment.NewLine, FTP_ROBOTOOLS_CLIENT_USERNAME, FTP_ROBOTOOLS_CLIENT_PASSWORD));

                    // SQL entries carry address, message, user name, password, port and, last, the
                    // database name. All three entries here name the same database.
                    Sql_server_dns_list.Add(new SqlParamType(SQL_SERVER_DNS_MAIN, "SQL server connection test success." + Environment.NewLine, SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, SQL_SERVER_PORT, "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new SqlParamType(SQL_SERVER_DNS_BACKUP1, "SQL server connection test success." + Environment.NewLine, SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, SQL_SERVER_PORT, "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new SqlParamType(SQL_SERVER_DNS_BACKUP2, "SQL server connection test success." + Environment.NewLine, SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, SQL_SERVER_PORT, "SW_ROBOTOOLS"));

                    // The local SQL entry puts a folder path where the server address goes and
                    // leaves the message and port empty.
                    Local_sql_server_path = new SqlParamType(LOCAL_ROBOTOOLS_SQL_SERVER_PATH, "", SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, "", "SW_ROBOTOOLS");
                    // These four database names are exactly the databases referenced by the backup
                    // entries added further down in this case.
                    Local_Database_files_to_create.Add("SW_PRODUCT_LINE");
                    Local_Database_files_to_create.Add("SW_ROBOTOOLS");
                    Local_Database_files_to_create.Add("SW_DATA_GENERAL");
                    Local_Database_files_to_create.Add("SW_TESTING");
                    Application_local_folder_path = ROBOTOOLS_LOCAL_FOLDER;
                    // Folder names handed to the remote download step. Robotools fetches five of
                    // them, while Robotests fetches only the software versions folder.
                    Folders_to_download_from_remote_server.Add("Test Images");
                    Folders_to_download_from_remote_server.Add("Software Versions");
                    Folders_to_download_from_remote_server.Add("Button Icons");
                    Folders_to_download_from_remote_server.Add("TroubleShootDocs");
                    Folders_to_download_from_remote_server.Add("Local DB");

                    //--------------------------------------------
                    // PARAMETERS for Databse Synchronization
                    //--------------------------------------------
                    Db_tables_to_backup.Add(new DbTablesType("SW_PRODUCT_LINE", "Model", Insert_model_table_to_list));
                    // Each DbTablesType gives a database, a table name and a one-argument
                    // callback. Names that contain spaces are wrapped in square brackets, which
                    // SQL Server needs in order to read them as a single identifier.
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Software Version]", Insert_software_versions_table_to_list));
                    // Only this entry passes a list of three column names as the fourth argument;
                    // the other entries leave that argument at its default.
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Debug Parameters]", Insert_debug_info_table_to_list, new List<string> { "Debug Type", "Row Prefix", "Debug Row Number" }));
                    Db_tables_to_backup.Add(new DbTablesType("SW_DATA_GENERAL", "[Edge End Reasons]", Insert_robot_edge_end_reasons_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_DATA_GENERAL", "[Departure Disable Reasons]", Insert_robot_no_depart_reasons_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_DATA_GENERAL", "[Edge Near Wire End Reasons]", Insert_robot_edge_near_wire_end_reasons_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_DATA_GENERAL", "[Stop Reasons]", Insert_robot_stop_reasons_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_DATA_GENERAL", "[Operation Zones Area]", Insert_robot_zones_area_table_to_list));
                    // Entries whose callback is an empty lambda stay in the backup list but
                    // discard whatever value the callback is handed.
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "Client", _ => { /* dont save msg*/ }));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ClientProject", _ => { /* dont save msg*/ }));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ClientTest", Insert_client_test_type_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "Test", Insert_tests_type_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestDevice", Insert_test_devices_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestCommand", Insert_test_commands_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestCommandParams", Insert_test_command_param_table_to_list));
                    // These three result tables pass null for the column list and false as the
                    // fifth argument. They are the only backup entries in any case that set that
                    // argument.
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ClientTestResultDetails", _ => { /* dont save msg*/ }, null, false));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ClientTestResult", _ => { /* dont save msg*/ }, null, false));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ConnectionType", _ => { /* dont save msg*/ }));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "BIT", Insert_bit_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "BITTestResult", _ => { /* dont save msg*/ }, null, false));
                    // The two last entries reuse the same pattern: a bracketed table name in
                    // SW_ROBOTOOLS and a named callback from elsewhere in Manager.
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Robot Messages]", Insert_robot_user_messages_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Mail Configuration]", Get_mail_configurations));

                    // Names starting with @TVP_ go into a list of their own, separate from the
                    // ordinary tables, and every callback in it is empty.
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_ClientTestResult", _ => { /* dont save msg*/ }));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_ClientTestResultDetails", _ => { /* dont save msg*/ }));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_Test", _ => { /* dont save msg*/ }));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_TestDevice", _ => { /* dont save msg*/ }));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_TestCommand", _ => { /* dont save msg*/ }));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_TestCommandParams", _ => { /* dont save msg*/ }));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_BITTestResult", _ => { /* dont save msg*/ }));

                    // Stored procedure names carry the dbo. schema prefix, unlike the table names
                    // above, and all four live in SW_TESTING.
                    Db_store_procedures_to_backup.Add(new DbTablesType("SW_TESTING", "dbo.usp_BuildTest", _ => { /* dont save msg*/ }));
                    Db_store_procedures_to_backup.Add(new DbTablesType("SW_TESTING", "dbo.usp_DeleteTest", _ => { /* dont save msg*/ }));
                    Db_store_procedures_to_backup.Add(new DbTablesType("SW_TESTING", "dbo.usp_InsertClientTestResult", _ => { /* dont save msg*/ }));
                    Db_store_procedures_to_backup.Add(new DbTablesType("SW_TESTING", "dbo.usp_DuplicateTest", _ => { /* dont save msg*/ }));

                    // The three tables marked for upload from the local database are the same
                    // three whose backup entries pass false.
                    Db_local_db_tables_to_upload.Add(new DbTablesType("SW_TESTING", "ClientTestResult", _ => { /* dont save msg*/ }));
                    Db_local_db_tables_to_upload.Add(new DbTablesType("SW_TESTING", "ClientTestResultDetails", _ => { /* dont save msg*/ }));
                    Db_local_db_tables_to_upload.Add(new DbTablesType("SW_TESTING", "BITTestResult", _ => { /* dont save msg*/ }));

                    #endregion

                    break;

                // Robotests fills a smaller set. It has one folder to download and seven backup
                // tables. It adds no user-defined tables, stored procedures, upload tables or
                // local database names.
                case ClientType.Robotests:

                    #region Robotests Static Parameters
                    //--------------------------------------------
                    // PARAMETERS for File Server Communication
                    //--------------------------------------------
                    Http_server_dns_list.Add(new HttpParamType("http://robotoolsfsmain.example/rtst/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, "<USERNAME>", "<PASSWORD>"));
                    // The HTTP addresses here are full literal strings with their own path, not
                    // server constants plus a suffix.
                    Http_server_dns_list.Add(new HttpParamType("http://robotoolsfsback1.example/rtst/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, "<USERNAME>", "<PASSWORD>"));
                    Http_server_dns_list.Add(new HttpParamType("http://robotoolsfsback2.example/rtst/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, "<USERNAME>", "<PASSWORD>"));

                    // In this case each SQL entry has its own message: an error text for the main
                    // server and forwarding texts for the two backups, instead of one shared
                    // success text.
                    Sql_server_dns_list.Add(new SqlParamType(SQL_SERVER_DNS_MAIN, "SQL connection error" + Environment.NewLine, SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, SQL_SERVER_PORT, "SW_ROBOTESTS"));
                    Sql_server_dns_list.Add(new SqlParamType(SQL_SERVER_DNS_BACKUP1, "SQL Connection Forword to Backup Line 1" + Environment.NewLine, SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, SQL_SERVER_PORT, "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new SqlParamType(SQL_SERVER_DNS_BACKUP2, "SQL Connection Forword to Backup Line 2" + Environment.NewLine, SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, SQL_SERVER_PORT, "SW_ROBOTOOLS"));

                    // FTP entries are literal addresses that already include a port number and a
                    // path.
                    Ftp_server_dns_list.Add(new FtpParamType("ftp://robotestsfsmain.example:2120/CommonData/", "Remote server FTP connection test success." + Environment.NewLine, "<USERNAME>", "<PASSWORD>"));
                    Ftp_server_dns_list.Add(new FtpParamType("ftp://robotestsfsback1.example:2120/CommonData/", "Remote server FTP connection test success." + Environment.NewLine, "<USERNAME>", "<PASSWORD>"));
                    Ftp_server_dns_list.Add(new FtpParamType("ftp://robotestsfsback2.example:2120/CommonData/", "Remote server FTP connection test success." + Environment.NewLine, "<USERNAME>", "<PASSWORD>"));

                    // The local database folder is a literal path, and the database name is
                    // SW_ROBOTESTS.
                    Local_sql_server_path = new SqlParamType("C:\\RenbeLio\\Robotests\\Project\\Files\\Local DB", "", SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, "", "SW_ROBOTESTS");
                    Application_local_folder_path = ROBOTESTS_LOCAL_FOLDER;
                    // The software versions folder is the only folder this client downloads.
                    Folders_to_download_from_remote_server.Add("Software Versions");

                    //--------------------------------------------
                    // PARAMETERS for Databse Synchronization
                    //--------------------------------------------
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ClientTest", Insert_client_test_type_table_to_list));
                    // Seven backup entries in all for this client, and none of them passes a
                    // column list or the false flag.
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "Test", Insert_tests_type_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestDevice", Insert_test_devices_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestCommand", Insert_test_commands_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestCommandParams", Insert_test_command_param_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Software Version]", Insert_software_versions_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "BIT", Insert_bit_table_to_list));
                    #endregion

                    break;

                // Devtools lists six HTTP entries: the three literal addresses first, then the
                // three constant-based ones. It adds no FTP servers and no folders to download.
                case ClientType.Devtools:
                    #region Devtools Static Parameters

                    //--------------------------------------------
                    // PARAMETERS for File Server Communication
                    //--------------------------------------------
                    Http_server_dns_list.Add(new HttpParamType("http://robotoolsfsmain.example/rtst/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, "<USERNAME>", "<PASSWORD>"));
                    Http_server_dns_list.Add(new HttpParamType("http://robotoolsfsback1.example/rtst/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, "<USERNAME>", "<PASSWORD>"));
                    Http_server_dns_list.Add(new HttpParamType("http://robotoolsfsback2.example/rtst/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, "<USERNAME>", "<PASSWORD>"));
                    Http_server_dns_list.Add(new HttpParamType(HTTP_ROBOTOOLS_SERVER_DNS_MAIN + "/rt/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, HTTP_ROBOTOOLS_CLIENT_USERNAME, HTTP_ROBOTOOLS_CLIENT_PASSWORD));
                    Http_server_dns_list.Add(new HttpParamType(HTTP_ROBOTOOLS_SERVER_DNS_BACKUP1 + "/rt/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, HTTP_ROBOTOOLS_CLIENT_USERNAME, HTTP_ROBOTOOLS_CLIENT_PASSWORD));
                    Http_server_dns_list.Add(new HttpParamType(HTTP_ROBOTOOLS_SERVER_DNS_BACKUP2 + "/rt/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, HTTP_ROBOTOOLS_CLIENT_USERNAME, HTTP_ROBOTOOLS_CLIENT_PASSWORD));

                    Sql_server_dns_list.Add(new SqlParamType(SQL_SERVER_DNS_MAIN, "SQL connection error" + Environment.NewLine, SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, SQL_SERVER_PORT, "SW_ROBOTESTS"));
                    Sql_server_dns_list.Add(new SqlParamType(SQL_SERVER_DNS_BACKUP1, "SQL Connection Forword to Backup Line 1" + Environment.NewLine, SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, SQL_SERVER_PORT, "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new SqlParamType(SQL_SERVER_DNS_BACKUP2, "SQL Connection Forword to Backup Line 2" + Environment.NewLine, SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, SQL_SERVER_PORT, "SW_ROBOTOOLS"));

                    // Devtools gets a local database named SW_RNDTOOLS and exactly two backup
                    // tables, both in SW_ROBOTOOLS. Its application folder is a literal path
                    // rather than a constant.
                    Local_sql_server_path = new SqlParamType("C:\\RenbeLio\\RndTools\\Project\\Files\\Local DB", "", SQL_CLIENT_USERNAME, SQL_CLIENT_PASSWORD, "", "SW_RNDTOOLS");
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Software Version]", Insert_software_versions_table_to_list));
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Robotools Translate Users]", Get_robotools_translate_users));
                    Application_local_folder_path = "C:\\RenbeLio\\RndTools\\Project\\Files\\";
                    #endregion
                    break;

                // Any other client type keeps the empty lists and empty values set before the
                // switch.
                default:
                    break;
            }
        }

        #endregion
        #region Remote Access Functions
        /// <summary>
        /// Thos function is used to start/stop the comunication with a remote file server
        /// when start_connection = FALSE, close comunication with server and return to last input device
        /// when start_connection = TRUE, stop data readding task from all input devices and start task to read
        ///   data from remote file server
        /// </summary>
        /// <param name="start_connection">flag to determine connect or disconnect</param>
        public static async void Remote_access(bool start_connection, string robot_serial, string station_name)
        {
            // Starting a session follows a fixed order. Stop search, keep-alive and the sleep
            // counter; close the current device; switch to HTTP; then wait
            // LONG_TIME_FOR_ROBOT_RESPONSE before the new device is used.
            if (start_connection)
            {
                // Search is turned off first and turned back on along every path out of this
                // branch, including the early return for empty input.
                Search_robot_enable = false;
                Robot_enable_keep_alive(false);
                Robot_reset_sleep_counter(false);
                // The device is closed only if it is open, and the close call passes this method's
                // name.
                if (Robot_api.Communication_device.Is_open()) Robot_api.Communication_device.Close(nameof(Remote_access));
                // The connection type is changed on Devices[0] and then passed to Robot_api. The
                // HttpClientDevice casts below depend on Robot_api now holding an HTTP device.
                Devices[0].Connection_type = ConnectionType.Http_client;
                Robot_api.Set_Connection_Type(Devices[0].Connection_type);
                // Because the method is async void, this await hands control back to the caller,
                // which cannot await completion or catch exceptions thrown after this point.
                await Task.Delay(LONG_TIME_FOR_ROBOT_RESPONSE);

                // The empty-input check comes only after the serial device is closed, keep-alive
                // and the sleep counter are stopped and the connection type is HTTP. Before
                // returning here the serial connection type, keep-alive, the sleep counter and
                // robot search are restored.
                if (robot_serial == string.Empty || station_name == string.Empty)
                {
                    Show_user_message("Remote Access", "Please enter a vaild robot serial and station name");
                    Devices[0].Connection_type = ConnectionType.Serial_port;
                    Robot_api.Set_Connection_Type(Devices[0].Connection_type);
                    Robot_enable_keep_alive(true);
                    Robot_reset_sleep_counter(true);
                    Search_robot_enable = true;
                    return;
                }

                // The stored session id is passed to the device and logged. If the device were not
                // an HttpClientDevice, the 'as' cast would yield null and the logging call would
                // throw.
                int session_id = Settings.Default.Remote_access_session_id;
                Log.InfoFormat("Robot Serial: {0}, station: {1}, session ID: {2}, server type: {3}", robot_serial, station_name, session_id, (Robot_api.Communication_device as HttpClientDevice).Get_http_server_type().ToString());
                Robot_api.Communication_device.Update_port_parameters(robot_serial, station_name, session_id, true);
                // Open is called with 5. On success the session id is read back from the device
                // rather than reusing the value passed in, then saved with the serial number and
                // station name.
                if (Robot_api.Communication_device.Open(5))
                {
                    // Save Remote access parameters
                    Settings.Default.Remote_access_robot_serial_number = robot_serial;
                    Settings.Default.Remote_access_session_id = (Robot_api.Communication_device as HttpClientDevice).Get_Session_id();
                    Settings.Default.Remote_access_staion_name = station_name;
                    Settings.Default.Save();
                    Settings.Default.Upgrade();

                    // Publish connection status
                    Publish(new RemoteAccessEvent(true, station_name, Settings.Default.Remote_access_session_id, robot_serial, false, "", 0, 0));
                    // A successful RemoteAccessEvent is published just before this short delay,
                    // which ends the start branch apart from re-enabling search.
                    await Task.Delay(SHORT_TIME_FOR_ROBOT_RESPONSE);
                }
                else
                {
                    // On failure the serial connection type, keep-alive and sleep counter are
                    // restored. A failed RemoteAccessEvent is published carrying the session id
                    // still stored in Settings.
                    Devices[0].Connection_type = ConnectionType.Serial_port;
                    Robot_api.Set_Connection_Type(Devices[0].Connection_type);
                    Robot_enable_keep_alive(true);
                    Robot_reset_sleep_counter(true);
                    Publish(new RemoteAccessEvent(false, station_name, Settings.Default.Remote_access_session_id, robot_serial, false, "", 0, 0));
                }
                Search_robot_enable = true;
            }

            else /* not start_connection */
            {
                // Stopping closes the device without checking Is_open, restores serial mode,
                // keep-alive and the sleep counter, and resets the robot type to None before
                // search is re-enabled.
                Robot_api.Communication_device.Close(nameof(Remote_access));
                Devices[0].Connection_type = ConnectionType.Serial_port;
                Robot_api.Set_Connection_Type(Devices[0].Connection_type);
                Robot_enable_keep_alive(true);
                Robot_reset_sleep_counter(true);
                Set_robot_type(RobotType.None);
                Search_robot_enable = true;
            }
        }

        #endregion

        #region Event Publish Function
        /// <summary>
        /// Forwards the three values to the HTTP device. Each defaults to -1 and is passed on
        /// unchanged, so Set_client_setting decides what -1 means. The cast only succeeds while
        /// Robot_api holds an HttpClientDevice, as after Remote_access switches to HTTP; otherwise
        /// it yields null and the call throws.
        /// </summary>
        public static void Set_incoming_timer_interval(int http_server_type = -1, int robot_get_configuration_wait_time = -1, int pull_data_interval = -1)
        {
            (Robot_api.Communication_device as HttpClientDevice).Set_client_setting(http_server_type: http_server_type,
                                                                                    robot_get_configuration_wait_time: robot_get_configuration_wait_time,
                                                                                    pull_data_interval: pull_data_interval);
        }
        /// <summary>
        /// Check if a given robot meets to requrements:
        /// robot_configuration is being checked again the list of Configurations. if at least one match - return TRUE
        /// </summary>
        public static bool Check_robot_validation(List<int> configurations = null, int? software_version = null, int? software_test_version = null, int? api_version = null)
        {
            // Returns true when any entry equals Robot_info.Robot_configuration. For example, {3,
            // 7} with configuration 7 gives true, and {3, 5} gives false. A null or empty list
            // gives false, and duplicate entries change nothing.
            bool valid = false;
            if (configurations != null)
                foreach (int config in configurations)
                    if (config == Robot_info.Robot_configuration)
                        valid = true;

            return valid;
        }
        /// <summary>
        /// chack if there is a new software version avialable
        /// </summary>
        public static void Check_for_software_update(string selected_esb = null, RobotType robotType = RobotType.None)
        {
            // Builds the update event from the given esb name and robot type and publishes it at
            // once; null and RobotType.None are passed through as they are.
            Publish(Get_Software_Update_Event(selected_esb, robotType));
        }
        #endregion
    }
}
