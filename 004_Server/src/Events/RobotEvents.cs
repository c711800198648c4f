/*
 * Defines the event payloads about the robot. Each is a plain class of public fields, filled by
 * its constructor or, for DebugFileAnalizeEvent and two GeneralEvent fields, by assignment after
 * construction. All derive from BaseEventArgs, the type Publisher.Publish accepts, so subscribers
 * tell them apart by runtime type. TelemetryResponseEvent, AnalogDataResponseEvent and
 * EepromStringResponseEvent derive from RobotDataResponseEvent: a subscriber that tests for
 * RobotDataResponseEvent before the derived types catches all three in that branch. Lists,
 * dictionaries and tables are stored as the references passed in, so later changes by the sender
 * stay visible to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static Server.GlobalVariables;

namespace Server.Events
{
    // Events about the connected robot, its EEPROM, telemetry and debug output.

    public class ConnectedRobotChangeEvent : BaseEventArgs
    {
        public RobotType Robot_type;
        public ConnectionType Connection_type;
        /// <summary>
        /// Both values arrive together, so one event tells a subscriber the robot type and how it
        /// is connected.
        /// </summary>
        public ConnectedRobotChangeEvent(RobotType robot_type, ConnectionType connection_type) { Robot_type = robot_type; Connection_type = connection_type; }
    }

    /// <summary>
    /// Has no fields: receiving this type is the whole message.
    /// </summary>
    public class RobotResponseEvent : BaseEventArgs { }

    public class RobotConfigurationEvent : BaseEventArgs
    {
        public RobotType Robot_type;
        public int Robot_configuration;
        /// <summary>
        /// Robot_configuration is a plain int, paired with the robot type it was read for.
        /// </summary>
        public RobotConfigurationEvent(RobotType robot_type, int robot_configuration) { Robot_type = robot_type; Robot_configuration = robot_configuration; }
    }

    /// <summary>
    /// A robot reply: the raw responses and the name-to-index map of the values in them.
    /// </summary>
    public class RobotDataResponseEvent : BaseEventArgs
    {
        public List<ResponseInfoType> Response_info;
        public Dictionary<string, int> Data_dictionary;
        /// <summary>
        /// Stores both references as given; neither collection is copied.
        /// </summary>
        public RobotDataResponseEvent(List<ResponseInfoType> response_info, Dictionary<string, int> data_dictionary) { Response_info = response_info; Data_dictionary = data_dictionary; }
    }

    /// <summary>
    /// Adds no field: the derived type alone marks the data as telemetry, and the constructor only
    /// renames the dictionary parameter.
    /// </summary>
    public class TelemetryResponseEvent : RobotDataResponseEvent
    {
        public TelemetryResponseEvent(List<ResponseInfoType> response_info, Dictionary<string, int> telemetry_data) : base(response_info, telemetry_data) { }
    }

    /// <summary>
    /// Same shape as TelemetryResponseEvent, told apart only by its type.
    /// </summary>
    public class AnalogDataResponseEvent : RobotDataResponseEvent
    {
        public AnalogDataResponseEvent(List<ResponseInfoType> response_info, Dictionary<string, int> analog_data) : base(response_info, analog_data) { }
    }

    public class EepromStringResponseEvent : RobotDataResponseEvent
    {
        public bool Received_all_strings;
        /// <summary>
        /// Passes the list and dictionary to the base constructor first, then sets the flag.
        /// </summary>
        public EepromStringResponseEvent(List<ResponseInfoType> response_info, Dictionary<string, int> eeprom_strings, bool received_all_strings) : base(response_info, eeprom_strings) { Received_all_strings = received_all_strings; }
    }

    public class EepromParameterResponseEvent : BaseEventArgs
    {
        /// <summary>
        /// Parameter_id is a short while Parameter_value is an int, so ids above 32767 cannot be
        /// carried.
        /// </summary>
        public short Parameter_id;
        public int Parameter_value;
        public string Parameter_name;
        public EepromParameterResponseEvent(short parameter_id, int parameter_value, string parameter_name) { Parameter_id = parameter_id; Parameter_value = parameter_value; Parameter_name = parameter_name; }
    }

    /// <summary>
    /// Published when a full settings read starts (Is_start) and when it ends; a disconnect
    /// publishes it with no data and Is_connected false.
    /// </summary>
    public class EepromParametersResponseEvent : BaseEventArgs
    {
        public List<ResponseInfoType> Response_info;
        public List<APIEepromParameterType> Eeprom_param_values;
        public bool Received_all_robot_settings, Is_connected, Is_start;
        /// <summary>
        /// Every argument is required, with no defaults; the three flags follow the two lists in
        /// declaration order.
        /// </summary>
        public EepromParametersResponseEvent(List<ResponseInfoType> response_info, List<APIEepromParameterType> eeprom_param_values, bool received_all_robot_settings, bool is_connected, bool is_start)
        {
            Response_info = response_info; Eeprom_param_values = eeprom_param_values;
            Received_all_robot_settings = received_all_robot_settings; Is_connected = is_connected; Is_start = is_start;
        }
    }

    public class LoadSettingsResultEvent : BaseEventArgs
    {
        public bool Success;
        /// <summary>
        /// Success is the only payload.
        /// </summary>
        public LoadSettingsResultEvent(bool success) { Success = success; }
    }

    public class LawnOptionsResponseEvent : BaseEventArgs
    {
        public DataTable Lawn_options_table;
        public LawnOptionsInfo Lawn_options_info;
        public LawnOptionsAlternativeInfo Lawn_options_alternative_info;
        /// <summary>
        /// Takes the three parts in order: table, info, then alternative info.
        /// </summary>
        public LawnOptionsResponseEvent(DataTable lawn_options_table, LawnOptionsInfo lawn_options_info, LawnOptionsAlternativeInfo lawn_options_alternative_info)
        {
            Lawn_options_table = lawn_options_table; Lawn_options_info = lawn_options_info; Lawn_options_alternative_info = lawn_options_alternative_info;
        }
    }

    public class CalibrationStateEvent : BaseEventArgs
    {
        public Dictionary<int, bool> Calibrations_state;
        public CalibrationStateEvent(Dictionary<int, bool> calibrations_state) { Calibrations_state = calibrations_state; }
    }

    public class OperationLogResponseEvent : BaseEventArgs
    {
        /// <summary>
        /// Two tables share one declaration and are set in order: operation events first, then
        /// battery run time.
        /// </summary>
        public DataTable Operation_events_log_table, Battery_run_time_log_table;
        public OperationLogResponseEvent(DataTable operation_events_log_table, DataTable battery_run_time_log_table) { Operation_events_log_table = operation_events_log_table; Battery_run_time_log_table = battery_run_time_log_table; }
    }

    public class FactoryDefaultEvent : BaseEventArgs
    {
        public bool Ack;
        public string Message;
        /// <summary>
        /// The type is nested in RobotAPI, so this event names it as RobotAPI.FactoryDefaultType.
        /// </summary>
        public RobotAPI.FactoryDefaultType Factory_default_type;
        /// <summary>
        /// Sender is typed object, so subscribers must cast it to use it.
        /// </summary>
        public object Sender;
        public FactoryDefaultEvent(bool ack, string message, RobotAPI.FactoryDefaultType factory_default_type, object sender) { Ack = ack; Message = message; Factory_default_type = factory_default_type; Sender = sender; }
    }

    /// <summary>
    /// Result of a ROM CRC check: the CRC read, and whether the robot answered at all.
    /// </summary>
    public class RomCrcTestEvent : BaseEventArgs
    {
        public bool Success;
        public int Rom_crc;
        public string Message;
        public bool Crc_received;
        /// <summary>
        /// crc_received defaults to false, so a caller that omits it reports the CRC as not
        /// received even when Rom_crc holds a value.
        /// </summary>
        public RomCrcTestEvent(bool success, int rom_crc, string message, bool crc_received = false) { Success = success; Rom_crc = rom_crc; Message = message; Crc_received = crc_received; }
    }

    /// <summary>
    /// Carries one robot state change at a time; the members not concerned stay null.
    /// </summary>
    public class GeneralEvent : BaseEventArgs
    {
        /// <summary>
        /// All three are nullable and default to null in the constructor, so an event built with
        /// one named argument leaves the other two null.
        /// </summary>
        public bool? Debug_enable, Setting_enable, Factory_default_ack;
        /// <summary>
        /// Send_rom_crc and Rom_crc are not constructor parameters: they start as false and null
        /// and are set after construction.
        /// </summary>
        public bool Send_rom_crc;
        public int? Rom_crc;
        public GeneralEvent(bool? debug_enable = null, bool? setting_enable = null, bool? factory_default_ack = null) { Debug_enable = debug_enable; Setting_enable = setting_enable; Factory_default_ack = factory_default_ack; }
    }

    /// <summary>
    /// State of a remote (HTTP) session; during long reads it reports progress as Index of Total.
    /// </summary>
    public class RemoteAccessEvent : BaseEventArgs
    {
        public bool Is_connected;
        public string Station_name;
        public int Session_id;
        public string Robot_serial;
        public bool Update_progress;
        public string Message;
        public int Total, Index;
        /// <summary>
        /// All eight arguments are required, with the progress pair last as total, then index.
        /// </summary>
        public RemoteAccessEvent(bool is_connected, string station_name, int session_id, string robot_serial, bool update_progress, string message, int total, int index)
        {
            Is_connected = is_connected; Station_name = station_name; Session_id = session_id; Robot_serial = robot_serial;
            Update_progress = update_progress; Message = message; Total = total; Index = index;
        }
    }

    public class DeviceResponseEvent : BaseEventArgs
    {
        public List<ResponseInfoType> Response_info;
        public DeviceType Device_type;
        /// <summary>
        /// Pairs the responses with the device type given by the caller.
        /// </summary>
        public DeviceResponseEvent(List<ResponseInfoType> response_info, DeviceType device_type) { Response_info = response_info; Device_type = device_type; }
    }

    public class RobotHistoryEvent : BaseEventArgs
    {
        public RobotType Robot_type;
        public Data_History.DataHistoryAPI Data_history;
        public Data_History.RkDataHistoryAPI Rk_data_history;
        public bool Success;
        /// <summary>
        /// Takes two history objects of different types from the Data_History namespace, set
        /// together with Success and the robot type.
        /// </summary>
        public RobotHistoryEvent(RobotType robot_type, Data_History.DataHistoryAPI data_history, Data_History.RkDataHistoryAPI rk_data_history, bool success)
        {
            Robot_type = robot_type; Data_history = data_history; Rk_data_history = rk_data_history; Success = success;
        }
    }

    /// <summary>
    /// One debug row from the robot: the selected text, the decoded parameters and graph points.
    /// </summary>
    public class DebugEvent : BaseEventArgs
    {
        public string Selection_debugs, Debug_properties;
        public DateTime Time;
        public bool Clear;
        public List<DebugGraphParameterType> Debug_graph_parameters;
        public int Debug_type, Debug_row, Number_of_params;
        /// <summary>
        /// Only the first three arguments are required; the rest default to false, null and zero.
        /// </summary>
        public DebugEvent(string selection_debugs, string debug_properties, DateTime time, bool clear = false, List<DebugGraphParameterType> debug_graph_parameters = null, int debug_type = 0, int debug_row = 0, int number_of_params = 0)
        {
            Selection_debugs = selection_debugs; Debug_properties = debug_properties; Time = time; Clear = clear;
            Debug_graph_parameters = debug_graph_parameters; Debug_type = debug_type; Debug_row = debug_row; Number_of_params = number_of_params;
        }
    }

    /// <summary>
    /// Has no constructor: every field starts as null, and auto_stop_time_span as TimeSpan.Zero,
    /// until assigned after construction.
    /// </summary>
    public class DebugFileAnalizeEvent : BaseEventArgs
    {
        public List<DateTimeStringPair> Undefined_debug_file_data;
        public List<DebugFileDataType> Standard_debug_file_data;
        public List<string> Fixed_debugs, Unfixed_debugs;
        /// <summary>
        /// The only lower-case field name here; code that sets or reads it must use this exact
        /// spelling.
        /// </summary>
        public TimeSpan auto_stop_time_span;
    }

    public class DebugWindowConfigurationEvent : BaseEventArgs
    {
        public bool Show_params_window, Show_raw_data_window, Show_selection_window, Show_graph_window, Enable_excel_file, Auto_start_enable, Robot_sleep_mode_enable;
        /// <summary>
        /// Seven required bools, assigned in declaration order.
        /// </summary>
        public DebugWindowConfigurationEvent(bool show_params_window, bool show_raw_data_window, bool show_selection_window, bool show_graph_window, bool enable_excel_file, bool auto_start_enable, bool robot_sleep_mode_enable)
        {
            Show_params_window = show_params_window; Show_raw_data_window = show_raw_data_window; Show_selection_window = show_selection_window;
            Show_graph_window = show_graph_window; Enable_excel_file = enable_excel_file; Auto_start_enable = auto_start_enable; Robot_sleep_mode_enable = robot_sleep_mode_enable;
        }
    }
}
