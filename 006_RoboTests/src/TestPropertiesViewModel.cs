/*
 * Backs the test-properties view: it holds the selected test, its devices and the run's timing and
 * result fields, and exposes commands to select, start and stop tests and to edit the station
 * name. Selecting a test rebuilds the device list, merges per-device COM port and connection type
 * overrides kept as JSON in application settings, and registers each device with Manager. Starting
 * a test resets the timing fields, prepares the results view and runs Manager.Start_test on a pool
 * thread under a fresh cancellation token that Stop_test cancels. Events from Publisher update the
 * cycle and loop indices, the client result id and tooltip, and the production robot parameters.
 */
namespace RoboTests
{
    using GalaSoft.MvvmLight.Command;
    using static RoboTests.GuiVariables;
    using log4net;
    using Newtonsoft.Json;
    using RoboTests.Properties;
    using Server;
    using Server.Events;
    using static Server.GlobalVariables;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using Timer = System.Timers.Timer;

    public class TestPropertiesViewModel : ViewModelBase
    {
        #region Property

        /// <summary>
        /// Guards the lazy creation in Instance; volatile on instance makes the unlocked first null
        /// check see a fully published object.
        /// </summary>
        private static readonly object lockObj = new object();
        private static volatile TestPropertiesViewModel instance;
        /// <summary>
        /// The property backing fields are static, so their values are shared by every
        /// TestPropertiesViewModel object, not held per object.
        /// </summary>
        private static string start_time;
        private static string test_duration;
        private static string stop_time;
        private static Visibility save_station_name_button_viibility;

        private static int test_cycle_index;
        private static int test_loop_index;

        private static int client_test_result_id;
        private static string client_test_result_tooltip;

        /// <summary>
        /// Ticks every 500 ms while a test runs; Elapsed fires on a thread-pool thread, not the UI
        /// thread.
        /// </summary>
        public Timer test_timer;
        /// <summary>
        /// Reference point for the duration shown by Update_Test_timer; set only when an Auto test
        /// starts.
        /// </summary>
        private DateTime Start_test_time;
        /// <summary>
        /// Replaced on each Start_test run, so Stop_test cancels only the most recent run's token.
        /// </summary>
        private CancellationTokenSource Cancellation_token_source;
        private Dictionary<ProductionRobotParameters, string> production_robot_parameters;

        // Singleton (Singleton/Factory Pattern)
        public static TestPropertiesViewModel Instance
        {
            // Double-checked locking: the outer check avoids taking the lock once the object
            // exists, and the inner check stops two threads that both saw null from each creating
            // one.
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                            instance = new TestPropertiesViewModel();
                    }
                }

