/*
 * Holds state shared by the application's view models and drives the single modal message dialog.
 * Every bindable property keeps its value in a static field, so all instances see the same data,
 * while each setter raises PropertyChanged only on the instance it was called on. Init_params must
 * run before any dialog call: it sets the dialog coordinator, builds the shared CustomDialog and
 * starts a background thread. Open_message_dialog fills CustomDialogViewModel, signals that thread
 * to show the dialog, and polls Procces_state until the thread, Close_message_dialog or
 * show_dialog sets it back to Isnt_Show. It then returns Pressed_button.
 */
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using RoboTests.Designer;
using static Server.GlobalVariables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Server;
using Server.Events;
using GalaSoft.MvvmLight.Command;
using System.Xml.Serialization;
using System.Windows.Controls.Primitives;

namespace RoboTests
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Static lookups from designer items to their test and command types, shared by every view
        /// model.
        /// </summary>
        public static Dictionary<DesignerItem, Test> Designer_test_types;
        public static Dictionary<DesignerItem, TestCommand> Designer_command_types;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Current selections are static fields, so any view model reading one sees the value last
        /// assigned anywhere.
        /// </summary>
        public static Test Selected_test;
        public static TestCommand Selected_command;
        public static TestCommandParam Selected_result;
        public static TestDeviceType Selected_device_type;
        public static RobotType Selected_robot_type;


        private static Dictionary<Test, string> tests;
        public Dictionary<Test, string> Tests
        {
            set
            {
                tests = value;
                On_property_changed();
            }
            get
            {
                return tests;
            }
        }


        /// <summary>
        /// Api message command types for each device type and robot type pair, shared statically.
        /// </summary>
        public static TwoKeyDictionary<DeviceType, RobotType, List<ApiMessageCommandType>> Api_messages;

        private static Dictionary<Test, string> all_tests;
        public Dictionary<Test, string> All_tests
        {
            set
            {
                all_tests = value;
                On_property_changed();
            }
            get
            {
                return all_tests;
            }
        }

        private static List<string> robot_types_string;
        public List<string> Robot_types_string
        {
            set
            {
                robot_types_string = value;
                On_property_changed();
            }
            get
            {
                return robot_types_string;
            }
        }

        private static List<ListBoxItem> robot_configurations_string;
        public List<ListBoxItem> Robot_configurations_string
        {
            set
            {
                robot_configurations_string = value;
                On_property_changed();
            }
            get
            {
                return robot_configurations_string;
            }
        }

        private static List<TestDeviceType> test_devices;
        public List<TestDeviceType> Test_devices
        {
            set
            {
                test_devices = value;
                On_property_changed();
            }
            get
            {
                return test_devices;
            }
        }

        private static Dictionary<ClientType, string> clients;
        public Dictionary<ClientType, string> Clients
        {
            set
            {
                clients = value;
                On_property_changed();
                // Clients also raises the change on the TestEditorViewModel singleton, so its
                // bindings refresh even when the value is set through another instance.
                TestEditorViewModel.Instance.On_property_changed("Clients");
            }
            get
            {
                return clients;
            }
        }

        private static Dictionary<Enum, string> projects;
        public Dictionary<Enum, string> Projects
        {
            set
            {
                projects = value;
                On_property_changed();
                // Same as Clients: the TestEditorViewModel singleton is notified as well as this
                // instance.
                TestEditorViewModel.Instance.On_property_changed("Projects");
            }
            get
            {
                return projects;
            }
        }

        private static DesignerItem selected_designer_item;
        public DesignerItem Selected_designer_item
        {
            set
            {
                selected_designer_item = value;
                On_property_changed();
            }
            get
            {
                return selected_designer_item;
            }
        }

        private static ObservableCollection<string> devices_Types;
        public ObservableCollection<string> Devices_Types
        {
            set
            {
                devices_Types = value;
                On_property_changed();
            }
            get
            {
                return devices_Types;
            }
        }

        /// <summary>
        /// Maps each selected device's view model to its icon control.
        /// </summary>
        private static Dictionary<DeviceViewModel, DeviceIconUserControl> selected_devices;
        public Dictionary<DeviceViewModel, DeviceIconUserControl> Selected_devices
        {
            get { return selected_devices; }
            set
            {
                selected_devices = value;
                On_property_changed();
            }
        }

        private static RobotType connected_robot;
        public RobotType Connected_robot
        {
            set
            {
                connected_robot = value;
                On_property_changed();
            }
            get
            {
                return connected_robot;
            }
        }

        private static string station_name;
        public string Station_name
        {
            set
            {
                station_name = value;
                On_property_changed();
            }
            get
            {
                return station_name;
            }
        }

        private static Visibility project_type_visibility;
        public Visibility Project_type_visibility
        {
            set
            {
                project_type_visibility = value;
                On_property_changed();
            }
            get
            {
                return project_type_visibility;
            }
        }


        private static bool project_type_visibility_bool;
        public bool Project_type_visibility_bool
        {
            set
            {
                project_type_visibility_bool = value;
                On_property_changed();
            }
            get
            {
                return project_type_visibility_bool;
            }
        }


        /// <summary>
        /// Matches any run of characters other than digits, '.' and '-'; a match means the typed
        /// text holds something disallowed.
        /// </summary>
        private static readonly Regex Regex_numeric = new Regex("[^0-9.-]+");
        /// <summary>
        /// Same, but '0' is also outside the set, so a typed zero is matched too.
        /// </summary>
        private static readonly Regex Regex_numeric_without_zero = new Regex("[^1-9.-]+");

        public ViewModelBase()
        {
            // Each new instance adds its own handler to the shared publisher event.
            Publisher.Instance.Raise_custom_event += new EventHandler<BaseEventArgs>(Process_event_core);
        }

        public static List<TestDeviceType> Local_test_devices;

        /// <summary>
        /// The first call creates the shared AutoResetEvent and starts the DialogThread waiting on
        /// it; later calls reuse both.
        /// </summary>
        public void Init_params()
        {
            Clients = new Dictionary<ClientType, string>();
            // Fills the client list with one entry per ClientType value, mapped to its name.
            Enum.GetValues(typeof(ClientType)).Cast<ClientType>().ToList().ForEach(client => Clients.Add(client, client.ToString()));

            dialogCoordinator = MahApps.Metro.Controls.Dialogs.DialogCoordinator.Instance;
            // A new shared dialog replaces any earlier one on each call; Dialog_manager reads the
            // static field on every pass, so it shows the newest.
            CustomDialog = new CustomDialog()
            {
                Content = new CustomDialogUserControl(),
            };

            Procces_state = ProcesState.Isnt_Show;
            if (Dialog_thread == null)
            {
                // Starts unsignalled, so the new thread blocks until the first Open_message_dialog
                // call sets it.
                Dialod_auto_reset_event = new AutoResetEvent(false);
                // A background thread does not keep the process alive after the windows close.
                Dialog_thread = new Thread(() => Dialog_manager()) { IsBackground = true, Name = "DialogThread" };
                Dialog_thread.Start();
            }
        }

        private void Process_event_core(object sender, BaseEventArgs event_to_process)
        {

        }

        public void Allowable_characters_text_box(TextCompositionEventArgs e)
        {
            // Handled set to true stops the text from reaching the box, so input is kept only when
            // no disallowed character is found: "7" or "-" passes, "a" is dropped.
            e.Handled = IsTextNumeric(e.Text);
        }

        public void Allowable_numeric_not_zero_text_box(TextCompositionEventArgs e)
        {
            // With this variant "0" is dropped as well, while "1" to "9", '.' and '-' pass.
            e.Handled = Is_text_numeric_without_zero(e.Text);
        }

        public RelayCommand<TextCompositionEventArgs> Allowable_characters_text_box_command
        {
            set;
            get;
        }

        public RelayCommand<TextCompositionEventArgs> Allowable_numeric_not_zero_text_box_command
        {
            set;
            get;
        }

        /// <summary>
        /// CallerMemberName fills prop with the calling property's name, so setters call it without
        /// arguments.
        /// </summary>
        internal void On_property_changed([CallerMemberName]string prop = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        private static bool IsTextNumeric(string str)
        {
            return Regex_numeric.IsMatch(str);
        }

        private static bool Is_text_numeric_without_zero(string str)
        {
            return Regex_numeric_without_zero.IsMatch(str);
        }

        public async Task<bool> Is_dialog_open(string title = null, string message = null, Visibility ok_button_visibility = Visibility.Collapsed)
        {
            CustomDialog open_dialog = await dialogCoordinator.GetCurrentDialogAsync<CustomDialog>(MainWindowViewModel.Instance);
            // Returns true when the coordinator reports no current CustomDialog on the main
            // window, and false when one is showing.
            return (open_dialog != null) ? false : true;
        }

        public async Task<string> Open_input_dialog(string title = null, string message = null)
        {
            // Cleared first so text left from an earlier input dialog cannot be returned.
            CustomDialogViewModel.Instance.Input_content = null;

            DialogsUserButton pressed_button = await Open_message_dialog(GuiVariables.DialogType.Input, title, message, DialogsUserButton.Ok, DialogsUserButton.Cancel);
            // Cancel yields null, while Ok yields the typed text or, after a 50 ms pause, an empty
            // string when nothing was entered, so callers can tell a cancel from a blank entry.
            if (pressed_button == DialogsUserButton.Cancel)
                return null;
            else
            {
                await Task.Delay(50);
                return CustomDialogViewModel.Instance.Input_content != null ? CustomDialogViewModel.Instance.Input_content : string.Empty;

            }
        }

        public async Task<DialogsUserButton> Open_message_dialog(GuiVariables.DialogType dialogType, string title = null, string message = null, DialogsUserButton ok_button = DialogsUserButton.None, DialogsUserButton cancel_button = DialogsUserButton.None, Visibility progressbar_visibility = System.Windows.Visibility.Collapsed)
        {
            Visibility progress_visibility = Visibility.Collapsed;
            Visibility input_visibility = Visibility.Collapsed;

            DialogsUserButton ok_button_content = DialogsUserButton.Ok;
            DialogsUserButton cancel_button_content = DialogsUserButton.Cancel;

            // Only Custom and Process use the caller's buttons; the other types keep the Ok/Cancel
            // defaults, except Yes_no, which uses Yes/No. Only Custom takes the caller's progress
            // bar visibility, Process always shows it, and Input also shows the input box.
            switch (dialogType)
            {
                case GuiVariables.DialogType.Custom:
                    progress_visibility = progressbar_visibility;
                    ok_button_content = ok_button;
                    cancel_button_content = cancel_button;
                    break;
                case GuiVariables.DialogType.Ok:
                    ok_button_content = DialogsUserButton.Ok;
                    break;
                case GuiVariables.DialogType.Yes_no:
                    ok_button_content = DialogsUserButton.Yes;
                    cancel_button_content = DialogsUserButton.No;
                    break;
                case GuiVariables.DialogType.Ok_cancel:
                    ok_button_content = DialogsUserButton.Ok;
                    cancel_button_content = DialogsUserButton.Cancel;
                    break;
                case GuiVariables.DialogType.Process:
                    progress_visibility = Visibility.Visible;
                    ok_button_content = ok_button;
                    cancel_button_content = cancel_button;
                    break;
                case GuiVariables.DialogType.Input:
                    input_visibility = Visibility.Visible;
                    break;
                case GuiVariables.DialogType.Selection:
                    break;
            }

            // A null or empty message shows nothing and returns None; any dialog already open is
            // left as it is.
            if (message == null || message == string.Empty)
                return DialogsUserButton.None;

            // Hiding an open dialog also resets Procces_state, so Show must be set after this call
            // or the wait loop below would end at once.
            await Close_message_dialog();

            // Set before the event is signalled, because Dialog_manager resets it when the dialog
            // unloads.
            Procces_state = ProcesState.Show;
            Update_message_dialog(title, message, ok_button_content, cancel_button_content, progress_visibility, input_visibility);


            Logger.Log.Info($"Show message dialog Start");
            // Wakes Dialog_thread; an AutoResetEvent releases one wait per Set and then resets
            // itself.
            Dialod_auto_reset_event.Set();

            Stopwatch test_timer = new Stopwatch();
            test_timer.Start();
            // Polls every 50 ms until another path resets the state; integer division shows whole
            // seconds, e.g. 2500 ms becomes "2s".
            while (Procces_state == ProcesState.Show)
            {
                CustomDialogViewModel.Instance.Sub_text = $"Elapse Time: {test_timer.ElapsedMilliseconds / 1000}s";
                await Task.Delay(50);
            }
            test_timer.Stop();

            Logger.Log.Info($"Show message dialog Stop");

            await Close_message_dialog();

            // Returns the static Pressed_button as it was last assigned; this method does not set
            // it.
            return Pressed_button;
        }

        /// <summary>
        /// Shows the shared dialog on the caller's context and, once it unloads, ends the wait in
        /// Open_message_dialog, the same result as one pass of Dialog_manager.
        /// </summary>
        public async void show_dialog()
        {
            await dialogCoordinator.ShowMetroDialogAsync(MainWindowViewModel.Instance, CustomDialog);
            await CustomDialog.WaitUntilUnloadedAsync();
            Procces_state = ProcesState.Isnt_Show;
        }

        /// <summary>
        /// Runs for the life of Dialog_thread: each Set of the event lets one pass show the shared
        /// dialog, wait for it to unload and reset Procces_state, which releases the polling loop
        /// in Open_message_dialog.
        /// </summary>
        public async void Dialog_manager()
        {
            while (true)
            {
                Dialod_auto_reset_event.WaitOne(Timeout.Infinite);
                Logger.Log.Debug($"Begin");

                await dialogCoordinator.ShowMetroDialogAsync(MainWindowViewModel.Instance, CustomDialog);
                CustomDialog open_dialog = await dialogCoordinator.GetCurrentDialogAsync<CustomDialog>(MainWindowViewModel.Instance);
                Thread.Sleep(5);
                // If no CustomDialog is current after showing, only a debug line is logged, and
                // the pass still waits for unload.
                if (open_dialog == null)
                {
                    Logger.Log.Debug($"Problem - dialog not opened");
                }
                await CustomDialog.WaitUntilUnloadedAsync();
                Logger.Log.Debug($"End");
                Procces_state = ProcesState.Isnt_Show;
                open_dialog = null;
            }
        }

        /// <summary>
        /// Hides the current CustomDialog, then keeps hiding while the coordinator still reports
        /// one, so stacked dialogs are all removed; Procces_state ends as Isnt_Show even when
        /// nothing was open.
        /// </summary>
        public async Task Close_message_dialog([CallerMemberName]string caller_name = null, [CallerLineNumber]int line_number = 0)
        {
            CustomDialog open_dialog = await dialogCoordinator.GetCurrentDialogAsync<CustomDialog>(MainWindowViewModel.Instance);

            if (open_dialog != null)
            {
                // Invoke runs the lambda on the UI thread and returns its Task, so the await waits
                // for the hide to finish.
                await Application.Current.Dispatcher.Invoke(async () => { await dialogCoordinator.HideMetroDialogAsync(MainWindowViewModel.Instance, open_dialog); });

                open_dialog = await dialogCoordinator.GetCurrentDialogAsync<CustomDialog>(MainWindowViewModel.Instance);
                while (open_dialog != null)
                {
                    await Application.Current.Dispatcher.Invoke(async () => { await dialogCoordinator.HideMetroDialogAsync(MainWindowViewModel.Instance, open_dialog); });
                    open_dialog = await dialogCoordinator.GetCurrentDialogAsync<CustomDialog>(MainWindowViewModel.Instance);
                }
            }
            Procces_state = ProcesState.Isnt_Show;
        }

        /// <summary>
        /// Dialog state shared by every instance: the event that wakes Dialog_thread, the
        /// coordinator and dialog set by Init_params, the Show/Isnt_Show flag polled by
        /// Open_message_dialog, and the last button result.
        /// </summary>
        private static AutoResetEvent Dialod_auto_reset_event;
        public static Dictionary<string, ConnectionType> All_Ports;
        public static IDialogCoordinator dialogCoordinator;
        public static CustomDialog CustomDialog;
        private static ProcesState Procces_state;
        public static DialogsUserButton Pressed_button;
        private static Thread Dialog_thread;

        /// <summary>
        /// Copies the dialog's text, button labels and visibilities into the CustomDialogViewModel
        /// singleton on the UI thread. A button passed as None is collapsed, and any other is
        /// labelled with its enum name, e.g. Yes shows "Yes". Being async void, it cannot be
        /// awaited by callers.
        /// </summary>
        public async void Update_message_dialog(string title, string message, DialogsUserButton ok_button, DialogsUserButton cancel_button, Visibility Progressbar_Visiblity, Visibility input_visibility, bool progressbar_indeterminate = true, double progress_present = 0)
        {
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                CustomDialogViewModel.Instance.Title = title;
                CustomDialogViewModel.Instance.Main_Text = message;
                CustomDialogViewModel.Instance.Ok_button_content = ok_button.ToString();
                CustomDialogViewModel.Instance.Cancel_button_content = cancel_button.ToString();
                CustomDialogViewModel.Instance.Ok_button_visibility = (ok_button == DialogsUserButton.None) ? Visibility.Collapsed : Visibility.Visible;
                CustomDialogViewModel.Instance.Cancel_button_visibility = (cancel_button == DialogsUserButton.None) ? Visibility.Collapsed : Visibility.Visible;
                CustomDialogViewModel.Instance.Progressbar_Visiblity = Progressbar_Visiblity;
                CustomDialogViewModel.Instance.Input_visibility = input_visibility;
                CustomDialogViewModel.Instance.Progressbar_indeterminate = progressbar_indeterminate;
                CustomDialogViewModel.Instance.Progress_present = progress_present;
            }
            );


        }

        /// <summary>
        /// Hides the shared dialog, which lets the waiting Dialog_manager pass finish and reset
        /// Procces_state, then forwards the chosen button to Server.Manager.
        /// </summary>
        public async Task Bounce_dialog_button_press(DialogsUserButton dialogs_user_button)
        {
            Logger.Log.DebugFormat("Button pressed: {0}", dialogs_user_button.ToString());
            await dialogCoordinator.HideMetroDialogAsync(MainWindowViewModel.Instance, CustomDialog);
            Server.Manager.User_response_ready(dialogs_user_button);
        }
        public static RobotestsProjectType Project_type;
    }
}
