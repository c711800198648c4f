using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using RoboTests.Properties;
using Server;
using static Server.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Server.GlobalVariables;

namespace RoboTests
{
    public class DeviceViewModel : ViewModelBase
    {
        public RelayCommand<SelectionChangedEventArgs> Selected_com_changed_command { get; set; }

        public RelayCommand<SelectionChangedEventArgs> Selected_connection_type_changed_command { get; set; }

        public RelayCommand comport_reconnect_command { get; set; }

        public RelayCommand comport_disconnect_command { get; set; }

        public RelayCommand Fack_button_stop_command { get; set; }

        public RelayCommand Fack_button_ok_command { get; set; }

        public RelayCommand Reset_device_command { get; set; }

        public RelayCommand Open_device_details_command { get; set; }

        public RelayCommand Clear_connection_command { get; set; }

        /// <summary>
        /// Used to look up this view model's device in Test_devices by Test_device_id when the com
        /// port changes.
        /// </summary>
        public int Device_id;

        private string test_id;

        private string device_name;

        private string device_type;

        private string default_com;

        private string device_model_background;

        private List<string> available_com_ports;

        private TestDeviceType test_device;

        private Dictionary<ConnectionType, string> connection_type;

        private KeyValuePair<ConnectionType, string> selected_connection_type;

        public const string DEFAULT_CONNECTED_COLOR = "#FF008F4A";

        public const string DEFAULT_DISCONNECTED_COLOR = "#FFB40012";

        /// <summary>
        /// Device test id
        /// </summary>
        public string Test_id { get => test_id; set { test_id = value; On_property_changed("Test_id"); } }

        /// <summary>
        /// Device name
        /// </summary>
        public string Device_name { get => device_name; set { device_name = value; On_property_changed("Device_name"); } }

        /// <summary>
        /// Device type
        /// </summary>
        public string Device_type { get => device_type; set { device_type = value; On_property_changed("Device_type"); } }

        /// <summary>
        /// Selected com port
        /// </summary>
        public string Default_com { get => default_com; set { default_com = value; On_property_changed("Default_com"); } }

        /// <summary>
        /// Device modle background indicator
        /// </summary>
        public string Device_model_background { get => device_model_background; set { device_model_background = value; On_property_changed("Device_model_background"); } }

        /// <summary>
        /// Available ports on computer
        /// </summary>
        public List<string> Available_com_ports { get => available_com_ports; set { available_com_ports = value; On_property_changed("Available_com_ports"); } }

        /// <summary>
        /// Test device
        /// </summary>
        public TestDeviceType Test_device { get => test_device; set { test_device = value; On_property_changed("Test_device"); } }

        /// <summary>
        /// Dictionary of connection types(enum,value)
        /// </summary>
        public Dictionary<ConnectionType, string> Connection_type { get => connection_type; set { connection_type = value; On_property_changed("Connection_type"); } }

        /// <summary>
        /// Selected connection type to draw the dropdown
        /// </summary>
        public KeyValuePair<ConnectionType, string> Selected_connection_type { get => selected_connection_type; set { selected_connection_type = value; On_property_changed("Selected_connection_type"); } }

        /// <summary>
        /// Guards against re-entry: reverting Default_com below raises another selection change,
        /// which must not show the warning again.
        /// </summary>
        bool isSelectionHandled = true;

        /// <summary>
        /// // set Deafult select items foe connection type and available ports
        /// </summary>
        /// <param name="test_device"></param>
        public DeviceViewModel(TestDeviceType test_device)
        {
            Test_device = test_device;

            Connection_type = new Dictionary<ConnectionType, string>();

            // covert connection type enum to show options options name in the dropdown
            ((ConnectionType[])Enum.GetValues(typeof(ConnectionType))).ToList().ForEach(con => Connection_type.Add(con, con.ToString()));

            // set Relay commands
            Selected_com_changed_command = new RelayCommand<SelectionChangedEventArgs>(Selected_com_changed, false);

            Selected_connection_type_changed_command = new RelayCommand<SelectionChangedEventArgs>(Selected_connection_type_changed, false);

            Clear_connection_command = new RelayCommand(Clear_connection, false);

            comport_reconnect_command = new RelayCommand(comport_reconnect, false);

            comport_disconnect_command = new RelayCommand(comport_disconnect, false);

            Fack_button_stop_command = new RelayCommand(Fack_button_stop, false);

            Fack_button_ok_command = new RelayCommand(Fack_button_ok, false);

            Reset_device_command = new RelayCommand(Reset_device, false);

            Open_device_details_command = new RelayCommand(Open_device_details, false);

            Available_com_ports = new List<string>();

            // A new KeyValuePair matches a dictionary entry by value, so the dropdown can
            // preselect the device's current type.
            Selected_connection_type = new KeyValuePair<ConnectionType, string>(test_device.Connection_type, test_device.Connection_type.ToString());
        }

