/*
 * Gathers the server's shared definitions in one static class: byte offsets and codes for robot
 * packets, robot state and charge-stage codes, and folder, database, table, column and
 * stored-procedure names. It also holds server settings read from application configuration and
 * the data types that carry tests, BITs, debug data and robot information. Static lists and
 * dictionaries are declared here without values; code elsewhere fills and reads them, so each is
 * null until assigned. Fields with initializers are set once, in the order written, when the type
 * initializes, while consts are compiled into their callers. OutgoingPacketsQueue is the one piece
 * of real logic: producers enqueue packets, and methods let a sender pick by priority, test expiry
 * and dequeue, with a per-queue mutex guarding the list and an event to wake the sender.
 */
using CsvHelper;
using Google.Protobuf;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Server.API;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static Server.GlobalVariables.RobotState;

namespace Server
{
    /// <summary>
    /// A static container reached as GlobalVariables.X or through its nested type names. Its static
    /// field initializers run once, in textual order, the first time a non-const static member is
    /// touched. A throw in any of them, such as the port parse further down, leaves the whole class
    /// unusable through TypeInitializationException. Reading a const does not trigger that
    /// initialization because the compiler copies const values into the calling code.
    /// </summary>
    public static class GlobalVariables
    {
        #region Strings

        /// <summary>
        /// Custom .NET date-time patterns. dd and MM are zero-padded day and month, yyyy is the
        /// four-digit year and HH is a 24-hour hour, so a quarter past two in the afternoon prints
        /// as 14:15. The '/' and ':' are not literal characters: .NET replaces them with the
        /// current culture's date and time separators, so both formatting and parsing with these
        /// patterns depend on the culture in effect.
        /// </summary>
        public const string DATE_TIME_FORMAT = "dd/MM/yyyy HH:mm";
        public const string TIME_FORMAT = "HH:mm";
        public const string DATE_FORMAT = "dd/MM/yyyy";

        #endregion Strings


        #region Zone
        public const int DEBUG_MAX_PARAM = 150;

        public const string DEBUG_SAVED_USER_SELECTED_NAME = "User Selection";
        public const string DEBUG_SAVED_TIME_STAMP_NAME = "Time Stamp";

        /// <summary>
        /// Front wire states take values 0 to 3 in the low two bits: 0 is both sides inside, 1
        /// left, 2 right and 3 both outside. Because 3 equals 1 | 2, left and right can also be
        /// tested as separate bits of the same value.
        /// </summary>
        public const int WIRE_STATE_ALL_INSIDE = 0;
        public const int WIRE_STATE_LEFT = 1;
        public const int WIRE_STATE_RIGHT = 2;
        public const int WIRE_STATE_ALL_OUTSIDE = 3;

        /// <summary>
        /// Rear wire states repeat the front pattern shifted four bits up (0x10, 0x20 and 0x30 are
        /// 1, 2 and 3 times 16), so they never overlap the front values. A front LEFT of 0x01
        /// combined with a rear RIGHT of 0x20 gives 0x21, and masking with 0x03 and 0x30 recovers
        /// each half. Both ALL_INSIDE values are 0, so a plain 0 means inside on both.
        /// </summary>
        public const int REAR_WIRE_STATE_ALL_INSIDE = 0;
        public const int REAR_WIRE_STATE_LEFT = 0x10;
        public const int REAR_WIRE_STATE_RIGHT = 0x20;
        public const int REAR_WIRE_STATE_ALL_OUTSIDE = 0x30;

        /// <summary>
        /// Side codes 0 and 1, and below them wire-type codes 0 and 1; being zero-based positions,
        /// each pair fits an array of length two.
        /// </summary>
        public const int ROBOT_DEFINE_LEFT = 0;
        public const int ROBOT_DEFINE_RIGHT = 1;

        public const int ROBOT_WIRE_TYPE_FRONT = 0;
        public const int ROBOT_WIRE_TYPE_REAR = 1;
        /// <summary>
        /// Shared tables with no initializer. Each is null until other code assigns it, so readers
        /// have to allow for null. The bool and int declared with them start false and 0.
        /// </summary>
        public static List<UserSettingType> User_settings_dictionary;
        /// <summary>
        /// Name-to-number dictionaries. Reading one with the indexer throws KeyNotFoundException
        /// for a name that is not present; TryGetValue returns false instead.
        /// </summary>
        public static Dictionary<string, int> Telemetry_data_dictionary;
        public static Dictionary<string, int> Eeprom_string_dictionary;
        public static Dictionary<string, int> Analog_data_dictionary;
        public static List<APIEepromParameterType> Eeprom_param_values;
        public static bool Received_all_robot_settings;
        public static int Number_of_eeproms_in_robot;
        /// <summary>
        /// Holds no settings object until one is stored; Last_used_com_ports inside it is not
        /// created by the class either.
        /// </summary>
        public static ServerSettingsInfo Server_settings;

        /// <summary>
        /// Reason and message tables. Most of their entry types carry a RobotType field, so one
        /// list can hold rows for several robot types and be filtered by it; EdgeEndReason carries
        /// only an ID and text.
        /// </summary>
        public static List<RobotUserMessageType> Robot_user_messages;
        public static List<EdgeEndReason> Robot_edge_end_reasons;
        public static List<NoDepartReason> Robot_no_depart_reasons;
        public static List<EdgeNearWireEndReason> Robot_edge_near_wire_end_reasons;
        public static List<RobotStopReason> Robot_stop_reasons;
        public static List<ZonesAreaType> Robot_zones_area;

        public static List<DebugInfoType> Debug_info_Table;

        /// <summary>
        /// Value that fills the start byte at index 0 in both packet layouts below; 0xAA is the
        /// alternating bit pattern 10101010.
        /// </summary>
        public const int API_MSG_PREAMBLE = 0xAA;

        /// <summary>
        /// Byte offsets in a short packet: the start byte at 0, a single size byte at 1, then type
        /// and ID, then two indication bytes at 4 and 5. Message-specific fields begin at 6, as the
        /// API_MSG_TYPE_*_INDEX constants below show.
        /// </summary>
        public const int COM_PACKET_INDEX_START_BYTE = 0;
        public const int COM_PACKET_INDEX_MESSAGE_SIZE = 1;
        public const int COM_PACKET_INDEX_MESSAGE_TYPE = 2;
        public const int COM_PACKET_INDEX_MESSAGE_ID = 3;
        public const int COM_PACKET_INDEX_INDICATION_1 = 4;
        public const int COM_PACKET_INDEX_INDICATION_2 = 5;

        /// <summary>
        /// Byte offsets in a long packet: a format byte at 1, a size spread over bytes 2 and 3 so
        /// it can exceed 255, a device type at 4 and data from byte 8 on. Here the ID sits at 5 and
        /// the indications at 6 and 7, two places later than in the short layout, so reading one
        /// layout with the other's indexes yields shifted fields.
        /// </summary>
        public const int COM_LONG_PACKET_INDEX_START_BYTE = 0;
        public const int COM_LONG_PACKET_INDEX_MESSAGE_FORMAT = 1;
        public const int COM_LONG_PACKET_INDEX_MESSAGE_SIZE_1 = 2;
        public const int COM_LONG_PACKET_INDEX_MESSAGE_SIZE_2 = 3;
        public const int COM_LONG_PACKET_INDEX_DEVICE_TYPE = 4;
        public const int COM_LONG_PACKET_INDEX_MESSAGE_ID = 5;
        public const int COM_LONG_PACKET_INDEX_INDICATION_1 = 6;
        public const int COM_LONG_PACKET_INDEX_INDICATION_2 = 7;
        public const int COM_LONG_PACKET_INDEX_START_DATA = 8;

        /// <summary>
        /// Payload offsets in short packets, just after the indication bytes at 4 and 5. An A2D
        /// message has its reading number at 6 and its readings from 7, while a BIT result and an
        /// EEPROM parameter value each start at 6.
        /// </summary>
        public const int API_MSG_TYPE_A2D_INDEX_A2D_READING_NUMBER = 6;
        public const int API_MSG_TYPE_A2D_INDEX_A2D_READINGS = 7;
        public const int API_MSG_TYPE_BIT_INDEX_BIT_RESULT = 6;
        public const int API_MSG_TYPE_EEPROM_PARAM_GET_INDEX_PARAM_VALUE = 6;
        public const int API_MSG_TYPE_REAL_TIME_GRAPH = 7;
        public const int API_MSG_TYPE_DEBUG_STR = 9;
        public const int API_MSG_TYPE_DEBUG_DATA = 10;

        /// <summary>
        /// Typed as byte, unlike most neighbouring codes, so they match byte fields such as
        /// TestCommand.Sub_api_message_type without conversion; the three values 30, 31 and 32 are
        /// consecutive.
        /// </summary>
        public const byte API_MSG_TYPE_UART = 30;
        public const byte API_MSG_TYPE_MOBILE_APPLICATION = 31;
        public const byte API_MSG_TYPE_BLUETOOTH = 32;
        public const int API_MSG_TYPE_ROBOT_CONFIGURATION = 15;

        public const int OLD_BIT_TEST_SIZE = 8;
        public const byte COMMUNICATION_CONNECTOR_KEEP_ALIVE_TIME = 60;
        public const int MAX_PORTS_SETTING_TO_SAVE = 5;


        /// <summary>
        /// Device codes. None through RT_Robot take 0 to 5, the same numbers as the first six
        /// RobotType members. The members after Ate continue from its explicit 5, giving
        /// Docking_station 6, Mulitimeter 7 and Gsm 8. Casting between this enum and RobotType goes
        /// by number, not by name.
        /// </summary>
        public enum AllDevices
        {
            None,
            RS_robot,
            RC_robot,
            RX_robot,
            RK_Robot,
            RT_Robot,
            Ate = 5,
            Docking_station,
            Mulitimeter,
            Gsm
        }


        /// <summary>
        /// Message names as string constants. The first group is capitalised and the later group is
        /// all lower case, and ordinary == and string.Equals compare case-sensitively, so a match
        /// needs exactly these spellings.
        /// </summary>
        public static class ApiMessageIdNames
        {

            public const string A2D = "A2d";
            public const string TELEMETRY = "Telemetry";
            public const string BIT = "Bit";
            public const string ACKNOWLEDGE = "Acknowledge";
            public const string DUMMY = "Dummy";
            public const string EEPROM_PARAM_GET = "Eeprom_param_get";
            public const string EEPROM_PARAM_SET = "Eeprom_param_set";
            public const string FACTORY_DEFAULT = "Factory_default";
            public const string EEPROM_STRING_GET = "Eeprom_string_get";
            public const string MENU_PLACE_SET = "Menu_place_set";
            public const string FAKE_BUTTON_PRESS = "Fake_button_press";
            public const string EEPROM_PARAM_GET_DEFAULT = "Eeprom_param_get_default";
            public const string FINAL_TEST_ENABLE = "Final_test_enable";
            public const string RESET = "Reset";
            public const string ROBOT_CONFIGURATION = "Robot_configuration";
            public const string SLEEP = "Sleep";
            public const string CHARGE_PREPARE = "Charge_prepare";
            public const string CHARGE_EXIT = "Charge_exit";
            public const string MOW_MOTOR = "Mow_motor";
            public const string DRIVE_NAVIGATION = "Drive_navigation";
            public const string AUTOMATIC_OPERATION = "Automatic_operation";
            public const string MISCELLANEOUS = "Miscellaneous";
            public const string EEPROM_STRING_SET = "eeprom_string_set";
            public const string DRIVE_MOTOR = "drive_motor";
            public const string EEPROM_PARAMS_GET = "eeprom_params_get";
            public const string REMOTE_CONTROL = "remote_control";
            public const string USER_MESSAGE = "user_message";
            public const string SPECIAL_INFORMATION = "special_information";
            public const string EXTERNAL_DATA = "external_data";
            public const string EEPROM_DEFAULT_PARAMS_GET = "eeprom_default_params_get";
            public const string EEPROM_PARAMS_SET = "eeprom_params_set";
            public const string EEPROM_PARAMS_GET_1 = "eeprom_params_get_1";
            public const string ROBOT_OPERATION_INFORMATION_GET = "robot_operation_information_get";
            public const string ROM_MEMORY_TEST = "rom_memory_test";
            /// <summary>
            /// The text reverses the word order of the constant's name, so search by the text, not
            /// by the name, when tracing it in data.
            /// </summary>
            public const string FINAL_TEST_DISABLE = "disable_final_test";
            public const string SWITCH_TO_BOOT_MODE = "switch_to_boot_mode";
        }

        #endregion Zone
        #region Translate

        /// <summary>
        /// Keyed by TranslationRowType, a class that does not override Equals or GetHashCode, so
        /// keys compare by reference. A lookup finds an entry only with the very instance used to
        /// add it, not with a new row holding the same text.
        /// </summary>
        public static Dictionary<GlobalVariables.TranslationRowType, string> Languages_dictionary;
        public static LanguagesType Selected_language;
        public static List<TranslationRowType> New_translation_keys;


        #endregion Translate;

        public const int RS_RED_2_CONFIGURATION = 3;
        public const int RC_RED_2_CONFIGURATION = 4;

        // handle_state
        public const int HANDLE_STATE_CLEAR = 0;
        /// <summary>
        /// Handle codes: LIFT 1 and PRESS 2 are separate bits, and no constant names the
        /// combination 3.
        /// </summary>
        public const int HANDLE_STATE_LIFT = 1;
        public const int HANDLE_STATE_PRESS = 2;

        /// <summary>
        /// Bumper codes 0 to 3. FRONT is 3, which equals LEFT | RIGHT, so code that tests single
        /// bits sees a front hit as a hit on both sides.
        /// </summary>
        public const int BUMPER_STATE_CLEAR = 0;
        public const int BUMPER_STATE_LEFT = 1;
        public const int BUMPER_STATE_RIGHT = 2;
        public const int BUMPER_STATE_FRONT = 3;

        /// <summary>
        /// Charge stage codes run without gaps from 1 (INIT) to 0x2C (44). They group as basic
        /// charging 1–7, problem stages 8–0xB, the protocol sequence 0xC–0x1E, discharge 0x1F,
        /// current calibration 0x20–0x26 and capacity check 0x27–0x2C. No stage constant is 0.
        /// </summary>
        public const int CHARGE_STAGE_INIT = 1;
        public const int CHARGE_STAGE_CHARGE_START = 2;
        public const int CHARGE_STAGE_BATTERY_DEAD = 3;
        public const int CHARGE_STAGE_CHARGE_1 = 4;
        public const int CHARGE_STAGE_CHARGE_2 = 5;
        public const int CHARGE_STAGE_CHARGE_3 = 6;
        public const int CHARGE_STAGE_CHARGE_END = 7;
        public const int CHARGE_STAGE_PROBLEM_START = 8;
        public const int CHARGE_STAGE_PROBLEM_CHARGE_VOLT = 9;
        public const int CHARGE_STAGE_PROBLEM_CHARGE_CURRENT = 0xA;
        public const int CHARGE_STAGE_PROBLEM_END = 0xB;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_START = 0xC;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TRIGGER_1 = 0xD;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TRIGGER_2 = 0xE;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_SOURCE_1 = 0xF;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_SOURCE_2 = 0x10;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_VOLT_ON = 0x11;
        /// <summary>
        /// Protocol telemetry steps occupy seven codes, 0x12 to 0x18 (INIT, then 1 to 6). ANALYZE
        /// at 0x19 and the SUCCESS/FAILURE pair at 0x1A/0x1B follow.
        /// </summary>
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_INIT = 0x12;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_1 = 0x13;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_2 = 0x14;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_3 = 0x15;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_4 = 0x16;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_5 = 0x17;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_6 = 0x18;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_ANALYZE = 0x19;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_SUCCESS = 0x1A;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_FAILURE = 0x1B;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_ITERATION_1 = 0x1C;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_ITERATION_2 = 0x1D;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_END = 0x1E;
        public const int CHARGE_STAGE_BATTERY_DISCHARGE = 0x1F;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_START = 0x20;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_INIT = 0x21;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_WAIT_1 = 0x22;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_WAIT_2 = 0x23;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_PERFORM = 0x24;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_COMPLETE = 0x25;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_END = 0x26;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_START = 0x27;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_INIT = 0x28;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_WAIT = 0x29;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_PERFORM = 0x2A;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_COMPLETE = 0x2B;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_END = 0x2C;


