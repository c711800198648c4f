/*
 * Holds the shared state of a robot-control server as static fields, and the calls that read
 * EEPROM parameters, EEPROM strings, telemetry and analog data from a connected robot. The static
 * constructor creates the events, stopwatches, lists and flags, loads local settings, and only
 * then starts the connection and background worker threads. The public setters mostly follow one
 * pattern: they set an enable flag, start a stopwatch when enabling, and take an interval where -1
 * restores a default, 0 runs the action at once, and any other value becomes the new interval.
 * Each robot read resets or waits on a wait handle owned by Robot_api, retries on timeout, reads
 * the cached Robot_api.Response_info, and publishes the result as an event.
 */
using Server.API;
using Server.Events;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Prism.Events;
using System.IO.Ports;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MessageBoxImage = System.Windows.MessageBoxImage;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.CompilerServices;
using System.Net;
using System.Management;
using System.Windows;
using static Server.GlobalVariables;
using static System.Net.Mime.MediaTypeNames;
using static System.Net.WebRequestMethods;
using static Server.ExcelAPI;
using System.Runtime;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// Timeouts passed to WaitOne on Robot_api's wait handles, so they are in milliseconds.
        /// They rise from 200 to 500 to 1000, and each call picks one by how long its reply can
        /// take.
        /// </summary>
        public const int TIME_FOR_ROBOT_RESPONSE = 200;
        public const int SHORT_TIME_FOR_ROBOT_RESPONSE = 500;
        public const int LONG_TIME_FOR_ROBOT_RESPONSE = 1000;
        public const int MAX_LOST_CONNECTION_TO_ROBOT = 7;
        /// <summary>
        /// Defaults that the setters below restore when they are given -1 as the interval.
        /// Robot_check_connection chooses among the first three by connection state.
        /// </summary>
        private const int ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME = 2000;
        /// <summary>
        /// Equal to the connected default, but kept separate so Robot_check_connection can pick it
        /// for an Http_client connection.
        /// </summary>
        private const int ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME_REMOTE_ACCESS = 2000;
        /// <summary>
        /// Used when no robot is connected. At 100 against 2000 it is much shorter than the
        /// connected interval.
        /// </summary>
        private const int ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME = 100;
        private const int ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME = 10000;
        private const int ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME = 60000;
        private const int ROBOT_TELEMETRY_DEFAULT_TIME = 250;
        private const int ROBOT_ANALOG_DATA_DEFAULT_TIME = 200;
        private const int ROBOT_GET_MESSAGES_DEFAULT_TIME = 5000;


        /// <summary>
        /// Client_type is set to ClientType.Robotools in the static constructor.
        /// </summary>
        public static GlobalVariables.ClientType Client_type;
        public static int Project_id;
        public static GlobalVariables.UserType User_type;
        private static GlobalVariables.BackgroundThreadState Background_thread_state;
        private static List<GlobalVariables.BackgroundThreadState> Un_handeled_background_thread_state;
        private static int Backgrownd_thread_state_max_retry;
        public static bool Programming_mode;
        private static string Start_application_date_time;
        private static List<String> Notification_messages;
        private static List<String> Log_file_messages;
        private static string App_name;
        public static string App_version;
        public static GlobalVariables.DealerInfoType Dealer_info;
        private static string Log_file_last_row;
        /// <summary>
        /// Set to 0 in the static constructor.
        /// </summary>
        private static int Log_file_duplicated_row_count;
        public static bool Factory_deafult_is_on;
        
        #region class parameters
        #region API classs

        /// <summary>
        /// Indexed by (int)DeviceType. The constructor sizes it to the largest enum value plus one,
        /// so every value has a slot even when the enum values leave gaps. Slots start null until a
        /// device is registered.
        /// </summary>
        public static DeviceTypeAPI[] Devices;
        /// <summary>
        /// Keyed first by device type and then by robot type, each entry holding a list of API
        /// message commands.
        /// </summary>
        public static GlobalVariables.TwoKeyDictionary<GlobalVariables.DeviceType, GlobalVariables.RobotType, List<GlobalVariables.ApiMessageCommandType>> Api_messages;

        public static RobotAPI Robot_api;
        public static GlobalVariables.RobotInfoType Robot_info ;
        public static AteAPI Ate_api ; 
        public static DockingStationAPI Docking_station_api ;
        public static MultimeterAPI Multimeter_api ;

        public static Stopwatch Debuger_stopwatch;

        #endregion API classs

        #region threads

        private static System.Threading.Thread Connection_handler_thread;
        private static System.Threading.Thread Background_tasks_handler_thread;
        /// <summary>
        /// These handles are created signaled, and some are then reset in the constructor.
        /// Robot_connection_thread_pause_event and Client_up_pause_event start unsignaled, and
        /// Robot_background_thread_pause_event starts signaled.
        /// </summary>
        private static ManualResetEvent Robot_connection_thread_pause_event;
        private static ManualResetEvent Robot_background_thread_pause_event;
        private static ManualResetEvent Client_up_pause_event;
        /// <summary>
        /// An AutoResetEvent that the constructor creates signaled and then resets, so it starts
        /// unsignaled.
        /// </summary>
        public static AutoResetEvent Close_app_auto_reset_event;
        /// <summary>
        /// These stopwatches are started by the matching enable setters when a feature is switched
        /// on. Disabling a feature clears its flag but does not stop its stopwatch.
        /// </summary>
        static Stopwatch check_connection_stopwatch;
        static Stopwatch keep_alive_connector_connection_stopwatch;
        static Stopwatch reset_sleep_counter_stopwatch;
        static Stopwatch telemetry_connection_stopwatch;
        static Stopwatch analog_reading_connection_stopwatch;
        static Stopwatch get_robot_messages_stopwatch;
        /// <summary>
        /// Set by Robot_enable_periodic_communication together with the pause event.
        /// </summary>
        public static int Robot_connection_thread_delay_time;

        /// <summary>
        /// Captured in the static constructor. That runs on whichever thread first touches Manager,
        /// so this records that thread and not necessarily the UI thread.
        /// </summary>
        public static int main_thread_id;
        public static int outgoing_thread_id;
        public static int incoming_thread_id;

        #endregion  threads

        #region connection handle

        public static string Ble_selected_device ;
        public static bool Ble_dongle_driver_install;
        public static bool Wait_for_user_response;
        public static bool Wait_for_bit_result;
        public static bool Wait_for_production_procedure_result;
        public static bool Bit_time_out_reached;
        public static bool Is_bit_test ;
        /// <summary>
        /// Reset to SearchRobotComPortMode.all_ports both at start-up and on every
        /// Set_connection_type call.
        /// </summary>
        private static GlobalVariables.SearchRobotComPortMode Saerch_mode ;
        public static int Check_ftp_connection_timeout;
        private const int MAX_FTP_CONNECTION_TIMEOUT = 5;

        #endregion connection handle'

        public static List<GlobalVariables.MailConfigurationType> Mails_configuration ;
        public static GlobalVariables.MailConfigurationType Selected_mail_configuration ;
        public static MailAPI Send_feedback_mail_api ;
        public static List<RobotoolsTranslateUserType> Robotools_translate_users ;

        /// <summary>
        /// Created first in the static constructor, before any other initialization step runs.
        /// </summary>
        public static IEventAggregator EventAggregator;

        #endregion class parameters

        #region parameters

        public static DatabaseAPI Database_api;

        #region excel database

        public static string Application_local_folder_path ;
        public static string Http_server_folder_path ;
        public static string Http_server_user_name ;
        public static string Http_server_pass ;
        public static string Ftp_server_folder_path ;
        public static string Ftp_server_user_name ;
        public static string Ftp_server_pass ;
        public static string Local_testing_file_path ;
        public static List<string> Local_testing_file_columns ;
        static ExcelAPI Local_testing_excel ;
        public static int Local_testing_last_row ;

                #endregion excel database

        #region SQL database for remote access

        static List<GlobalVariables.DbTablesType> Db_tables_to_backup;
        static List<GlobalVariables.DbTablesType> Db_store_procedures_to_backup;
        static List<GlobalVariables.DbTablesType> Db_user_defined_tables_to_backup;
        static List<GlobalVariables.DbTablesType> Db_local_db_tables_to_upload;

        #endregion SQL database for remote access

        #region config params

        static List<HttpParamType> Http_server_dns_list;
        static List<FtpParamType> Ftp_server_dns_list;
        static List<SqlParamType> Sql_server_dns_list;
        static SqlParamType Local_sql_server_path;
        static List<string> Folders_to_download_from_remote_server;
        /// <summary>
        /// Starts as an empty dictionary from the constructor.
        /// </summary>
        public static Dictionary<string, string> Remote_server_files_to_download;

        #endregion config params

        #region ixviro analyzer and downloader ver params
        public static bool Ixviro_files_exist; 

        #endregion ixviro analyzer and downloader ver params

        #region Backup and renew communication params

        public static bool Local_db_tamplates_exist;

        const int RENEW_COMMUNICATION_RETRY_MAX = 3;
        const int RENEW_COMMUNICATION_TIME_INTERVAL = 30000;

        public static bool Network_connection;
        public static bool Work_offline;
        /// <summary>
        /// Starts at 0.
        /// </summary>
        public static int Renew_communication_retry;

        public static bool Remote_files_server_connection;
        public static bool Remote_sql_server_connection;
        public static bool Local_sql_server_connection;
        public static bool Priotity_connection;
        static Stopwatch Renew_network_communication_stopwatch;

        public static List<string> Local_Database_files_to_create;

        public static List<LocalDatabaseBackupType> Remote_sql_server_tables_to_backup;
        public static List<LocalDatabaseBackupType> Remote_sql_server_stored_procedures_to_backup;
        public static List<LocalDatabaseBackupType> Remote_sql_server_user_defined_tables_to_backup;

        public static List<LocalDatabaseBackupType> Local_sql_server_tables_to_upload;



        #endregion Backup and renew communication params

        #region Debug

        public static bool Excel_file_empty;
        public static bool Enable_excel_file;
        static ExcelAPI Debug_excel;
        static DataTable Debug_user_selection_table;
        static Dictionary<string, int> Sheets_name;
        public static List<DebugInfoType> Debug_selection_data_to_save;

        public static bool Debug_auto_start_enable ;
        public static bool Debug_show_params_window ;
        public static bool Debug_show_raw_data_window;
        public static bool Debug_show_selection_window;
        public static bool Debug_show_graph_window ;

        #endregion Debug

        #region Robot info
        static string software_version_local_full_path ;
        public static string last_mainboard_serial ;
        #endregion Robot info

        #region messages

        static List<string> Robot_messages ;

        private static List<string> Robot_system_failures;

        private static List<string> Robot_stop_resons;

        #endregion messages

        #region flags

        public static bool Search_robot_enable ;
        public static bool Robot_connector_keep_alive_enable ;
        public static bool Robot_reset_sleep_counter_enable ;
        public static bool Robot_connection_enable ;
        public static bool Robot_telemetry_enable ;
        public static bool Robot_analog_data_enable ;
        public static bool Robot_get_eeprom_params_enable ;
        public static bool Robot_get_eeprom_strings_enable ;
        public static bool Robot_get_setting_enable ;
        public static bool Robot_get_debug_enable ;
        public static bool Robot_get_messages_enable ;

        /// <summary>
        /// Only the check-connection, keep-alive and sleep-counter intervals are seeded in the
        /// constructor. The telemetry, analog and messages intervals stay at 0 until their setters
        /// run.
        /// </summary>
        public static int Robot_Check_connection_time ;
        public static int Robot_connector_keep_alive_time ;
        public static int Robot_reset_sleep_counter_time ;
        public static int Robot_get_messages_time ;
        public static int Robot_telemetry_time;
        public static int Robot_analog_data_time;
        public static bool Robot_sleep_mode_enable ;
        

        public static bool Download_ble_files_success ;
        #endregion flags
        #endregion parameters

        #region variables
        private static List<string> Search_robot_com_ports;
        /// <summary>
        /// Starts at 0 from the constructor.
        /// </summary>
        static int robot_lost_connection ;