        private void Open_device_details()
        {
            Window window = new Window
            {
                Content = new DeviceUserControl
                {
                    DataContext = this
                },
                SizeToContent = SizeToContent.WidthAndHeight
            };

            _ = window.ShowDialog();
        }

        /// <summary>
        /// Reset device too use changed comport when test is not running
        /// </summary>
        /// <param name="e"></param>
        private void Selected_com_changed(SelectionChangedEventArgs e)
        {
            // Ignores events with nothing added, for example when Default_com is set to null after
            // a connection type change.
            if (e.AddedItems.Count == 0 || Test_device == null)
                return;

            // A port already used by any device, including this one, is refused and the previous
            // port restored; the flag makes the revert pass through.
            if (Test_devices.Find(device => device.Default_com == e.AddedItems[0].ToString()) != null && isSelectionHandled)
            {
                isSelectionHandled = false;

                // Back to previous com port
                if (e.RemovedItems.Count != 0)
                    Default_com = e.RemovedItems[0].ToString();
                else
                    isSelectionHandled = true;

                _ = MessageBox.Show("This Com Port Already In Use.");

                return;
            }

            // Get device from list where the test_device_id equals the device id
            Test_device = Test_devices.Find(device => device.Test_device_id == Device_id);

            // Set selected comport as id changed
            Test_device.Default_com = e.AddedItems[0].ToString();

            isSelectionHandled = true;

            // The device is released before reconnecting so the new port can be opened.
            Manager.Release_device(Test_device.Device_type, Test_device.Connection_type);

            // draw comport connected and set comport status in case of robot
            Set_connection_background(TestPropertiesViewModel.Instance.Selected_com_changed(Test_device));
        }

        /// <summary>
        /// Reset device too use changed connection type when test is not running
        /// </summary>
        /// <param name="e"></param>
        private void Selected_connection_type_changed(SelectionChangedEventArgs e)
        {
            try
            {
                // remove green/red background of connection
                Device_model_background = null;

                // set selected connection type to test_device obj
                Test_device.Connection_type = ((KeyValuePair<ConnectionType, string>)e.AddedItems[0]).Key;

                TestPropertiesViewModel.Instance.Connection_type_changed(Test_device);

                // save in logs file
                Log.InfoFormat("Connection_type: {0}", Test_device.Connection_type);

                // remove view of comport
                // so can get comport value changed (in case of same value as the previous comport value)
                Default_com = null;

            }
            catch (Exception e1)
            {
                // An empty AddedItems or a null Test_device ends up here rather than crashing the
                // view.
                Manager.Catch_exception(e1);
            }
        }
             
        /// <summary>
        /// disconnect and reconnect the selected com port
        /// </summary>
        private void comport_reconnect()
        {
            // diconnect and reconnect comport that selected by user
            Manager.Release_device(Test_device.Device_type, Test_device.Connection_type);

            // let selected com connected and dwar points in case of robot
            Set_connection_background(TestPropertiesViewModel.Instance.Selected_com_changed(Test_device));
        }

        /// <summary>
        /// Disconnect device
        /// </summary>
        private void comport_disconnect()
        {
            // draw device as disconnected
            Device_model_background = null;

            // When disconnecting device te following method will be invoked. This method will also inform the device of the fact that it has been disconnected.
            Manager.Release_device(Test_device.Device_type, Test_device.Connection_type);
        }

        /// <summary>
        /// Clear all persistent data of device
        /// </summary>
        private void Clear_connection()
        {
            // Disconnects first so the device is released before its saved entry is removed.
            comport_disconnect();

            // remove from local_test_device
            TestDeviceType device = Local_test_devices.Find(d => d.Test_id == Test_device.Test_id && d.Test_device_id == Test_device.Test_device_id);

            if (device != null)
            {
                _ = Local_test_devices.Remove(device);

                // The whole remaining list is saved as JSON in the settings, replacing the stored
                // value.
                Settings.Default.Upgrade();
                Settings.Default.Local_test_devices = JsonConvert.SerializeObject(Local_test_devices);
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// send fake button press to Pc teminal
        /// </summary>
        private void Fack_button_stop()
        {
            // The byte sent is the position of "button_stop" in the FakeButtonPressType enum, not
            // a fixed code.
            Manager.Robot_fake_button_press((byte)Manager.Get_index_of_enum_value("FakeButtonPressType", "button_stop"));
        }

        /// <summary>
        /// send fake button press to Pc teminal
        /// </summary>
        private void Fack_button_ok()
        {
            Manager.Robot_fake_button_press((byte)Manager.Get_index_of_enum_value("FakeButtonPressType", "button_ok"));
        }

        private void Reset_device()
        {
            // Arguments are passed as is; 500 is the third Manager.Robot_reset argument.
            Manager.Robot_reset(true, false, 500);
        }

        /// <summary>
        /// fill device background green when connected, red otherwise
        /// </summary>
        public void Set_connection_background(bool connected)
        {
            if (connected)
                Device_model_background = DEFAULT_CONNECTED_COLOR;
            else
                Device_model_background = DEFAULT_DISCONNECTED_COLOR;
        }
    }
}