        /// <summary>
        /// Counts that match Zone_name below. Indexes 0–2 hold the main zone and the two separated
        /// zones (3 entries) and indexes 3–6 hold the four subzones (4 entries), so 3 + 4 = 7 in
        /// all. ZONE_SEPARATED_ZONE_NUMBER also equals the index of the first subzone.
        /// </summary>
        public const int ZONE_SEPARATED_ZONE_NUMBER = 3;
        public const int ZONE_MAIN_SUBZONE_NUMBER = 4;
        public const int ZONE_ALL_ZONE_NUMBER = 7;

        // Marker defines

        public const int MARKER_DS_NUMBER = 3; // three special markers
        public const int MARKER_MISC_NUMBER = 10;
        /// <summary>
        /// Three DS markers plus ten misc markers make 13. marker_name holds 14 entries, so index
        /// 13, one past the last real marker, holds the 'None' text.
        /// </summary>
        public const int MARKER_NUMBER = MARKER_DS_NUMBER + MARKER_MISC_NUMBER;

        /// <summary>
        /// Six names for codes 0 to 5; an index above 5 throws IndexOutOfRangeException. readonly
        /// fixes only the array reference, not its elements, so any code can still overwrite an
        /// entry.
        /// </summary>
        public static readonly string[] Operation_stop_reason_type_name
            = new string[]
            {
            "None",
            "No Start",
            "Operation Stop",
            "Operation Halt",
            "Go To DS",
            "Charge Problem"
          };

        /// <summary>
        /// Seven names in code order: 0 is the main zone, 1–2 are the separated zones and 3–6 are
        /// the subzones, as counted by the zone constants above.
        /// </summary>
        public static readonly string[] Zone_name =
        {
            "Zone Main",
            "Separated A",
            "Separated B",
            "SubZone 1",
            "SubZone 2",
            "SubZone 3",
            "SubZone 4"
        };

        /// <summary>
        /// DS markers come first at 0–2 and misc markers at 3–12, so misc marker n (1 to 10) sits
        /// at index n + 2; Misc 1 is at 3 and Misc 10 at 12.
        /// </summary>
        public static readonly string[] marker_name =
        {
            "DS Zone Main",
            "DS Zone A",
            "DS Zone B",
            "Misc 1",
            "Misc 2",
            "Misc 3",
            "Misc 4",
            "Misc 5",
            "Misc 6",
            "Misc 7",
            "Misc 8",
            "Misc 9",
            "Misc 10",
            "None"
         };

        /// <summary>
        /// 60 × 24 = 1440 minutes. It is typed long, so arithmetic that uses it is done in long.
        /// </summary>
        public const long TIME_MINUTE_IN_DAY = (60 * 24);

        /// <summary>
        /// Unset markers. 0xff is the largest byte value (255) and 0xffff the largest unsigned
        /// 16-bit value (65535), each the all-ones pattern of its width. ACTIVE_ZONE_NOT_SET_INDEX
        /// is a separate position value, 3.
        /// </summary>
        public const int ACTIVE_ZONE_NOT_SET_INDEX = 3;
        public const int ACTIVE_ZONE_NOT_SET_VALUE = 0xff;
        public const int PRGORAM_MOW_DEPARTURE_TIME_NOT_SET = 0xffff;


        #region Debug

        /// <summary>
        /// A static List that any code can change at runtime, not a fixed array. Each of its three
        /// entries ends with a carriage return and line feed.
        /// </summary>
        public static List<string> DebugStringsMessages = new List<string>()
        {
            "debug wire:\r\n",
            "battery cell volt fix\r\n",
            "debug battery & charge:\r\n",
        };
        #endregion

        #region File

        /// <summary>
        /// One piece of translatable text with the control name and layout hints that go with it.
        /// Index is -1 when the caller gives none, a value no list position can have. See
        /// Languages_dictionary on why instances of this class work as keys only by reference.
        /// </summary>
        public class TranslationRowType
        {
            public int Index;
            public string Source_string;
            public string Controller_name;
            public double Max_witdh;

            public string Font_weight;
            public string Font_family;
            public string Font_style;
            public string Font_stretch;
            public double Font_size;
            public bool Is_update;
            /// <summary>
            /// Only the source text, control name and width are required. The font fields default
            /// to empty strings and a size of 0, so empty and 0 stand for values the caller did not
            /// give.
            /// </summary>
            public TranslationRowType(string source_string, string controller_name, double max_width, string font_weight = "", 
                                      string font_family = "", string font_style = "", string font_stretch = "", double font_size = 0, int index = -1, bool is_update = false)
            {
                Index = index;
                Source_string = source_string;
                Controller_name = controller_name;
                Max_witdh = max_width;
                Font_weight = font_weight;
                Font_family = font_family;
                Font_style = font_style;
                Font_stretch = font_stretch;
                Font_size = font_size;
                Is_update = is_update;
            }
        }

        /// <summary>
        /// Groups a target, a message and a user name and password as four strings. The FTP type
        /// below has the same four fields but is a separate class, so one cannot be passed where
        /// the other is expected.
        /// </summary>
        public class HttpParamType
        {
            public string Dns_path;
            public string Message;
            public string User_name;
            public string Password;

            public HttpParamType(string dns_path, string message, string user_name, string password)
            {
                Dns_path = dns_path;
                Message = message;
                User_name = user_name;
                Password = password;
            }
        }

        public class FtpParamType
        {
            public string Dns_path;
            public string Message;
            public string User_name;
            public string Password;

            public FtpParamType(string dns_path, string message, string user_name, string password)
            {
                Dns_path = dns_path;
                Message = message;
                User_name = user_name;
                Password = password;
            }
        }

        /// <summary>
        /// Adds a port and a default database to the same four fields. The constructor's
        /// default_catalog argument is stored in Default_db.
        /// </summary>
        public class SqlParamType
        {
            public string Dns_path;
            public string Message;
            public string User_name;
            public string Password;
            public string Port;
            public string Default_db;

            public SqlParamType(string dns_path, string message, string user_name, string password, string port, string default_catalog)
            {
                Dns_path = dns_path;
                Message = message;
                User_name = user_name;
                Password = password;
                Port = port;
                Default_db = default_catalog;
            }
        }

        /// <summary>
        /// Pairs a database and table name with a callback that receives a DataTable.
        /// Column_name_for_sorting is null when the caller gives no list, and Update defaults to
        /// true unless the caller passes false.
        /// </summary>
        public class DbTablesType
        {
            public string Db_name;
            public string Table_name;
            public Action<DataTable> Save_table_function;
            public List<string> Column_name_for_sorting;
            public bool Update;

            public DbTablesType(string db_name, string table_name, Action<DataTable> save_table_function, List<string> column_name_for_sorting = null, bool update = true)
            {
                Db_name = db_name;
                Table_name = table_name;
                Save_table_function = save_table_function;
                Column_name_for_sorting = column_name_for_sorting;
                Update = update;
            }
        }

        /// <summary>
        /// Path, timestamp and size of one file entry. Size is a long, so sizes beyond int's
        /// 2147483647 bytes fit.
        /// </summary>
        public class FtpFileInfoType
        {
            public string Path;
            public DateTime Date_time;
            public long Size;

            #region Constructor
            public FtpFileInfoType(string path, DateTime date_time, long size)
            {
                Path = path;
                Date_time = date_time;
                Size = size;
            }
            #endregion
        }

        /// <summary>
        /// A fixed absolute path declared as const, unlike the two folders below, whose values are
        /// computed when the class initializes.
        /// </summary>
        public const string RNDTOOLS_LOCAL_FOLDER = @"C:\RenbeLio\RndTools\Project\Files\";
        /// <summary>
        /// Built from DirectoryHelper.ProgramDataPath when the class initializes, with a trailing
        /// backslash added. The folder names below also end in a backslash, so base +
        /// LOGS_FOLDER_NAME gives base\Logs\ without extra separators. These are plain static
        /// fields, so a later assignment changes the path for every later reader.
        /// </summary>
        public static string ROBOTOOLS_LOCAL_FOLDER = DirectoryHelper.ProgramDataPath + @"\";
        public static string ROBOTESTS_LOCAL_FOLDER = DirectoryHelper.ProgramDataPath + @"\";

        /// <summary>
        /// Each folder name ends in a backslash, so joining two gives a nested relative path
        /// directly; SETTINGS_FOLDER_NAME + TEMP_FOLDER_NAME is "Robot Settings\Temp\".
        /// </summary>
        public const string SETTINGS_FOLDER_NAME = @"Robot Settings" + @"\";
        public const string COMPANY_SETTING = @"Company Settings" + @"\";
        public const string SOFTWARE_VERSIONS_FOLDER_NAME = @"Software Versions" + @"\";
        public const string TESTS_IMAGES_FOLDER_NAME = @"Test Images" + @"\";
        public const string BUTTONS_ICON_FOLDER_NAME = @"Button Icons" + @"\";
        public const string BETA_FOLDER_NAME = @"Beta" + @"\";
        public const string DEBUG_FILES_FOLDER_NAME = @"Debug Files" + @"\";
        public const string TEMP_FOLDER_NAME = @"Temp" + @"\";
        public const string LOGS_FOLDER_NAME = @"Logs" + @"\";
        public const string LOCAL_DB_FOLDER_NAME = @"Local DB" + @"\";
        public const string USER_SETTINGS_FOLDER_NAME = @"User Settings" + @"\";
        /// <summary>
        /// Written as a regular string with an escaped backslash; the result is the same single
        /// backslash that the verbatim strings around it end in.
        /// </summary>
        public const string BLE_FOLDER_NAME = @"Robotools Ble" + "\\";
        public const string TROUBLESHOOT_FOLDER_NAME = @"TroubleShootDocs" + @"\";
        public const string TEST_RESULTS_FOLDER_NAME = @"Test Results" + @"\";
        public const string SOFTWARE_PROGRAMER_FOLDER = @"C:\RenbeLio\IXVIRO Software Programmer" + @"\";

        #endregion
        #region SQLConnection

        /// <summary>
        /// Starts true. Being a mutable static field, any change made to it is seen by all later
        /// readers in the process.
        /// </summary>
        public static bool IsWorkingWithSQLExpress = true;
        /// <summary>
        /// static readonly rather than const because its value comes from DirectoryHelper at run
        /// time; the two fixed paths below can be const.
        /// </summary>
        public static readonly string LOCAL_ROBOTOOLS_SQL_SERVER_PATH = DirectoryHelper.LocalDataBasePath;
        public const string LOCAL_ROBOTESTS_SQL_SERVER_PATH = @"C:\RenbeLio\Robotests\Project\Files\Local DB";
        public const string LOCAL_RNDTOOLS_SQL_SERVER_PATH = @"C:\RenbeLio\RndTools\Project\Files\Local DB";

        /// <summary>
        /// Database (catalog) names. The table names that follow carry no database prefix, so a
        /// query has to pick the database separately.
        /// </summary>
        public const string SQL_SERVER_PRODUCT_LINE_DATABASE = "SW_PRODUCT_LINE";
        public const string SQL_SERVER_GENERAL = "SW_DATA_GENERAL";
        public const string SQL_SERVER_ROBOTOOLS = "SW_ROBOTOOLS";
        public const string SQL_SERVER_ROBOTESTS = "SW_ROBOTESTS";
        public const string SQL_SERVER_RNDTOOLS = "SW_RNDTOOLS";
        public const string SQL_SERVER_TESTING = "SW_TESTING";
        public const string SQL_SERVER_APP_STATISTICS = "SW_APP_STATISTICS";

        /// <summary>
        /// Table names that contain spaces are wrapped in square brackets, SQL Server's quoting for
        /// identifiers, so they can go straight into query text; names without spaces are left
        /// bare. Names read back from server metadata come without brackets, so comparing them with
        /// these constants needs the brackets removed.
        /// </summary>
        public const string SQL_SERVER_TABLE_NAME_MODEL = "Model";
        public const string SQL_SERVER_TABLE_NAME_SOFTWARE_VERSION = "[Software Version]";
        public const string SQL_SERVER_TABLE_NAME_SOFTWARE_VERSIONS = "[Software Versions]";
        public const string SQL_SERVER_TABLE_NAME_SOFTWARE_VERSIONS_BETA = "[Software Versions Beta]";
        public const string SQL_SERVER_TABLE_NAME_DEBUG_PARAMETERS = "[Debug Parameters]";
        public const string SQL_SERVER_TABLE_NAME_ROBOT_MESSAGES = "[Robot Messages]";
        public const string SQL_SERVER_TABLE_NAME_MAIL_CONFIGURATION = "[Mail Configuration]";
        public const string SQL_SERVER_TABLE_NAME_ROBOTOOLS_TRANSLATE_USERS = "[Robotools Translate Users]";
        public const string SQL_SERVER_TABLE_NAME_EDGE_END_REASONS = "[Edge End Reasons]";
        public const string SQL_SERVER_TABLE_NAME_EDGE_NEAR_WIRE_END_REASONS = "[Edge Near Wire End Reasons]";
        public const string SQL_SERVER_TABLE_NAME_DEPARTURE_DISABLE_REASONS = "[Departure Disable Reasons]";
        public const string SQL_SERVER_TABLE_NAME_STOP_REASONS = "[Stop Reasons]";
        public const string SQL_SERVER_TABLE_NAME_OPERATION_ZONES_AREA = "[Operation Zones Area]";
        public const string SQL_SERVER_TABLE_NAME_APP_STATISTICS = "[AppStatistics]";
        public const string SQL_SERVER_TABLE_NAME_CLIENT_TEST = "ClientTest";
        public const string SQL_SERVER_TABLE_NAME_CLIENT_PROJECT = "ClientProject";
        public const string SQL_SERVER_TABLE_NAME_CLIENT_TEST_RESULTS = "ClientTestResult";
        public const string SQL_SERVER_TABLE_NAME_CLIENT_TEST_RESULTS_DETAILS = "ClientTestResultDetails";
        public const string SQL_SERVER_TABLE_NAME_CONNECTION_TYPE = "ConnectionType";
        public const string SQL_SERVER_TABLE_NAME_CLIENT = "Client";
        public const string SQL_SERVER_TABLE_NAME_TEST = "Test";
        public const string SQL_SERVER_TABLE_NAME_TEST_COMMAND = "TestCommand";
        public const string SQL_SERVER_TABLE_NAME_TEST_COMMAND_PARAMS = "TestCommandParams";
        public const string SQL_SERVER_TABLE_NAME_TEST_DEVICE = "TestDevice";
        public const string SQL_SERVER_TABLE_NAME_BIT = "BIT";
        public const string SQL_SERVER_TABLE_NAME_BIT_INPUT_PARAM = "BITInputParam";
        public const string SQL_SERVER_TABLE_NAME_BIT_TEST_RESULT = "BITTestResult";

        /// <summary>
        /// Stored procedure names, qualified with the dbo schema.
        /// </summary>
        public const string SQL_SERVER_STORED_PROCEDURES_BUILD_TEST = "dbo.usp_BuildTest";
        public const string SQL_SERVER_STORED_PROCEDURES_INSERT_CLIENT_TEST_RESULT = "dbo.usp_InsertClientTestResult";
        public const string SQL_SERVER_STORED_PROCEDURES_GET_TEST_RESULTS = "dbo.usp_GetTestResults";
        public const string SQL_SERVER_STORED_PROCEDURES_DELETE_TEST = "dbo.usp_DeleteTest";
        public const string SQL_SERVER_STORED_PROCEDURES_DUPLICATE_TEST = "dbo.usp_DuplicateTest";


        public const string SQL_SERVER_STORED_PROCEDURES_INPUT_PARAM_CLIENT_ID = "@ClientID";
        public const string SQL_SERVER_STORED_PROCEDURES_INPUT_PARAM_PROJECT_ID = "@ProjectID";
        public const string SQL_SERVER_STORED_PROCEDURES_INPUT_PARAM_TEST_ID = "@TestID";
        public const string SQL_SERVER_STORED_PROCEDURES_INPUT_PARAM_ROBOT_TYPE = "@RobotType";
        public const string SQL_SERVER_STORED_PROCEDURES_INPUT_PARAM_CLIENT_TEST_RESULT_ID = "@ClientTestResultID";

        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_TEST_ID = "@TestID";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_TEST_DEVICE_ID = "@TestDeviceID";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_TEST_COMMAND_ID = "@TestCommandID";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_CLIENT_TEST_RESULT_ID = "@ClientTestResultID";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_CLIENT_TEST_RESULT_DETAILS_ID = "@ClientTestResultDetailID";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_BIT_TEST_RESULT_ID = "@BITTestResultID";