                return instance;
            }
        }

        public RelayCommand Start_test_command { get; set; }
        public RelayCommand Stop_test_command { get; set; }
        public RelayCommand Refresh_tests_list_command { get; set; }
        public RelayCommand<SelectionChangedEventArgs> Test_selection_change_command { get; set; }
        public RelayCommand Save_station_name_command { get; set; }
        public RelayCommand<TextChangedEventArgs> Station_name_changed_command { get; set; }

        public string Start_time
        {
            get { return start_time; }
            set
            {
                start_time = value;
                On_property_changed("Start_time");
            }
        }

        public string Test_duration
        {
            get { return test_duration; }
            set
            {
                test_duration = value;
                On_property_changed("Test_duration");
            }
        }

        public string Stop_time
        {
            get { return stop_time; }
            set
            {
                stop_time = value;
                On_property_changed("Stop_time");
            }
        }

        public Visibility Save_station_name_button_viibility
        {
            get => save_station_name_button_viibility;
            set
            {
                save_station_name_button_viibility = value;
                On_property_changed("Save_station_name_button_viibility");
            }
        }

        public int Test_cycle_index
        {
            get { return test_cycle_index; }
            set
            {
                test_cycle_index = value;
                On_property_changed("Test_cycle_index");
            }
        }

        public int Test_loop_index
        {
            get { return test_loop_index; }
            set
            {
                test_loop_index = value;
                On_property_changed("Test_loop_index");
            }
        }

        public int Client_test_result_id
        {
            get { return client_test_result_id; }
            set
            {
                client_test_result_id = value;
                On_property_changed("Client_test_result_id");
            }
        }

        public string Client_test_result_tooltip
        {
            get { return client_test_result_tooltip; }
            set
            {
                client_test_result_tooltip = value;
                On_property_changed("Client_test_result_tooltip");
            }
        }

        public Dictionary<ProductionRobotParameters, string> Production_robot_parameters
        {
            get => production_robot_parameters;
            set
            {
                production_robot_parameters = value;
                On_property_changed("Production_robot_parameters");
            }
        }

        #endregion

        #region Constractor

        public TestPropertiesViewModel()
        {
            // Subscribes to the shared publisher, so every object built here receives all
            // published events through Process_event_core.
            Publisher.Instance.Raise_custom_event += new EventHandler<BaseEventArgs>(Process_event_core); 
            Test_selection_change_command = new RelayCommand<SelectionChangedEventArgs>(Test_selection_change, false);
            Refresh_tests_list_command = new RelayCommand(Refresh_tests_list, false);
            Start_test_command = new RelayCommand(Start_new_test, false);
            Stop_test_command = new RelayCommand(Stop_test, false);
            Station_name_changed_command = new RelayCommand<TextChangedEventArgs>(Station_name_changed, false);
            Save_station_name_command = new RelayCommand(Save_station_name, false);
            
            // Runs before the settings are read, so the timer and an empty Selected_test exist
            // before any command can fire.
            Init_Params();

            Save_station_name_button_viibility = Visibility.Collapsed;

            Station_name = Settings.Default.Station_name;
            // Local_test_devices holds the per-device COM and connection overrides, stored in
            // settings as a JSON list.
            Local_test_devices = JsonConvert.DeserializeObject<List<TestDeviceType>>(Settings.Default.Local_test_devices);
            Cancellation_token_source = new CancellationTokenSource();

            // When deserialization yields null, an empty list is used so the later Find and Add
            // calls have a list to work on.
            if (Local_test_devices == null)
                Local_test_devices = new List<TestDeviceType>();
        }

        public void Init_Params()
        {
            Selected_test = new Test();
            // Each call builds a new timer and attaches Update_Test_timer to it; the timer stays
            // disabled until Start_test turns it on.
            test_timer = new Timer(500);
            test_timer.Enabled = false;
            test_timer.Elapsed += new ElapsedEventHandler(Update_Test_timer);

            Start_time = string.Empty;
            Test_duration = string.Empty;
            Stop_time = string.Empty;
        }


        #endregion

        #region Event Handlers

        /// <summary>
        /// Dispatches on the event's runtime type; event types not listed here are ignored.
        /// </summary>
        private void Process_event_core(object sender, BaseEventArgs event_to_process)
        {
            if (event_to_process is UpdateTestTreeEvent)
            {
                Handle_update_test_tree_event(event_to_process as UpdateTestTreeEvent);
            }
            else if (event_to_process is StoredProcedureEvent)
            {
                Handle_stored_procedure_event(event_to_process as StoredProcedureEvent);
            }
            else if (event_to_process is ProductionProcedureTestEvent)
            {
                Handle_production_procedure_test_event(event_to_process as ProductionProcedureTestEvent);
            }
        }

        private async void Handle_production_procedure_test_event(ProductionProcedureTestEvent production_procedure_test_event)
        {
            // The robot parameters are replaced only in the Preparing_release_candidate state;
            // events in other states leave them unchanged.
            if (production_procedure_test_event.Production_procedure_state == ProductionProcedureState.Preparing_release_candidate)
                this.Production_robot_parameters = production_procedure_test_event.Production_robot_parameters;

            switch (production_procedure_test_event.Production_procedures_type)
            {
                case ProductionProceduresType.Final_test_1:
                    break;
                case ProductionProceduresType.CNC_Final_Test:
                    break;
                case ProductionProceduresType.Release:
                    break;
                case ProductionProceduresType.None:
                    break;
            }
        }

        private void Handle_update_test_tree_event(UpdateTestTreeEvent update_test_tree_event)
        {
            // Only a top-level test, one whose Parrent_test_id is 0, moves the cycle index, while
            // the loop index follows every test in the tree.
            if (update_test_tree_event.Current_test.Parrent_test_id == 0)
            {
                Test_cycle_index = update_test_tree_event.Current_test.Cycle_index;
            }

            Test_loop_index = update_test_tree_event.Current_test.Loop_index;
        }

        public async void  Handle_stored_procedure_event(StoredProcedureEvent add_new_test_event)
        {
            // Reacts only to the result of the client test result insert; results of other stored
            // procedures are ignored.
            if (add_new_test_event.Stored_procedure_name == "dbo.usp_InsertClientTestResult")
            {
                // The tooltip and id are set before the dialog is awaited, so the view shows the
                // result even when the save failed.
                Client_test_result_tooltip = add_new_test_event.Error_messages;
                Client_test_result_id = add_new_test_event.Client_test_result_id;
                if (!add_new_test_event.Success)
                {
                    await Open_message_dialog(
                        DialogType.Ok,
                        "Saving Test Results", 
                        "Fail to save the test results to the sql server", 
                        DialogsUserButton.None, 
                        DialogsUserButton.None, 
                        Visibility.Collapsed);
                }
            }
        }

        #endregion

        #region METHODS

        void Station_name_changed(TextChangedEventArgs selection_changed_event_args)
        {
            // Shows the save button only while the text box differs from the saved station name;
            // typing the saved name back hides it. The cast requires the event source to be a
            // TextBox.
            if (((TextBox)selection_changed_event_args.Source).Text != Settings.Default.Station_name)
                Save_station_name_button_viibility = Visibility.Visible;
            else
                Save_station_name_button_viibility = Visibility.Collapsed;
        }

        void Save_station_name()
        {
            // Persists whatever Station_name currently holds; it is also called from Start_test
            // right after the input dialog.
            Settings.Default.Station_name = this.Station_name;
            Settings.Default.Save();
        }

        void Test_selection_change(SelectionChangedEventArgs selection_changed_event_args)
        {
            try
            {
                // A selection change that only removes items does not change the selected test.
                if (selection_changed_event_args.AddedItems.Count < 1)
                    return;

                // Devices of the previous test are released with the Simulation connection type
                // before the new test's devices are added to Manager.
                if (Selected_test != null)
                    foreach (var device in Selected_test.Devices)
                    {
                        Manager.Release_device(device.Device_type, ConnectionType.Simulation);
                    }

                // The list items are expected to be KeyValuePair<Test, string> pairs; any other
                // item type throws and is passed to Catch_exception.
                var new_item = (KeyValuePair<Test, string>)selection_changed_event_args.AddedItems[0];
                Selected_test = (Test)new_item.Key;

                TestResultViewViewModel.Instance.Build_Test_view(Selected_test);

                // The device collections are recreated, so nothing from the previous test remains
                // in them.
                Test_devices = new List<TestDeviceType>();
                Selected_devices = new Dictionary<DeviceViewModel, DeviceIconUserControl>();
                Production_robot_parameters = new Dictionary<ProductionRobotParameters, string>();
                // Devices are handled in descending Device_type order, which sets the order of
                // adding to Manager and of the Selected_devices entries.
                foreach (TestDeviceType device in Selected_test.Devices.OrderByDescending(d => d.Device_type))
                {
                    // A device is matched to its stored override by both Test_id and
                    // Test_device_id; Find returns the first match.
                    TestDeviceType local_test_device = Local_test_devices.Find(d => d.Test_id == device.Test_id && d.Test_device_id == device.Test_device_id);
                    // A stored override is applied only if its connection type is not
                    // No_connection; otherwise the test's own device is appended and the whole
                    // list is saved again, so a matching entry with No_connection is joined by a
                    // second entry with the same ids.
                    if (local_test_device != null && local_test_device.Connection_type != ConnectionType.No_connection)
                    {
                        device.Default_com = local_test_device.Default_com;
                        device.Connection_type = local_test_device.Connection_type;
                    }
                    else
                    {
                        Local_test_devices.Add(device);
                        Settings.Default.Upgrade();
                        Settings.Default.Local_test_devices = JsonConvert.SerializeObject(Local_test_devices);
                        Settings.Default.Save();

                    }
                    // The view model copies the values after any override, so the UI shows the
                    // merged COM port and connection type.
                    DeviceViewModel device_view = new DeviceViewModel(device);
                    device_view.Device_id = device.Test_device_id;
                    device_view.Test_id = device.Test_id.ToString();
                    device_view.Device_name = device.Device_name;
                    device_view.Device_type = device.Device_type.ToString();
                    device_view.Selected_connection_type = new KeyValuePair<ConnectionType, string>(device.Connection_type, device.Connection_type.ToString());
                    device_view.Default_com = device.Default_com;

                    DeviceIconUserControl device_icon = new DeviceIconUserControl() { DataContext = device_view };
                    DeviceUserControl device_Search_uc = new DeviceUserControl() { DataContext = device_view };
                    Selected_devices.Add(device_view, device_icon);

                    Test_devices.Add(device);

                    // Each device is registered with Manager using its merged settings, and then a
                    // connection test on its COM port sets the icon's background.
                    Manager.Add_new_device(device.Device_type, device.Connection_type, device.Robot_type, device.Default_com);
                    device_view.Set_connection_background(Manager.Robot_connection_test(device.Device_type, device.Default_com));
                }

                // Replaces Selected_devices with a copy, so the property ends up holding a new
                // dictionary object.
                this.Selected_devices = new Dictionary<DeviceViewModel, DeviceIconUserControl>(Selected_devices);
            }
            catch (Exception e) {
                // Any failure during selection is passed to Manager.Catch_exception, and the
                // devices handled before the failure stay in place.
                Manager.Catch_exception(e, "Test_selection_change", 443, "");
            }
        }

        void Start_new_test()
        {
            Start_test();
        }

        public async void Start_test(TestMode test_mode = TestMode.Auto, int? start_command = null, int? loop_id = null)
        {
            // A run cannot start without a station name; the user is asked for one, and it is
            // saved before the test begins.
            if (Settings.Default.Station_name == null || Settings.Default.Station_name == string.Empty)
            {
                Station_name = await Open_input_dialog("Set Station Name", "Please Enter a station name");
                Save_station_name();
            }

            // Only Auto mode resets the result id and starts the clock; other modes leave the
            // timer and times unchanged. For example, a start at 14:05:09 sets Start_time to
            // "14.05.09" and clears Stop_time.
            if(test_mode == TestMode.Auto)
            {
                Client_test_result_id = 0;
                test_timer.Enabled = true;
                Start_test_time = DateTime.Now;
                Start_time = Start_test_time.ToString("HH.mm.ss");
                Stop_time = "";
            }

            TestResultViewViewModel.Instance.Open_relevant_exspender(1);
            TestResultViewViewModel.Instance.Clear_results_view();
            TestResultViewViewModel.Instance.Select_enabled_command();

            // Every test in All_tests whose value is "New" is handed to Manager.Add_temp_test
            // before the run; ToList copies the entries before filtering.
            foreach (var test in All_tests.ToList().FindAll(test => test.Value == "New"))
            {
                Manager.Add_temp_test(test.Key);
            }

            // Only a selected test with a nonzero Test_id is run.
            if (Selected_test.Test_id != 0)
            {
                // Cancels any run still in progress before creating the token for this one.
                Cancellation_token_source.Cancel();
                Cancellation_token_source = new CancellationTokenSource();
                var cancellation_token = Cancellation_token_source.Token;
                Task t = Task.Run(async () =>
                {
                    Logger.Log.InfoFormat("Test Properties, Start Test - Test mode: {0}, start_command: {1}, loop_id: {2}", test_mode, start_command, loop_id);
                    cancellation_token.ThrowIfCancellationRequested();
                    // When a start command or loop id is given, both are written to Start_command
                    // and Start_loop.
                    if (start_command != null || loop_id != null)
                    {
                        Selected_test.Start_command = start_command.Value;
                        Selected_test.Start_loop = loop_id.Value;
                    }
                    // The mode and station name are set on the shared Selected_test inside the
                    // task, just before Manager.Start_test receives it.
                    Selected_test.Test_mode = test_mode;
                    Selected_test.Station_name = Station_name;
                    bool test_connection = true;

                    if (test_connection)
                        await Manager.Start_test(Selected_test, cancellation_token);
                    else
                    {
                        await Open_message_dialog(DialogType.Ok, "Test", "Connect all test devices", DialogsUserButton.None, DialogsUserButton.None, Visibility.Collapsed);
                    }
                }
                , Cancellation_token_source.Token);
                // A cancel before or during the run ends the await with
                // OperationCanceledException, which is swallowed here so a stopped test produces
                // no error.
                try
                {
                    await t;
                }
                catch (OperationCanceledException)
                {
                }
            }

        }

        public void Stop_test()
        {
            // Cancels the current run's token, then stops the clock and records the stop time.
            Cancellation_token_source.Cancel();
            Finish_test();
        }

        public void Finish_test()
        {
            test_timer.Enabled = false;
            // Uses the same HH.mm.ss format as Start_time, for example "14.20.31".
            Stop_time = DateTime.Now.ToString("HH.mm.ss");
        }

        public void Refresh_tests_list()
        {
            // Refreshing the list is left to Manager.Check_network_connection.
            Manager.Check_network_connection();
        }

        public void Add_test_device_to_local(TestDeviceType device)
        {
        }

        /// <summary>
        /// Returns true only when the connection test on the new COM port succeeds; only then is
        /// the port written into the stored override and the list saved.
        /// </summary>
        public bool Selected_com_changed(TestDeviceType device)
        {
            bool result = false;
            try
            {
                Manager.Change_com_port(device.Device_type, device.Default_com);
                result = Manager.Robot_connection_test(device.Device_type, device.Default_com);
                if (result)
                {
                    TestDeviceType local_test_device = Local_test_devices.Find(d => d.Test_id == device.Test_id && d.Test_device_id == device.Test_device_id);
                    local_test_device.Default_com = device.Default_com;
                    {
                        Settings.Default.Upgrade();
                        Settings.Default.Local_test_devices = JsonConvert.SerializeObject(Local_test_devices);
                        Settings.Default.Save();
                    }
                }
            }
            catch(Exception e) {
                // On an exception, result keeps whatever value was set before it, which is false
                // if the failure came before the connection test.
                Manager.Catch_exception(e, "Selected_com_changed", 588, "");
            }

            return result;
        }

        public void Connection_type_changed(TestDeviceType device)
        {
            try
            {
                // Releases the device under its new connection type, then sets that type on
                // Manager before the stored override is updated and saved.
                Manager.Release_device(device.Device_type, device.Connection_type);
                Manager.Set_connection_type(device.Connection_type, device.Device_type);

                TestDeviceType local_test_device = Local_test_devices.Find(d => d.Test_id == device.Test_id && d.Test_device_id == device.Test_device_id);
                local_test_device.Connection_type = device.Connection_type;
                {
                    Settings.Default.Upgrade();
                    Settings.Default.Local_test_devices = JsonConvert.SerializeObject(Local_test_devices);
                    Settings.Default.Save();
                }
            }
            catch (Exception e) {
                Manager.Catch_exception(e, "Connection_type_changed", 608, "");
            }
        }

        #endregion

        #region helper

        void Update_Test_timer(Object source, ElapsedEventArgs e)
        {
            try
            {
                // Elapsed time is measured from Start_test_time to the tick's SignalTime. For
                // example, a start at 10:00:00 and a tick at 10:01:05.4 give "00:01:05"; the hh
                // part shows hours without days.
                TimeSpan ts = e.SignalTime.Subtract(Start_test_time);
                Test_duration = ts.ToString(@"hh\:mm\:ss");
            }
            catch (Exception exception) {
                Manager.Catch_exception(exception, "Update_Test_timer", 625, "");
            }
        }

        public void Update_stop_time()
        {
            // Sets the stop time like Finish_test but leaves the timer running.
            Stop_time = DateTime.Now.ToString("HH.mm.ss");
        }
        #endregion

    }
}
