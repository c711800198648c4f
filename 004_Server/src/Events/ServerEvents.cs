/*
 * Defines the event payloads about the server side. Every class but one derives from BaseEventArgs
 * and is a plain set of public fields. The exception is NewVersionAvailableEvent, a Prism
 * PubSubEvent carrying itself as payload, which therefore cannot be passed to Publisher.Publish.
 * Constructors with optional parameters default the unused parts to null or false, so a subscriber
 * checks which members are non-null to see what an event carries. A few fields are not constructor
 * parameters and must be assigned after construction.
 */
using System.Collections.Generic;
using System.Data;
using Prism.Events;
using static Server.GlobalVariables;

namespace Server.Events
{
    // Events about the server side: databases, tables, languages, notices, updates and programming.

    /// <summary>
    /// State of the network and of the background work (downloads, database backup): while
    /// Background_task_running, Tasks_left counts what is still queued.
    /// </summary>
    public class ServerPropertiesEvent : BaseEventArgs
    {
        /// <summary>
        /// All_tests_table is the last optional argument and stays null unless passed.
        /// </summary>
        public List<Test> Tests_type_table, All_tests_table;
        public List<SoftwareVerions> Software_version_table;
        public string Message, Connection_test;
        /// <summary>
        /// Nullable, so null stays distinct from false; Background_task_running defaults to null in
        /// the constructor.
        /// </summary>
        public bool? Network_connection, Background_task_running;
        public bool Work_offline, Is_db_backup;
        /// <summary>
        /// Null unless the caller passes a count.
        /// </summary>
        public int? Tasks_left;
        /// <summary>
        /// The first five arguments are required; the last five are optional.
        /// </summary>
        public ServerPropertiesEvent(List<Test> tests_type_table, List<SoftwareVerions> software_version_table, string message, bool? network_connection, bool work_offline,
            bool? background_task_running = null, int? tasks_left = null, string connection_test = null, bool is_db_backup = false, List<Test> all_tests_table = null)
        {
            Tests_type_table = tests_type_table; Software_version_table = software_version_table; Message = message; Network_connection = network_connection;
            Work_offline = work_offline; Background_task_running = background_task_running; Tasks_left = tasks_left; Connection_test = connection_test;
            Is_db_backup = is_db_backup; All_tests_table = all_tests_table;
        }
    }

    /// <summary>
    /// Carries one of the setting tables, or (All_ports) the ports found and how each connects.
    /// </summary>
    public class ServerSettingEvent : BaseEventArgs
    {
        public DataTable Software_version_data_table, Robot_operation_data_table, Robot_operation_data_per_robot_type_table;
        public List<SoftwareVerions> Software_version_table;
        /// <summary>
        /// Not a constructor parameter: it starts null and must be assigned after construction.
        /// </summary>
        public Dictionary<string, ConnectionType> All_ports;
        /// <summary>
        /// Every parameter is optional, so new ServerSettingEvent() carries no table at all.
        /// </summary>
        public ServerSettingEvent(DataTable software_version_data_table = null, List<SoftwareVerions> software_version_table = null, DataTable robot_operation_data_table = null, DataTable robot_operation_data_per_robot_type_table = null)
        {
            Software_version_data_table = software_version_data_table; Software_version_table = software_version_table;
            Robot_operation_data_table = robot_operation_data_table; Robot_operation_data_per_robot_type_table = robot_operation_data_per_robot_type_table;
        }
    }

    /// <summary>
    /// Carries one of the translated tables; the others stay null.
    /// </summary>
    public class LanguageTableEvent : BaseEventArgs
    {
        public DataTable Translations_table, Translate_users_table, Stop_reasons_table, Departure_disable_reasons_table, Robot_messages_table,
            Edge_end_reasons_table, Edge_near_wire_end_reasons_table, Operation_stop_states_table, Operation_stop_event_types_table;
        public List<RobotoolsTranslateUserType> Translate_users;
        /// <summary>
        /// All ten parameters default to null, so a caller names only the table it sends.
        /// </summary>
        public LanguageTableEvent(DataTable translations_table = null, DataTable translate_users_table = null, List<RobotoolsTranslateUserType> translate_users = null,
            DataTable stop_reasons_table = null, DataTable departure_disable_reasons_table = null, DataTable robot_messages_table = null, DataTable edge_end_reasons_table = null,
            DataTable edge_near_wire_end_reasons_table = null, DataTable operation_stop_states_table = null, DataTable operation_stop_event_types_table = null)
        {
            Translations_table = translations_table; Translate_users_table = translate_users_table; Translate_users = translate_users;
            Stop_reasons_table = stop_reasons_table; Departure_disable_reasons_table = departure_disable_reasons_table; Robot_messages_table = robot_messages_table;
            Edge_end_reasons_table = edge_end_reasons_table; Edge_near_wire_end_reasons_table = edge_near_wire_end_reasons_table;
            Operation_stop_states_table = operation_stop_states_table; Operation_stop_event_types_table = operation_stop_event_types_table;
        }
    }