        /// <summary>
        /// Names of result tables; each equals the plain table name declared above, such as
        /// ClientTestResult or TestCommand.
        /// </summary>
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_TABLE_CLIENT_TEST_RESULT = "ClientTestResult";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_TABLE_CLIENT_TEST_RESULT_DETAILS = "ClientTestResultDetails";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_TABLE_TEST_COMMAND_PARAMS = "TestCommandParams";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_TABLE_TEST_COMMAND = "TestCommand";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_TABLE_TEST = "Test";

        /// <summary>
        /// Names of table-valued parameters; SQLTestingTableType names its DataTables TVP_* after
        /// them.
        /// </summary>
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST = "@TVP_Test";
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST_DEVICE = "@TVP_TestDevice";
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST_COMMAND = "@TVP_TestCommand";
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST_COMMAND_PARAMS = "@TVP_TestCommandParams";
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST_RESULT = "@TVP_ClientTestResult";
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST_RESULT_DETAILS = "@TVP_ClientTestResultDetails";
        public const string SQL_SERVER_USER_TABLE_TYPE_BIT_TEST_RESULT = "@TVP_BITTestResult";

        /// <summary>
        /// Column name constants grouped by table. Many groups repeat the same text; for example
        /// "TestID" appears in the test, command, parameter, device, result and BIT result groups.
        /// </summary>
        public const string SQL_SERVER_CLIENT_PROJECT_TABLE_COLUMN_CLIENT_ID = "ClientID";
        public const string SQL_SERVER_CLIENT_PROJECT_TABLE_COLUMN_PROJECT_ID = "ProjectID";
        public const string SQL_SERVER_CLIENT_PROJECT_TABLE_COLUMN_PROJECT_NAME = "TestID";
        public const string SQL_SERVER_CLIENT_PROJECT_TABLE_COLUMN_SHOW = "Show";

        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_NAME = "TestName";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_ROBOT_TYPE = "RobotType";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_ROBOT_CONFIGURATION = "RobotConfiguration";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_LOOPS = "RequiredLoops";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_TIME = "RequiredTime";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_TEXT = "ButtonText";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_IMAGE_PATH = "ButtonImagePath";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_MESSAGE = "TestMessage";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_IMAGE_PATH = "TestImagePath";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_TEST = "IsTest";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_CALIBRATION = "IsCalibration";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_BIT_TESTS = "IsBITTests";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_BIT_CALIBRATION = "IsBITCalibration";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_INDICATION_ID = "IndicationID";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_DESCRIPTION = "TestDescription";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_WHEN_TO_RUN = "WhenToRun";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SOFTWARE_RELEASE_ID = "SoftwareReleaseID";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SOFTWARE_TEST_ID = "SoftwareTestID";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_MAINBOARD_ID = "MainboardID";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_API_VERSION_ID = "APIVersionID";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_UPDATE_ERP_RESULTS = "UpdateERPResults";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SAVE_TO_DB = "SaveToDB";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SAVE_TO_FILE = "SaveToFile";

        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_TEST_COMMAND_ID = "TestCommandID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_ID = "CommandID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_LOOP_ID = "LoopID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_TEST_DEVICE_ID = "TestDeviceID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_FUNCTION_ID = "CommandFunctionID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_NAME = "CommandName";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_MESSAGE_ID = "APIMessageID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_MESSAGE_TYPE = "APIMessageType";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_SUB_API_MESSAGE_TYPE = "SubAPIMessageType";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_WAIT_FOR_RESULT = "WaitForResult";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PARAMETERS = "CommandParameters";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_USER_MESSAGE = "UserMessage";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_IMAGE_PATH = "ImagePath";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_NEXT_COMMAND = "PassNextCommand";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_NEXT_COMMAND = "FailNextCommand";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_USER_MESSAGE = "PassUserMessage";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_USER_MESSAGE = "FailUserMessage";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_IMAGE_PATH = "PassImagePath";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_IMAGE_PATH = "FailImagePath";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_OK_BUTTON_TEXT = "OkButtonText";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_TEXT = "CancelButtonText";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_COMMAND_ID = "InternalCommandID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_TEST_ID = "InternalTestID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_MAX_COMMUNICATION_RETRY = "MaxCommunicationRetry";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_DELAY = "CommandDelay";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_STOP_TEST = "IsCancelButtonStopTest";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_BIT_COMMAND = "InternalBitCommand";

        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_TEST_COMMAND_PARAM_ID = "TestCommandParamsID";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_COMMAND_ID = "CommandID";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_LOOP_ID = "LoopID";
        /// <summary>
        /// These parameter columns are named ParamIndex and ParamName, while the constants say
        /// RESULT_INDEX and RESULT_NAME.
        /// </summary>
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_RESULT_INDEX = "ParamIndex";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_RESULT_NAME = "ParamName";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MIN_EXPECTED_VALUE = "MinExpectedValue";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MAX_EXPECTED_VALUE = "MaxExpectedValue";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_ANALIZE_FUNCTION = "AnalizeFunction";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_TIME = "SamplingTime";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_NUMBER = "SamplingNumber";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_DELAY = "SamplingDelay";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_TIMEOUT = "SamplingTimeout";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_REQUIRED_VALUE_MIN = "RequiredValueMin";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_REQUIRED_VALUE_MAX = "RequiredValueMax";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_EXPECTED_VALUES = "ExpectedValues";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_INPUT_MASK = "InputMask";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MAX_RETRY = "MaxRetry";

        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_TEST_DEVICE_ID = "TestDeviceID";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEVICE_TYPE = "DeviceType";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_ROBOT_TYPE = "RobotType";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_CONNECTION_TYPE_ID = "ConnectionTypeID";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEVICE_NAME = "DeviceName";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEFAULT_COM = "DefaultCOM";

        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_CLIENT_ID = "ClientID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_RESULT_DATE = "ResultDate";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_RESULT = "Result";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_CLIENT_VERSION = "ClientVersion";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_STATION_NAME = "StationName";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_CONNECTION_TYPE = "ConnectionType";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_AMBIENT_TEMPERATURE = "AmbientTemperature";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_BATTERY_VOLTAGE = "BatteryVoltage";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_TYPE = "RobotType";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_MODEL_ID = "RobotModelID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_BRAND_ID = "RobotBrandID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_CONFIGURATION = "RobotConfiguration";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_SERIAL_NUMBER = "RobotSerialNumber";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MAINBOARD_SERIAL = "MainboardSerial";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_SOFTWARE_VERSION_RELEASE = "SoftwareVersionRelease";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_SOFTWARE_VERSION_TEST = "SoftwareVersionTest";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MONITOR_SOFTWARE_VERSION_RELEASE = "MonitorSoftwareVersionRelease";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MONITOR_SOFTWARE_VERSION_TEST = "MonitorSoftwareVersionTest";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_UI_SOFTWARE_VERSION = "UISoftwareVersion";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_BLE_SOFTWARE_VERSION = "BLESoftwareVersion";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_LOOP = "TestLoop";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_CYCLE = "TestCycle";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_RUN_TIME = "TestRunTime";
        /// <summary>
        /// TestUTCTime has a constant here, but SQLTestingTableType does not add it to
        /// TVP_client_test_result.
        /// </summary>
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_UTC_TIME = "TestUTCTime";

        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_CLIENT_TEST_RESULT_ID = "ClientTestResultID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_CLIENT_TEST_RESULT_DETAILS_ID = "ClientTestResultDetailsID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_TEST_COMMAND_ID = "TestCommandID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_TEST_COMMAND_PARAMS_ID = "TestCommandParamsID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_MEASURED_RESULT_JSON = "MeasuredResultJSON";

        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_BIT_TEST_RESULT_ID = "BITTestResultID";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_BIT_ID = "BITID";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_TEST_COMMAND_ID = "TestCommandID";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_ROBOT_TYPE = "RobotType";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_BIT_NUMBER = "BITNumber";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_PASS = "Pass";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_ERROR_NUMBER = "ErrorNumber";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_INPUT_PARAMETERS = "InputParameters";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_OUTPUT_PARAMETERS = "OutputParameters";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_ERROR_MESSAGES = "ErrorMessages";

        public const string SQL_SERVER_BIT_TABLE_COLUMN_BIT_ID = "BITID";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_ROBOT_TYPE = "RobotType";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_ROBOT_CONFIGURATION = "RobotConfiguration";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_BIT_NUMBER = "BITNumber";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_BIT_TYPE = "BITType";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_TEST_NAME = "TestName";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_INPUT_PARAMETERS = "InputParameters";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_OUTPUT_PARAMETERS = "OutputParameters";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_ERROR_MESSAGES = "ErrorMessages";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_USER_MESSAGES = "UserMessages";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_SOFTWARE_RELEASE_ID = "SoftwareReleaseID";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_SOFTWARE_TEST_ID = "SoftwareTestID";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_MAINBOARD_ID = "MainboardID";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_API_VERSION_ID = "APIVersionID";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_BIT_RESULTS_DEFINITION = "BITResultsDefinition";

        /// <summary>
        /// StatisticsID and RobotType have constants, but SQLAppStatisticTableType does not add
        /// them as columns.
        /// </summary>
        public const string SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_STATISTICS_ID = "StatisticsID";
        public const string SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_CLIENT_ID = "ClientID";
        public const string SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_PROJECT_ID = "ProjectID";
        public const string SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_ROBOT_TYPE = "RobotType";
        public const string SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_APP_VERSION = "AppVersion";
        public const string SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_PROCESS_ID = "ProcessID";
        public const string SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_PASS = "Pass";
        public const string SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_ROBOT_SERIAL_NUMBER = "RobotSerialNumber";
        public const string SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_PROCESS_DETAILS = "ProcessDetails";
        public const string SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_LOG_ID = "LogID";

        #endregion
        #region SERVER_DATA
        /// <summary>
        /// Read from application settings when the class initializes. For a key that is absent, the
        /// field holds whatever ConfigurationHelper returns for it. These are plain static fields,
        /// so a later assignment replaces the value for the whole process.
        /// </summary>
        public static string SQL_SERVER_EXPRESS_INITIAL = ConfigurationHelper.AppSettings["SQL_SERVER_EXPRESS_INITIAL"];
        public static string SQL_SERVER_DNS_MAIN = ConfigurationHelper.AppSettings["SQL_SERVER_DNS_MAIN"];
        public static string SQL_SERVER_DNS_BACKUP1 = ConfigurationHelper.AppSettings["SQL_SERVER_DNS_BACKUP1"];
        public static string SQL_SERVER_DNS_BACKUP2 = ConfigurationHelper.AppSettings["SQL_SERVER_DNS_BACKUP2"];
        public static string SQL_SERVER_PORT = ConfigurationHelper.AppSettings["SQL_SERVER_PORT"];
        public static string SQL_CLIENT_USERNAME = ConfigurationHelper.AppSettings["SQL_CLIENT_USERNAME"];
        public static string SQL_CLIENT_PASSWORD = ConfigurationHelper.AppSettings["SQL_CLIENT_PASSWORD"];
        public static string HTTP_ROBOTOOLS_SERVER_DNS_MAIN = ConfigurationHelper.AppSettings["HTTP_ROBOTOOLS_SERVER_DNS_MAIN"];
        public static string HTTP_ROBOTOOLS_SERVER_DNS_BACKUP1 = ConfigurationHelper.AppSettings["HTTP_ROBOTOOLS_SERVER_DNS_BACKUP1"];
        public static string HTTP_ROBOTOOLS_SERVER_DNS_BACKUP2 = ConfigurationHelper.AppSettings["HTTP_ROBOTOOLS_SERVER_DNS_BACKUP2"];
        public static string HTTP_ROBOTOOLS_CLIENT_PASSWORD = ConfigurationHelper.AppSettings["HTTP_ROBOTOOLS_CLIENT_PASSWORD"];
        public static string HTTP_ROBOTOOLS_CLIENT_USERNAME = ConfigurationHelper.AppSettings["HTTP_ROBOTOOLS_CLIENT_USERNAME"];
        public static string FTP_ROBOTOOLS_SERVER_DNS_MAIN = ConfigurationHelper.AppSettings["FTP_ROBOTOOLS_SERVER_DNS_MAIN"];
        public static string FTP_ROBOTOOLS_SERVER_DNS_BACKUP1 = ConfigurationHelper.AppSettings["FTP_ROBOTOOLS_SERVER_DNS_BACKUP1"];
        public static string FTP_ROBOTOOLS_SERVER_DNS_BACKUP2 = ConfigurationHelper.AppSettings["FTP_ROBOTOOLS_SERVER_DNS_BACKUP2"];
        public static string FTP_ROBOTOOLS_CLIENT_USERNAME = ConfigurationHelper.AppSettings["FTP_ROBOTOOLS_CLIENT_USERNAME"];
        public static string FTP_ROBOTOOLS_CLIENT_PASSWORD = ConfigurationHelper.AppSettings["FTP_ROBOTOOLS_CLIENT_PASSWORD"];

        /// <summary>
        /// int.Parse throws if the setting is absent or is not a whole number. Because this runs in
        /// the type initializer, such a failure surfaces as TypeInitializationException at the
        /// first non-const access to GlobalVariables, and every later access fails the same way.
        /// </summary>
        public static int FTP_SERVER_PORT = int.Parse(ConfigurationHelper.AppSettings["FTP_SERVER_PORT"]);


        /// <summary>
        /// Server locations and client credentials declared as consts, not settings. Consts are
        /// copied into every assembly that uses them at compile time, so changing one needs those
        /// assemblies rebuilt.
        /// </summary>
        public const string HTTP_ROBOTESTS_SERVER_DNS_MAIN = "http://Robotoolsfsmain.example";
        public const string HTTP_ROBOTESTS_SERVER_DNS_BACKUP1 = "http://Robotoolsfsback1.example";
        public const string HTTP_ROBOTESTS_SERVER_DNS_BACKUP2 = "http://robotoolsfsback2.example";
        public const string HTTP_ROBOTESTS_CLIENT_PASSWORD = "PASSWORD_PLACEHOLDER";
        public const string HTTP_ROBOTESTS_CLIENT_USERNAME = "RoboTests";

        /// <summary>
        /// Each of these path segments begins and ends with '/'.
        /// </summary>
        public const string HTTP_SERVER_PORT_ROBOTOOLS = "/rt/CommonData/";
        public const string HTTP_SERVER_PORT_ROBOTESTS = "/rtst/CommonData/";
        public const string HTTP_SERVER_PORT_RNDTOOLS = "/rndt/Files/";

        /// <summary>
        /// Remote folder names end with '/', the URL separator, while the local folder names above
        /// end with '\', so each folder has one constant for each side.
        /// </summary>
        public const string HTTP_BUTTONS_ICON_FOLDER_NAME = "Button Icons/";
        public const string HTTP_TESTS_IMAGES_FOLDER_NAME = "Test Images/";
        public const string HTTP_LOCAL_DB_FOLDER_NAME = "Local DB/";
        public const string HTTP_SOFTWARE_VERSIONS_FOLDER_NAME = "Software Versions/";


        public const string LOCAL_ZIP_FILE_NAME_ROBOTOOLS_BLE = "Robotools Ble V2.zip";
        public const string LOCAL_ZIP_FILE_NAME_IXVIRO_PROGRAMER = "IXVIRO Software Programmer.zip";

        /// <summary>
        /// Each FTP base location includes a port after the host and ends with '/CommonData/', so
        /// folder names such as FTP_TESTS_IMAGES_FOLDER_NAME can be appended directly.
        /// </summary>
        public const string FTP_ROBOTESTS_SERVER_DNS_MAIN = "ftp://robotestsfsmain.example:2120/CommonData/";
        public const string FTP_ROBOTESTS_SERVER_DNS_BACKUP1 = "ftp://robotestsfsback1.example:2120/CommonData/";
        public const string FTP_ROBOTESTS_SERVER_DNS_BACKUP2 = "ftp://robotestsfsback2.example:2120/CommonData/";
        public const string FTP_ROBOTESTS_CLIENT_USERNAME = "RoboTests";
        public const string FTP_RNDTOOLS_CLIENT_USERNAME = "RndTools";
        public const string FTP_ROBOTESTS_CLIENT_PASSWORD = "PASSWORD_PLACEHOLDER";
        public const string FTP_RNDTOOLS_CLIENT_PASSWORD = "PASSWORD_PLACEHOLDER";
        public const string FTP_TESTS_IMAGES_FOLDER_NAME = "Test Images/";
        public const string FTP_BUTTONS_ICON_FOLDER_NAME = "Button Icons/";
        public const string FTP_LOCAL_DB_FOLDER_NAME = "Local DB/";
        public const string FTP_SOFTWARE_VERSIONS_FOLDER_NAME = "Software Versions/";

