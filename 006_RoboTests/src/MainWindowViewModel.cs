/*
 * Drives the main window. A lazily created shared instance subscribes to the server publisher and
 * to the new-version event. On window load it reads the user role from a separate config file to
 * set the project type, version and title, fills the device and robot type lists, registers a
 * serial-port robot and announces the client to the server. Incoming server events are routed by
 * runtime type to handlers that store ports, test tables and API message types. The update flow
 * asks the user before downloading, shows progress, then starts the downloaded file and exits.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Server;
using static Server.GlobalVariables;
using Server.Events;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using Prism.Events;

namespace RoboTests
{
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared by every caller of Instance so that only one thread at a time can create the
        /// instance.
        /// </summary>
        private static readonly object lockObj = new object();
        private static volatile MainWindowViewModel instance;
        public static MainWindowViewModel Instance
        {
            get
            {
                // The first null check skips the lock once the instance exists. The second check,
                // inside the lock, stops two threads that both saw null from each building an
                // instance, because each construction subscribes its handlers again.
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new MainWindowViewModel();
                        }
                    }
                }
                return instance;
            }
        }

        public RelayCommand Close_app_command { get; set; }

        #region Properties

        /// <summary>
        /// The backing fields are static, so every instance of this class reads and writes the same
        /// values.
        /// </summary>
        static string title;
        public string Title
        {
            get { return title; }
            set { title = value; On_property_changed("Title"); }
        }

        static string app_version;
        public string App_version
        {
            get { return app_version; }
            // Change notification is raised only for non-null values; assigning null updates the
            // field without notifying bindings.
            set { app_version = value; if (value != null) On_property_changed("App_version"); }
        }

        static bool test_selection_enable;
        public bool Test_selection_enable
        {
            get { return test_selection_enable; }
            set
            {
                test_selection_enable = value;
                On_property_changed("Test_selection_enable");
            }
        }
        #endregion


        /// <summary>
        /// Initializes a new instance of the MainWindowViewModel class.
        /// </summary>
        public MainWindowViewModel()
        {
            // Server events reach this view model only through this subscription, which
            // Process_event_core then routes by type.
            Publisher.Instance.Raise_custom_event += Process_event_core;
            
            Close_app_command = new RelayCommand(Close_app);

            Manager.EventAggregator.GetEvent<Server.Events.NewVersionAvailableEvent>().Subscribe(Handle_new_version_avaliable_event);
        }

        /// <summary>
        /// These hold the setup path and the mandatory flag of the most recent new-version event.
        /// </summary>
        string newVersionUrl = null;
        bool isMandatory = true;

        public void MainWindow_loaded(object sender, RoutedEventArgs e)
        {
            // Init has to run first because it sets Project_type, which the version lookup and the
            // visibility choices below depend on.
            Init();
            // Registers a serial-port RS232 robot with no extra argument, then calls the
            // periodic-communication switch with false and 0.
            Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS232, null);
            Manager.Robot_enable_periodic_communication(false, 0);
            string version = "Debug";
            // A network-deployed build reports its deployment version. Otherwise the version is
            // read from the registry for this project type. Unlike App_version, this value has no
            // " V " prefix.
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                version = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
            else
            {
                version = RegistryHelper.GetAppVersion(Project_type, ClientType.Robotests).ToString();
            }
            
            // Only this one project type hides the project-type dependent controls; every other
            // type shows them.
            Project_type_visibility = Project_type == RobotestsProjectType.AvayaSwitch ? Visibility.Collapsed : Visibility.Visible;
            // For these two project types, capture-device support is switched on and saved in the
            // user settings.
            if (Project_type == RobotestsProjectType.ICareEnvironmentChamber || Project_type == RobotestsProjectType.ICareScoopDryben)
            {
                Properties.Settings.Default.EnableCaptureDevice = true;
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Upgrade();
            }
            // Raises notifications so that views bound to the other shared view models read their
            // visibility values again.
            MainWindowViewModel.Instance.On_property_changed("MainWindow_loaded");
            TestResultViewViewModel.Instance.On_property_changed("Project_type_visibility");
            TestPropertiesViewModel.Instance.On_property_changed("Project_type_visibility");
            TestPropertiesViewModel.Instance.On_property_changed("Project_type_visibility");
            TestResultViewViewModel.Instance.Project_type_visibility_bool = Project_type == RobotestsProjectType.AvayaSwitch ? false : true;
            // The project type goes to the server as the enum's hash code, which is derived from
            // its underlying value.
            Manager.Client_up(ClientType.Robotests, Assembly.GetExecutingAssembly().GetName().Name, version , Project_type.GetHashCode());
        }

        private void Init()
        {
            // Every call replaces these collections with new empty ones, so lists from an earlier
            // Init are discarded.
            Selected_test = new Test();           
            Devices_Types = new ObservableCollection<string>();
            Robot_types_string = new List<string>();
            All_Ports = new Dictionary<string, ConnectionType>();
            Test_devices = new List<TestDeviceType>();
            All_tests = new Dictionary<Test, string>();

            foreach (DeviceType device_type in Enum.GetValues(typeof(DeviceType)))
            {
                Devices_Types.Add(device_type.ToString());
            }

            // The None robot type is left out so it is never offered as a choice.
            foreach (RobotType robotType in Enum.GetValues(typeof(RobotType)))
            {
                if(robotType != RobotType.None)
                    Robot_types_string.Add(robotType.ToString());
            }

            #region Read User Role Config

            // Opens UserRole.config as a standalone configuration file, separate from the
            // application's own config.
            var configMap = new System.Configuration.ExeConfigurationFileMap();
            configMap.ExeConfigFilename = "UserRole.config";

            var config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configMap, System.Configuration.ConfigurationUserLevel.None);
            var appSettings = (System.Configuration.AppSettingsSection)config.GetSection("appSettings");
            // If the key is missing, the indexer returns null and .Value throws. A value that is
            // not the exact, case-sensitive name of a RobotestsProjectType member makes Enum.Parse
            // throw.
            var UserRole = appSettings.Settings["UserRole"].Value;
            Project_type = (RobotestsProjectType)Enum.Parse(typeof(RobotestsProjectType), UserRole);
            ConfigurationHelper.InsertConfigValue("UserRole", UserRole);
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                App_version = " V " + System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
            else
            {
                App_version = RegistryHelper.GetAppVersion(Project_type, ClientType.Robotests).ToString();
            }
            Title = Assembly.GetExecutingAssembly().GetName().Name + " " + App_version;
            #endregion


            // This runs last, after Project_type and the version are known.
            Init_params();
        }

        /// <summary>
        /// The first matching type wins and any other event type is ignored. Since all the event
        /// types are checked with is, the order matters only if one of them derives from another.
        /// </summary>
        private void Process_event_core(object sender, BaseEventArgs event_to_process)
        {
            if (event_to_process is ServerSettingEvent)
                Handle_server_setting_event(event_to_process as ServerSettingEvent);
            else if (event_to_process is ServerPropertiesEvent)
                Handle_server_properties_event(event_to_process as ServerPropertiesEvent);
            else if (event_to_process is ApiMessageTypeEvent)
                Handle_api_message_type_event(event_to_process as ApiMessageTypeEvent);
            else if (event_to_process is UpdateProgressBarEvent)
                Handle_New_Version_Progress_event(event_to_process as UpdateProgressBarEvent);
            
        }
        CancellationTokenSource source = new CancellationTokenSource();
        private async void Handle_new_version_avaliable_event(NewVersionAvailableEvent new_version_available_event)
        {
            CancellationToken token = source.Token;
            newVersionUrl = new_version_available_event.SetupPath;
            isMandatory = new_version_available_event.IsMandatory;

            DialogsUserButton skipOrCancel = new_version_available_event.IsMandatory ? DialogsUserButton.Cancel : DialogsUserButton.Skip;
            // The dialog always offers OK and Cancel. OK closes it and starts the download with
            // the shared token. Declining a mandatory update exits the process; declining an
            // optional one just returns.
            DialogsUserButton result = await Open_message_dialog(GuiVariables.DialogType.Custom, "New Version(" + new_version_available_event.Version + ") found!", "Press OK to Download and install the new version", DialogsUserButton.Ok, DialogsUserButton.Cancel, Visibility.Collapsed);
            if (result == DialogsUserButton.Ok)
            {
                Close_message_dialog("Handle_new_version_avaliable_event", 243);
                Manager.Download_and_Install_new_version(token, new_version_available_event);
            }
            else if (new_version_available_event.IsMandatory)
                Environment.Exit(0);
        }

        private async void Handle_New_Version_Progress_event(UpdateProgressBarEvent progress_event)
        {
            // The three states are checked on their own: init opens a progress dialog without
            // awaiting it, in_process updates that dialog's text and percentage, and finish closes
            // it.
            if(progress_event.Proces_state == ProcesState.init)
                Open_message_dialog(GuiVariables.DialogType.Custom, "Downloading new vesion " + progress_event.Message, "New version", DialogsUserButton.Ok, DialogsUserButton.Cancel, Visibility.Visible);
            if (progress_event.Proces_state == ProcesState.in_process)
                Update_message_dialog("New version found", "Downloading new vesion " + progress_event.Message, DialogsUserButton.None, DialogsUserButton.None, Visibility.Visible, Visibility.Collapsed, false, progress_event.Status_bar_percent);
            if (progress_event.Proces_state == ProcesState.finish)
            {
                await Close_message_dialog("Handle_New_Version_Progress_event", 262);
                try
                {
                    // On finish the progress message holds the path of the downloaded file. That
                    // file is started and the application exits. If the start fails, the exception
                    // is reported and the application keeps running.
                    Process process = new Process();
                    process.StartInfo.FileName = progress_event.Message;
                    process.Start();
                    Environment.Exit(0);
                }
                catch (Exception e)
                {
                    Manager.Catch_exception(e, "Handle_New_Version_Progress_event",272);
                }
            }            
        }

        private void Handle_server_setting_event(ServerSettingEvent server_setting_event)
        {
            // The port table is replaced only when the event carries at least one port; an empty
            // or null list keeps the current ports.
            if (server_setting_event.All_ports != null && server_setting_event.All_ports.Count > 0)
            {
                All_Ports = server_setting_event.All_ports;
                if(Selected_devices != null && Selected_devices.Count > 0)
                {
                    Logger.Log.InfoFormat("Server - selected divices total - {0}", Selected_devices.Count());
                    foreach (DeviceViewModel device_view_model in Selected_devices.Keys)
                    {
                        // Example: if All_ports is {"COM3": Serial_port, "X": another type} and a
                        // device uses Serial_port, only "COM3" is appended. Matching ports are
                        // added after the device's existing entries and do not replace them.
                        List<string> ports = new List<string>(All_Ports.ToList().FindAll(items => (ConnectionType)items.Value == device_view_model.Test_device.Connection_type).Select(port => port.Key));
                        foreach (string port in ports)
                        {
                            device_view_model.Available_com_ports.Add(port);
                        }
                        Logger.Log.DebugFormat("Connected device - {0}", device_view_model.Test_device.Device_name);
                    }
                }
            }
        }

        private void Handle_server_properties_event(ServerPropertiesEvent server_properties_event)
        {
            // The full table is read only when the visible-tests table is non-empty.
            // Dictionary.Add throws if the same Test appears twice in either table.
            if (server_properties_event.Tests_type_table != null && server_properties_event.Tests_type_table.Count > 0)
            {
                Dictionary<Test, string> tests_types_to_view_table = new Dictionary<Test, string>();
                foreach (var test_type in server_properties_event.Tests_type_table)
                {
                    // Only tests marked visible go into Tests, keyed by Test and shown by their id
                    // string; All_tests gets every test.
                    if(test_type.Is_visible)
                        tests_types_to_view_table.Add(test_type, test_type.Test_id.ToString());
                }
                TestPropertiesViewModel.Instance.Tests = tests_types_to_view_table;

                tests_types_to_view_table = new Dictionary<Test, string>();
                foreach (var test_type in server_properties_event.All_tests_table)
                {
                    tests_types_to_view_table.Add(test_type, test_type.Test_id.ToString());
                }

                TestPropertiesViewModel.Instance.All_tests = tests_types_to_view_table;
            }
            else
            {

            }
        }

        private void Handle_api_message_type_event(ApiMessageTypeEvent server_properties_event)
        {
            Api_messages = server_properties_event.Api_messages;
            // Test selection stays off until the API message types have arrived.
            Test_selection_enable = true;
        }

        #region Command methods

        public void Add_new_test_to_tests_list(Test new_test, string test_name)
        {
            // Builds a new dictionary rather than changing the current one, so All_tests gets a
            // new reference through its setter. Add throws if new_test is already a key.
            Dictionary<Test, string> new_tests = new Dictionary<Test, string>(All_tests);
            new_tests.Add(new_test, test_name);
            All_tests = new_tests;
        }

        private void Close_app()
        {
            // Each device of the selected test is released over the serial port before Kill ends
            // the process at once, with no normal shutdown.
            foreach (var device in Selected_test.Devices)
            {
                Manager.Release_device(device.Device_type, ConnectionType.Serial_port);
            }
            Process.GetCurrentProcess().Kill();
        }
        #endregion
    }
}