#pragma warning restore IDE1006 // Naming Styles
#pragma warning restore IDE0044 // Add readonly modifier
        #endregion variables
#pragma warning restore IDE0052 // Remove unread private members
#pragma warning restore IDE0051 // Remove unused private members

        #region constructor

        /// <summary>
        /// The worker threads start last, after the events, stopwatches and flags below are created,
        /// since those threads touch them first.
        /// </summary>
        static Manager()
        {
            // Created before every other step, so anything later in this constructor that relies
            // on the aggregator finds it in place.
            EventAggregator = new EventAggregator();

            Enable_debug_excel_file(false);

            Client_type = ClientType.Robotools;
            App_name = string.Empty;
            // The timestamp format sorts in time order as text, for example
            // 2024.01.31_09.05.07.1234.
            Start_application_date_time = DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss.ffff");
            Log_file_messages = new List<string>();;

            // Each handle is constructed signaled. Those that must start blocked are reset right
            // after, which leaves only the background pause event signaled.
            Robot_connection_thread_pause_event = new ManualResetEvent(true);
            Robot_background_thread_pause_event = new ManualResetEvent(true);
            Robot_connection_thread_pause_event.Reset();
            Client_up_pause_event = new ManualResetEvent(true);
            Close_app_auto_reset_event = new AutoResetEvent(true);
            Close_app_auto_reset_event.Reset();
            Client_up_pause_event.Reset();

            check_connection_stopwatch = new Stopwatch();
            keep_alive_connector_connection_stopwatch = new Stopwatch();
            reset_sleep_counter_stopwatch = new Stopwatch();
            telemetry_connection_stopwatch = new Stopwatch();
            analog_reading_connection_stopwatch = new Stopwatch();
            Debuger_stopwatch = new Stopwatch();
            Renew_network_communication_stopwatch = new Stopwatch();
            get_robot_messages_stopwatch = new Stopwatch();

            Ixviro_files_exist = true;
            Search_robot_enable = false;
            Robot_connector_keep_alive_enable = false;
            Robot_reset_sleep_counter_enable = false;
            Robot_connection_enable = false;
            Robot_get_eeprom_params_enable = false;
            Robot_get_eeprom_strings_enable = false;
            Robot_get_setting_enable = false;
            Robot_get_debug_enable = false;
            Robot_get_messages_enable = false;

            Download_ble_files_success = true;


            Saerch_mode = SearchRobotComPortMode.all_ports;
            Log_file_duplicated_row_count = 0;

            // A static constructor runs once, on the first thread that uses the class, so this id
            // belongs to that thread.
            main_thread_id = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Remote_server_files_to_download = new Dictionary<string, string>();
            Local_Database_files_to_create = new List<string>();
            Remote_sql_server_tables_to_backup = new List<LocalDatabaseBackupType>();
            Remote_sql_server_stored_procedures_to_backup = new List<LocalDatabaseBackupType>();
            Remote_sql_server_user_defined_tables_to_backup = new List<LocalDatabaseBackupType>();
            Local_sql_server_tables_to_upload = new List<LocalDatabaseBackupType>();

            Renew_communication_retry = 0;

            // Only these three intervals get defaults here. Telemetry, analog data and messages
            // intervals keep the int default of 0 until a setter assigns them.
            Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME;
            Robot_connector_keep_alive_time = ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME;
            Robot_reset_sleep_counter_time = ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME;
            robot_lost_connection = 0;
            last_mainboard_serial = null;

            Clear_notification();
            Excel_file_empty = true;
            Check_ftp_connection_timeout = 0;

            Api_messages = new TwoKeyDictionary<DeviceType, RobotType, List<ApiMessageCommandType>>();
            // Example: if the largest DeviceType value is 3, the array has 4 slots, indices 0 to
            // 3.
            Devices = new DeviceTypeAPI[Enum.GetValues(typeof(DeviceType)).Cast<int>().Max() + 1];
            Robot_info = new RobotInfoType();
            Ble_selected_device = string.Empty;
            // Starts true, while the BIT and production-procedure waits start false.
            Wait_for_user_response = true;
            Wait_for_bit_result = false;
            Wait_for_production_procedure_result = false;
            Is_bit_test = false;

            Search_robot_com_ports = new List<string>();

            // The settings checks and loads run before the threads start, so Server_settings and
            // the dealer info are assigned before either worker runs.
            Check_for_user_setting_exist();
            Validate_local_Folders();
            Load_dealer_info();
            Server_settings = Get_server_settings_info();

            New_translation_keys = new List<TranslationRowType>();

            RobotState.Robot_sensors_state = new Dictionary<int, double>();

            // The threads start last, once the events and state they wait on exist.
            Connection_handler_thread = new System.Threading.Thread(() => Connection_handler()) { IsBackground = true, Name = "Manager connection thread" };
            // Both threads have IsBackground set, so they do not keep the process alive once all
            // foreground threads have ended.
            Connection_handler_thread.Start();

            Background_tasks_handler_thread = new System.Threading.Thread(() => Background_tasks_handler()) { IsBackground = true, Name = "Manager Background thread" };
            Background_tasks_handler_thread.Start();
        }
        #endregion constructor

        #region API Manager related calls (requests)

        #region Robot API

        #region robot initial 
        /// <summary>
        /// Sets Robot_connection_enable and starts the check stopwatch when enabling. With -1 it
        /// picks an interval from state: 2000 when connected over Http_client or another link, 100
        /// when not connected. With 0 it probes at once and leaves the interval unchanged. Any
        /// other value becomes the interval.
        /// </summary>
        public static void Robot_check_connection(bool check_connection_enable, int check_connection_time = -1)
        {
            Robot_connection_enable = check_connection_enable;

            if (check_connection_enable)
                check_connection_stopwatch.Start();

            if (check_connection_time == -1)
            {
                if (Robot_info.Is_connected)
                {
                    // Reached only when Robot_info reports a connection, and at that point
                    // Robot_api must already be assigned.
                    if (Robot_api.Get_robot_connection_type() == ConnectionType.Http_client)
                    {// remote access connection uses its own interval
                        Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME_REMOTE_ACCESS;
                    }
                    else
                        Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME;
                }
                else
                    Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME;
            }
            else if (check_connection_time == 0)
            {
                // The immediate probe asks for the robot type with a 500 ms wait. A result of None
                // clears the stored robot type through Set_robot_type.
                if (Robot_get_type(true, SHORT_TIME_FOR_ROBOT_RESPONSE) == RobotType.None) // check connction to robot
                {
                    Set_robot_type(RobotType.None, null, true);
                }
            }
            else  Robot_Check_connection_time = check_connection_time;
        }
        /// <summary>
        /// Passing true signals Robot_connection_thread_pause_event and false resets it, so any
        /// WaitOne on that handle blocks while it is reset. The delay is stored in either case.
        /// </summary>
        public static void Robot_enable_periodic_communication(bool robot_communication_disable, int disable_time = 0)
        {
            if (robot_communication_disable) Robot_connection_thread_pause_event.Set();
            else Robot_connection_thread_pause_event.Reset();
            Robot_connection_thread_delay_time = disable_time;
        }
        /// <summary>
        /// -1 restores the 10000 default, 0 sends one keep-alive through Robot_api at once without
        /// touching the interval, and any other value becomes the interval.
        /// </summary>
        public static void Robot_enable_keep_alive(bool connector_keep_alive_enable, int connector_keep_alive_time = -1)
        {
            Robot_connector_keep_alive_enable = connector_keep_alive_enable;
            if (connector_keep_alive_enable)
                keep_alive_connector_connection_stopwatch.Start();

            if (connector_keep_alive_time == -1)
                Robot_connector_keep_alive_time = ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME;
            else if (connector_keep_alive_time == 0)
                Robot_api.Robot_connector_keep_alive();
            else
                Robot_connector_keep_alive_time = connector_keep_alive_time;
        }
        /// <summary>
        /// Same scheme as keep-alive. -1 restores the 60000 default, 0 resets the robot's sleep
        /// counter at once, and any other value is stored.
        /// </summary>
        public static void Robot_reset_sleep_counter(bool reset_sleep_enable, int reset_sleep_time = -1)
        {
            Robot_reset_sleep_counter_enable = reset_sleep_enable;
            if (reset_sleep_enable)
                reset_sleep_counter_stopwatch.Start();
            if (reset_sleep_time == -1)
                Robot_reset_sleep_counter_time = ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME;
            else if (reset_sleep_time == 0)
                Robot_api.Robot_reset_sleep_counter();
            else
                Robot_reset_sleep_counter_time = reset_sleep_time;
        }
        /// <summary>
        /// A null flag leaves Robot_telemetry_enable unchanged, so a caller can change only the
        /// interval. With 0 it requests telemetry once and discards the result.
        /// </summary>
        public static void Robot_enable_telemetry(bool? telemetry_enable = null, int telemetry_time = -1)
        {
            if (telemetry_enable != null)
            {
                Robot_telemetry_enable = (bool)telemetry_enable;
                if ((bool)telemetry_enable)
                    telemetry_connection_stopwatch.Start();
            }
            if (telemetry_time == -1)
                Robot_telemetry_time = ROBOT_TELEMETRY_DEFAULT_TIME;
            else if (telemetry_time == 0)
                Get_robot_telemetry();
            else
                Robot_telemetry_time = telemetry_time;
        }
        /// <summary>
        /// Unlike telemetry, the flag here is not nullable, so every call overwrites
        /// Robot_analog_data_enable.
        /// </summary>
        public static void Robot_enable_analog_data(bool analog_data_enable, int analog_data_time = -1)
        {
            Robot_analog_data_enable = analog_data_enable;
            if (analog_data_enable)
                analog_reading_connection_stopwatch.Start();
            if (analog_data_time == -1)
                Robot_analog_data_time = ROBOT_ANALOG_DATA_DEFAULT_TIME;
            else if (analog_data_time == 0)
                Get_robot_analog_data();
            else
                Robot_analog_data_time = analog_data_time;
        }
        /// <summary>
        /// Raises the flag and signals the background pause event. Get_robot_settings clears the
        /// flag again only after strings, default values and values have all been received.
        /// </summary>
        public static void Robot_enable_get_settings()
        {
            Robot_get_setting_enable = true;
            Robot_background_thread_pause_event.Set();
        }
        /// <summary>
        /// The GeneralEvent is published whether or not a robot is connected. The robot is sent the
        /// new setting, and the call logged, only while connected. The compiler fills caller_name
        /// with the calling member's name.
        /// </summary>
        public static void Robot_debug_enable(bool robot_get_debug_enable, [CallerMemberName] string caller_name = null)
        {
            Robot_get_debug_enable = robot_get_debug_enable;
            Publish(new GeneralEvent(Robot_get_debug_enable));
            if (Robot_info.Is_connected)
            {
                Robot_api.debug_enable_disable(robot_get_debug_enable);
                Logger.Log.InfoFormat("Set Robot Debug Bitmap caller_name - {0}, Robot Type = {1} , Value = {2}", caller_name, Robot_info.Robot_type, robot_get_debug_enable);
            }
        }
        /// <summary>
        /// A null flag leaves Robot_get_messages_enable unchanged. Here 0 is tested before -1, with
        /// the same effect as in the other setters.
        /// </summary>
        public static void Robot_get_user_messages_enable(bool? robot_get_user_messages_enable = null, int get_user_messages_time = -1)
        {
            if (robot_get_user_messages_enable != null)
            {
                Robot_get_messages_enable = (bool)robot_get_user_messages_enable;
                if ((bool)robot_get_user_messages_enable)
                    get_robot_messages_stopwatch.Start();
            }
            if (get_user_messages_time == 0)
                Robot_api.Robot_get_user_messages();
            else if (get_user_messages_time == -1)
                Robot_get_messages_time = ROBOT_GET_MESSAGES_DEFAULT_TIME;
            else
                Robot_get_messages_time = get_user_messages_time;
        }
        /// <summary>
        /// Disconnects the current link before switching, clears the chosen BLE device, stores the
        /// new type on both the device slot and Robot_api, and clears the robot type. The device
        /// slot must hold a RobotAPI for the first cast to succeed.
        /// </summary>
        public static void Set_connection_type(ConnectionType connection_type, DeviceType device_type = DeviceType.Robot)
        {
            (Devices[(int)device_type] as RobotAPI).Communication_device.Disconnect();
            Ble_selected_device = string.Empty;
            Devices[(int)device_type].Connection_type = connection_type;
            Robot_api.Set_Connection_Type(Devices[(int)device_type].Connection_type);
            Set_robot_type(RobotType.None, null, true);
            Saerch_mode = SearchRobotComPortMode.all_ports;

            if (connection_type == ConnectionType.BLE)
            {
                try
                {
                    // For BLE, the user is warned when the PC's Bluetooth is off, and the BLE
                    // device is disconnected again. Any exception here goes to Catch_exception and
                    // does not stop the rest of the switch.
                    if (!Is_ble_enabled())
                    {
                        Show_user_message("Bluetooth connection", "The PC Bluetooth device manager is off, Please turn ON.");
                    }
                    if (device_type == DeviceType.Robot)
                        (((Devices[(int)device_type] as RobotAPI).Communication_device) as BLE).Disconnect();
                    Ble_selected_device = string.Empty;
                }
                catch (Exception error)
                {
                    Catch_exception(error);
                }
            }
            Get_all_ports();
            Logger.Log.InfoFormat("Set Connection Type {0}", connection_type);            
            // The enum is saved as an int. Get_connection_type casts it back when the device slot
            // is empty.
            Server.Properties.Settings.Default.User_connection_type = connection_type.GetHashCode();

            Server.Properties.Settings.Default.Save();
            Server.Properties.Settings.Default.Upgrade();

        }
        /// <summary>
        /// Returns the live type when the device slot exists and otherwise falls back to the saved
        /// setting. When the slot is null, the log line shows NULL followed by the saved number.
        /// </summary>
        public static ConnectionType Get_connection_type(DeviceType device_type = DeviceType.Robot)
        {
            Logger.Log.InfoFormat("Get Connection Type {0}", Devices[(int)device_type] != null ? Devices[(int)device_type].Connection_type.ToString() : "NULL" + Server.Properties.Settings.Default.User_connection_type);
            if (Devices[(int)device_type] != null)
                return Devices[(int)device_type].Connection_type;
            else
                return (ConnectionType)Server.Properties.Settings.Default.User_connection_type;
        }
        #endregion robot initial 

        #region robot commands
       
        #region Get Eeprmo

        /// <summary>
        /// Reads the string cached from the last Eeprom_string_get response. No request goes to the
        /// robot.
        /// </summary>
        public static string Get_robot_eeprom_string_value_by_id(int parameter_id)
        {
            return Robot_api.Response_info[Get_api_message_id("Eeprom_string_get")].api_parameters[parameter_id].parameter_string;
        }

        /// <summary>
        /// Makes up to two single-parameter requests. It returns the value stored in
        /// RobotAPI.Requested_eeprom_param_value on success, or -1 when no reply came.
        /// </summary>
        public static long Get_robot_eeprom_parameter_value_by_index(short param_index, bool get_default = false)
        {
            if (Get_robot_eeprom_parameter_by_index(param_index, 2, get_default))
            {
                return RobotAPI.Requested_eeprom_param_value;
            }
            else return -1;
        }
        /*
         * Name: Get_robot_eeprom_parameter_by_index
         * Info: Get eeprom parameter from robot, 
         */
        public static bool Get_robot_eeprom_parameter_by_index(short param_index, int max_retries = 2, bool get_default = false)
        {
            bool received_all_params = false;
            // Each pass sends one request and waits up to 200 ms. With the default of 2 the method
            // gives up after two timeouts, about 400 ms. A max_retries of 0 or less returns false
            // without sending anything.
            while (!received_all_params && max_retries > 0)
            {
                if (get_default)
                    Robot_api.Robot_get_eeprom_default_param(param_index);
                else
                    Robot_api.Robot_get_eeprom_param(param_index);
                if (Robot_api.Eeprom_params_received.WaitOne(TIME_FOR_ROBOT_RESPONSE))
                {
                    // A parameter id missing from the robot's name table is published with an
                    // empty name.
                    string parameter_name = Get_robot_eeprom_param_names().ContainsKey(param_index) ? Get_robot_eeprom_param_names()[param_index] : string.Empty;
                    Publish(new EepromParameterResponseEvent(param_index, RobotAPI.Requested_eeprom_param_value, parameter_name));
                    received_all_params = true;
                    break;
                }
                max_retries--;
            }
            return received_all_params;
        }
        public static bool Get_robot_eeprom_parameters(bool get_default_params = false, short first_param_index = 0, short last_param_index = -1, int max_retries = 20, int wait_for_param_recive = TIME_FOR_ROBOT_RESPONSE)
        {
            bool received_all_params = true;
            short number_of_params_received = 0;
            // With -1 the count is asked of the robot below. Otherwise last_param_index is taken
            // as the last id wanted, counted inclusively.
            short number_of_params_to_receive = last_param_index;
            int retry = max_retries;
            Logger.Log.InfoFormat("Start, get default = {0}", get_default_params);

            if (last_param_index == -1) // check how many params the robot has
            {
                // Resetting before the request keeps a leftover signal from an earlier reply from
                // being taken as this answer.
                Robot_api.Api_params_returned.Reset();
                Robot_miscellaneous("eeprom_param_id_number", null, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                if (Robot_api.Api_params_returned.WaitOne(SHORT_TIME_FOR_ROBOT_RESPONSE))
                {
                    number_of_params_to_receive = (short)Robot_api.Response_info[Get_api_message_id("Miscellaneous")].api_parameters[Get_index_of_enum_value("MiscellaneousEepromParameterType", "eeprom_param_number")].parameter;
                    Number_of_eeproms_in_robot = number_of_params_to_receive;
                }
                else
                {
                    // On timeout, the largest EepromParameterId value stands in for the count, and
                    // Number_of_eeproms_in_robot is left unchanged.
                    number_of_params_to_receive = (short)Get_max_value_of_enum("EepromParameterId");
                }
                // The list is expected to hold ids 0 through the count inclusive. Example: a count
                // of 100 needs 101 entries, and any other size triggers re-initialisation.
                if (Eeprom_param_values.Count != number_of_params_to_receive + 1)
                    Robot_api.Init_eeprom_param_values(number_of_params_to_receive);
            }

            int get_eeprom_params_id = Get_api_message_id("eeprom_params_get");
            if (get_default_params)
            {
                get_eeprom_params_id = Get_api_message_id("eeprom_default_params_get");
            }
            // Loops until every id from first to the count inclusive is received. Example: first 0
            // and count 100 need 101 params. The max_retries budget is shared by the whole read,
            // not reset per chunk.
            while (number_of_params_received < number_of_params_to_receive - first_param_index + 1 && retry != 0) // get robot params 
            {
                // Requests go out in chunks of at most 35 params past the start, capped at the total.
                // Example: with 80 received out of 100 from 0, the next chunk runs up to 100, not 115.
                short last_param_sent = (short)(Math.Min(first_param_index + number_of_params_received + 35, number_of_params_to_receive));
                Robot_api.Robot_get_eeprom_params(get_eeprom_params_id,
                                                  (short)(first_param_index + number_of_params_received),
                                                  last_param_sent, get_default_params, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                if (Robot_api.Eeprom_params_received.WaitOne(LONG_TIME_FOR_ROBOT_RESPONSE))
                {
                    // In the reply, element 0 holds how many values follow. Values sit at elements
                    // 1 to len and map to ids starting at first_param_index plus
                    // number_of_params_received.
                    int len = (int)Robot_api.Response_info[get_eeprom_params_id].api_parameters[0].parameter;
                    // Progress, as the last sent id out of the total, is published only for
                    // Http_client connections.
                    if (Devices[0].Connection_type == ConnectionType.Http_client) // update progress bar during remote access
                    {
                        string message = get_default_params ? "Get EEprom Default Param: " : "Get EEprom Param: ";
                        Publish(new RemoteAccessEvent(Robot_api.Communication_device.Is_open(), "", 0, "", true, message + last_param_sent.ToString() + @"\" + number_of_params_to_receive.ToString(), number_of_params_to_receive, last_param_sent));
                    }
                    // A short reply costs a retry, but its values are still stored and counted.
                    if (len < last_param_sent - first_param_index - number_of_params_received)
                    {
                        retry--;
                    }

                    // load param params for number_of_params
                    for (int parameter_index = 0; parameter_index < len; parameter_index++) // index 0 holds number of parameters in the response message
                    {
                        int parameter_value = (int)Robot_api.Response_info[get_eeprom_params_id].api_parameters[parameter_index + 1].parameter;
                        // Matched by Parameter_id, so a returned id with no list entry is skipped.
                        int list_index = Eeprom_param_values.FindIndex(x => x.Parameter_id == first_param_index + number_of_params_received + parameter_index);
                        if (list_index != -1)
                        {
                            if (get_default_params)
                            {
                                Eeprom_param_values[list_index].Parameter_default_value = parameter_value;

                            }
                            else
                            {
                                Eeprom_param_values[list_index].Parameter_value = parameter_value;
                            }
                        }
                    }
                    number_of_params_received += (short)len;
                    Thread.Sleep(20);
                }
                else
                {
                    retry--;
                }
            }
            // Success means received is at least the count minus first plus one, the same total
            // the loop aimed for.
            if (number_of_params_received <= number_of_params_to_receive - first_param_index) received_all_params = false;
            Logger.Log.InfoFormat("Get EEprom String -  Param Finish - {0}", received_all_params.ToString());
            return received_all_params;
        }

        /// <summary>
        /// Returns at once when no robot is connected, leaving the flags unchanged. Otherwise it
        /// reads strings, then default values, then values, with 30 ms pauses between steps, and
        /// saves user settings.
        /// </summary>
        private static void Get_robot_settings(int wait_for_param_recive = TIME_FOR_ROBOT_RESPONSE, int wait_for_string_recive = LONG_TIME_FOR_ROBOT_RESPONSE)
        {

            if (!Robot_info.Is_connected)
            {
                return;
            }
            Received_all_robot_settings = false;
            // Used as the inclusive last string index.
            int number_of_eeprom_strings_to_receive = Get_max_value_of_enum("EepromStringId");
            Publish(new EepromParametersResponseEvent(Robot_api.Response_info, Eeprom_param_values, Received_all_robot_settings, true, true));
            Thread.Sleep(30);
            bool received_all_strings = Get_robot_eeprom_strings(0, number_of_eeprom_strings_to_receive, wait_for_string_recive);
            Thread.Sleep(30);
            bool received_all_default_params = Get_robot_eeprom_parameters(true, 0, -1, 20, wait_for_param_recive);
            Thread.Sleep(30);
            bool received_all_params = Get_robot_eeprom_parameters(false, 0, -1, 20, wait_for_param_recive);
            Thread.Sleep(30);
            bool save_user_settings = Save_user_setting();
            // The flag is cleared only when all three reads succeed. After any failure
            // Robot_get_setting_enable stays set.
            if (received_all_strings & received_all_params & received_all_default_params)
            {
                Received_all_robot_settings = true;
                Robot_get_setting_enable = false;
            }
            Publish(new EepromParametersResponseEvent(Robot_api.Response_info, Eeprom_param_values, Received_all_robot_settings, true, false));
        }

        #endregion Get Eeprom

        #region Get AnalogData

        private static void Get_robot_analog_data()
        {
            Robot_api.Api_params_returned.Reset();
            Robot_api.Robot_get_analog_data();
            // The wait result is discarded, so after a timeout the event still publishes whatever
            // Response_info already held.
            _ = Robot_api.Api_params_returned.WaitOne(TIME_FOR_ROBOT_RESPONSE);

            Publish(new AnalogDataResponseEvent(Robot_api.Response_info, Analog_data_dictionary));
        }
        #endregion Get AnalogData

        #region Get Telemetry

        /// <summary>
        /// Without a new request, returns the value cached from the last telemetry reply.
        /// </summary>
        public static long Get_robot_telemetry_by_index(int index, bool send_new_request_to_robot = false)
        {
            if (send_new_request_to_robot)
            {
                int retry = 0;
                // Get_robot_telemetry is called up to 11 times. The method returns -1 whenever the
                // counter reached 10.
                while (!Get_robot_telemetry() && retry < 10)
                {
                    retry++;
                }
                if (retry == 10)
                {
                    return -1;
                }
            }
            // The telemetry slot in Response_info is found by the position of "Telemetry" in
            // ApiMessageId.
            return Robot_api.Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry")].api_parameters[index].parameter;

        }
        /// <summary>
        /// Returns false when no robot is connected, on a 500 ms timeout, or when reading
        /// software_version_test_id throws. The event is published only on success.
        /// </summary>
        public static bool Get_robot_telemetry()
        {
            if (Robot_info.Is_connected)
            {
                Robot_api.Api_params_returned.Reset();
                Robot_api.Robot_get_telemetry();
                if (Robot_api.Api_params_returned.WaitOne(SHORT_TIME_FOR_ROBOT_RESPONSE))
                {
                    try
                    {
                        Robot_info.Software_test_id = (int)Robot_api.Response_info[2].api_parameters[Telemetry_data_dictionary["software_version_test_id"]].parameter;
                        Publish(new TelemetryResponseEvent(Robot_api.Response_info, Telemetry_data_dictionary));
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else return false;
            }
            else return false;
        }

        #endregion Get Telemetry

        #region Get Eeprom String

        /// <summary>
        /// Requests each string id from first to last inclusive, one at a time. A -1 last index
        /// means the largest EepromStringId value.
        /// </summary>
        private static bool Get_robot_eeprom_strings(int first_string_index = 0, int last_string_index = -1, int wait_for_string_recive = LONG_TIME_FOR_ROBOT_RESPONSE)
        {
            Logger.Log.InfoFormat("Start to get strings, first index = {0}", first_string_index);
            bool robot_eeprom_strings_succesed = true;
            if (last_string_index == -1)
            {
                last_string_index = Get_max_value_of_enum("EepromStringId");
            }

            for (int index = first_string_index; index <= last_string_index; index++)
            {
                int retry = 4;
                // Stops the loop once the robot or its port, or a BLE link, is down. Strings not
                // yet requested are not counted as failures.
                if (!Robot_info.Is_connected || !Robot_api.Communication_device.Is_open())
                {
                    break;
                }
                if (Get_connection_type(DeviceType.Robot) == ConnectionType.BLE && !(Robot_api.Communication_device as BLE).Is_Connect())
                {
                    break;
                }

                // Clears any signal left by an earlier reply before the next request.
                Robot_api.Eeprom_str_recived_auto_reset_event.Reset();

                // A string counts only when the request reports success and the reply's id matches
                // the index. Up to five requests go out per string, and the string is marked
                // failed once the counter reaches 0.
                while ((!Robot_api.Robot_get_eeprom_string(index, true, wait_for_string_recive) || Robot_api.Received_string_id != index) && retry > 0)
                {
                    Robot_api.Eeprom_str_recived_auto_reset_event.Reset();
                    retry--;
                }
                if (Devices[0].Connection_type == ConnectionType.Http_client)
                {
                    Publish(new RemoteAccessEvent(Robot_api.Communication_device.Is_open(), "", 0, "", true, "Recive EEprom Strings: " + index.ToString() + "/" + last_string_index.ToString(), last_string_index, index)); // update progress bar during remote access
                }
                if (retry == 0)
                {
                    Logger.Log.FatalFormat("Get EEprom string FAIL on string number {0}", index);
                    robot_eeprom_strings_succesed = false;
                }
            }
            // The serial comes from the cached string response. If the lookup throws, the event is
            // not published, the log shows the previous serial, and the exception goes to
            // Catch_exception.
            try
            {
                Robot_info.Robot_serial_number = Robot_api.Response_info[Get_api_message_id("Eeprom_string_get")].api_parameters[Eeprom_string_dictionary["API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER"]].parameter_string;
                Publish(new EepromStringResponseEvent(Robot_api.Response_info, Eeprom_string_dictionary, robot_eeprom_strings_succesed));
                Logger.Log.InfoFormat("Get Robot Serial {0}", Robot_info.Robot_serial_number);
            }
            
            catch (Exception error)
            {
                Logger.Log.ErrorFormat("Get Robot Serial Failed on {0}", Robot_info.Robot_serial_number);
                Catch_exception(error);
            }
            Logger.Log.InfoFormat("All EEprom String loaded - {0}", robot_eeprom_strings_succesed);

            return robot_eeprom_strings_succesed;
        }
        #endregion Get Eeprom String

        #region Get more params from Robot

        /// <summary>
        /// Returns null while no robot is connected.
        /// </summary>
        public static RobotInfoType Get_robot_info()
        {
            if (Robot_info.Is_connected)
                return Robot_info;
            else
                return null;
        }
        public static int Get_robot_configuration()
        {
            return Robot_info.Robot_configuration;
        }
        public static void Get_robot_debug_misc_bitmap()
        {
            Robot_api.Robot_get_debug_misc_bitmap();
        }
        /// <summary>
        /// Enum.Parse throws for a name that is not in the device's ApiMessageId enum.
        /// </summary>
        public static int Get_api_message_id(string name, DeviceType device_type = DeviceType.Robot)
        {
            return (int)Enum.Parse(Api_message_id_type(device_type), name);
        }
        /// <summary>
        /// Enum.GetName returns null when no member has this value.
        /// </summary>
        public static string Get_api_message_id(int value, DeviceType device_type = DeviceType.Robot)
        {
            return Enum.GetName(Api_message_id_type(device_type), value);
        }
        // All 0xAA-framed devices number their messages alike, so before a robot is registered the
        // rigs' RobotAPI code reads the ids of the first such device.
        static Type Api_message_id_type(DeviceType device_type)
        {
            // The "+" is reflection syntax for a nested type, so this resolves the ApiMessageId
            // enum nested in the device class. First throws if no slot holds a RobotAPI.
            return Type.GetType((Devices[(int)device_type] ?? Devices.First(d => d is RobotAPI)).GetType().FullName + "+ApiMessageId");

        }
        /// <summary>
        /// Delegates to Robot_api, so it needs Robot_api to be assigned.
        /// </summary>
        public static Dictionary<int, string> Get_robot_eeprom_param_names()
        {
            return Robot_api.Get_eeprom_param_names();
        }
        #endregion Get more params from Robot


        #endregion robot commands

        #endregion Robot API
        #region Transport API
        #endregion Transport API

        #endregion API Manager related calls (requests)
    }
}
