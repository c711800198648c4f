//------------------------------------------------------------------------------
// Settings of the Server library, in the form the Visual Studio settings designer writes.
// User-scoped settings are the ones Manager and the APIs read and write (saved per user).
// Application-scoped settings are the server addresses and local paths that ConfigurationHelper
// hands to GlobalVariables; a host overrides them in its app.config, either in an
// <applicationSettings><Server.Properties.Settings> section or as <appSettings> keys.
//------------------------------------------------------------------------------

namespace Server.Properties {
    using System.Configuration;

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get { return defaultInstance; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("19200")]
        public string update_version_baud_rate {
            get { return ((string)(this["update_version_baud_rate"])); }
            set { this["update_version_baud_rate"] = value; }
        }

        [UserScopedSetting()]
        public global::System.Collections.Specialized.StringCollection Last_used_com_ports {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["Last_used_com_ports"])); }
            set { this["Last_used_com_ports"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string Dealer_logo_image_path {
            get { return ((string)(this["Dealer_logo_image_path"])); }
            set { this["Dealer_logo_image_path"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("0")]
        public int Remote_access_session_id {
            get { return ((int)(this["Remote_access_session_id"])); }
            set { this["Remote_access_session_id"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string Remote_access_staion_name {
            get { return ((string)(this["Remote_access_staion_name"])); }
            set { this["Remote_access_staion_name"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string Remote_access_robot_serial_number {
            get { return ((string)(this["Remote_access_robot_serial_number"])); }
            set { this["Remote_access_robot_serial_number"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool Enable_excel_file {
            get { return ((bool)(this["Enable_excel_file"])); }
            set { this["Enable_excel_file"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool debug_auto_start_enable {
            get { return ((bool)(this["debug_auto_start_enable"])); }
            set { this["debug_auto_start_enable"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool Robot_sleep_mode_enable {
            get { return ((bool)(this["Robot_sleep_mode_enable"])); }
            set { this["Robot_sleep_mode_enable"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool Debug_window_show_params {
            get { return ((bool)(this["Debug_window_show_params"])); }
            set { this["Debug_window_show_params"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool Debug_window_show_raw_data {
            get { return ((bool)(this["Debug_window_show_raw_data"])); }
            set { this["Debug_window_show_raw_data"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool Debug_window_show_selection {
            get { return ((bool)(this["Debug_window_show_selection"])); }
            set { this["Debug_window_show_selection"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool Debug_window_show_graph {
            get { return ((bool)(this["Debug_window_show_graph"])); }
            set { this["Debug_window_show_graph"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("0")]
        public int Selected_language {
            get { return ((int)(this["Selected_language"])); }
            set { this["Selected_language"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("1")]
        public int User_connection_type {
            get { return ((int)(this["User_connection_type"])); }
            set { this["User_connection_type"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string Traslation_jason {
            get { return ((string)(this["Traslation_jason"])); }
            set { this["Traslation_jason"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool distance_format_feet {
            get { return ((bool)(this["distance_format_feet"])); }
            set { this["distance_format_feet"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool time_format_twelve_hours {
            get { return ((bool)(this["time_format_twelve_hours"])); }
            set { this["time_format_twelve_hours"] = value; }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("")]
        public string ProgramDataPath {
            get { return ((string)(this["ProgramDataPath"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("master")]
        public string SQL_SERVER_EXPRESS_INITIAL {
            get { return ((string)(this["SQL_SERVER_EXPRESS_INITIAL"])); }
        }

        // Server joins an SQL host and SQL_SERVER_PORT with nothing between: the host carries SqlClient's "," before the port.
        [ApplicationScopedSetting()]
        [DefaultSettingValue("localhost,")]
        public string SQL_SERVER_DNS_MAIN {
            get { return ((string)(this["SQL_SERVER_DNS_MAIN"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("localhost,")]
        public string SQL_SERVER_DNS_BACKUP1 {
            get { return ((string)(this["SQL_SERVER_DNS_BACKUP1"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("localhost,")]
        public string SQL_SERVER_DNS_BACKUP2 {
            get { return ((string)(this["SQL_SERVER_DNS_BACKUP2"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("1433")]
        public string SQL_SERVER_PORT {
            get { return ((string)(this["SQL_SERVER_PORT"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("<USERNAME>")]
        public string SQL_CLIENT_USERNAME {
            get { return ((string)(this["SQL_CLIENT_USERNAME"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("<PASSWORD>")]
        public string SQL_CLIENT_PASSWORD {
            get { return ((string)(this["SQL_CLIENT_PASSWORD"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("http://localhost")]
        public string HTTP_ROBOTOOLS_SERVER_DNS_MAIN {
            get { return ((string)(this["HTTP_ROBOTOOLS_SERVER_DNS_MAIN"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("http://localhost")]
        public string HTTP_ROBOTOOLS_SERVER_DNS_BACKUP1 {
            get { return ((string)(this["HTTP_ROBOTOOLS_SERVER_DNS_BACKUP1"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("http://localhost")]
        public string HTTP_ROBOTOOLS_SERVER_DNS_BACKUP2 {
            get { return ((string)(this["HTTP_ROBOTOOLS_SERVER_DNS_BACKUP2"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("<PASSWORD>")]
        public string HTTP_ROBOTOOLS_CLIENT_PASSWORD {
            get { return ((string)(this["HTTP_ROBOTOOLS_CLIENT_PASSWORD"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("<USERNAME>")]
        public string HTTP_ROBOTOOLS_CLIENT_USERNAME {
            get { return ((string)(this["HTTP_ROBOTOOLS_CLIENT_USERNAME"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("ftp://localhost:2121/CommonData/")]
        public string FTP_ROBOTOOLS_SERVER_DNS_MAIN {
            get { return ((string)(this["FTP_ROBOTOOLS_SERVER_DNS_MAIN"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("ftp://localhost:2121/CommonData/")]
        public string FTP_ROBOTOOLS_SERVER_DNS_BACKUP1 {
            get { return ((string)(this["FTP_ROBOTOOLS_SERVER_DNS_BACKUP1"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("ftp://localhost:2121/CommonData/")]
        public string FTP_ROBOTOOLS_SERVER_DNS_BACKUP2 {
            get { return ((string)(this["FTP_ROBOTOOLS_SERVER_DNS_BACKUP2"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("<USERNAME>")]
        public string FTP_ROBOTOOLS_CLIENT_USERNAME {
            get { return ((string)(this["FTP_ROBOTOOLS_CLIENT_USERNAME"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("<PASSWORD>")]
        public string FTP_ROBOTOOLS_CLIENT_PASSWORD {
            get { return ((string)(this["FTP_ROBOTOOLS_CLIENT_PASSWORD"])); }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("2121")]
        public string FTP_SERVER_PORT {
            get { return ((string)(this["FTP_SERVER_PORT"])); }
        }
    }
}