        public const int SMART_TEST_MAX_INPUT_PARAM = 50;
        public const int SMART_TEST_MAX_OUTPUT_PARAM = 100;

        /// <summary>
        /// Test and BIT tables, null until assigned. All_clients_test_list and Test_list are both
        /// List&lt;Test&gt;, and nothing here links them, so keeping them consistent is left to the
        /// code that fills them.
        /// </summary>
        public static List<BIT> BIT_table;
        public static List<int> Bit_test_errors_bit;
        public static List<string> Bit_errors_messages;
        public static List<RobotModel> Robot_models_table;
        public static List<SoftwareVerions> Software_version_table;
        public static List<Test> All_clients_test_list;
        public static List<Test> Test_list;
        public static List<TestCommandParam> Test_command_param_list;
        public static List<ClientTestType> Client_test_type_table;
        public static List<SdFileType> Sd_files;

        /// <summary>
        /// Its field names mix lower and upper case. Last_used_com_ports is not created here and
        /// starts null.
        /// </summary>
        public class ServerSettingsInfo
        {
            public string update_version_baud_rate;
            public List<string> Last_used_com_ports;
            public bool distance_format_feet;
            public bool time_format_twelve_hours;
            public string Dealer_logo_image_path;
        }
        #endregion


        /// <summary>
        /// A Json.NET contract resolver that gives any type implementing IDictionary or a generic
        /// IDictionary&lt;,&gt; an array contract. A dictionary is then written as a JSON array
        /// whose elements are its entries, instead of as an object with one property per key.
        /// </summary>
        public class DictionaryAsArrayResolver : DefaultContractResolver
        {
            /// <summary>
            /// Checks every interface the type implements. A generic match compares the open
            /// definition, so Dictionary&lt;string,int&gt; and Dictionary&lt;int,double&gt; both
            /// qualify; every other type gets the default contract.
            /// </summary>
            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType.GetInterfaces().Any(i => i == typeof(System.Collections.IDictionary) ||
                    (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))))
                {
                    return base.CreateArrayContract(objectType);
                }
                return base.CreateContract(objectType);
            }
        }

        #region PC connection
        /// <summary>
        /// A priority queue of packets waiting to be sent. Enqueue drops byte-identical duplicates,
        /// adds under the mutex and signals the event. Index_get_by_priority, Item_is_timeout and
        /// Dequeue let the sending side choose, test and remove an item. Choosing and removing are
        /// separate steps, so an index stays valid only while nothing else removes items in
        /// between.
        /// </summary>
        public class OutgoingPacketsQueue
        {
            public class OutgoingPacketsQueueItem
            {
                /// <summary>
                /// The constructor clamps Priority into 0..10, so 15 becomes 10 and -3 becomes 0;
                /// no item can rank above 10 or below 0.
                /// </summary>
                private const int PRIORITY_VALUE_MAX = 10;
                private const int PRIORITY_VALUE_MIN = 0;
                public byte[] Values;
                public int Priority;
                public CommunicationType Communication;
                /// <summary>
                /// The default DateTime equals DateTime.MinValue, which Item_is_timeout treats as
                /// having no deadline.
                /// </summary>
                public DateTime End_time = new DateTime();

                public OutgoingPacketsQueueItem(byte[] new_value, ref CommunicationType new_communication, int new_priority, DateTime new_end_time)
                {
                    Values = new_value;
                    Priority = new_priority;
                    this.Communication = new_communication;
                    End_time = new_end_time;
                    if (Priority > PRIORITY_VALUE_MAX)
                        Priority = PRIORITY_VALUE_MAX;
                    if (Priority < PRIORITY_VALUE_MIN)
                        Priority = PRIORITY_VALUE_MIN;
                }
            }

            /// <summary>
            /// Returns 0 while the list is null.
            /// </summary>
            public int Count
            {
                // Every locked method below uses Count as its loop or range bound, so a null list
                // reads as empty instead of throwing.
                get
                {
                    if (m_items == null)
                        return 0;
                    else
                        return m_items.Count;
                }
            }

            /// <summary>
            /// Each queue (each RobotAPI) has its own list, guarded by its own mutex.
            /// </summary>
            public volatile List<OutgoingPacketsQueueItem> m_items;

            /// <summary>
            /// An auto-reset event: Set releases one waiting thread and then resets itself. Several
            /// Enqueue calls made before the waiter runs leave only one signal, so a single wake-up
            /// may find more than one packet queued.
            /// </summary>
            public AutoResetEvent m_outgoing_communication_auto_reset_event;

            /// <summary>
            /// A System.Threading.Mutex belongs to the thread that acquired it and must be released
            /// by that same thread. It is re-entrant for its owner, which must release it once for
            /// each acquire.
            /// </summary>
            Mutex mutex;

            /// <summary>
            /// Creates the list, an unsignaled event and the mutex for this instance, so separate
            /// queues never block each other. volatile on m_items covers only reads and writes of
            /// the list reference, not the list's contents.
            /// </summary>
            public OutgoingPacketsQueue()
            {
                m_items = new List<OutgoingPacketsQueueItem>();
                m_outgoing_communication_auto_reset_event = new AutoResetEvent(false);
                mutex = new Mutex();
            }

            /// <summary>
            /// new_timeout is in seconds. Zero or a negative value, including the default -1,
            /// leaves end_time at DateTime.MinValue, meaning no deadline. With 5, a packet queued
            /// at time T counts as expired once the clock passes T + 5 s.
            /// </summary>
            public void Enqueue(byte[] new_value, ref CommunicationType communication, int new_priority, int new_timeout = -1)
            {
                DateTime end_time = new DateTime();

                if (new_timeout > 0)
                {
                    end_time = DateTime.Now.AddSeconds(new_timeout);
                }

                // A packet whose bytes equal one already waiting is dropped, and the event is not
                // set. The new call's priority and deadline are discarded in that case, so
                // repeating a packet cannot raise the priority of the copy already queued.
                if (Packet_exist(new_value))
                {
                    return;
                }

                OutgoingPacketsQueueItem item = new OutgoingPacketsQueueItem(new_value, ref communication, new_priority, end_time);

                // Add runs under the mutex so it cannot interleave with the list scans in
                // Index_get_by_priority, Dequeue and Packet_exist.
                mutex.WaitOne();
                m_items.Add(item);
                mutex.ReleaseMutex();
                // The sender is woken once the packet is in the list.
                m_outgoing_communication_auto_reset_event.Set();
            }

            /// <summary>
            /// Returns the index of the highest priority, or -1 when the queue is empty. The
            /// comparison is strict, so among equal priorities the earliest queued item wins: for
            /// priorities [3, 7, 7, 2] the result is 1. On an exception it reports through
            /// Manager.Catch_exception and returns the best index found so far.
            /// </summary>
            public int Index_get_by_priority()
            {
                int ret_value = -1;
                int best_value = 0;
                mutex.WaitOne();
                try
                {
                    if (m_items != null && Count > 0)
                    {
                        best_value = m_items[0].Priority;
                        ret_value = 0;
                    }
                    // Starts at 1 because item 0 already seeded best_value; with an empty list the
                    // loop does not run and -1 is kept.
                    for (int i = 1; i < Count; i++)
                    {
                        int temp_value = m_items[i].Priority;
                        if (best_value < temp_value)
                        {
                            best_value = temp_value;
                            ret_value = i;
                        }
                    }
                }
                catch (Exception e)
                {
                    Manager.Catch_exception(e, "Index_get_by_priority");
                }
                // The release sits after the try/catch, so the mutex is freed on both the normal
                // path and the exception path.
                mutex.ReleaseMutex();
                return ret_value;
            }

            /// <summary>
            /// Removes and returns the item at index, or returns null for any index outside
            /// 0..Count-1, including the -1 that Index_get_by_priority gives for an empty queue.
            /// Removal shifts later items down by one, so an index taken earlier for a later item
            /// then points one place too far.
            /// </summary>
            public OutgoingPacketsQueueItem Dequeue(int index)
            {
                OutgoingPacketsQueueItem ret_value = null;
                mutex.WaitOne();
                try
                {
                    if ((Count > index) && (index >= 0))
                    {
                        ret_value = m_items[index];
                        m_items.RemoveAt(index);
                    }
                }
                catch (Exception e)
                {
                    Manager.Catch_exception(e, "Dequeue");
                }
                mutex.ReleaseMutex();
                return ret_value;
            }

            /// <summary>
            /// Compares whole arrays element by element with SequenceEqual, so two different array
            /// objects with equal content count as the same packet. On a match it releases the
            /// mutex itself before returning true, because that return skips the release after the
            /// try block.
            /// </summary>
            private bool Packet_exist(byte[] new_value)
            {
                mutex.WaitOne();
                try
                {
                    for (int i = 0; i < Count; i++)
                    {
                        byte[] value = m_items[i].Values;

                        if (value.SequenceEqual(new_value))
                        {
                            mutex.ReleaseMutex();
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Manager.Catch_exception(e, "Packet_exist");
                }
                mutex.ReleaseMutex();
                return false;
            }

            /// <summary>
            /// True only when the index is in range, the item has a deadline other than MinValue
            /// and that deadline is already past. Items queued without a timeout never report true.
            /// For an item due at T + 5 s, a check at T + 6 s returns true.
            /// </summary>
            public bool Item_is_timeout(int index)
            {
                bool ret_value = false;

                if ((Count > index) && (index >= 0))
                {
                    OutgoingPacketsQueueItem item = m_items[index];
                    if (item.End_time != DateTime.MinValue && item.End_time < DateTime.Now)
                    {
                        ret_value = true;
                    }
                }

                return ret_value;
            }
        }
        /// <summary>
        /// The constructor does not set Datetime or ColorSet, so they start at default(DateTime)
        /// and null; the other members get defined starting values.
        /// </summary>
        public class SdFileType
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public double Size { get; set; }
            public string Content { get; set; }
            public DateTime Datetime { get; set; }
            public bool Is_read { get; set; }
            public string ColorSet { get; set; }

            public SdFileType(bool is_read = false)
            {
                Id = 0;
                Name = string.Empty;
                Size = 0;
                Content = string.Empty;
                Is_read = is_read;
            }
        }

        /// <summary>
        /// Describes one binary image: its target, a file-buffer offset, a target offset and a
        /// three-part version number. The target enum is nested inside this class, so outside code
        /// names it PackerFile.PackerTargetType.
        /// </summary>
        public class PackerFile
        {
            public PackerTargetType Target;
            public string Mcu;
            public string Bin_file;
            public int Fbuff_offset;
            public int Target_offset;
            public int Version_major;
            public int Version_minor;
            public int Version_patch;

            public PackerFile(PackerTargetType target, string mcu, string bin_file, int fbuff_offset, int target_offset, int version_major, int version_minor, int version_patch)
            {
                Target = target;
                Mcu = mcu;
                Bin_file = bin_file;
                Fbuff_offset = fbuff_offset;
                Target_offset = target_offset;
                Version_major = version_major;
                Version_minor = version_minor;
                Version_patch = version_patch;
            }

            public enum PackerTargetType
            {
                Controller,
                Monitor,
                UI_loader,
                UI_app
            }
        }
        #endregion

        #region Manager

        public class DateTimeStringPair
        {
            public DateTime DateTime;
            public string String;
            public DateTimeStringPair(DateTime dateTime, string _string)
            {
                DateTime = dateTime;
                String = _string;
            }
        }

        /// <summary>
        /// A titled chart made of one or more Graph series, each a list of Parameter points.
        /// X_axis_names stays null when the caller gives none.
        /// </summary>
        public class GraphType
        {
            public string Title;
            public List<string> X_axis_names;
            public List<Graph> Graphs;

            #region Constructor
            public GraphType(string title, List<Graph> graphs, List<string> x_axes_name = null)
            {
                Title = title;
                Graphs = graphs;
                X_axis_names = x_axes_name;
            }
            #endregion

            #region Sub classes
            public class Graph
            {
                public List<Parameter> Parameters;

                #region Constructor
                public Graph(List<Parameter> parameters)
                {
                    Parameters = parameters;
                }
                #endregion
            }

            /// <summary>
            /// A point whose x is either a DateTime or a string. X_axis_type records which one;
            /// only the matching x field is filled and the other keeps its default.
            /// </summary>
            public class Parameter
            {
                public DateTime X_value_date_time;
                public string X_value_string;
                public double Y_value;
                public string Tooltip;
                public Type X_axis_type;
                public string Date_time_format;

                #region Constructor for date time
                /// <summary>
                /// X_axis_type is typeof(DateTime) here. tooltip defaults to an empty string, while
                /// the string overload defaults it to null, so a missing tooltip reads as empty
                /// here and as null there.
                /// </summary>
                public Parameter(DateTime x_value, double y_value, string date_time_format, string tooltip = "")
                {
                    X_axis_type = x_value.GetType();
                    X_value_date_time = x_value;
                    Y_value = y_value;
                    Tooltip = tooltip;
                    Date_time_format = date_time_format;
                }
                #endregion

                #region Constructor for string
                /// <summary>
                /// x_value.GetType() needs a non-null string; passing null throws
                /// NullReferenceException. Date_time_format is not set and stays null.
                /// </summary>
                public Parameter(string x_value, double y_value, string tooltip = null)
                {
                    X_axis_type = x_value.GetType();
                    X_value_string = x_value;
                    Y_value = y_value;
                    Tooltip = tooltip;
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// A Dictionary keyed by a Tuple of the two keys. Tuple compares its items by value, so (1,
        /// "a") built twice finds the same entry. Reading a missing pair throws
        /// KeyNotFoundException, setting adds or replaces, and Add throws ArgumentException for a
        /// pair already present. The inherited single-key members remain usable with a Tuple.
        /// </summary>
        public class TwoKeyDictionary<TKey1, TKey2, TValue> : Dictionary<Tuple<TKey1, TKey2>, TValue>
        {
            public TValue this[TKey1 key1, TKey2 key2]
            {
                get
                {
                    return base[Tuple.Create(key1, key2)];
                }
                set
                {
                    base[Tuple.Create(key1, key2)] = value;
                }
            }

            public void Add(TKey1 key1, TKey2 key2, TValue value)
            {
                base.Add(Tuple.Create(key1, key2), value);
            }

            public bool ContainsKey(TKey1 key1, TKey2 key2)
            {
                return base.ContainsKey(Tuple.Create(key1, key2));
            }
        }
        #endregion Manager

        #region Robot

        /// <summary>
        /// Description is a property while Description_binary is a field. WPF data binding works
        /// only with properties, so bindings can show Description but not Description_binary; the
        /// other record types here mix properties and fields in the same way.
        /// </summary>
        public class EdgeNearWireEndReason
        {
            public int End_reason_id;
            public string Description
            {
                get; set;
            }
            public string Description_binary;
            public RobotType Robot_type;
        }

        public class NoDepartReason
        {
            public int Disable_reason_id;
            public string Disable_reason_description
            {
                get; set;
            }
            public string Disable_reason_short_description
            {
                get; set;
            }
            public RobotType Robot_type;
        }

        /// <summary>
        /// The ID, description and user message are properties, while Operation_status_id,
        /// Stop_alert and Robot_type are fields.
        /// </summary>
        public class RobotStopReason
        {
            public int Stop_reason_id
            {
                get; set;
            }
            public string Stop_reason_descripition
            {
                get; set;
            }
            public string User_message
            {
                get; set;
            }            
            public int Operation_status_id;
            public int Stop_alert;
            public RobotType Robot_type;
        }

        #endregion

        #region Enum

        /// <summary>
        /// Each member carries a Description text and an ImagePath icon path as attributes, which
        /// can only be read by reflection on the enum member. stuck is 0 and Return_to_base is 1.
        /// </summary>
        public enum RobotOperationStatus
        {
            [Description("Stuck")]
            [ImagePath(@"\Icons\Data History\X.png")]
            stuck = 0,

            [Description("Reached base")]
            [ImagePath(@"\Icons\Data History\V.png")]
            Return_to_base = 1
        }

        /// <summary>
        /// Explicit values 0 to 3, each with its own description and grey icon path.
        /// </summary>
        public enum RobotOperationStartMode
        {
            [Description("Automatic from base")]
            [ImagePath(@"\Icons\Data History\BS Automatic_grey.png")]
            Auto_from_base = 0,

            [Description("Automatic from lawn")]
            [ImagePath(@"\Icons\Data History\Automatic from lawn_grey.png")]
            Auto_from_lawn = 1,

            [Description("Menual from base")]
            [ImagePath(@"\Icons\Data History\BS Manual_grey.png")]
            Menual_from_base = 2,

            [Description("Menual from lawn")]
            [ImagePath(@"\Icons\Data History\Manual_grey.png")]
            Menual_from_lawn = 3,
        }

        /// <summary>
        /// Area values are stored as text in both units, while the min and max bounds are ints, so
        /// comparing a bound with an area needs the text parsed first.
        /// </summary>
        public class ZonesAreaType
        {
            public int Zones_id;
            public string Area_square_meter;
            public string Area_square_feet;
            public int Min_area_square_meter;
            public int Min_area_square_feet;
            public int Max_area_square_meter;
            public int Max_area_square_feet;
            public RobotType Robot_type;
        }
        /// <summary>
        /// Declares no AttributeUsage, so the defaults apply: it may be placed on any target, at
        /// most once per target, and it is inherited.
        /// </summary>
        public class ImagePathAttribute : Attribute
        {
            public string Path { get; set; }

            public ImagePathAttribute(string path)
            {
                Path = path;
            }
        }

        #endregion

        #region APIMessage

        /// <summary>
        /// Describes one API command by name and ID, with its parameter list and the names of its
        /// result values. Sub_api_command nests further commands of the same type and is null
        /// unless the caller supplies it.
        /// </summary>
        public class ApiMessageCommandType
        {
            public string Name;
            public int Api_message_id;
            public List<string> Result_Values;
            public List<ApiMessageParameterType> Parameters;
            public List<ApiMessageCommandType> Sub_api_command;

            #region Constructor
            public ApiMessageCommandType(string name, int api_message_id, List<string> result_Values, List<ApiMessageParameterType> parameters, List<ApiMessageCommandType> sub_api_command = null)
            {
                Name = name;
                Api_message_id = api_message_id;
                Parameters = parameters;
                Result_Values = result_Values;
                Sub_api_command = sub_api_command;
            }
            #endregion Constructor
        }

        public class ApiMessageParameterType
        {
            public string Name;
            public ParameterType Type;
            public ParameterOptions Parameter_value_type;

            /// <summary>
            /// key- parameters name, value- parameters value.
            /// Init to null if it`s not a list or from 'Dictionary' type
            /// </summary>
            public Dictionary<string, int> Values;

            /// <summary>
            /// Default and bounds are nullable, null when not given. Max_value is long while
            /// Min_value is int, so a maximum above int.MaxValue (2147483647) can be stored.
            /// </summary>
            public int? Default_value;
            public int? Min_value;
            public long? Max_value;

            public int Calculated_value;

            public bool Save_only_changes;

            public bool extend_this_values;

            /// <summary>
            /// Value 0 through Table 5. These are positional numbers, so reordering the members
            /// changes the meaning of any value stored as a number.
            /// </summary>
            public enum ParameterOptions
            {
                Value = 0,
                List = 1,
                Bool = 2,
                Bitmap = 3,
                TimeSpan = 4,
                Table = 5
            }

            public enum ParameterType
            {
                Byte = 0,
                Short = 1,
                Long = 2
            }

            #region Constructor
            /// <summary>
            /// Values is built only when both name and value lists are given; otherwise it stays
            /// null. Names pair with values by position, so names ["Off", "On"] and values [0, 1]
            /// give {Off: 0, On: 1}. Extra values are ignored. Fewer values than names throws
            /// ArgumentOutOfRangeException, and a repeated name throws ArgumentException from
            /// ToDictionary.
            /// </summary>
            public ApiMessageParameterType(string name, ParameterType type, ParameterOptions parameter_value_type = ParameterOptions.Value, List<string> parameters_name = null,
                                           List<int> parameters_value = null, int? default_value = null, int? min_value = null, long? max_value = null)
            {
                Name = name;
                Type = type;
                Parameter_value_type = parameter_value_type;
                if (parameters_name != null && parameters_value != null)
                    Values = parameters_name.Select((k, i) => new { k, v = parameters_value[i] }).ToDictionary(x => x.k, x => x.v);
                Default_value = default_value;
                Min_value = min_value;
                Max_value = max_value;
                // These working fields start at 0 and false whatever arguments are passed.
                Calculated_value = 0;
                Save_only_changes = false;
                extend_this_values = false;
            }
            #endregion

        }

        public class RobotUserMessageType
        {
            public RobotType Robot_type;
            public RobotMessageType Message_type;
            public int Message_id;
            public string Message;

            #region Constructor
            /// <summary>
            /// Starts with RobotType.None, a user message type, ID 0 and empty text, so no field is
            /// null.
            /// </summary>
            public RobotUserMessageType()
            {
                Robot_type = RobotType.None;
                Message_type = RobotMessageType.User_message;
                Message_id = 0;
                Message = string.Empty;
            }
            #endregion Constructor
        }

        public class EdgeEndReason
        {
            public int Id;
            public string Edge_end_reason;
        }

        #endregion

        #region UserSettings
        /// <summary>
        /// Param_value is long, wider than the int index, so it holds values beyond int range.
        /// </summary>
        public class UserSettingType
        {
            public int Param_index;
            public string Param_name;
            public long Param_value;

            #region Constructor
            public UserSettingType(int param_index, string param_name, long param_value)
            {

                Param_index = param_index;
                Param_name = param_name;
                Param_value = param_value;
            }
            #endregion Constructor
        }
        #endregion

        #region Debug

        /// <summary>
        /// One debug record for a robot type, with its parameters held in Debug_data. The
        /// constructor gives every string and the list a non-null starting value.
        /// </summary>
        public class DebugInfoType
        {
            public RobotType Robot_type;
            public int Debug_id;
            public string Debug_name;


            public List<DebugParametersType> Debug_data;
            public class DebugParametersType
            {
                public bool Show_param;
                public string Name;
                public string Value;

                public bool Is_duplicated;

                #region Constructor

                public DebugParametersType()
                {
                    Show_param = false;
                    Name = string.Empty;
                    Value = string.Empty;
                    Is_duplicated = false;
                }
                #endregion Constructor

            }

            public string Row_prefix;
            public int Debug_row_number;
            public int Debug_row_param_count;
            public string Debug_string;

            public string Debug_gruop_name;
            public string Time_stamp;

            public int Debug_row_count;

            #region Constructor
            public DebugInfoType()
            {
                Robot_type = RobotType.None;
                Debug_id = 0;
                Debug_name = string.Empty;
                Debug_data = new List<DebugParametersType>();
                Row_prefix = string.Empty;
                Debug_row_number = 0;
                Debug_row_param_count = 0;
                Debug_string = string.Empty;
                Debug_gruop_name = string.Empty;
                Time_stamp = string.Empty;
                Debug_row_count = 0;
            }
            #endregion Constructor
        }

        /// <summary>
        /// One named sample for a graph: the value is paired with its timestamp as a double.
        /// </summary>
        public class DebugGraphParameterType
        {
            public string Parameter_name;
            public GraphValueType Graph_Value;
            public DebugGraphParameterType(string parameter_name, GraphValueType graph_Value)
            {
                Parameter_name = parameter_name;
                Graph_Value = graph_Value;
            }
            public class GraphValueType
            {
                public DateTime Timestamp
                {
                    get; set;
                }
                public double Value
                {
                    get; set;
                }
                public GraphValueType(DateTime timestamp, double value)
                {
                    Timestamp = timestamp;
                    Value = value;
                }
            }
        }

        /// <summary>
        /// Saved debug data as rows, each row with a name, a timestamp and its parameters;
        /// Parameter.Is_selected marks each value as selected or not.
        /// </summary>
        public class DebugSaveType
        {
            public int Debug_id;
            public string Debug_name;
            public List<RowType> Debug_rows;

            public DebugSaveType(int debug_id, string debug_name, List<RowType> debug_rows)
            {
                Debug_id = debug_id;
                Debug_name = debug_name;
                Debug_rows = debug_rows;
            }
            public class RowType
            {
                public string Row_name;
                public List<Parameter> Parameters;
                public DateTime Time_stamp;
                public RowType(string debug_row_name, List<Parameter> parameters, DateTime timestamp)
                {
                    Row_name = debug_row_name;
                    Parameters = parameters;
                    Time_stamp = timestamp;
                }
                public class Parameter
                {
                    public string Name;
                    public string Value;
                    public bool Is_selected;
                    public Parameter(string name, string value, bool is_selected)
                    {
                        Name = name;
                        Value = value;
                        Is_selected = is_selected;
                    }
                }
            }
        }

        /// <summary>
        /// Show_header starts true and Parameters starts as an empty list.
        /// </summary>
        public class DebugFilter
        {
            public bool Show_header { get; set; }
            public List<Param> Parameters { get; set; }

            public DebugFilter()
            {
                Parameters = new List<Param>();
                Show_header = true;
            }

            public class Param
            {
                public int Row_number { get; set; }

                public int Debug_type { get; set; }

                public List<int> Param_ids { get; set; }

                /// <summary>
                /// The checked state (CheckBox.IsChecked) of each parameter's box, held without WPF.
                /// </summary>
                public List<bool?> Enabled_params { get; set; }

                /// <summary>
                /// Creates both lists empty and sets the numbers to 0.
                /// </summary>
                public Param()
                {
                    Row_number = 0;
                    Debug_type = 0;
                    Param_ids = new List<int>();
                    Enabled_params = new List<bool?>();
                }

                /// <summary>
                /// Does not create Enabled_params, leaving it null, while the parameterless
                /// constructor creates an empty list; code that adds to Enabled_params after using
                /// this overload has to create it first.
                /// </summary>
                public Param(int debug_type, int row_number, List<int> param_ids)
                {
                    Debug_type = debug_type;
                    Row_number = row_number;
                    Param_ids = param_ids;
                }
            }
        }

        /// <summary>
        /// Debug data grouped by name. Each parameter holds a time-stamped series of values, and
        /// every list and string starts non-null.
        /// </summary>
        public class DebugFileDataType
        {
            public string Debug_name;
            public List<DebugFileParamType> Debug_parameters;
            public DebugFileDataType()
            {
                Debug_name = string.Empty;
                Debug_parameters = new List<DebugFileParamType>();
            }
        }
        public class DebugFileParamType
        {
            public string Name;
            public string Row_id;
            public double Param_id;

            public List<DebugFileParamvaluesType> Values;

            public DebugFileParamType()
            {
                Name = string.Empty;
                Row_id = string.Empty;
                Param_id = 0;
                Values = new List<DebugFileParamvaluesType>();
            }
        }

        /// <summary>
        /// Each value is kept both as a double and as text. Timestamp starts at default(DateTime),
        /// the same as DateTime.MinValue.
        /// </summary>
        public class DebugFileParamvaluesType
        {
            public DateTime Timestamp;
            public double Value;
            public string Value_string;
            public DebugFileParamvaluesType()
            {
                Timestamp = new DateTime();
                Value = 0;
                Value_string = string.Empty;
            }
        }
        #endregion

        #region Case or API Data

        /// <summary>
        /// [Serializable] marks the enum for .NET runtime serializers. Values run from 0 (None) to
        /// 12 (Gapper_1), and the first six match AllDevices by number. Serializers that write
        /// enums as numbers store these positions, so inserting a member anywhere but the end
        /// shifts the meaning of stored values.
        /// </summary>
        [Serializable]
        public enum RobotType
        {
            None,
            RS_robot,
            RC_robot,
            RX_robot,
            RK_robot,
            RT_robot,
            M051,
            M051BootLoader,
            MobyLE,
            Moby_BL,
            Moby_BL_2,
            RS232,
            Gapper_1
        }

        public class DealerInfoType
        {
            public string Logo_image_path;
            public string Company_name;
            public string State;

            #region Constructor

            /// <summary>
            /// Starts with empty strings, not nulls.
            /// </summary>
            public DealerInfoType()
            {
                Logo_image_path = string.Empty;
                Company_name = string.Empty;
                State = string.Empty;
            }
            #endregion Constructor
        }

        public enum DealerDetails
        {
            logo_path
        }

        #endregion

        #region API
        /// <summary>
        /// Start is 0 and Finish is 12, with the members between numbered in the order written.
        /// </summary>
        public enum BackgroundThreadState
        {
            Start,
            Search_robot_configuration,
            Download_files_from_ftp_server,
            Get_settings,
            Renew_network_connection,
            Insert_new_traslations,
            Extract_zip_tamlates,
            Update_remote_sql_data,
            Update_loacl_db,
            Download_ixviro_files,
            Save_debug_param,
            Build_api_message,
            Finish
        }

        #endregion

        #region FilesEntities

        /// <summary>
        /// The constructor sets Last_modify but not Last_modify_structure, which stays at
        /// default(DateTime).
        /// </summary>
        public class LocalDatabaseBackupType
        {
            public string Database_initial_catalog;
            public string Table_name;
            public DataTable Table;
            public DateTime Last_modify;
            public DateTime Last_modify_structure;
            public bool Update;

            #region Constructor
            public LocalDatabaseBackupType(string database_initial_catalog, string table_name, DataTable table, DateTime last_modify, bool update)
            {
                Database_initial_catalog = database_initial_catalog;
                Table_name = table_name;
                Table = table;
                Last_modify = last_modify;
                Update = update;
            }
            #endregion Constructor
        }

        /// <summary>
        /// Per-user access flags: tab and action permissions, a version-confirmation level and one
        /// flag per language. The constructor sets every flag false, the strings empty and the
        /// confirmation level None.
        /// </summary>
        public class RobotoolsTranslateUserType
        {
            public string User_name;
            public string Password;
            public bool Active;
            public bool Translate_tab;
            public bool Version_managemant_tab;
            public bool Packer_tab;
            public UserConfirmVersionType User_confirm_version_type;
            public bool Admin_managment;
            public bool Update_data_general_tables;
            public string Admin_name;

            public bool German;
            public bool Danish;
            public bool French;
            public bool Italian;
            public bool Norwegian;
            public bool Swedish;
            public bool Dutch;
            public bool Spanish;
            public bool English_validation;

            public bool Language_option;
            public bool Export_to_excel;
            public bool Controller_column;
            public bool Delete_rows;
            public bool First_validation;


            #region Constructor
            public RobotoolsTranslateUserType()
            {
                User_name = string.Empty;
                Password = string.Empty;
                Translate_tab = false;
                Active = false;
                Version_managemant_tab = false;
                Packer_tab = false;
                Update_data_general_tables = false;
                User_confirm_version_type = UserConfirmVersionType.None;
                Admin_managment = false;
                Admin_name = string.Empty;

                German = false;
                Danish = false;
                French = false;
                Italian = false;
                Norwegian = false;
                Swedish = false;
                Dutch = false;
                Spanish = false;
                English_validation = false;

                Language_option = false;
                Export_to_excel = false;
                Controller_column = false;
                Delete_rows = false;
                First_validation = false;
            }
            #endregion
        }

        /// <summary>
        /// Smtp is not set by the constructor and starts null, while the other strings start empty.
        /// Mail_adresses starts as an empty list and Max_size is a double.
        /// </summary>
        public class MailConfigurationType
        {
            public string Application_type;
            public MailFeedbackType Feedback_type;
            public string Source_mail;
            public string User_name;
            public string Password;
            public int Port;
            public List<string> Mail_adresses;
            public string Smtp;
            public double Max_size;

            #region Constructor
            public MailConfigurationType()
            {
                Application_type = string.Empty;
                Feedback_type = MailFeedbackType.None;
                Source_mail = string.Empty;
                User_name = string.Empty;
                Password = string.Empty;
                Port = 0;
                Mail_adresses = new List<string>();
                Max_size = 0;
            }
            #endregion
        }

        /// <summary>
        /// Starts at 1 and has no 0 member, so default(BITType), the value of an unset field, has
        /// no name; BIT's constructor sets Normal explicitly.
        /// </summary>
        [Serializable]
        public enum BITType
        {
            Normal = 1,
            Failure = 2,
            Final_test = 3
        }

        /// <summary>
        /// The indexes are nullable so that 'not given' is null rather than 0, which is itself a
        /// valid index. The two threshold values are plain ints and default to 0.
        /// </summary>
        [Serializable]
        public class BITResultsDefinition
        {
            /// <summary>
            /// Record is 0 through BooleanRecord 4.
            /// </summary>
            public enum BITOutputAnalizeFunction
            {
                Record,
                Min,
                Max,
                BetweenThresholds,
                BooleanRecord
            };

            public int? Min_threshold_index;
            public int Min_threshold_value;
            public int? Measured_index;
            public int? Max_threshold_index;
            public int Max_threshold_value;
            public int? Large_Delta_index;
            public int? Small_Delta_index;

            public List<int> Output_list_index;

            public BITOutputAnalizeFunction BIT_output_analize_function;
            public string Description;
        }


        /// <summary>
        /// Has only this constructor, so serializers that need a parameterless one cannot create
        /// it. Json.NET can still build it through this single public constructor by matching
        /// parameter names to the properties.
        /// </summary>
        [Serializable]
        public class NameValue
        {
            public string Name { get; set; }
            public int Value { get; set; }

            public NameValue(string name, int value)
            {
                Name = name;
                Value = value;
            }
        }

        [Serializable]
        public class IDMessage
        {
            public int ID { get; set; }
            public string Message { get; set; }

            public IDMessage(int id, string message)
            {
                ID = id;
                Message = message;
            }
        }

        /// <summary>
        /// A built-in test definition that also carries its run results: actual inputs, received
        /// errors, error and warning counts and the pass flag.
        /// </summary>
        [Serializable]
        public class BIT
        {
            public int Bit_id;
            public RobotType Robot_type;
            public List<int> Robot_configuration;
            public int Bit_number;
            public BITType Bit_type;
            public string Bit_name { get; set; }
            public List<NameValue> Input_parameters { get; set; }
            public List<NameValue> Output_parameters { get; set; }
            public List<IDMessage> Error_messages { get; set; }

            public List<BITUserMessage> User_messages;
            public int Software_release_id;
            public int Software_test_id;
            public int Mainboard_id;
            public int Api_version_id;
            public List<BITResultsDefinition> BIT_results_definition;

            public Dictionary<int, string> Params_to_change;
            public List<NameValue> Actual_input_parameters { get; set; }

            public List<IDMessage> Bit_recived_errors { get; set; }

            public int Bit_error { get; set; }
            public int Bit_warnings;

            public bool Test_pass { get; set; }

            public bool Is_smart_test;


            #region Constructor
            /// <summary>
            /// Every list starts empty, Bit_type starts Normal, Is_smart_test true and Test_pass
            /// false, so no reference field is null after construction.
            /// </summary>
            public BIT()
            {
                Bit_id = 0;
                Robot_type = RobotType.None;
                Robot_configuration = new List<int>();
                Bit_number = 0;
                Bit_type = BITType.Normal;
                Bit_name = string.Empty;
                Input_parameters = new List<NameValue>();
                Actual_input_parameters = new List<NameValue>();
                Output_parameters = new List<NameValue>();
                Error_messages = new List<IDMessage>();
                User_messages = new List<BITUserMessage>();
                Software_release_id = 0;
                Software_test_id = 0;
                Mainboard_id = 0;
                Api_version_id = 0;
                BIT_results_definition = new List<BITResultsDefinition>();
                Params_to_change = new Dictionary<int, string>();
                Bit_recived_errors = new List<IDMessage>();
                Bit_error = 0;
                Bit_warnings = 0;
                Is_smart_test = true;
                Test_pass = false;
            }
            #endregion
        }
        #endregion

        #region ERP

        /// <summary>
        /// show_message defaults to true and internal_command_id to 0.
        /// </summary>
        [Serializable]
        public class BITUserMessage
        {
            public int Message_id;
            public string Message;
            public string Image_path;
            public DialogsUserButton OK_button_text;
            public DialogsUserButton Cancel_button_text;
            public bool Show_message;
            public int Internal_command_id;

            #region Constructor for test

            public BITUserMessage(int message_id, string message, string image_path, DialogsUserButton ok_button_text,
                               DialogsUserButton cancel_button_text, bool show_message = true, int internal_command_id = 0)
            {
                Message_id = message_id;
                Message = message;
                Image_path = image_path;
                OK_button_text = ok_button_text;
                Cancel_button_text = cancel_button_text;
                Show_message = show_message;
                Internal_command_id = internal_command_id;
            }

            #endregion
        }

        /// <summary>
        /// The two-argument constructor leaves Selected_item null.
        /// </summary>
        [Serializable]
        public class ComboBoxItems
        {
            public object Selected_item { get; set; }
            public string Name { get; set; }
            public string Image_path { get; set; }

            public ComboBoxItems(object selected_item, string name, string image_path)
            {
                Selected_item = selected_item;
                Name = name;
                Image_path = image_path;
            }
            public ComboBoxItems(string name, string image_path)
            {
                Name = name;
                Image_path = image_path;
            }
        }

        /// <summary>
        /// Positions 0 (Sub_test) to 16 (BEGIN_COUNTER). A value stored as a number maps back to a
        /// member by position, so reordering the members changes what stored values mean.
        /// </summary>
        [Serializable]
        public enum CommandFunctions
        {
            Sub_test,
            User_message,
            User_question,
            Api,
            Save_configuration_parameter,
            Read_configuration_parameter,
            Production_procedures,
            If_bit_set,
            Wait_for_bit,
            If_bit_clear,
            Wait_for_pass_fail,
            QUIT_ALL,
            GO_TO_COMMAND,
            GO_TO_COMMAND_BASED_ON_BOOL,
            DELAY_IN_MS,
            ADD_LOOP,
            BEGIN_COUNTER
        }

        /// <summary>
        /// A test definition plus its run state: commands, result tree, devices, sub-tests for
        /// smart tests, timing, loop and cycle counters, and save flags.
        /// </summary>
        [Serializable]
        public class Test
        {
            public int Test_id;
            public string Test_name { get; set; }
            public RobotType Robot_type;
            public List<int> Robot_configuration;
            public RobotInfoType Robot_info;
            public string Station_name;

            public string Button_text;
            public string Button_image_path;

            public string Test_message;
            public string Test_image_path;

            public bool Show_in_tests;
            public bool Show_in_calibrations;
            public bool Show_in_bit_test;
            public bool Show_in_bit_calibration;

            public int Required_loops;
            public TimeSpan Required_time;
            public int Indication_id;
            public string Test_description;
            public string When_to_run;

            public bool Is_visible;
            public bool Show_on_debug_mode;            
            public bool Show_on_beta_version;
            public bool Show_on_release_version;
            public bool Show_on_dev_version;

            public TestState Test_state;
            public List<TestCommand> Test_commands;
            public TestMode Test_mode;
            public TestCommand Current_command; 
            public List<TestTreeType> Test_tree;
            public List<TestDeviceType> Devices;
            #region Sub test (for smart test)
            public List<Test> Sub_tests;
            public int Parrent_test_id;
            public int Parrent_command_id;
            #endregion
            public Stopwatch Total_test_time;
            public int Start_command;
            public int Start_loop;
            public TimeSpan Test_run_time;
            public int Loop_index;            
            public int Cycle_index;

            public bool Update_ERP;
            public bool Save_to_db;
            public bool Save_to_file;
            public string Test_fail_reason;

            #region Constructor for test

            /// <summary>
            /// Robot_configuration starts null, unlike the other lists, which start empty.
            /// Save_to_db starts true, while the other save and show flags start false; Is_visible
            /// is true, Test_state Unknown and Test_mode Auto.
            /// </summary>
            public Test()
            {
                Parrent_test_id = 0;
                Current_command = new TestCommand();
                Test_id = 0;
                Test_name = string.Empty;
                Robot_type = RobotType.None;
                Robot_configuration = null;
                Robot_info = new RobotInfoType();
                Station_name = string.Empty;
                Button_text = string.Empty;
                Button_image_path = string.Empty;
                Is_visible = true;
                Show_in_tests = false;
                Show_in_calibrations = false;
                Show_in_bit_test = false;
                Show_in_bit_calibration = false;
                Show_on_debug_mode = false;
                Show_on_beta_version = false;
                Show_on_release_version = false;
                Show_on_dev_version = false;
                Test_image_path = string.Empty;
                Test_message = string.Empty;
                Required_loops = 0;
                Required_time = new TimeSpan();
                Indication_id = 0;
                Test_description = string.Empty;
                When_to_run = string.Empty;
                Test_commands = new List<TestCommand>();
                Test_state = TestState.Unknown;
                Test_mode = TestMode.Auto;
                Test_tree = new List<TestTreeType>();
                Devices = new List<TestDeviceType>();
                Sub_tests = new List<Test>();
                Total_test_time = new Stopwatch();
                Parrent_test_id = 0;
                Parrent_command_id = 0;
                Test_run_time = new TimeSpan();
                Cycle_index = 0;
                Start_command = 0;
                Start_loop = 0;
                Update_ERP = false;
                Save_to_db = true;
                Save_to_file = false;
                Test_fail_reason = string.Empty;
            }

            /// <summary>
            /// Copies field by field, but the lists, Robot_info, Current_command and the Stopwatch
            /// are reference types, so the copy shares them with the source. Adding a command to
            /// one Test's Test_commands shows in the other, and starting Total_test_time through
            /// either times both.
            /// </summary>
            public Test(Test test)
            {
                Parrent_test_id = test.Parrent_test_id;
                Current_command = test.Current_command;
                Test_id = test.Test_id;
                Test_name = test.Test_name;
                Robot_type = test.Robot_type;
                Robot_configuration = test.Robot_configuration;
                Robot_info = test.Robot_info;
                Station_name = test.Station_name;
                Button_text = test.Button_text;
                Button_image_path = test.Button_image_path;
                Is_visible = test.Is_visible;
                Show_in_tests = test.Show_in_tests;
                Show_in_calibrations = test.Show_in_calibrations;
                Show_in_bit_test = test.Show_in_bit_test;
                Show_in_bit_calibration = test.Show_in_bit_calibration;
                Show_on_debug_mode = test.Show_on_debug_mode;
                Show_on_beta_version = test.Show_on_beta_version;
                Show_on_release_version = test.Show_on_release_version;
                Show_on_dev_version = test.Show_on_dev_version;
                Test_image_path = test.Test_image_path;
                Test_message = test.Test_message;
                Required_loops = test.Required_loops;
                Required_time = test.Required_time;
                Indication_id = test.Indication_id;
                Test_description = test.Test_description;
                When_to_run = test.When_to_run;
                Test_commands = test.Test_commands;
                Test_state = test.Test_state;
                Test_mode = test.Test_mode;
                Test_tree = test.Test_tree;
                Devices = test.Devices;
                Sub_tests = test.Sub_tests;
                Total_test_time = test.Total_test_time;
                Parrent_test_id = test.Parrent_test_id;
                Parrent_command_id = test.Parrent_command_id;
                Test_run_time = test.Test_run_time;
                Cycle_index = test.Cycle_index;
                Start_command = test.Start_command;
                Start_loop = test.Start_loop;
                Update_ERP = test.Update_ERP;
                Save_to_db = test.Save_to_db;
                Save_to_file = test.Save_to_file;
                Test_fail_reason = test.Test_fail_reason;

            }
            #endregion
        }

        /// <summary>
        /// One step of a test: what to run and on which device, messages and images for pass and
        /// fail, branch targets, retries and delay, plus the fields filled while the step runs.
        /// </summary>
        [Serializable]
        public class TestCommand
        {
            public int Test_command_id;
            public int Test_id;
            public int Command_id { get; set; }
            public int Loop_id;
            public CommandFunctions Command_function;
            public string Command_name { get; set; }
            public int Device_id;
            public string Device_name { get; set; }
            public int Api_message_id;
            public int Api_message_type;
            public byte Sub_api_message_type;
            public bool Wait_for_result;
            public int Internal_test_id;
            public int Internal_command_id;
            public string Parameters;
            public string User_message;
            public string Image_path;
            /// <summary>
            /// Pass_next_command is an int property while Fail_next_command is a string field, so
            /// the two branch targets are read and converted differently.
            /// </summary>
            public int Pass_next_command { get; set; }
            public string Fail_next_command;
            public string Pass_user_message;
            public string Pass_Image_Path;
            public string Fail_user_message;
            public string Fail_Image_Path;
            public DialogsUserButton Ok_button_text;
            public DialogsUserButton Cancel_button_text;
            public int Max_communication_retry;
            public int Delay;
            public bool Is_cancel_button_stop_test;
            public bool Command_performed;
            public bool Command_enable { get; set; }
            public List<BITUserMessage> internal_bit_command;
            public string Response_time { get; set; }

            public List<TestCommandParam> Test_param_list;
            public List<byte> Command_parameters;
            public TestState Internal_test_result;
            #region For test run
            public TestDeviceType Device_type;
            public TestState Command_state { get; set; }
            public TestCommandParam Current_param { get; set; }
            public TestMode Test_mode;

            #endregion
            public BIT Bit_results;

            #region Constructor for test

            /// <summary>
            /// Loop_id and Max_communication_retry start at 1 rather than 0, Command_enable starts
            /// true, Bit_results null and Command_function Sub_test, the first enum member.
            /// </summary>
            public TestCommand()
            {
                Test_command_id = 0;
                Test_id = 0;
                Command_id = 0;
                Loop_id = 1;
                Command_function = CommandFunctions.Sub_test;
                Command_name = string.Empty;
                Device_id = 0;
                Device_name = "";
                Api_message_id = 0;
                Api_message_type = 0;
                Sub_api_message_type = 0;
                Wait_for_result = false;
                Internal_command_id = 0;
                Internal_test_id = 0;
                Parameters = string.Empty;
                User_message = string.Empty;
                Image_path = string.Empty;
                Pass_next_command = 0;
                Fail_next_command = string.Empty;
                Pass_user_message = string.Empty;
                Pass_Image_Path = string.Empty;
                Fail_user_message = string.Empty;
                Fail_Image_Path = string.Empty;
                Ok_button_text = DialogsUserButton.None;
                Cancel_button_text = DialogsUserButton.None;
                Max_communication_retry = 1;
                Delay = 0;
                Is_cancel_button_stop_test = false;
                Command_performed = false;
                Command_enable = true;
                internal_bit_command = new List<BITUserMessage>();
                Response_time = string.Empty;
                Test_param_list = new List<TestCommandParam>();
                Command_parameters = new List<byte>();
                Device_type = new TestDeviceType();
                Internal_test_result =  TestState.Init;
                Command_state = TestState.Init;
                Test_mode = TestMode.Auto;
                Current_param = new TestCommandParam();
                Bit_results = null;

            }

            /// <summary>
            /// As in Test's copy constructor, list and object fields are shared with the source,
            /// not duplicated, so changing Test_param_list or Current_param through one command
            /// changes it for the other.
            /// </summary>
            public TestCommand(TestCommand command)
            {
                Test_command_id = command.Test_command_id;
                Test_id = command.Test_id;
                Command_id = command.Command_id;
                Loop_id = command.Loop_id;
                Command_function = command.Command_function;
                Command_name = command.Command_name;
                Device_id = command.Device_id;
                Device_name = command.Device_name;
                Api_message_id = command.Api_message_id;
                Api_message_type = command.Api_message_type;
                Sub_api_message_type = command.Sub_api_message_type;
                Wait_for_result = command.Wait_for_result;
                Internal_command_id = command.Internal_command_id;
                Internal_test_id = command.Internal_test_id;
                Parameters = command.Parameters;
                User_message = command.User_message;
                Image_path = command.Image_path;
                Pass_next_command = command.Pass_next_command;
                Fail_next_command = command.Fail_next_command;
                Pass_user_message = command.Pass_user_message;
                Pass_Image_Path = command.Pass_Image_Path;
                Fail_user_message = command.Fail_user_message;
                Fail_Image_Path = command.Fail_Image_Path;
                Ok_button_text = command.Ok_button_text;
                Cancel_button_text = command.Cancel_button_text;
                Max_communication_retry = command.Max_communication_retry;
                Delay = command.Delay;
                Is_cancel_button_stop_test = command.Is_cancel_button_stop_test;
                Command_performed = command.Command_performed;
                Command_enable = command.Command_enable;
                internal_bit_command = command.internal_bit_command;
                Response_time = command.Response_time;
                Test_param_list = command.Test_param_list;
                Device_type = command.Device_type;
                Internal_test_result = command.Internal_test_result;
                Command_state = command.Command_state;
                Test_mode = command.Test_mode;
                Current_param = command.Current_param;
                Bit_results = command.Bit_results;
            }
            #endregion
        }

        /// <summary>
        /// Recived_value is 0 through Smaller_than_max 7; this enum types
        /// TestCommandParam.Analize_function.
        /// </summary>
        [Serializable]
        public enum ResultAnalizeFunction
        {
            Recived_value,
            Min_value,
            Max_value,
            Avg_value,
            Delta,
            Added_value,
            Larger_than_min,
            Smaller_than_max
        }

        public enum TestRestAnalizeFunctions
        {
            Get_value,
            Get_Min_value,
            Get_Max_value
        }

        [Serializable]
        public enum TestResultFunctions
        {
            Between_Thresholds,
            Wait_for_value,
            Equal_to_value
        }

        public enum ResultType
        {
            Numeric,
            String,
            Object,
            Test_result,
            Selected_button,
            Bit
        }

        /// <summary>
        /// One expected result of a command, with limits, sampling settings and the outcome filled
        /// during a run.
        /// </summary>
        [Serializable]
        public class TestCommandParam
        {
            public int TestCommandParamID;
            public int Test_id;
            public int Command_id;
            public string Result_name { get; set; }
            public int Result_index;
            public int Loop_id;
            public double? Min_expected_value { get; set; }
            public double? Max_expected_value { get; set; }
            public List<int> Expected_values;
            /// <summary>
            /// Result_values is dynamic, so member access on it is resolved at run time, and a
            /// wrong member fails with RuntimeBinderException while the program runs rather than at
            /// compile time.
            /// </summary>
            public dynamic Result_values { get; set; }
            public ResultAnalizeFunction Analize_function;
            public int Sampling_time;
            public int Sampling_number;
            public int Sampling_delay;
            public int? Sampling_timeout;
            public int? Required_value_min;
            public int? Required_value_max;
            public string Input_mask;
            public int Max_retry;
            public TestState Result_state { get; set; }
            public string Result_string { get; set; }
            public TestResultFunctions Result_function;
            public string Response_time { get; set; }
            public List<int> BIT_output_values;

            #region Constructor for test

            /// <summary>
            /// Loop_id starts at 1, as in TestCommand. The nullable bounds, timeout and required
            /// values start null, Result_state Init and Result_function Between_Thresholds.
            /// </summary>
            public TestCommandParam()
            {
                TestCommandParamID = 0;
                Test_id = 0;
                Command_id = 0;
                Result_name = string.Empty;
                Result_index = 0;
                Loop_id = 1;
                Min_expected_value = null;
                Max_expected_value = null;
                Expected_values = new List<int>();
                Result_values = null;
                Analize_function = ResultAnalizeFunction.Recived_value;
                Sampling_time = 0;
                Sampling_number = 0;
                Sampling_delay = 0;
                Sampling_timeout = null;
                Required_value_min = null;
                Required_value_max = null;
                Input_mask = string.Empty;
                Max_retry = 0;
                Result_string = string.Empty;
                Result_state = TestState.Init;
                Result_function = TestResultFunctions.Between_Thresholds;
                Response_time = "";
                BIT_output_values = new List<int>();
            }

            /// <summary>
            /// Shares Expected_values, BIT_output_values and the Result_values object with the
            /// source instead of copying them.
            /// </summary>
            public TestCommandParam(TestCommandParam param)
            {
                TestCommandParamID = param.TestCommandParamID;
                Test_id = param.Test_id;
                Command_id = param.Command_id;
                Result_name = param.Result_name;
                Result_index = param.Result_index;
                Loop_id = param.Loop_id;
                Min_expected_value = param.Min_expected_value;
                Max_expected_value = param.Max_expected_value;
                Expected_values = param.Expected_values;
                Result_values = param.Result_values;
                Analize_function = param.Analize_function;
                Sampling_time = param.Sampling_time;
                Sampling_number = param.Sampling_number;
                Sampling_delay = param.Sampling_delay;
                Sampling_timeout = param.Sampling_timeout;
                Required_value_min = param.Required_value_min;
                Required_value_max = param.Required_value_max;
                Input_mask = param.Input_mask;
                Max_retry = param.Max_retry;
                Result_string = param.Result_string;
                Result_state = param.Result_state;
                Result_function = param.Result_function;
                Response_time = param.Response_time;
                BIT_output_values = param.BIT_output_values;
            }
            #endregion
        }

        /// <summary>
        /// No_connection is 0, the value TestDeviceType's constructor also sets.
        /// </summary>
        [Serializable]
        public enum ConnectionType
        {
            No_connection,
            Serial_port,
            BLE,
            Http_client,
            USB,
            Simulation
        }

        /// <summary>
        /// Separate from AllDevices: here Robot is 0 and Ate is 1, while AllDevices gives Ate 5, so
        /// a number cannot be cast from one enum to the other.
        /// </summary>
        [Serializable]
        public enum DeviceType
        {
            Robot,
            Ate,
            Docking_station,
            Mulitimeter,
            Gsm,
            External_Programmer,
            Unique_Programmer
        }

        [Serializable]
        public class TestDeviceType
        {
            public int Test_id;
            public int Test_device_id;
            public ConnectionType Connection_type;
            public DeviceType Device_type;
            public RobotType Robot_type;
            public string Device_name;
            public string Default_com;

            #region Constructor for test

            /// <summary>
            /// Defaults to a robot device with no connection, RobotType.None and empty name and
            /// port strings.
            /// </summary>
            public TestDeviceType()
            {
                Test_id = 0;
                Test_device_id = 0;
                Connection_type = ConnectionType.No_connection;
                Device_type = DeviceType.Robot;
                Robot_type = RobotType.None;
                Device_name = string.Empty;
                Default_com = string.Empty;
            }
            #endregion
        }

        /// <summary>
        /// Auto is 0, the value the Test and TestCommand constructors set.
        /// </summary>
        [Serializable]
        public enum TestMode
        {
            Auto,
            Single_command,
            Start_from,
            Ignor_fail,
            Trial,
            None_saved
        }

        /// <summary>
        /// Unknown is 0, the value an unset field holds; the constructors in this class set Init or
        /// Unknown explicitly.
        /// </summary>
        [Serializable]
        public enum TestState
        {
            Unknown,
            Init,
            InProgress,
            Pass,
            Fail,
            Finish_Success,
            Finish_Fail,
            Canceled,
            TimeOut,
            Skip
        }

        /// <summary>
        /// None is 0. TimeOut sits among the buttons, so a timed-out dialog can report its result
        /// through the same type as a pressed button.
        /// </summary>
        [Serializable]
        public enum DialogsUserButton
        {
            None,
            Ok,
            Cancel,
            Yes,
            No,
            Skip,
            Retry,
            Continue,
            Reselect,
            TimeOut
        }

        /// <summary>
        /// Each member carries a Description text, read through reflection like the other described
        /// enums.
        /// </summary>
        public enum NextCommandType
        {
            [Description("Go To Next Command")]
            Next,
            [Description("Finish Test")]
            End,
            [Description("Select Next Command By Id")]
            Custom
        }

        [Serializable]
        public class TestTreeType
        {
            public string Test_Name;
            public string Command_Name;
            public string Result_Name;
            public string Result_value;
            public string Result_min_value;
            public string Result_max_value;
            public int Test_id;
            public int Command_id;
            public int Result_index;
            public TestState Result_status;
            public string Response_time;

            #region Constructor for test

            /// <summary>
            /// The min and max values default to null and Response_time starts as an empty string.
            /// </summary>
            public TestTreeType(int test_id, int command_id, int result_index, TestState result_status, string test_name,
                                string command_name, string result_name, string result_value, string result_min_value = null, string result_max_value = null)
            {
                Test_id = test_id;
                Command_id = command_id;
                Result_index = result_index;
                Result_status = result_status;
                Test_Name = test_name;
                Command_Name = command_name;
                Result_Name = result_name;
                Result_value = result_value;
                Result_min_value = result_min_value;
                Result_max_value = result_max_value;
                Response_time = "";

            }
            #endregion
        }

        /// <summary>
        /// BITParam is nested here, but the two parameter lists below hold NameValue, not BITParam.
        /// </summary>
        public class TestMeasuredResultJSONType
        {
            public string Command_name;
            public string Result_name;
            public string Measured_result;
            public bool IsBIT;
            public class BITParam
            {
                public string param_name;
                public int param_value;
                public BITParam(string name, int value)
                {
                    param_name = name;
                    param_value = value;
                }
            }
            public List<NameValue> input_params;
            public List<NameValue> Output_params;
        }

        public class TestMeasuredResultJSON
        {
            public string Command_name;
            public string Param_name;
            public ResultType Result_type;
            public string Measured_result;


            #region Constructor for test

            /// <summary>
            /// Result_type starts as Object and the strings start empty.
            /// </summary>
            public TestMeasuredResultJSON()
            {
                Command_name = string.Empty;
                Param_name = string.Empty;
                Result_type = ResultType.Object;
                Measured_result = string.Empty;
            }
            #endregion
        }

        /// <summary>
        /// DataColumnCollection.Add(name) creates string columns, so every value is stored as text.
        /// When a DataTable is passed as a table-valued parameter, SQL Server matches columns by
        /// position, so the order of the eight columns added here must follow the table type in the
        /// database, not just the names.
        /// </summary>
        public class SQLAppStatisticTableType
        {
            public DataTable App_statistic_table;
            public SQLAppStatisticTableType()
            {
                App_statistic_table = new DataTable();
                // Some column names are literals and others come from constants; the literals
                // equal the matching constants (for example "ClientID" and
                // SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_CLIENT_ID), so renaming a constant does
                // not rename these columns.
                App_statistic_table.Columns.Add("ClientID");
                App_statistic_table.Columns.Add("ProjectID");
                App_statistic_table.Columns.Add(SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_APP_VERSION);
                App_statistic_table.Columns.Add(SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_PROCESS_ID);
                App_statistic_table.Columns.Add("Pass");
                App_statistic_table.Columns.Add("RobotSerialNumber");
                App_statistic_table.Columns.Add(SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_PROCESS_DETAILS);
                App_statistic_table.Columns.Add(SQL_SERVER_APP_STATISTIC_TABLE_COLUMN_LOG_ID);
            }
        }

        /// <summary>
        /// Holds one DataTable for each table-valued parameter, a name-to-value map for procedure
        /// parameters and the list of output parameter names. Proc_parameters is a Dictionary, so
        /// adding the same name twice throws ArgumentException.
        /// </summary>
        public class SQLTestingTableType
        {

            public DataTable TVP_test;
            public DataTable TVP_test_device;
            public DataTable TVP_test_command;
            public DataTable TVP_test_command_params;
            public DataTable TVP_client_test_result;
            public DataTable TVP_client_test_result_details;
            public DataTable TVP_bit_test_result;
            public Dictionary<string, object> Proc_parameters;
            public List<string> Stored_proc_output_param;

            public SQLTestingTableType()
            {
                Proc_parameters = new Dictionary<string, object>();
                Stored_proc_output_param = new List<string>();
                TVP_test = new DataTable();
                TVP_test_device = new DataTable();
                TVP_test_command = new DataTable();
                TVP_test_command_params = new DataTable();
                TVP_client_test_result = new DataTable();
                TVP_client_test_result_details = new DataTable();
                TVP_bit_test_result = new DataTable();
                // TVP_test gets 20 string columns in a fixed order and has no TestID column.
                TVP_test.Columns.Add("TestName");
                TVP_test.Columns.Add("RobotType");
                TVP_test.Columns.Add("RobotConfiguration");
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_LOOPS);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_TIME);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_TEXT);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_IMAGE_PATH);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_MESSAGE);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_IMAGE_PATH);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_TEST);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_CALIBRATION);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_BIT_TESTS);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_BIT_CALIBRATION);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_INDICATION_ID);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_DESCRIPTION);
                TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_WHEN_TO_RUN);
                TVP_test.Columns.Add("SoftwareReleaseID");
                TVP_test.Columns.Add("SoftwareTestID");
                TVP_test.Columns.Add("MainboardID");
                TVP_test.Columns.Add("APIVersionID");


                // TVP_test_device has 6 columns; it carries TestDeviceID but not TestID.
                TVP_test_device.Columns.Add("TestDeviceID");
                TVP_test_device.Columns.Add(SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEVICE_TYPE);
                TVP_test_device.Columns.Add("RobotType");
                TVP_test_device.Columns.Add(SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEVICE_NAME);
                TVP_test_device.Columns.Add(SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEFAULT_COM);
                TVP_test_device.Columns.Add(SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_CONNECTION_TYPE_ID);

                // TVP_test_command has 26 columns. Its rows carry CommandID, LoopID and
                // TestDeviceID rather than a TestCommandID.
                TVP_test_command.Columns.Add("CommandID");
                TVP_test_command.Columns.Add("LoopID");
                TVP_test_command.Columns.Add("TestDeviceID");
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_FUNCTION_ID);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_NAME);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_MESSAGE_ID);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_MESSAGE_TYPE);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_SUB_API_MESSAGE_TYPE);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_WAIT_FOR_RESULT);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PARAMETERS);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_USER_MESSAGE);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_IMAGE_PATH);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_NEXT_COMMAND);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_NEXT_COMMAND);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_USER_MESSAGE);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_USER_MESSAGE);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_IMAGE_PATH);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_IMAGE_PATH);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_OK_BUTTON_TEXT);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_TEXT);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_COMMAND_ID);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_TEST_ID);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_MAX_COMMUNICATION_RETRY);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_DELAY);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_STOP_TEST);
                TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_BIT_COMMAND);

                // TVP_test_command_params has 16 columns and starts with the same CommandID and
                // LoopID pair as the command table.
                TVP_test_command_params.Columns.Add("CommandID");
                TVP_test_command_params.Columns.Add("LoopID");
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_RESULT_INDEX);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_RESULT_NAME);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MIN_EXPECTED_VALUE);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MAX_EXPECTED_VALUE);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_ANALIZE_FUNCTION);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_TIME);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_NUMBER);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_DELAY);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_TIMEOUT);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_REQUIRED_VALUE_MIN);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_REQUIRED_VALUE_MAX);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_EXPECTED_VALUES);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_INPUT_MASK);
                TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MAX_RETRY);

                // TVP_client_test_result has 24 columns, from ClientID to TestRunTime; TestUTCTime
                // is not among them.
                TVP_client_test_result.Columns.Add("ClientID");
                TVP_client_test_result.Columns.Add("TestID");
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_RESULT_DATE);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_RESULT);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_CLIENT_VERSION);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_STATION_NAME);
                TVP_client_test_result.Columns.Add("ConnectionType");
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_AMBIENT_TEMPERATURE);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_BATTERY_VOLTAGE);
                TVP_client_test_result.Columns.Add("RobotType");
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_MODEL_ID);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_BRAND_ID);
                TVP_client_test_result.Columns.Add("RobotConfiguration");
                TVP_client_test_result.Columns.Add("RobotSerialNumber");
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MAINBOARD_SERIAL);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_SOFTWARE_VERSION_RELEASE);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_SOFTWARE_VERSION_TEST);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MONITOR_SOFTWARE_VERSION_RELEASE);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MONITOR_SOFTWARE_VERSION_TEST);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_UI_SOFTWARE_VERSION);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_BLE_SOFTWARE_VERSION);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_LOOP);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_CYCLE);
                TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_RUN_TIME);


                // Five columns link a measured-result JSON to its result, test, command and
                // parameter IDs.
                TVP_client_test_result_details.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_CLIENT_TEST_RESULT_ID);
                TVP_client_test_result_details.Columns.Add("TestID");
                TVP_client_test_result_details.Columns.Add("TestCommandID");
                TVP_client_test_result_details.Columns.Add("TestCommandParamsID");
                TVP_client_test_result_details.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_MEASURED_RESULT_JSON);

                // TVP_bit_test_result has 10 columns; BITTestResultID is not one of them and has
                // its own output parameter name above.
                TVP_bit_test_result.Columns.Add("BITID");
                TVP_bit_test_result.Columns.Add("TestID");
                TVP_bit_test_result.Columns.Add("TestCommandID");
                TVP_bit_test_result.Columns.Add("RobotType");
                TVP_bit_test_result.Columns.Add("BITNumber");
                TVP_bit_test_result.Columns.Add("Pass");
                TVP_bit_test_result.Columns.Add(SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_ERROR_NUMBER);
                TVP_bit_test_result.Columns.Add("InputParameters");
                TVP_bit_test_result.Columns.Add("OutputParameters");
                TVP_bit_test_result.Columns.Add("ErrorMessages");
            }
        }

        public class ClientTestType
        {
            public ClientType Client_id;
            public int Project_id;
            public int Test_id;
            public bool Show;

            #region Constructor

            /// <summary>
            /// Sets nothing, so Client_id is ClientType.None (0), the ints are 0 and Show is false.
            /// </summary>
            public ClientTestType()
            {

            }
            #endregion
        }

        #endregion

        #region API

        public enum ImageType
        {
            Operation_status,
            Active_zone,
            Data_history_schema_charging_status,
            Data_history_schema_depart,
            Data_history_schema_operation_starting_mode,
            Data_history_schema_wire_distance
        }

        /// <summary>
        /// 0xFF and 0xFE are the two highest byte values.
        /// </summary>
        public enum EepromStringIdType
        {
            eeprom_string_index = 0xFF,
            fixed_eeprom_string_id = 0xFE
        }

        /// <summary>
        /// Allocates 800 parameter slots up front, each a separate APIParametersType object, so any
        /// index from 0 to 799 can be written without a null check. An index of 800 or more throws
        /// IndexOutOfRangeException. packet_id has two entries.
        /// </summary>
        public class ResponseInfoType
        {
            public int[] packet_id;
            public int api_message_id;
            public APIParametersType[] api_parameters;
            #region Constructor
            public ResponseInfoType()
            {
                packet_id = new int[2];
                api_message_id = 0;
                api_parameters = new APIParametersType[800];
                for (int i = 0; i < api_parameters.Count(); i++)
                {
                    api_parameters[i] = new APIParametersType();
                }

            }
            #endregion
        }

        public class APIParametersType
        {
            public long parameter;
            public string parameter_string;

            #region Constructor
            /// <summary>
            /// Starts at 0 and an empty string, so neither the number nor the text is unset.
            /// </summary>
            public APIParametersType()
            {
                parameter = 0;
                parameter_string = string.Empty;
            }
            #endregion
        }

        /// <summary>
        /// go is 0 through stop 4.
        /// </summary>
        public enum FakeButtons
        {
            go,
            cancel,
            up,
            down,
            stop
        }

        #endregion API

        #region Eeprom

        public class APIEepromParameterType
        {
            public string Parameter_name;
            public int Parameter_id;
            public long Parameter_value;
            public long Parameter_default_value;

            #region Constructor
            /// <summary>
            /// The value and the default value both start at 0 until set.
            /// </summary>
            public APIEepromParameterType(string name, int id)
            {
                Parameter_name = name;
                Parameter_id = id;
                Parameter_value = 0;
                Parameter_default_value = 0;


            }
            #endregion
        }


        /// <summary>
        /// Two lists, both created empty by the constructor.
        /// </summary>
        public class DBComplexStringParse
        {
            public List<int> range1;
            public List<int> range2;

            public DBComplexStringParse()
            {
                range1 = new List<int>();
                range2 = new List<int>();
            }
        }

        public enum MiscellaneousType
        {
            set_ble_debug
        }

        /// <summary>
        /// Keys of RobotState.Robot_sensors_state, in the order of the navigation debug values.
        /// </summary>
        public enum RobotSensorsStatesMembers
        {
            /// <summary>
            /// Cast a member to int to get its key: Navigation_trajetory is 0 and Docking_state is
            /// 14, fifteen keys in all.
            /// </summary>
            Navigation_trajetory,
            Navigation_mode,
            Guided_angle,
            Navigation_angle,
            Wheel_speed,
            Battery_level,
            Battery_charging,
            Drive_motor_current,
            Mow_motor,
            Orientation_count,
            Line_count,
            Crossing_count,
            Stages,
            Home_reason,
            Docking_state
        }

        /// <summary>
        /// Two members, 0 for BACK and 1 for FRONT.
        /// </summary>
        public enum EepromParamsType
        {
            EEPROM_ADR_BOUNDARY_RECORDER_DIRECTION_BACK,
            EEPROM_ADR_BOUNDARY_RECORDER_DIRECTION_FRONT
        }

        /// <summary>
        /// Robot_sensors_state has no initializer and stays null until assigned. Its keys are ints,
        /// so an enum member such as one from RobotSensorsStatesMembers has to be cast before use.
        /// The using static at the top of the file lets StateDebug be named without a prefix.
        /// </summary>
        public static class RobotState
        {
            public static Dictionary<int, double> Robot_sensors_state;

            #region Enums

            /// <summary>
            /// Sixteen members, from Bumper_state at 0 to drive_overcurrent_type at 15.
            /// </summary>
            public enum StateDebug
            {
                Bumper_state,
                Wire_state,
                Lift_state,
                Lift_press_state,
                Tilt_state,
                Slope_state,
                Battery_state,

                Mow_motor_overheat_detect_left,
                Mow_motor_overheat_detect_right,

                local_skill_info_state_cur,
                global_skill_info_state_cur,
                automatic_operation_info_state_cur,
                DS_search,
                System_mode,
                Robot_button_press_bitmap,
                drive_overcurrent_type
            }
            #endregion Enums
        }

        #endregion

        #region Software Versions

        public class RobotModel
        {
            public int robot_type;
            public int model_id;
            public string model_name;
            public string product_line_name;

            #region Constructor
            /// <summary>
            /// Sets only the two strings; robot_type and model_id keep their default of 0.
            /// </summary>
            public RobotModel()
            {
                model_name = string.Empty;
                product_line_name = string.Empty;
            }
            #endregion
        }

        /// <summary>
        /// Rom_crc is nullable and starts null. cpu_memory_size starts at M512KB, not the first
        /// member, and the two Must_update flags start false.
        /// </summary>
        public class SoftwareVerions
        {
            public int Client_id;
            public int Project_id;
            public int Robot_type;
            public int Configuration;
            public List<int> Mainboard_versions;
            public string Software_version_path;
            public int software_version_release_id;
            public int software_version_test_id;
            public List<string> esb;
            public string comments;
            public int? Rom_crc;
            public RobotCpuMemorySize cpu_memory_size;
            public int monitor_version;
            public int ui_version;
            public int Controller_bootloader_version;
            public int Ui_bootloader_version;
            public int BLE_version;
            public bool Must_update_bootloader;
            public bool Must_update_ble;
            #region Constructor
            public SoftwareVerions()
            {
                Client_id = 0;
                Project_id = 0;
                Robot_type = 0;
                Configuration = 0;
                Mainboard_versions = new List<int>();
                Software_version_path = string.Empty;
                software_version_release_id = 0;
                software_version_test_id = 0;
                esb = new List<string>();
                comments = string.Empty;
                Rom_crc = null;
                cpu_memory_size = RobotCpuMemorySize.M512KB;
                monitor_version = 0;
                ui_version = 0;
                Controller_bootloader_version = 0;
                Ui_bootloader_version = 0;
                BLE_version = 0;
                Must_update_bootloader = false;
                Must_update_ble = false;
            }
            #endregion
        }
        #endregion

        #region Robot Info

        /// <summary>
        /// M384KB is 0, M512KB 1 and NONE 2, so default(RobotCpuMemorySize) is M384KB; the
        /// constructors of SoftwareVerions and RobotInfoType set M512KB explicitly.
        /// </summary>
        public enum RobotCpuMemorySize
        {
            M384KB,
            M512KB,
            NONE
        }

        #region Robot_info
        /// <summary>
        /// Api_version and Rom_crc are nullable and start null, while Is_connected and
        /// Robot_configuration_recived start false. Cpu_memory_size starts at M512KB and every
        /// string starts empty.
        /// </summary>
        [Serializable]
        public class RobotInfoType
        {
            public RobotType Robot_type;
            public bool Is_connected;
            public string Software_update_version_path;

            public bool Robot_configuration_recived;

            public int Software_configuration_id;
            public int Robot_configuration;
            public int Software_release_id;
            public int Software_test_id;
            public int Monitor_release_id;
            public int Monitor_test_id;
            public int BLE_software_id;
            public int UI_software_id;
            public int Mainboard_version;
            public int? Api_version;
            public int? Rom_crc;

            public RobotCpuMemorySize Cpu_memory_size;

            public int Ambient_temperature;
            public int Battery_voltage;

            public int Controller_bootloader_version;
            public int Ui_bootloader_version;

            public int Model_id;
            public int Brand_id;
            public string Robot_serial_number;
            public string Mainboard_serial_number;
            public string Mainboard_version_name;
            public int Wire_signal_type;

            public string DS_serial_number;
            public string Battery_serial_number;
            #region Constructor
            public RobotInfoType()
            {
                Robot_type = RobotType.None;
                Software_configuration_id = 0;
                Robot_configuration = 0;
                Software_release_id = 0;
                Software_test_id = 0;
                Monitor_release_id = 0;
                Monitor_test_id = 0;
                BLE_software_id = 0;
                UI_software_id = 0;
                Mainboard_version = 0;
                Wire_signal_type = 0;
                Robot_serial_number = string.Empty;
                Mainboard_serial_number = string.Empty;
                Mainboard_version_name = string.Empty;
                Is_connected = false;
                Software_update_version_path = string.Empty;
                Controller_bootloader_version = 0;
                Ui_bootloader_version = 0;
                Api_version = null;
                Model_id = 0;
                Brand_id = 0;
                Rom_crc = null;
                Robot_configuration_recived = false;
                Cpu_memory_size = RobotCpuMemorySize.M512KB;
                Ambient_temperature = 0;
                Battery_voltage = 0;
                DS_serial_number = string.Empty;
                Battery_serial_number = string.Empty;
            }
            #endregion
        }

        #endregion

        #endregion

        #region Options and Settings

        /// <summary>
        /// inactive_days has 7 entries, one for each Days value from 0 (Sunday) to 6 (Saturday);
        /// program_zones_enabled has 8. Field initializers create fresh arrays for each instance.
        /// </summary>
        public class LawnOptionsInfo
        {
            public bool program_enable;
            public bool show_program_enable;
            public bool incative_time1_enable;
            public bool incative_time2_enable;
            public TimeSpan inactive_hour_from_1;
            public TimeSpan inactive_hour_to_1;
            public TimeSpan inactive_hour_from_2;
            public TimeSpan inactive_hour_to_2;
            public bool turbo_mode;
            public bool[] inactive_days = new bool[7];
            public bool[] program_zones_enabled = new bool[8];
        }

        /// <summary>
        /// Seven-entry arrays, so index d from 0 to 6 covers a week as numbered in Days.
        /// mow_time_required holds text and Mow_cycle_required holds bytes (0–255).
        /// </summary>
        public class LawnOptionsAlternativeInfo
        {
            public bool program_schedule_on_off;
            public bool[] active_days = new bool[7];
            public TimeSpan[] departure_time = new TimeSpan[7];
            public string[] mow_time_required = new string[7];
            public int[] active_zones = new int[7];
            public byte[] Mow_cycle_required = new byte[7];
        }
        #endregion Options and Settings

        #region RND

        #region Enums

        /// <summary>
        /// Programming is 0 through Test 3.
        /// </summary>
        public enum ProcessType
        {
            Programming,
            Factory_default,
            Mainboard_replacement,
            Test
        }

        /// <summary>
        /// None is 0, the value MailConfigurationType's constructor sets.
        /// </summary>
        public enum MailFeedbackType
        {
            None,
            Comments,
            Bug_report,
            Questions
        }

        /// <summary>
        /// None is 0, so ClientTestType.Client_id reads None until assigned.
        /// </summary>
        public enum ClientType
        {
            None,
            Robotools,
            Robotests,
            Devtools,
            Dashboard
        }

        /// <summary>
        /// None is 0, followed by commands 1 to 4.
        /// </summary>
        public enum SdCardCommand
        {
            None,
            Get_files_name,
            Get_file_content,
            Delete_file,
            Delete_all_files
        }

        /// <summary>
        /// init to finish are set explicitly to 0–4; Isnt_Show and Show continue at 5 and 6.
        /// </summary>
        public enum ProcesState
        {
            init = 0,
            in_process = 1,
            file_download = 2,
            programming = 3,
            finish = 4,
            Isnt_Show,
            Show,

        }

        /// <summary>
        /// Numbered 1 to 19 with no 0 member, so an unset value has no name.
        /// </summary>
        public enum ProductionRobotParameters
        {
            Robot_serial = 1,
            Battery_serial = 2,
            Ds_serial = 3,
            Mainboard_serial = 4,
            PRD = 5,
            Model = 6,
            Mainboard_version = 7,
            Software_version = 8,
            Software_version_test = 9,
            Monitor_software_version = 10,
            Monitor_software_version_test = 11,
            Ui_software_version = 12,
            Ui_software_version_test = 13,
            Ble_software_version = 14,
            Ds_software_version = 15,
            Ds_mac_adress = 16,
            Sim_id = 17,
            IMEI = 18,
            GSM_region = 19
        }

        public enum SignalTypes
        {
            A,
            B,
            C
        }

        public enum SearchRobotComPortMode
        {
            none,
            singel_port,
            all_ports
        }

        /// <summary>
        /// Twenty-five members, from None at 0 to PRODUCE_A_TONE_OPER at 24, numbered in the order
        /// written.
        /// </summary>
        public enum ProductionProceduresType
        {
            None,
            Set_robot_params,
            Set_ble_name,
            Programing,
            Get_robot_info,
            Get_part_info,
            Get_robot_info_details,
            Set_robot_info_details,
            Wait_for_robot,
            Set_date_time,
            Pause,
            Input,
            Restart_simulation,
            Test_motors,
            Sonar_test,
            Install_coil,
            Set_clear_dock,
            Set_clear_heater,
            Set_clear_grass_detect,
            Final_test_1,
            CNC_Final_Test,
            Release,
            OPERATOR_REPEAT,
            PRODUCE_A_TONE,
            PRODUCE_A_TONE_OPER
        }

        /// <summary>
        /// Init is 0 through Preparing_release_candidate 3.
        /// </summary>
        public enum ProductionProcedureState
        {
            Init,
            Get_parameters,
            Update_result,
            Preparing_release_candidate
        };

        /// <summary>
        /// Dealer is 0, Beta 1 and Dev 2.
        /// </summary>
        public enum UserType
        {
            Dealer,
            Beta,
            Dev
        }
        /// <summary>
        /// Numbered from 1 while UserType counts from 0, so the two enums' Beta members differ by
        /// one when converted by number.
        /// </summary>
        public enum RobotoolsProjectType
        {
            Realese = 1,
            Beta = 2,
            Dev = 3
        }
        /// <summary>
        /// The first four are explicit, 1 to 4; the three after SW_admin take 5, 6 and 7.
        /// </summary>
        public enum RobotestsProjectType
        {
            Production = 1,
            Automation = 2,
            Alpha_US = 3,
            SW_admin = 4,
            AvayaSwitch,
            ICareEnvironmentChamber,
            ICareScoopDryben
        }

        /// <summary>
        /// English is 0 and the others follow in the order written, which is neither alphabetical
        /// nor the order of the language flags in RobotoolsTranslateUserType.
        /// </summary>
        public enum LanguagesType
        {
            English,
            German,
            Dutch,
            French,
            Swedish,
            Danish,
            Italian,
            Spanish
        }

        /// <summary>
        /// Ordered from least to most severe, 0 to 4, so a minimum level can be tested with &gt;=.
        /// </summary>
        public enum LogFileSeverity
        {
            Debug,
            Info,
            Warn,
            Error,
            Fatal
        }

        /// <summary>
        /// Sunday is 0, the same numbering as System.DayOfWeek, so a cast between the two keeps the
        /// day.
        /// </summary>
        public enum Days
        {
            Sunday = 0,
            Monday = 1,
            Tuesday = 2,
            Wednesday = 3,
            Thursday = 4,
            Friday = 5,
            Saturday = 6
        }

        /// <summary>
        /// Confrim_to_production, the only member without a comment, is 4.
        /// </summary>
        public enum UserConfirmVersionType
        {
            None,   //0
            Confrim_to_alpha,   //1
            Confrim_to_beta,    //2
            Confrim_to_release, //3
            Confrim_to_production
        }

        /// <summary>
        /// User_message is 0, the value RobotUserMessageType's constructor sets.
        /// </summary>
        public enum RobotMessageType
        {
            User_message,
            System_failure,
            Stop_reason
        }

        #endregion

        #endregion
    }
}