    public class SelectedLanguageChangedEvent : BaseEventArgs
    {
        public LanguagesType Language;
        public SelectedLanguageChangedEvent(LanguagesType language) { Language = language; }
    }

    public class ApiMessageTypeEvent : BaseEventArgs
    {
        /// <summary>
        /// Message lists are looked up by device type and robot type together.
        /// </summary>
        public TwoKeyDictionary<DeviceType, RobotType, List<ApiMessageCommandType>> Api_messages;
        public ApiMessageTypeEvent(TwoKeyDictionary<DeviceType, RobotType, List<ApiMessageCommandType>> api_messages) { Api_messages = api_messages; }
    }

    /// <summary>
    /// Result of a stored procedure; the id it returned is set by the caller that knows it.
    /// </summary>
    public class StoredProcedureEvent : BaseEventArgs
    {
        public string Stored_procedure_name, Error_messages;
        public bool Success;
        /// <summary>
        /// Not set by the constructor: both start at 0 until the caller assigns them.
        /// </summary>
        public int Client_test_result_id, New_test_id;
        public StoredProcedureEvent(string stored_procedure_name, bool success, string error_messages) { Stored_procedure_name = stored_procedure_name; Success = success; Error_messages = error_messages; }
    }

    public class SendFeedbackResponseEvent : BaseEventArgs
    {
        public bool Success;
        public string Message;
        public SendFeedbackResponseEvent(bool success, string message) { Success = success; Message = message; }
    }

    /// <summary>
    /// A notice for the user in one of four lists; Clear drops the notices shown so far.
    /// Navigate_to names the page the notice leads to, if any.
    /// </summary>
    public class UserNotificationEvent : BaseEventArgs
    {
        public string Message, Robot_message, System_failure, Stop_reason, Navigate_to;
        public bool Clear;
        /// <summary>
        /// None of the six parameters has a default, so callers pass null for the members they do
        /// not use.
        /// </summary>
        public UserNotificationEvent(string message, string robot_message, string system_failure, string stop_reason, bool clear, string navigate_to)
        {
            Message = message; Robot_message = robot_message; System_failure = system_failure; Stop_reason = stop_reason; Clear = clear; Navigate_to = navigate_to;
        }
    }

    public class UserMessageEvent : BaseEventArgs
    {
        public string Header, Message, Image_path;
        /// <summary>
        /// Header, message and image path are all required.
        /// </summary>
        public UserMessageEvent(string header, string message, string image_path) { Header = header; Message = message; Image_path = image_path; }
    }

    /// <summary>
    /// A newer client version: published through Manager.EventAggregator, so it is its own
    /// Prism event and payload.
    /// </summary>
    public class NewVersionAvailableEvent : PubSubEvent<NewVersionAvailableEvent>
    {
        public string Version, SetupPath;
        public bool IsMandatory;
        /// <summary>
        /// Prism's EventAggregator.GetEvent creates event types through a parameterless
        /// constructor, which this one provides; the other constructor builds the payload.
        /// </summary>
        public NewVersionAvailableEvent() { }
        public NewVersionAvailableEvent(string version, string setup_path, bool is_mandatory) { Version = version; SetupPath = setup_path; IsMandatory = is_mandatory; }
    }

    /// <summary>
    /// Result of the robot software check; Version_name is the version to program.
    /// </summary>
    public class SoftwareUpdatesEvent : BaseEventArgs
    {
        public bool Check_Fail, Have_update;
        public string Description, Version_name;
        /// <summary>
        /// Check_Fail and Have_update are independent flags, set from the first two arguments.
        /// </summary>
        public SoftwareUpdatesEvent(bool check_fail, bool have_update, string description, string version_name) { Check_Fail = check_fail; Have_update = have_update; Description = description; Version_name = version_name; }
    }

    public class ProgrammingResponseEvent : BaseEventArgs
    {
        public bool Success;
        public string Message;
        public Dictionary<PackerFile.PackerTargetType, RkSoftwareProgrammer.RkSoftwareProgrammerResultType> Targets_result;
        /// <summary>
        /// targets_result defaults to null, so a result without per-target detail leaves
        /// Targets_result null.
        /// </summary>
        public ProgrammingResponseEvent(bool success, string message, Dictionary<PackerFile.PackerTargetType, RkSoftwareProgrammer.RkSoftwareProgrammerResultType> targets_result = null) { Success = success; Message = message; Targets_result = targets_result; }
    }

    public class UpdateProgressBarEvent : BaseEventArgs
    {
        public ProcesState Proces_state;
        public double Status_bar_percent;
        public string Message;
        /// <summary>
        /// Message defaults to null; the process state and percent are required.
        /// </summary>
        public UpdateProgressBarEvent(ProcesState proces_state, double status_bar_percent, string message = null) { Proces_state = proces_state; Status_bar_percent = status_bar_percent; Message = message; }
    }

    public class MainboardReplecementEvent : BaseEventArgs
    {
        public string Message;
        public bool Show_progress, Done;
        /// <summary>
        /// All three arguments are required.
        /// </summary>
        public MainboardReplecementEvent(string message, bool show_progress, bool done) { Message = message; Show_progress = show_progress; Done = done; }
    }
}
