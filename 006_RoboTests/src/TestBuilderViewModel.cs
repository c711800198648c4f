/*
 * Backs a WPF form for building a test: it holds the fields of one test being edited, exposes them
 * as bindable properties, and turns the form's commands into changes to a Test object.
 * Selected_test_changed loads an existing designer item's test into the fields, and Init_variables
 * resets them to defaults. The device, robot-type and configuration handlers then edit the pending
 * device list and configuration list, and Save_test writes the result into Selected_test,
 * Designer_test_types and All_tests. Most backing fields are static, so their values are shared by
 * every instance. Visibility properties step the form along, showing the robot, add-device,
 * device-list and save sections as choices are made.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using System.Windows;
using Server;
using Server.Events;
using static Server.GlobalVariables;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.Remoting.Lifetime;
using System.Net.Sockets;
using System.Globalization;
using RoboTests.Designer;

namespace RoboTests
{
    public class TestBuilderViewModel : ViewModelBase
    {
        #region -- Test builder singleton --
        /// <summary>
        /// Marked volatile so the unlocked first null check in Instance sees a fully built object
        /// written by another thread.
        /// </summary>
        private static volatile TestBuilderViewModel instance;
        private static readonly object lockObj = new object();
        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// check inside it stops two threads that both passed the first check from each creating
        /// one. The public constructor also sets instance, so the most recently constructed object
        /// becomes the one returned here.
        /// </summary>
        public static TestBuilderViewModel Instance
        {
            get
            {
                if(instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new TestBuilderViewModel();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region -- Command setting --
        /// <summary>
        /// Each command is created in the constructor and bound from the view; the generic ones
        /// receive the event args, the device name string or the device id that the view passes as
        /// the parameter.
        /// </summary>
        public RelayCommand Save_test_command { get; set; }
        public RelayCommand Robot_types_changed_command { get; set; }
        public RelayCommand<RoutedEventArgs> Sub_test_check_box_change_commnd { get; set; }
        public RelayCommand<SelectionChangedEventArgs> Robot_configuration_selection_changed_command { get; set; }
        public RelayCommand Add_new_device_command { get; set; }
        public RelayCommand<string> Selected_test_devices_changed_command { get; set; }
        public RelayCommand<int> Remove_test_device_command { get; set; }
        #endregion

        #region --Properties--
        /// <summary>
        /// Most backing fields in this region are static, so a second TestBuilderViewModel reads
        /// and overwrites the same values; setters still raise the change notification only on the
        /// instance whose setter ran.
        /// </summary>
        private static string test_id;
        public string Test_id
        {
            get { return test_id; }
            set
            {
                test_id = value;
                On_property_changed("Test_id");
            }
        }
        private static string test_name;
        public string Test_name
        {
            get { return test_name; }
            set
            {
                test_name = value;
                On_property_changed("Test_name");
            }
        }
        private static string test_loops;
        public string Test_loops
        {
            get { return test_loops; }
            set
            {
                test_loops = value;
                On_property_changed("Test_loops");
            }
        }
        /// <summary>
        /// Unlike most neighbours this field and time_format are per instance, so they start empty
        /// on a new object until Init_variables runs.
        /// </summary>
        private TimeSpan test_min_time;
        public TimeSpan Test_min_time
        {
            get { return test_min_time; }
            set
            {
                test_min_time = value;
                On_property_changed("Test_min_time");
            }
        }
        private CultureInfo time_format;
        public CultureInfo Time_format
        {
            get { return time_format; }
            set
            {
                time_format = value;
                On_property_changed("Time_format");
            }
        }
        private static string selected_device_string;
        public string Selected_device_string
        {
            get { return selected_device_string; }
            set
            {
                selected_device_string = value;
                On_property_changed("Selected_device_string");
            }
        }
        private static string selected_robot_type_string;
        public string Selected_robot_type_string
        {
            get { return selected_robot_type_string; }
            set
            {
                selected_robot_type_string = value;
                On_property_changed("Selected_robot_type_string");
            }
        }
        private static string robot_min_software_version;
        public string Robot_min_software_version
        {
            get { return robot_min_software_version; }
            set
            {
                robot_min_software_version = value;
                On_property_changed("Robot_min_software_version");
            }
        }
        private static string robot_min_software_test_version;
        public string Robot_min_software_test_version
        {
            get { return robot_min_software_test_version; }
            set
            {
                robot_min_software_test_version = value;
                On_property_changed("Robot_min_software_test_version");
            }
        }
        private static string robot_min_api_version;
        public string Robot_min_api_version
        {
            get { return robot_min_api_version; }
            set
            {
                robot_min_api_version = value;
                On_property_changed("Robot_min_api_version");
            }
        }
        private static List<int> robot_configuration;
        public List<int> Robot_configuration
        {
            get { return robot_configuration; }
            set
            {
                robot_configuration = value;
                On_property_changed("Robot_configuration");
            }
        }
        private static string selected_com_port;
        public string Selected_com_port
        {
            get { return selected_com_port; }
            set
            {
                selected_com_port = value;
                On_property_changed("Selected_com_port");
            }
        }
        private static string selected_device_name;
        public string Selected_device_name
        {
            get { return selected_device_name; }
            set
            {
                selected_device_name = value;
                On_property_changed("Selected_device_name");
            }
        }
        private static ObservableCollection<string> robot_types_string;
        public ObservableCollection<string> Robot_types_string
        {
            get { return robot_types_string; }
            set
            {
                robot_types_string = value;
                On_property_changed("Robot_types_string");
            }
        }
        /// <summary>
        /// Holds a single element, the Grid built by Fill_test_devices_grid; it is replaced with a
        /// new collection on each rebuild, so the view picks up the change through the property
        /// notification.
        /// </summary>
        private ObservableCollection<object> test_devices_list;
        public ObservableCollection<object> Test_devices_list
        {
            get { return test_devices_list; }
            set
            {
                test_devices_list = value;
                On_property_changed("Test_devices_list");
            }
        }
        private static Visibility test_limitation_visibility;
        public Visibility Test_limitation_visibility
        {
            get { return test_limitation_visibility; }
            set
            {
                test_limitation_visibility = value;
                On_property_changed("Test_limitation_visibility");
            }
        }
        private static Visibility select_robot_type_visibility;
        public Visibility Select_robot_type_visibility
        {
            get { return select_robot_type_visibility; }
            set
            {
                select_robot_type_visibility = value;
                On_property_changed("Select_robot_type_visibility");
            }
        }
        private static Visibility save_test_visibility;
        public Visibility Save_test_visibility
        {
            get { return save_test_visibility; }
            set
            {
                save_test_visibility = value;
                On_property_changed("Save_test_visibility");
            }
        }
        private static Visibility add_device_Visibility;
        public Visibility Add_device_Visibility
        {
            get { return add_device_Visibility; }
            set
            {
                add_device_Visibility = value;
                On_property_changed("Add_device_Visibility");
            }
        }
        private static Visibility test_devices_visibility;
        public Visibility Test_devices_visibility
        {
            get { return test_devices_visibility; }
            set
            {
                test_devices_visibility = value;
                On_property_changed("Test_devices_visibility");
            }
        }
        private static Visibility test_devices_list_visibility;
        public Visibility Test_devices_list_visibility
        {
            get { return test_devices_list_visibility; }
            set
            {
                test_devices_list_visibility = value;
                On_property_changed("Test_devices_list_visibility");
            }
        }
        /// <summary>
        /// Id proposed for a new test by Init_variables, kept so Save_test can fall back to it when
        /// the Test_id text does not parse.
        /// </summary>
        private static int New_test_id;
        /// <summary>
        /// Device type last picked in the device selector; Add_new_device copies it onto each new
        /// device.
        /// </summary>
        private static DeviceType Selected_test_devices;
        /// <summary>
        /// Set from the sub-test check box; when true, Save_test does not assign the pending device
        /// list to the test.
        /// </summary>
        private static bool Is_sub_test;
        #endregion

        #region --Misc Methods--
        /// <summary>
        /// Assigning instance here means constructing directly also replaces what Instance returns.
        /// Field values are not set here; Init_variables or Selected_test_changed must run before
        /// the form is used.
        /// </summary>
        public TestBuilderViewModel()
        {
            instance = this;
            Save_test_command = new RelayCommand(Save_test);
            Robot_types_changed_command = new RelayCommand(Robot_types_changed);
            Robot_configuration_selection_changed_command = new RelayCommand<SelectionChangedEventArgs>(Robot_configuration_selection_changed);
            Sub_test_check_box_change_commnd = new RelayCommand<RoutedEventArgs>(Sub_test_check_box_change);
            Remove_test_device_command = new RelayCommand<int>(Remove_test_device);
            Add_new_device_command = new RelayCommand(Add_new_device);
            Selected_test_devices_changed_command = new RelayCommand<string>(Selected_test_devices_changed);
            Allowable_characters_text_box_command = new RelayCommand<TextCompositionEventArgs>(Allowable_characters_text_box);
            Allowable_numeric_not_zero_text_box_command = new RelayCommand<TextCompositionEventArgs>(Allowable_numeric_not_zero_text_box);
        }

        /// <summary>
        /// Resets every field of the form to the state of a blank new test, and replaces the
        /// pending device and configuration lists with empty ones rather than clearing them, so
        /// lists shared with an earlier test are left untouched.
        /// </summary>
        public void Init_variables()
        {
            Robot_configuration = new List<int>();
            Test_devices = new List<TestDeviceType>();
            Test_min_time = new TimeSpan(0, 0, 0);
            Time_format = new CultureInfo("en-In");
            Test_limitation_visibility = Visibility.Collapsed;
            Select_robot_type_visibility = Visibility.Collapsed;
            Save_test_visibility = Visibility.Collapsed;
            Add_device_Visibility = Visibility.Collapsed;
            Test_devices_visibility = Visibility.Visible;
            Test_devices_list_visibility = Visibility.Collapsed;
            // With exactly one designer entry the id comes from the database identity for "Test";
            // otherwise it is the Test_id of the entry at position Count - 2 in Values order, plus
            // one. For example, three entries whose second has Test_id 8 give 9. With no entries
            // the index is -2 and ToList()[...] throws ArgumentOutOfRangeException.
            if (Designer_test_types.Count() == 1)
                New_test_id = Manager.Sql_get_current_identity("Test");
            else
                New_test_id = Designer_test_types.Values.ToList()[Designer_test_types.Count() - 2].Test_id + 1;
            Test_id = New_test_id.ToString();
            Test_name = "Test " + Test_id.ToString();
            Test_loops = "1";
            // Gapper_1 acts as the "no robot type chosen" value throughout this class: it is left
            // out of the selectable types below, and Add_new_device and Sub_test_check_box_change
            // test for it.
            Selected_robot_type = RobotType.Gapper_1;
            Selected_device_string = string.Empty;
            Selected_robot_type_string = string.Empty;
            Selected_com_port = "COM1";
            Selected_device_name = string.Empty;
            Selected_test_devices = DeviceType.Robot;
            Selected_device_type = null;
            Is_sub_test = false;
            Robot_min_software_version = "0";
            Robot_min_software_test_version = "0";
            Robot_min_api_version = "0";
            // Configuration items are rebuilt only once a robot type is chosen, in
            // Robot_types_changed or Selected_test_changed.
            Robot_configurations_string = new List<ListBoxItem>();
            Robot_types_string = new ObservableCollection<string>();
            foreach(RobotType robot_type in Enum.GetValues(typeof(RobotType)))
            {
                if (robot_type != RobotType.Gapper_1)
                    Robot_types_string.Add(robot_type.ToString());
            }
        }

        private void Process_event_core(object sender, BaseEventArgs event_to_process)
        {

        }

        /// <summary>
        /// Enum.Parse throws ArgumentException for a name that is not a DeviceType member; a null
        /// selection is ignored. A robot needs a robot type before it can be added, so only that
        /// selector is shown; any other type can be added straight away and has no robot limits.
        /// </summary>
        private void Selected_test_devices_changed(string selected_device)
        {
            if (selected_device == null) return;
            Selected_test_devices = (DeviceType)Enum.Parse(typeof(DeviceType), selected_device);
            Selected_device_name = Selected_test_devices.ToString();
            // Hidden first so that switching away from Robot also hides the robot type selector.
            Select_robot_type_visibility = Visibility.Collapsed;
            if (Selected_test_devices == DeviceType.Robot)
            {
                Select_robot_type_visibility = Visibility.Visible;
            }
            else
            {
                Add_device_Visibility = Visibility.Visible;
                Test_limitation_visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs when the robot type box changes; the selected name must parse as a RobotType or
        /// Enum.Parse throws.
        /// </summary>
        private void Robot_types_changed()
        {
            if (Selected_robot_type_string == null) return;
            Selected_robot_type = (RobotType)Enum.Parse(typeof(RobotType), Selected_robot_type_string);
        
            // The configuration choices are rebuilt for the new type with duplicates removed and
            // nothing selected. Robot_configuration itself is not cleared, so numbers picked under
            // the previous type stay in it.
            Robot_configurations_string = new List<ListBoxItem>();
            foreach (var robot_configuration in Manager.Get_all_robot_configurations(Selected_robot_type).Distinct().ToList())
            {
                Robot_configurations_string.Add(new ListBoxItem() { Content = robot_configuration, IsSelected = false});
            }

            Selected_device_name = Selected_robot_type.ToString();
            Test_limitation_visibility = Visibility.Visible;
            Add_device_Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Mirrors the list box selection into Robot_configuration one item at a time: only the
        /// first added or first removed item of an event is handled, and when an event carries
        /// both, only the addition is applied. Events from an empty list are ignored.
        /// </summary>
        private void Robot_configuration_selection_changed(SelectionChangedEventArgs e)
        {
            if (((ListBox)e.Source).Items.Count > 0)
            {         
                if (e.AddedItems.Count > 0)
                {
                    // A content that does not parse as an int leaves robot_configuration at 0, so
                    // 0 is added; selecting the same number twice adds it twice.
                    int.TryParse((e.AddedItems[0] as ListBoxItem).Content.ToString(), out int robot_configuration);
                    if (Robot_configuration == null)
                        Robot_configuration = new List<int>();
                    Robot_configuration.Add(robot_configuration);
                }
                else if (e.RemovedItems.Count > 0)
                {
                    int.TryParse((e.RemovedItems[0] as ListBoxItem).Content.ToString(), out int robot_configuration);
                    // List.Remove drops only the first matching entry, so one of two duplicates
                    // stays.
                    Robot_configuration.Remove(robot_configuration);
                }
            }
        }

        /// <summary>
        /// Builds a TestDeviceType from the current selections and appends it to Test_devices, then
        /// shows the device list and save button. Ids run one above the current maximum, so with
        /// devices 1 and 3 the new one gets 4, and an empty list starts at 1; ids freed by removal
        /// are reused only if they were the highest.
        /// </summary>
        private void Add_new_device()
        {                    
            TestDeviceType test_device = new TestDeviceType();
            test_device.Default_com = Selected_com_port;
            test_device.Device_type = Selected_test_devices;
            test_device.Device_name = Selected_device_name;
            test_device.Test_device_id = Test_devices.Any() ? Test_devices.Max(device => device.Test_device_id) + 1 : 1;
            // A Test_id that does not parse leaves the device's Test_id at 0.
            int.TryParse(Test_id, out test_device.Test_id);
            test_device.Robot_type = Selected_test_devices == DeviceType.Robot ? Selected_robot_type : RobotType.Gapper_1;
            // A robot whose type is still the Gapper_1 placeholder is rejected with no message,
            // before anything is added or shown.
            if (test_device.Device_type == DeviceType.Robot && test_device.Robot_type == RobotType.Gapper_1) return;
            Test_devices.Add(test_device);
            Save_test_visibility = Visibility.Visible;
            Test_devices_list_visibility = Visibility.Visible;
            Fill_test_devices_grid();
        }

        /// <summary>
        /// Replaces Selected_test with a new Test filled from the form, then stores it in
        /// Designer_test_types and All_tests. Configuration and device lists are assigned by
        /// reference, so later edits in the form also change the saved test.
        /// </summary>
        private void Save_test()
        {
            Selected_test = new Test();
            Selected_test.Test_id = int.TryParse(Test_id, out int parsed_test_id) ? parsed_test_id : New_test_id;
            Selected_test.Test_name = Test_name;
            Selected_test.Robot_type = Selected_robot_type;
            Selected_test.Robot_configuration = Robot_configuration;
            // Version texts that fail to parse are stored as 0.
            int.TryParse(Robot_min_software_version, out Selected_test.Robot_info.Software_release_id);
            int.TryParse(Robot_min_software_test_version, out Selected_test.Robot_info.Software_test_id);
            int.TryParse(Robot_min_api_version, out int api_version); 
            Selected_test.Robot_info.Api_version = api_version;
            int.TryParse(Test_loops, out Selected_test.Required_loops);
            // Loop counts that fail to parse or are below one are raised to one; for example "0"
            // or "abc" parse to 0 and are stored as 1.
            if (Selected_test.Required_loops < 1)
            {
                Selected_test.Required_loops = 1;
            }
            Selected_test.Required_time = Test_min_time;
            // A sub-test keeps whatever Devices the new Test object starts with instead of the
            // form's device list.
            if (!Is_sub_test)
                Selected_test.Devices = Test_devices;
            // Only an item already in Designer_test_types is updated; Selected_designer_item is
            // never added here.
            if (Designer_test_types.ContainsKey(Selected_designer_item))
                Designer_test_types[Selected_designer_item] = Selected_test;
            // An existing test is matched by Test_id, not by object, since Selected_test is always
            // a new object.
            Test temp_test = All_tests.Keys.FirstOrDefault(test => test.Test_id == Selected_test.Test_id);
            if (temp_test == null)
            {
                MainWindowViewModel.Instance.Add_new_test_to_tests_list(Selected_test, "New");
            }
            else
            {
                // The commands made in the command builder stay with the saved test.
                Selected_test.Test_commands = temp_test.Test_commands;
                // All_tests is keyed by Test objects, so the old key is removed and its value
                // re-inserted under the new Test object; setting the value alone would leave the
                // old object as the key.
                var temp_test_value = All_tests[temp_test];
                All_tests.Remove(temp_test);
                All_tests[Selected_test] = temp_test_value;
            }
        }
        
        /// <summary>
        /// IsChecked is a bool? and the cast throws InvalidOperationException if a three-state box
        /// reports null.
        /// </summary>
        private void Sub_test_check_box_change(RoutedEventArgs e)
        {
            CheckBox temp_check_box = (e.Source as CheckBox);
            Is_sub_test = (bool)temp_check_box.IsChecked;
            // A sub-test needs no devices, so it can be saved at once and the device section is
            // hidden.
            if (Is_sub_test)
            {
                Save_test_visibility = Visibility.Visible;
                Test_devices_visibility = Visibility.Collapsed;
            }
            else if (Selected_device_type == null || (Selected_device_type.Device_type == DeviceType.Robot && Selected_robot_type == RobotType.Gapper_1))
            {
                // On unchecking, the device section returns and saving is hidden only while no
                // usable device type is chosen; otherwise the current visibilities are kept.
                Test_devices_visibility = Visibility.Visible;
                Save_test_visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Called from the Remove button of a grid row with that row's Test_device_id; the grid is
        /// rebuilt afterwards so its rows and button parameters match the list.
        /// </summary>
        private void Remove_test_device(int device_id)
        {
            Test_devices.Remove(Test_devices.Find(device => device.Test_device_id == device_id));
            Fill_test_devices_grid();
        }

        /// <summary>
        /// Loads the test of the given designer item into the form. The indexer throws
        /// KeyNotFoundException for an item not in Designer_test_types; a null entry returns before
        /// anything is reset. Init_variables runs first so fields the test does not set fall back
        /// to defaults.
        /// </summary>
        public void Selected_test_changed(DesignerItem designer_item)
        {
            Selected_test = Designer_test_types[designer_item];
            if (Selected_test == null) return;
            Init_variables();
            Test_id = Selected_test.Test_id.ToString();
            Test_name = Selected_test.Test_name;
            Test_loops = Selected_test.Required_loops.ToString();
            Test_min_time = Selected_test.Required_time;
            if (Selected_test.Devices.Count > 0)
            {
                // The first robot device, if any, provides the fields shown for the selected
                // device; with no robot the first device is used and the robot limits stay hidden.
                int index = Selected_test.Devices.FindIndex(device => device.Device_type == DeviceType.Robot);
                if (index == -1)
                {
                    index = 0;
                    Test_limitation_visibility = Visibility.Collapsed;
                }                    
                else
                {
                    Test_limitation_visibility = Visibility.Visible;
                    Select_robot_type_visibility = Visibility.Visible;
                    Selected_robot_type = Selected_test.Robot_type;
                    Selected_robot_type_string = Selected_robot_type.ToString();
                    Robot_min_software_version = Selected_test.Robot_info.Software_release_id.ToString();
                    Robot_min_software_test_version = Selected_test.Robot_info.Software_test_id.ToString();
                    Robot_min_api_version = Selected_test.Robot_info.Api_version.ToString();
                    Robot_configurations_string = new List<ListBoxItem>();
                    foreach (var robot_configuration in Manager.Get_all_robot_configurations(Selected_robot_type).Distinct().ToList())
                    {
                        Robot_configurations_string.Add(new ListBoxItem() { Content = robot_configuration, IsSelected = false});
                    }
                    // Each stored configuration number is marked selected in the rebuilt list.
                    // Find returns null if the number is not among the robot type's current
                    // configurations, and setting IsSelected on it then throws
                    // NullReferenceException.
                    foreach (int robot_configuration in Selected_test.Robot_configuration)
                    {
                        Robot_configurations_string.Find(configuration => configuration.Content.ToString() == robot_configuration.ToString()).IsSelected = true;
                    }
                    // Shares the test's list object, so selection changes made afterwards edit the
                    // loaded test's configuration directly.
                    Robot_configuration = Selected_test.Robot_configuration;
                }                
                // Also shared by reference: Add_new_device and Remove_test_device change the
                // loaded test's Devices list in place.
                Test_devices = Selected_test.Devices;
                Fill_test_devices_grid();
                Test_devices_list_visibility = Visibility.Visible;
                Selected_com_port = Selected_test.Devices[index].Default_com;
                Selected_device_name = Selected_test.Devices[index].Device_name;
                Selected_device_string = Selected_test.Devices[index].Device_type.ToString();
                
            }
            Save_test_visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds the device table in code as a Grid: a header row, then one row per device with
        /// type, name and a Remove button. Row indexes come from RowDefinitions.Count - 1 right
        /// after each row is added, so the header is row 0 and the first device row 1.
        /// </summary>
        public void Fill_test_devices_grid()
        {
            Test_devices_list = new ObservableCollection<object>();
            double margin_size = 5;
            Grid test_devices_grid = new Grid() { HorizontalAlignment = HorizontalAlignment.Center };

            test_devices_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            test_devices_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            test_devices_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            test_devices_grid.RowDefinitions.Add(new RowDefinition());
            TextBlock device_type_head = new TextBlock() { Text = "Device Type: ", Margin = new System.Windows.Thickness(margin_size) };
            TextBlock device_name_head = new TextBlock() { Text = "Device Name: ", Margin = new System.Windows.Thickness(margin_size) };
            test_devices_grid.Children.Add(device_type_head);
            test_devices_grid.Children.Add(device_name_head);
            Grid.SetRow(device_type_head, test_devices_grid.RowDefinitions.Count - 1);
            Grid.SetRow(device_name_head, test_devices_grid.RowDefinitions.Count - 1);
            Grid.SetColumn(device_type_head, 0);
            Grid.SetColumn(device_name_head, 1);

            foreach (TestDeviceType device in Test_devices)
            {         
                test_devices_grid.RowDefinitions.Add(new RowDefinition());
                TextBlock device_type = new TextBlock() { Text = device.Device_type.ToString(), Margin = new System.Windows.Thickness(margin_size) };
                TextBlock device_name = new TextBlock() { Text = device.Device_name, Margin = new System.Windows.Thickness(margin_size) };
                // CommandParameter carries this device's id, which Remove_test_device uses to find
                // the device to delete.
                Button remove_device_button = new Button() { Content = "Remove", Command = Remove_test_device_command, CommandParameter = device.Test_device_id };

                test_devices_grid.Children.Add(device_type);
                test_devices_grid.Children.Add(device_name);
                test_devices_grid.Children.Add(remove_device_button);
                Grid.SetRow(device_type, test_devices_grid.RowDefinitions.Count - 1);
                Grid.SetRow(device_name, test_devices_grid.RowDefinitions.Count - 1);
                Grid.SetRow(remove_device_button, test_devices_grid.RowDefinitions.Count - 1);
                Grid.SetColumn(device_type, 0);
                Grid.SetColumn(device_name, 1);
                Grid.SetColumn(remove_device_button, 2);
            }
            Test_devices_list.Add(test_devices_grid);
        }

        #endregion
    }


}
