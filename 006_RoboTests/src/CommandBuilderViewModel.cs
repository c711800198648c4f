/*
 * Backs a WPF form that builds one command of a robot test. The user picks a test marked "New", a
 * loop, a device and a command function, walks an API message down nested list boxes, and fills
 * the generated parameter controls and the result checks. Save then turns that state into
 * TestCommand and TestCommandParam objects for every loop of the test. Selected_command_changed
 * replays the same handlers in order to load a stored command back into the form. Most backing
 * fields are static, so most form state is shared by every instance. Init_variables creates the
 * collections that the other handlers fill.
 */
using GalaSoft.MvvmLight.Command;
using MahApps.Metro.Controls;
using Server;
using Server.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GlobalVariables = Server.GlobalVariables;

namespace RoboTests
{
    /// <summary>
    /// Exposes the form state as properties that raise On_property_changed with their own name,
    /// plus RelayCommand properties that are bound to private handlers. Instance returns the shared
    /// object. The constructor also assigns the static instance, so creating another object
    /// redirects Instance to that new one.
    /// </summary>
    public class CommandBuilderViewModel : ViewModelBase
    {
        /// <summary>
        /// Guards the first creation inside Instance. Only the null check under this lock creates
        /// an object, so two threads that race through the outer check still end up with one.
        /// </summary>
        private static readonly object lockObj = new object();
        /// <summary>
        /// Volatile so that the unlocked read in Instance sees a reference that the writing thread
        /// has fully published under the lock.
        /// </summary>
        static volatile CommandBuilderViewModel instance;

        #region Properties

        /// <summary>
        /// Double-checked lazy creation. The outer null test skips the lock once an object exists,
        /// and the inner test stops a thread that waited on the lock from creating a second object.
        /// </summary>
        public static CommandBuilderViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                            instance = new CommandBuilderViewModel();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// The constructor creates each command and points it at the private handler with the
        /// matching name. The generic commands receive the view's command parameter, such as the
        /// chosen item text, the selection event arguments or the scroll viewer height.
        /// </summary>
        public RelayCommand Command_function_changed_command { get; set; }
        public RelayCommand<string> Selected_api_message_changed_command { get; set; }
        public RelayCommand<System.Windows.Controls.SelectionChangedEventArgs> Selected_test_changed_command { get; set; }
        public RelayCommand<string> Selected_loop_changed_command { get; set; }
        public RelayCommand<string> Select_device_type_changed_command { get; set; }

        public RelayCommand<string> Selected_result_changed_command { get; set; }
        public RelayCommand<string> Selected_result_analize_function_changed_command { get; set; }
        public RelayCommand Add_new_indexes_api_result_command { get; set; }
        public RelayCommand Save_command_command { get; set; }
        public RelayCommand<string> Selected_result_function_changed_command { get; set; }
        public RelayCommand<string> Selected_sub_test_changed_command { get; set; }
        public RelayCommand<double> Scroll_viewer_size_changed_command { get; set; }

        /// <summary>
        /// Static, like most fields below, so the value belongs to the type rather than to one
        /// object. This setter and the matching fail setter raise the change only when the value
        /// differs; the other setters raise it on every assignment.
        /// </summary>
        private static GlobalVariables.NextCommandType selected_next_command_pass;
        /// <summary>
        /// Decides how Get_command_parameters fills Pass_next_command. Next gives the command id
        /// plus one, End gives -1, and any other value reads the typed Next_command_pass.
        /// </summary>
        public GlobalVariables.NextCommandType Selected_next_command_pass

        {
            get => selected_next_command_pass;
            set
            {
                if (selected_next_command_pass != value)
                {
                    selected_next_command_pass = value;
                    On_property_changed("Selected_next_command_pass");
                }
            }
        }

        private static GlobalVariables.NextCommandType selected_next_command_fail;
        /// <summary>
        /// Makes the same choice for the fail branch, but the result is kept as text in
        /// Fail_next_command.
        /// </summary>
        public GlobalVariables.NextCommandType Selected_next_command_fail

        {
            get => selected_next_command_fail;
            set
            {
                if (selected_next_command_fail != value)
                {
                    selected_next_command_fail = value;
                    On_property_changed("Selected_next_command_fail");
                }
            }
        }

        /// <summary>
        /// Pairs a test with its name. Selected_command_changed sets it to the matching New_tests
        /// entry so the test selector shows the loaded command's test, and Init_variables clears it
        /// to an empty pair.
        /// </summary>
        private static KeyValuePair<GlobalVariables.Test, string> selected_test_name_string;
        public KeyValuePair<GlobalVariables.Test, string> Selected_test_name_string
        {
            get { return selected_test_name_string; }
            set { selected_test_name_string = value; On_property_changed("Selected_test_name_string"); }
        }

        /// <summary>
        /// Kept as text for the view. Save, Get_command_parameters and Get_result_parameters parse
        /// it with int.TryParse, so text that does not parse becomes command id 0.
        /// </summary>
        private static string command_id;
        public string Command_id
        {
            get { return command_id; }
            set { command_id = value; On_property_changed("Command_id"); }
        }

        /// <summary>
        /// Starts as "New Command " plus the id, set in Init_new_test_params. Each call of
        /// Update_api_messages_lists then replaces it with the chosen message name, so after a
        /// whole chain it holds the deepest name chosen.
        /// </summary>
        private static string command_name;
        public string Command_name
        {
            get { return command_name; }
            set { command_name = value; On_property_changed("Command_name"); }
        }

        private static string selected_device_string;
        public string Selected_device_string
        {
            get { return selected_device_string; }
            set { selected_device_string = value; On_property_changed("Selected_device_string"); }
        }

        private static string selected_command_function_string;
        public string Selected_command_function_string
        {
            get { return selected_command_function_string; }
            set { selected_command_function_string = value; On_property_changed("Selected_command_function_string"); }
        }
        private static string selected_api_message_string;
        public string Selected_api_message_string
        {
            get { return selected_api_message_string; }
            set { selected_api_message_string = value; On_property_changed("Selected_api_message_string"); }
        }
        /// <summary>
        /// Header text for the parameter panel. Selected_api_message_changed builds it as the
        /// message name followed by " Parameters".
        /// </summary>
        private static string api_messages_type;
        public string Api_messages_type
        {
            get { return api_messages_type; }
            set { api_messages_type = value; On_property_changed("Api_messages_type"); }
        }
        private static string selected_api_message_type_string;
        public string Selected_api_message_type_string
        {
            get { return selected_api_message_type_string; }
            set { selected_api_message_type_string = value; On_property_changed("Selected_api_message_type_string"); }
        }

        /// <summary>
        /// Several methods write this field directly instead of through the property, and those
        /// writes raise no change notification. Get_result_parameters copies the field into
        /// Result_name.
        /// </summary>
        private static string selected_result_name;
        public string Selected_result_name
        {
            get { return selected_result_name; }
            set { selected_result_name = value; On_property_changed("Selected_result_name"); }
        }

        /// <summary>
        /// Get_result_parameters parses the result text fields below. An empty string means "not
        /// given": nullable targets stay null and integer sampling targets keep their starting
        /// value. Non-empty text that does not parse becomes 0. Selected_result_function_changed
        /// seeds these fields for each result function.
        /// </summary>
        private static string result_min_value;
        public string Result_min_value
        {
            get { return result_min_value; }
            set { result_min_value = value; On_property_changed("Result_min_value"); }
        }

        private static string result_max_value;
        public string Result_max_value
        {
            get { return result_max_value; }
            set { result_max_value = value; On_property_changed("Result_max_value"); }
        }

        private static string result_min_required_value;
        public string Result_min_required_value
        {
            get { return result_min_required_value; }
            set { result_min_required_value = value; On_property_changed("Result_min_required_value"); }
        }

        private static string result_max_required_value;
        public string Result_max_required_value
        {
            get { return result_max_required_value; }
            set { result_max_required_value = value; On_property_changed("Result_max_required_value"); }
        }

        /// <summary>
        /// Holds comma-separated integers such as "1,2,3". Selected_command_changed rebuilds this
        /// text from a stored list, and Get_result_parameters splits it back into numbers.
        /// </summary>
        private static string result_expected_values;
        public string Result_expected_values
        {
            get { return result_expected_values; }
            set { result_expected_values = value; On_property_changed("Result_expected_values"); }
        }

        private static string result_sampling_time;
        public string Result_sampling_time
        {
            get { return result_sampling_time; }
            set { result_sampling_time = value; On_property_changed("Result_sampling_time"); }
        }

        private static string result_sampling_count;
        public string Result_sampling_count
        {
            get { return result_sampling_count; }
            set { result_sampling_count = value; On_property_changed("Result_sampling_count"); }
        }
        private static string result_sampling_delay;
        public string Result_sampling_delay
        {
            get { return result_sampling_delay; }
            set { result_sampling_delay = value; On_property_changed("Result_sampling_delay"); }
        }

        private static string result_sampling_timeout;
        public string Result_sampling_timeout
        {
            get { return result_sampling_timeout; }
            set { result_sampling_timeout = value; On_property_changed("Result_sampling_timeout"); }
        }

        private static string selected_result_anilize_function_string;
        public string Selected_result_anilize_function_string
        {
            get { return selected_result_anilize_function_string; }
            set { selected_result_anilize_function_string = value; On_property_changed("Selected_result_anilize_function_string"); }
        }
        private static string selected_result_function_string;
        public string Selected_result_function_string
        {
            get { return selected_result_function_string; }
            set { selected_result_function_string = value; On_property_changed("Selected_result_function_string"); }
        }

        /// <summary>
        /// Display value of the chosen loop. The loop number that Save actually uses is the
        /// separate Selected_loop, which Selected_loop_changed updates.
        /// </summary>
        private static string loop_id = "1";
        public string Loop_id
        {
            get
            {
                return loop_id;
            }

            set
            {
                loop_id = value;
                On_property_changed("Loop_id");
            }
        }

        /// <summary>
        /// Used only when Selected_next_command_pass is neither Next nor End.
        /// Get_command_parameters then parses it and stores 0 for text that does not parse. The
        /// value -1 matches what the End choice itself writes.
        /// </summary>
        private static string next_command_pass = "-1";
        public string Next_command_pass
        {
            get
            {
                return next_command_pass;
            }

            set
            {
                next_command_pass = value;
                On_property_changed("Next_command_pass");
            }
        }
        /// <summary>
        /// Copied unparsed into Fail_next_command when Selected_next_command_fail is neither Next
        /// nor End.
        /// </summary>
        private static string next_command_fail = "-1";
        public string Next_command_fail
        {
            get
            {
                return next_command_fail;
            }

            set
            {
                next_command_fail = value;
                On_property_changed("Next_command_fail");
            }
        }
        /// <summary>
        /// Init_variables restores this default. Get_command_parameters parses both this value and
        /// Command_delay into integers and stores 0 when the text does not parse.
        /// </summary>
        private static string max_communication_retry = "5";
        public string Max_communication_retry
        {
            get { return max_communication_retry; }
            set { max_communication_retry = value; On_property_changed("Max_communication_retry"); }
        }
        private static string command_delay = "100";
        public string Command_delay
        {
            get { return command_delay; }
            set { command_delay = value; On_property_changed("Command_delay"); }
        }

        private static bool save_all_bit_parameters = false;
        public bool Save_all_bit_parameters
        {
            get { return save_all_bit_parameters; }
            set { save_all_bit_parameters = value; On_property_changed("Save_all_bit_parameters"); }
        }

        private static string selected_sub_test_name;

        public string Selected_sub_test_name
        {
            get { return selected_sub_test_name; }
            set { selected_sub_test_name = value; On_property_changed("Selected_sub_test_name"); }
        }

        /// <summary>
        /// Tests whose entry in All_tests has the value "New", keyed by test and valued by name.
        /// The test selector and the sub-test choices both draw from it, and Init_variables
        /// rebuilds it on every call.
        /// </summary>
        private static Dictionary<GlobalVariables.Test, string> new_tests;

        public Dictionary<GlobalVariables.Test, string> New_tests
        {
            get { return new_tests; }
            set { new_tests = value; On_property_changed("New_tests"); }
        }

        /// <summary>
        /// Init_variables fills this with every CommandFunctions name. Selected_command_changed
        /// picks the stored function's name out of it, so the selector receives an item that the
        /// list really holds.
        /// </summary>
        private static ObservableCollection<string> command_Functions;
        public ObservableCollection<string> Command_Functions
        {
            get { return command_Functions; }
            set { command_Functions = value; On_property_changed("Command_Functions"); }
        }

        private static ObservableCollection<string> sub_test;
        public ObservableCollection<string> Sub_test
        {
            get { return sub_test; }
            set { sub_test = value; On_property_changed("Sub_test"); }
        }

        private static ObservableCollection<string> api_messages_list;
        public ObservableCollection<string> Api_messages_list
        {
            get { return api_messages_list; }
            set { api_messages_list = value; On_property_changed("Api_messages_list"); }
        }
        private static ObservableCollection<string> test_Loops_string;
        public ObservableCollection<string> Test_Loops_string
        {
            get { return test_Loops_string; }
            set { test_Loops_string = value; On_property_changed("Test_Loops_string"); }
        }
        
        private static ObservableCollection<string> devices_strings;
        public ObservableCollection<string> Devices_strings
        {
            get { return devices_strings; }
            set { devices_strings = value; On_property_changed("Devices_strings"); }
        }
        
        private static ObservableCollection<string> result_analize_functions_string;
        public ObservableCollection<string> Result_analize_functions_string
        {
            get { return result_analize_functions_string; }
            set { result_analize_functions_string = value; On_property_changed("Result_analize_functions_string"); }
        }
        private static ObservableCollection<string> results_functions_string;
        public ObservableCollection<string> Results_functions_string
        {
            get { return results_functions_string; }
            set { results_functions_string = value; On_property_changed("Results_functions_string"); }
        }

        /// <summary>
        /// Holds one ListBox per level of nested API messages. Add_new_sub_api_message_list_box
        /// assigns a new copy instead of adding in place, because a List raises no collection
        /// change and only the setter tells the view to redraw.
        /// </summary>
        private static List<ListBox> api_messages_parameters_list_box;
        public List<ListBox> Api_messages_parameters_list_box
        {
            get { return api_messages_parameters_list_box; }
            set { api_messages_parameters_list_box = value; On_property_changed("Api_messages_parameters_list_box"); }
        }
        /// <summary>
        /// Result value names of the current message, shown in the result selector.
        /// Selected_result_changed finds the chosen name's index in
        /// Selected_api_message.Result_Values.
        /// </summary>
        private static ObservableCollection<string> command_results_string;
        public ObservableCollection<string> Command_results_string
        {
            get { return command_results_string; }
            set { command_results_string = value; On_property_changed("Command_results_string"); }
        }

        /// <summary>
        /// Unlike most fields, this one and Command_parameters_list belong to each instance. It
        /// holds the rows of a Table parameter's DataGrid, built from the parameter's Values.
        /// Get_param_to_change reads it when it encodes a message named "Bit".
        /// </summary>
        private ObservableCollection<ParametersInput> parameters_input;
        public ObservableCollection<ParametersInput> Parameters_input
        {
            get { return parameters_input; }
            set { parameters_input = value; On_property_changed("Parameters_input"); }
        }

        /// <summary>
        /// Holds the single Grid that Update_api_messages_lists builds. The Grid is wrapped in a
        /// collection so the view can show it as one item.
        /// </summary>
        private ObservableCollection<object> command_parameters_list;
        public ObservableCollection<object> Command_parameters_list
        {
            get { return command_parameters_list; }
            set { command_parameters_list = value; On_property_changed("Command_parameters_list"); }
        }
        /// <summary>
        /// These panels start hidden and open as the user's choices reach them.
        /// </summary>
        private static Visibility api_messages_type_visibility = Visibility.Collapsed;
        public Visibility Api_messages_type_visibility
        {
            get { return api_messages_type_visibility; }
            set { api_messages_type_visibility = value; On_property_changed("Api_messages_type_visibility"); }
        }

        private static Visibility loop_id_visibility = Visibility.Collapsed;
        public Visibility Loop_id_visibility
        {
            get { return loop_id_visibility; }
            set { loop_id_visibility = value; On_property_changed("Loop_id_visibility"); }
        }

        private static Visibility api_message_properties_visibility = Visibility.Collapsed;
        public Visibility Api_message_properties_visibility
        {
            get { return api_message_properties_visibility; }

            set { api_message_properties_visibility = value; On_property_changed("Api_message_properties_visibility"); }
        }
        private static Visibility results_properties_visibility = Visibility.Collapsed;
        public Visibility Results_properties_visibility
        {
            get { return results_properties_visibility; }
            set { results_properties_visibility = value; On_property_changed("Results_properties_visibility"); }
        }
        private static Visibility parameters_properties_visibility = Visibility.Collapsed;
        public Visibility Parameters_properties_visibility
        {
            get { return parameters_properties_visibility; }
            set { parameters_properties_visibility = value; On_property_changed("Parameters_properties_visibility"); }
        }

        /// <summary>
        /// This field and the other visibility fields without an initializer start as
        /// Visibility.Visible, the enum's zero value. Init_variables later calls
        /// Selected_result_function_changed, which sets them for the default Between_Thresholds
        /// function.
        /// </summary>
        private static Visibility result_min_values_visibility;
        public Visibility Result_min_values_visibility
        {
            get { return result_min_values_visibility; }
            set { result_min_values_visibility = value; On_property_changed("Result_min_values_visibility"); }
        }

        private static Visibility result_max_values_visibility;
        public Visibility Result_max_values_visibility
        {
            get { return result_max_values_visibility; }
            set { result_max_values_visibility = value; On_property_changed("Result_max_values_visibility"); }
        }

        private static Visibility result_expected_values_visibility;
        public Visibility Result_expected_values_visibility
        {
            get { return result_expected_values_visibility; }
            set { result_expected_values_visibility = value; On_property_changed("Result_expected_values_visibility"); }
        }

        private static Visibility results_Wait_for_value_visibility;
        public Visibility Results_Wait_for_value_visibility
        {
            get { return results_Wait_for_value_visibility; }
            set { results_Wait_for_value_visibility = value; On_property_changed("Results_Wait_for_value_visibility"); }
        }

        private static Visibility results_timeout_visibility;
        public Visibility Results_timeout_visibility
        {
            get { return results_timeout_visibility; }
            set { results_timeout_visibility = value; On_property_changed("Results_timeout_visibility"); }
        }

        private static Visibility bit_properties_visibility = Visibility.Collapsed;
        public Visibility Bit_properties_visibility
        {
            get { return bit_properties_visibility; }
            set { bit_properties_visibility = value; On_property_changed("Bit_properties_visibility"); }
        }
        /// <summary>
        /// Starts as Visible, the enum's zero value, until Init_variables or
        /// Command_function_changed collapses it.
        /// </summary>
        private static Visibility sub_test_visibility;
        public Visibility Sub_test_visibility
        {
            get { return sub_test_visibility; }
            set { sub_test_visibility = value; On_property_changed("Sub_test_visibility"); }
        }
        private static Visibility save_button_visibility = Visibility.Collapsed;
        public Visibility Save_button_visibility
        {
            get { return save_button_visibility; }
            set { save_button_visibility = value; On_property_changed("Save_button_visibility"); }
        }


        /// <summary>
        /// Height limit for the DataGrid built for a Table parameter. Scroll_viewer_size_changed
        /// writes this field directly, so no notification fires and only grids built afterwards use
        /// the new height.
        /// </summary>
        private static double max_height = 200;
        public double Max_height
        {
            get { return max_height; }
            set { max_height = value; On_property_changed("Max_height"); }
        }
        #endregion Properties

        #region Private Viariables
        /// <summary>
        /// Loop number that Save and Add_new_indexes_result build for. It starts at 1 and follows
        /// the loop selector through Selected_loop_changed.
        /// </summary>
        private static int Selected_loop = 1;
        /// <summary>
        /// Id of the test being edited. Init_variables copies it from Selected_test, and it is
        /// written into each built command and result.
        /// </summary>
        public int Test_id = 0;
        /// <summary>
        /// Command_function_changed parses this from the selected function text, and it is stored
        /// as the Command_function of each built command.
        /// </summary>
        private static GlobalVariables.CommandFunctions selected_command_function;
        /// <summary>
        /// Position of the chosen result name within Selected_api_message.Result_Values. Save
        /// matches stored results on it, together with the test, command and loop ids.
        /// </summary>
        private static int Selected_result_index;
        private static string Bit_name;
        private static GlobalVariables.ResultAnalizeFunction Selected_result_analize_function;
        private static GlobalVariables.TestResultFunctions Selected_result_function;
        /// <summary>
        /// Id of the sub message last chosen in a list box. Get_command_parameters stores it as
        /// Api_message_type.
        /// </summary>
        private static int Api_test_id;
        /// <summary>
        /// Id of the top-level message picked in the API selector. Update_api_messages_lists and
        /// Get_param_to_change use it to look the top-level message up again.
        /// </summary>
        private static int Selected_api_message_id;
        /// <summary>
        /// Set on the second step under a message named "Bit". It is stored, cast to byte, as
        /// Sub_api_message_type.
        /// </summary>
        private static int Selected_api_test_type;
        /// <summary>
        /// Rows edited in the Table DataGrid, with one entry appended per finished cell edit.
        /// Get_param_to_change encodes only these rows when Save_only_changes is set.
        /// </summary>
        public List<ParametersInput> Parameters_input_changes;
        private static Dictionary<string, string> Bit_input_param;
        private static int Selected_sub_test_id;
        /// <summary>
        /// The message whose list box, parameters or results are on screen.
        /// Update_api_messages_lists sets it last, and the control handlers and the list box
        /// handler search its Parameters and Sub_api_command.
        /// </summary>
        private GlobalVariables.ApiMessageCommandType Selected_api_message;
        /// <summary>
        /// Counts Update_api_messages_lists calls while the top-level message is named "Bit". The
        /// second call records the message id as Selected_api_test_type, and the third records the
        /// chosen item as the bit name and the result name. Init_variables and
        /// Selected_api_message_changed reset it to 0.
        /// </summary>
        private static int Bit_selection_step = 0;
        private static string Selected_test_name;
        #endregion Private Viariables


        /// <summary>
        /// Makes this object the one that Instance returns, subscribes to the Publisher event and
        /// wires each RelayCommand property to its handler. No form data is loaded until
        /// Init_variables runs.
        /// </summary>
        public CommandBuilderViewModel()
        {
            instance = this;
            // Process_event_core has an empty body, so events raised through the Publisher change
            // nothing here.
            Publisher.Instance.Raise_custom_event += Process_event_core;

            Command_function_changed_command = new RelayCommand(Command_function_changed);
            Selected_api_message_changed_command = new RelayCommand<string>(Selected_api_message_changed);
            Selected_test_changed_command = new RelayCommand<SelectionChangedEventArgs>(Selected_test_changed);
            Selected_loop_changed_command = new RelayCommand<string>(Selected_loop_changed);
            Select_device_type_changed_command = new RelayCommand<string>(Select_device_type_changed);
            Selected_result_changed_command = new RelayCommand<string>(Selected_result_changed);
            Selected_result_analize_function_changed_command = new RelayCommand<string>(Selected_result_analize_function_changed);
            Add_new_indexes_api_result_command = new RelayCommand(Add_new_indexes_result);
            Scroll_viewer_size_changed_command = new RelayCommand<double>(Scroll_viewer_size_changed);
            Save_command_command = new RelayCommand(Save);
            Selected_result_function_changed_command = new RelayCommand<string>(Selected_result_function_changed);
            Selected_sub_test_changed_command = new RelayCommand<string>(Selected_sub_test_changed);
            Allowable_characters_text_box_command = new RelayCommand<TextCompositionEventArgs>(Allowable_characters_text_box);
            Allowable_numeric_not_zero_text_box_command = new RelayCommand<TextCompositionEventArgs>(Allowable_numeric_not_zero_text_box);
        }

        #region Functions
        /// <summary>
        /// Resets the form for a new command and rebuilds New_tests first. If there are no new
        /// tests, it only shows a message and leaves every other field as it was. Otherwise it
        /// creates new collections, collapses the panels and restores defaults such as loop 1,
        /// retry "5" and delay "100". It then fills the function lists from their enums and
        /// finishes with Init_new_test_params for the selected test.
        /// </summary>
        public void Init_variables()
        {
            New_tests = new Dictionary<GlobalVariables.Test, string>();
            // ToList is needed because ForEach is a List method. Each matching test is added keyed
            // by itself, with its Test_name as the value.
            All_tests.Where(test => test.Value == "New").ToList().ForEach(new_test => New_tests.Add(new_test.Key, new_test.Key.Test_name));
            Selected_test_name_string = new KeyValuePair<GlobalVariables.Test, string>();
            if (New_tests == null || New_tests.Count == 0)
            {
                MessageBox.Show("Please Insert Test First.");
            }
            else
            {
                Test_Loops_string = new ObservableCollection<string>();
                Devices_strings = new ObservableCollection<string>();
                Api_messages_list = new ObservableCollection<string>();
                Command_Functions = new ObservableCollection<string>();
                Api_messages_parameters_list_box = new List<ListBox>();
                Command_results_string = new ObservableCollection<string>();
                Result_analize_functions_string = new ObservableCollection<string>();
                Results_functions_string = new ObservableCollection<string>();
                Sub_test = new ObservableCollection<string>();
                Bit_input_param = new Dictionary<string, string>();
                Command_parameters_list = new ObservableCollection<object>();
                Loop_id_visibility = Visibility.Collapsed;
                Api_message_properties_visibility = Visibility.Collapsed;
                Api_messages_type_visibility = Visibility.Collapsed;
                Results_properties_visibility = Visibility.Collapsed;
                Parameters_properties_visibility = Visibility.Collapsed;
                Bit_properties_visibility = Visibility.Collapsed;
                Sub_test_visibility = Visibility.Collapsed;
                Save_button_visibility = Visibility.Collapsed;

                // A test that is already chosen is kept, as when Selected_command_changed sets it
                // before calling here. Otherwise the last key of New_tests is used.
                if (Selected_test == null)
                    Selected_test = New_tests.Keys.Last();

                Test_id = Selected_test.Test_id;
                Loop_id = "1";
                Selected_loop = 1;

                Next_command_pass = "-1";
                Next_command_fail = "-1";
                Selected_sub_test_id = 0;
                Max_communication_retry = "5";
                Command_delay = "100";
                Selected_device_string = string.Empty;
                Selected_api_message_id = 0;
                Selected_api_test_type = 0;
                Selected_command_function_string = string.Empty;
                Selected_api_message_string = string.Empty;
                Selected_api_message_type_string = string.Empty;
                Api_messages_type = string.Empty;
                Bit_name = string.Empty;
                Selected_sub_test_name = string.Empty;
                Bit_selection_step = 0;
                Save_all_bit_parameters = false;
                // The defaults send a passing command on to the next id and a failing one to End,
                // which Get_command_parameters turns into -1.
                Selected_next_command_pass = GlobalVariables.NextCommandType.Next;
                Selected_next_command_fail = GlobalVariables.NextCommandType.End;
                selected_result_name = "";
                Selected_result_index = 0;
                Selected_result_analize_function = default(GlobalVariables.ResultAnalizeFunction);
                Selected_result_anilize_function_string = Selected_result_analize_function.ToString();
                // Running the handler for Between_Thresholds sets the visibility of the result
                // fields and seeds min, max, delay and timeout with "0". A new form therefore
                // matches the selected function.
                Selected_result_function = GlobalVariables.TestResultFunctions.Between_Thresholds;
                Selected_result_function_string = Selected_result_function.ToString();
                Selected_result_function_changed(Selected_result_function_string);

                // Enum.GetValues lists the members ordered by underlying value, and that order is
                // what each selector shows.
                foreach (GlobalVariables.CommandFunctions command in Enum.GetValues(typeof(GlobalVariables.CommandFunctions)))
                {
                    Command_Functions.Add(command.ToString());
                }
                foreach (GlobalVariables.ResultAnalizeFunction result in Enum.GetValues(typeof(GlobalVariables.ResultAnalizeFunction)))
                {
                    Result_analize_functions_string.Add(result.ToString());
                }
                foreach (GlobalVariables.TestResultFunctions result_functions in Enum.GetValues(typeof(GlobalVariables.TestResultFunctions)))
                {
                    Results_functions_string.Add(result_functions.ToString());
                }
                Init_new_test_params(Selected_test.Test_id);
            }
        }

        /// <summary>
        /// Subscribed in the constructor. With an empty body it ignores every published event.
        /// </summary>
        private void Process_event_core(object sender, BaseEventArgs event_to_process)
        {
        }

        /// <summary>
        /// Runs when the test selector changes. A cleared selection brings no added item and is
        /// ignored. Otherwise the added item, expected to be a New_tests entry, reloads the loops,
        /// command id and devices for that test.
        /// </summary>
        private void Selected_test_changed(SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                KeyValuePair<GlobalVariables.Test, string> new_test_name = (KeyValuePair<GlobalVariables.Test, string>)e.AddedItems[0];
                Init_new_test_params(new_test_name.Key.Test_id);
            }
        }
        /// <summary>
        /// Points Selected_test at the test with this id and refills the loop and device lists.
        /// With Required_loops 3 the loops are "1", "2" and "3" and the loop selector shows; with 1
        /// or less only "1" is listed and the selector is hidden. The new command id follows the
        /// highest existing one.
        /// </summary>
        private void Init_new_test_params(int test_id)
        {
            Selected_test = All_tests.Keys.ToList().Find(test => test.Test_id == test_id);
            Selected_test_name = Selected_test.Test_name;
            Test_Loops_string = new ObservableCollection<string>();
            Devices_strings = new ObservableCollection<string>();

            Test_Loops_string.Add("1");

            if (Selected_test.Required_loops > 1)
            {
                Loop_id_visibility = Visibility.Visible;
                for (int i = 2; i <= Selected_test.Required_loops; i++)
                {
                    Test_Loops_string.Add(i.ToString());
                }
                Loop_id = "1";
            }
            else
                Loop_id_visibility = Visibility.Collapsed;

            // Takes one above the largest existing Command_id, not the count of commands. Ids 1, 2
            // and 5 give "6", and a test without commands gives "1".
            Command_id = Selected_test.Test_commands.Count > 0 ? ((Selected_test.Test_commands.Select(id => id.Command_id).ToList().Max()) + 1).ToString() : "1";

            Command_name = "New Command " + Command_id;

            // Device names fill the device selector in the order of the test's Devices.
            // Select_device_type_changed maps a chosen name back to its device.
            foreach (GlobalVariables.TestDeviceType device in Selected_test.Devices)
            {
                Devices_strings.Add(device.Device_name);
            }
        }

        private void Selected_loop_changed(string selected_loop)
        {
            if (selected_loop == null) return;

            // Non-numeric text leaves Selected_loop at 0, because TryParse writes 0 when it fails.
            int.TryParse(selected_loop, out Selected_loop);
        }

        /// <summary>
        /// Maps the chosen device name back to the test's device object, which the API lookups and
        /// Get_command_parameters read. A name that no device has sets it to null.
        /// </summary>
        private void Select_device_type_changed(string selected_device)
        {
            if (selected_device == null || Selected_test == null) return;

            Selected_device_type = Selected_test.Devices.Find(device_ => device_.Device_name == selected_device);
        }

        /// <summary>
        /// Applies the chosen command function. It parses the text, collapses the sub-test and API
        /// panels, and reopens the one that fits. Api needs a device, because the message list is
        /// indexed by that device's device type and robot type. The four bit-related functions only
        /// show a message, but the parsed value is still kept for the next save.
        /// </summary>
        private void Command_function_changed()
        {
            if (Selected_command_function_string == null) return;

            selected_command_function = (GlobalVariables.CommandFunctions)Enum.Parse(typeof(GlobalVariables.CommandFunctions), Selected_command_function_string);
            Sub_test_visibility = Visibility.Collapsed;
            Api_message_properties_visibility = Visibility.Collapsed;
            switch (selected_command_function)
            {
                case GlobalVariables.CommandFunctions.Api:
                    if (Selected_device_type == null)
                    {
                        MessageBox.Show("Please Select Device First.");
                    }
                    else
                    {
                        Api_message_properties_visibility = Visibility.Visible;
                        // The message list depends on both the device type and the robot type of
                        // the selected device.
                        Api_messages_list = new ObservableCollection<string>(Api_messages[Selected_device_type.Device_type, Selected_device_type.Robot_type].Select(api_message => api_message.Name));
                    }
                    break;
                case GlobalVariables.CommandFunctions.Sub_test:
                    Sub_test_visibility = Visibility.Visible;
                    List<string> test = new List<string>();
                    // The current test is left out by name, so it cannot be chosen as its own sub
                    // test. When only one test remains, it is selected at once.
                    test.AddRange(New_tests.Values.Where(test_ => test_ != Selected_test_name ));
                    Sub_test = new ObservableCollection<string>(test);
                    if (Sub_test.Count == 1) Selected_sub_test_name = Sub_test[0];
                    break;
                case GlobalVariables.CommandFunctions.If_bit_set:
                case GlobalVariables.CommandFunctions.Wait_for_bit:
                case GlobalVariables.CommandFunctions.If_bit_clear:
                case GlobalVariables.CommandFunctions.Wait_for_pass_fail:
                    MessageBox.Show("this function not implemented, selected other function.");
                    break;
                default:
                    break;
            }


        }

        /// <summary>
        /// Resolves the chosen sub-test name to its Test_id, which Get_command_parameters stores as
        /// Internal_test_id. It shows Save and hides the API, bit and result panels. First throws
        /// when no test has that name.
        /// </summary>
        private void Selected_sub_test_changed(string selected_sub_test)
        {
            if (selected_sub_test == null) return;
            Save_button_visibility = Visibility.Visible;
            Selected_sub_test_id = All_tests.Keys.First(sub_test => sub_test.Test_name == selected_sub_test).Test_id;
            Api_message_properties_visibility = Visibility.Collapsed;
            Bit_properties_visibility = Visibility.Collapsed;
            Results_properties_visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Starts a new API message chain. It resets the bit step and empties the nested list
        /// boxes. Passing an empty name to Selected_result_function_changed makes Enum.Parse fail,
        /// so that method's catch branch clears the result fields. It then stores the message id
        /// and hands the message to Update_api_messages_lists, which makes it Selected_api_message.
        /// </summary>
        private void Selected_api_message_changed(string selected_item)
        {
            if (selected_item == null) return;
            Bit_selection_step = 0;
            Api_messages_type = selected_item + " Parameters";
            Api_messages_parameters_list_box = new List<ListBox>();
            Selected_result_function_changed("");
            Bit_properties_visibility = Visibility.Collapsed;
            Results_properties_visibility = Visibility.Collapsed;
            Parameters_properties_visibility = Visibility.Collapsed;
            Selected_api_message_id = Api_messages[Selected_device_type.Device_type, Selected_device_type.Robot_type].First(api_message =>
                                                                                                                           api_message.Name == selected_item).Api_message_id;
            Update_api_messages_lists(selected_item,
                                      Api_messages[Selected_device_type.Device_type, Selected_device_type.Robot_type].
                                                Find(api_message => api_message.Name == selected_item));
        }

        /// <summary>
        /// Stores the result name and its index in the current message's Result_Values. A name that
        /// is not in the list gives index -1.
        /// </summary>
        private void Selected_result_changed(string selected_result)
        {
            if (selected_result == null) return;
            selected_result_name = selected_result;
            Selected_result_index = Selected_api_message.Result_Values.FindIndex(item => item == selected_result);

        }

        /// <summary>
        /// Shows only the bound that the analysis function needs. Larger_than_min shows min,
        /// Smaller_than_max shows max, and every other function shows both.
        /// </summary>
        private void Selected_result_analize_function_changed(string selected_result)
        {
            if (selected_result == null) return;

            Selected_result_analize_function = (GlobalVariables.ResultAnalizeFunction)Enum.Parse(typeof(GlobalVariables.ResultAnalizeFunction), selected_result);

            switch (Selected_result_analize_function)
            {

                case GlobalVariables.ResultAnalizeFunction.Larger_than_min:
                    Result_min_values_visibility = Visibility.Visible;
                    Result_max_values_visibility = Visibility.Collapsed;
                    break;
                case GlobalVariables.ResultAnalizeFunction.Smaller_than_max:
                    Result_min_values_visibility = Visibility.Collapsed;
                    Result_max_values_visibility = Visibility.Visible;
                    break;
                default:
                    Result_min_values_visibility = Visibility.Visible;
                    Result_max_values_visibility = Visibility.Visible;
                    break;
            }
        }
        /// <summary>
        /// Sets which result fields show and seeds them for the chosen function. Between_Thresholds
        /// seeds min, max, delay and timeout with "0". Wait_for_value seeds the required min and
        /// max with "0", the count with "1", and time, delay and timeout with "0". Equal_to_value
        /// shows the expected values and sets only delay and timeout to "0".
        /// </summary>
        private void Selected_result_function_changed(string result_function)
        {
            try
            {

                Selected_result_function = (GlobalVariables.TestResultFunctions)Enum.Parse(typeof(GlobalVariables.TestResultFunctions), result_function);

                switch (Selected_result_function)
                {
                    case GlobalVariables.TestResultFunctions.Between_Thresholds:
                        Result_expected_values_visibility = Visibility.Collapsed;
                        Result_min_values_visibility = Visibility.Visible;
                        Result_max_values_visibility = Visibility.Visible;
                        Results_Wait_for_value_visibility = Visibility.Collapsed;
                        Results_timeout_visibility = Visibility.Visible;

                        Result_sampling_delay = "0";
                        Result_expected_values = string.Empty;
                        Result_min_value = "0";
                        Result_max_value = "0";
                        Result_sampling_time = string.Empty;
                        Result_sampling_count = string.Empty;
                        Result_sampling_timeout = "0";
                        Result_min_required_value = string.Empty;
                        Result_max_required_value = string.Empty;
                        break;
                    case GlobalVariables.TestResultFunctions.Wait_for_value:
                        Result_expected_values_visibility = Visibility.Collapsed;
                        Result_min_values_visibility = Visibility.Collapsed;
                        Result_max_values_visibility = Visibility.Collapsed;
                        Results_Wait_for_value_visibility = Visibility.Visible;
                        Results_timeout_visibility = Visibility.Visible;

                        Result_sampling_delay = "0";
                        Result_expected_values = string.Empty;
                        Result_min_value = string.Empty;
                        Result_max_value = string.Empty;
                        Result_sampling_time = "0";
                        Result_sampling_count = "1";
                        Result_sampling_timeout = "0";
                        Result_min_required_value = "0";
                        Result_max_required_value = "0";
                        break;
                    case GlobalVariables.TestResultFunctions.Equal_to_value:
                        Result_expected_values_visibility = Visibility.Visible;
                        Result_min_values_visibility = Visibility.Collapsed;
                        Result_max_values_visibility = Visibility.Collapsed;
                        Results_Wait_for_value_visibility = Visibility.Collapsed;
                        Results_timeout_visibility = Visibility.Visible;

                        Result_sampling_delay = "0";
                        Result_expected_values = string.Empty;
                        Result_min_value = string.Empty;
                        Result_max_value = string.Empty;
                        Result_sampling_time = string.Empty;
                        Result_sampling_count = string.Empty;
                        Result_sampling_timeout = "0";
                        Result_min_required_value = string.Empty;
                        Result_max_required_value = string.Empty;
                        break;
                    // A valid function without its own case hides the result and parameter panels
                    // and clears every field. It also resets the result index, the analysis
                    // function and the table rows.
                    default:
                        Results_properties_visibility = Visibility.Collapsed;
                        Parameters_properties_visibility = Visibility.Collapsed;

                        Result_sampling_delay = string.Empty;
                        Result_expected_values = string.Empty;
                        Result_min_value = string.Empty;
                        Result_max_value = string.Empty;
                        Result_sampling_time = string.Empty;
                        Result_sampling_count = string.Empty;
                        Result_sampling_timeout = string.Empty;
                        Result_min_required_value = string.Empty;
                        Result_max_required_value = string.Empty;
                        Selected_result_index = 0;
                        Selected_result_analize_function = default(GlobalVariables.ResultAnalizeFunction);
                        Parameters_input = new ObservableCollection<ParametersInput>();
                        break;
                }
            }
            catch (Exception)
            {
                // Lands here when Enum.Parse rejects the name, such as the empty string from
                // Selected_api_message_changed. It clears the same fields as the default case but
                // keeps the result index, the analysis function and the table rows.
                Results_properties_visibility = Visibility.Collapsed;
                Parameters_properties_visibility = Visibility.Collapsed;

                Result_sampling_delay = string.Empty;
                Result_expected_values = string.Empty;
                Result_min_value = string.Empty;
                Result_max_value = string.Empty;
                Result_sampling_time = string.Empty;
                Result_sampling_count = string.Empty;
                Result_sampling_timeout = string.Empty;
                Result_min_required_value = string.Empty;
                Result_max_required_value = string.Empty;
            }
        }

        /// <summary>
        /// Appends a result entry for the current loop to Selected_command, which Save or
        /// Selected_command_changed must have set. Unlike Save, it does not look for an existing
        /// entry with the same keys.
        /// </summary>
        private void Add_new_indexes_result()
        {
            Selected_result = Get_result_parameters(Selected_loop);
            Selected_command.Test_param_list.Add(Selected_result);
        }

        /// <summary>
        /// Stores the form as commands of Selected_test. The command for the current loop is added
        /// unless one with the same test, command and loop ids already exists, and its result entry
        /// is replaced or appended by key. Every loop up to Required_loops then gets a command and
        /// a result entry if it lacks one. Finally the current loop's stored command is filed under
        /// Selected_designer_item.
        /// </summary>
        private void Save()
        {
            // Update test command if must

            Selected_command = Get_command_parameters(Selected_loop);

            // A match needs the test, command and loop ids all to be equal. When one exists, the
            // stored command stays in the list and the newly built one is not added.
            if (Selected_test.Test_commands.Find(command => command.Test_id == Selected_command.Test_id && command.Command_id == Selected_command.Command_id && command.Loop_id == Selected_command.Loop_id) == null)
            {
                Selected_test.Test_commands.Add(Selected_command);
            }

            // Update test command parameters if must
            Selected_result = Get_result_parameters(Selected_loop);

            // A result entry is identified by test, command, loop and result index, so one command
            // can hold one entry per result value.
            int index = Selected_command.Test_param_list.FindIndex(result => result.Test_id == Selected_result.Test_id && result.Command_id == Selected_result.Command_id && result.Loop_id == Selected_result.Loop_id && result.Result_index == Selected_result.Result_index );
            if (index == -1)
                Selected_command.Test_param_list.Add(Selected_result);
            else Selected_command.Test_param_list[index] = Selected_result;

            // The shown id is parsed once to match stored commands for each loop. Text that does
            // not parse gives 0.
            int command_id;
            int.TryParse(Command_id, out command_id);
            List<GlobalVariables.ApiMessageParameterType> list = new List<GlobalVariables.ApiMessageParameterType>();
            // Only List parameters whose extend box is checked take part in the per-loop stepping
            // below.
            if (Selected_api_message != null && Selected_api_message.Parameters != null)
            {
                list = Selected_api_message.Parameters.FindAll(a => a.extend_this_values == true);
            }

            // Suppose Required_loops is 3 and the user is on loop 1. Loops 2 and 3 each get a new
            // command, built by Get_command_parameters for their own loop number, and a result
            // entry for the current result index.
            for (int i = 1; i <= Selected_test.Required_loops; i++)
            {

                if (Selected_test.Test_commands.Find(command => command.Test_id == Test_id && command.Command_id == command_id && command.Loop_id == i) == null)
                {
                    // Before each missing loop is added, each extended combo box parameter steps
                    // to its next mapped value and wraps to the first after the last. With 3 values
                    // mapped to 0, 1 and 2 starting at 0, loops 2, 3 and 4 get 1, 2 and 0.
                    foreach (GlobalVariables.ApiMessageParameterType item in list)
                    {
                        // IndexOf returns -1 when the current value is not among the mapped
                        // values. In that case position + 1 is 0, so the first value is taken.
                        int position = item.Values.Values.ToList().IndexOf(item.Calculated_value);
                        if (position + 1 < item.Values.Count)
                        {
                            item.Calculated_value = item.Values.Values.ElementAt(position + 1);
                        }
                        else
                        {
                            item.Calculated_value = item.Values.Values.FirstOrDefault();
                        }
                    }
                    Selected_test.Test_commands.Add(Get_command_parameters(i));
                }

                // Looked up by command and loop id only, within the selected test's list.
                Selected_command= Selected_test.Test_commands.Find(command => command.Command_id == command_id && command.Loop_id == i);
                if (Selected_command.Test_param_list.Find(result => result.Test_id == Test_id && result.Command_id == command_id && result.Loop_id == i && result.Result_index == Selected_result_index) == null)
                {
                    Selected_command.Test_param_list.Add(Get_result_parameters(i));
                }
            }
            // Leaves Selected_command on the stored command for the loop the user is on, so
            // Add_new_indexes_result and the designer map both refer to that object.
            Selected_command = Selected_test.Test_commands.Find(command => command.Command_id == command_id && command.Loop_id == Selected_loop);

            // Adds or overwrites, so saving the same designer item again replaces its command.
            if (Designer_command_types.ContainsKey(Selected_designer_item))
                Designer_command_types[Selected_designer_item] = Selected_command;
            else Designer_command_types.Add(Selected_designer_item, Selected_command);
        }

        /// <summary>
        /// Receives the scroll viewer's actual height and stores it as the height limit for table
        /// grids.
        /// </summary>
        private void Scroll_viewer_size_changed(double actual_height)
        {
            max_height = actual_height;
        }
        #endregion Functions

        /// <summary>
        /// Loads the command stored for a designer item back into the form. Init_variables first
        /// resets everything except Selected_test. The method then restores the ids, name, loop,
        /// device and function, replays the API chain through the handlers the user would trigger,
        /// and restores the last result entry. Any exception ends the load silently, with the form
        /// filled up to that point.
        /// </summary>
        public void Selected_command_changed(Designer.DesignerItem designer_item)
        {
            try
            {

                // The dictionary indexer throws for an item with no stored command. The catch
                // absorbs it, so nothing is loaded.
                Selected_command = Designer_command_types[designer_item];
                Selected_test = All_tests.Keys.ToList().Find(t => t.Test_id == Selected_command.Test_id);
                // Either lookup can come back null, and then the form keeps its current state.
                if (Selected_command == null || Selected_test == null) return;

                Init_variables();

                Selected_test_name_string = New_tests.First(test => test.Key == Selected_test);
                Command_id = Selected_command.Command_id.ToString();
                Command_name = Selected_command.Command_name;
                Loop_id = Selected_command.Loop_id.ToString();

                // The device is found by Test_device_id among Test_devices, not by name.
                Selected_device_type = Test_devices.Find(device => device.Test_device_id == Selected_command.Device_id);
                Selected_device_string = Selected_device_type.Device_name;

                // Calling the handler opens the panels for the restored function. For Api it also
                // refills the message list from the restored device.
                Selected_command_function_string = Command_Functions.First(func => func == Selected_command.Command_function.ToString());
                Command_function_changed();

                // Sub Test
                Selected_sub_test_id = Selected_command.Internal_test_id;

                // Pass Next Command
                Next_command_pass = Selected_command.Pass_next_command.ToString();

                // Fail Next Command
                Next_command_fail = Selected_command.Fail_next_command;
                // The retry count and delay are restored as text for the form and are parsed again
                // on save.
                Max_communication_retry = Selected_command.Max_communication_retry.ToString();
                Command_delay = Selected_command.Delay.ToString();

                // find api
                Selected_api_message = Api_messages[Selected_device_type.Device_type, Selected_device_type.Robot_type].Find(mess_id => mess_id.Api_message_id == Selected_command.Api_message_id);

                Selected_api_message_string = Selected_api_message.Name;
                Selected_sub_test_name = All_tests.Keys.First(sub_test => sub_test.Test_id == Selected_command.Internal_test_id).Test_name;

                if (Selected_command.Command_function == GlobalVariables.CommandFunctions.Api)
                    Selected_api_message_changed(Selected_api_message.Name);

                // Get_command_parameters stored Selected_api_test_type as Sub_api_message_type and
                // Api_test_id as Api_message_type. These two lookups replay the later choices of
                // the chain by id, and a zero Sub_api_message_type skips the replay.
                if (Selected_command.Sub_api_message_type != 0)
                {
                    GlobalVariables.ApiMessageCommandType sub_api = Selected_api_message.Sub_api_command.Find(sb_api_mess => sb_api_mess.Api_message_id == Selected_command.Sub_api_message_type);
                    Update_api_messages_lists("", sub_api);
                    if (sub_api.Sub_api_command != null)
                    {
                        // The second-level lookup matches by the command's stored Api_message_type.
                        sub_api = sub_api.Sub_api_command.Find(sb_api_mess => sb_api_mess.Api_message_id == Selected_command.Api_message_type);
                        Update_api_messages_lists("", sub_api);
                    }
                }

                // Only messages with result values restore a result entry, which is taken from the
                // last item of Test_param_list.
                if (Selected_api_message.Result_Values != null)
                {
                    selected_result_name = Selected_command.Test_param_list.Last().Result_name;
                    Selected_result_changed(selected_result_name);

                    // Running the handler clears Result_expected_values and seeds defaults first,
                    // so the stored values below overwrite a known state.
                    Selected_result_function = Selected_command.Test_param_list.Last().Result_function;
                    Selected_result_function_string = Selected_result_function.ToString();
                    Selected_result_function_changed(Selected_result_function_string);

                    Selected_result_analize_function = Selected_command.Test_param_list.Last().Analize_function;
                    Selected_result_anilize_function_string = Selected_result_analize_function.ToString();


                    // A stored [1, 2, 3] becomes "1,2,3": each value is appended with a comma, and
                    // the last comma is removed.
                    if (Selected_command.Test_param_list.Last().Expected_values.Count > 0)
                    {
                        foreach (int value in Selected_command.Test_param_list.Last().Expected_values)
                        {
                            Result_expected_values += value.ToString() + ",";
                        }
                        Result_expected_values = Result_expected_values.Remove(Result_expected_values.Length - 1);
                    }

                    // ToString on an empty nullable value gives an empty string. A bound that was
                    // not set therefore comes back empty and stays null on the next save.
                    Result_min_value = Selected_command.Test_param_list.Last().Min_expected_value.ToString();
                    Result_max_value = Selected_command.Test_param_list.Last().Max_expected_value.ToString();

                    Result_min_required_value = Selected_command.Test_param_list.Last().Required_value_min.ToString();
                    Result_max_required_value = Selected_command.Test_param_list.Last().Required_value_max.ToString();
                    Result_sampling_time = Selected_command.Test_param_list.Last().Sampling_time.ToString();
                    Result_sampling_count = Selected_command.Test_param_list.Last().Sampling_number.ToString();
                    Result_sampling_delay = Selected_command.Test_param_list.Last().Sampling_delay.ToString();
                    Result_sampling_timeout = Selected_command.Test_param_list.Last().Sampling_timeout.ToString();                    
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Shows the next step for one message in the chain and makes it Selected_api_message. A
        /// message with sub messages gets a new list box, one with parameters gets a grid of
        /// controls, and one with result values opens the result panel. Anything else only shows
        /// Save. The first matching branch wins, so a message with both sub messages and parameters
        /// only gets the list box.
        /// </summary>
        private void Update_api_messages_lists(string selected_item, GlobalVariables.ApiMessageCommandType apiMessageCommandType)
        {
            Api_messages_type_visibility = Visibility.Visible;

            // Without a message, the chosen item text becomes the command name.
            Command_name = apiMessageCommandType != null ? apiMessageCommandType.Name : selected_item;
            // The top-level message's name, not the name of the current message, decides whether
            // bit steps are counted.
            string api_name = Api_messages[Selected_device_type.Device_type, Selected_device_type.Robot_type].Find(api_message =>
                                                                 api_message.Api_message_id == Selected_api_message_id).Name;

            // Check if first choose on api message is bit or set config parameters.
            if (api_name == "Bit")
            {
                // Picking "Bit" gives step 1. The first list box choice gives step 2 and stores
                // that message's id. The next choice gives step 3 and stores the item text as the
                // bit name and the result name.
                Bit_selection_step++;
                if (Bit_selection_step == 2)
                {
                    Selected_api_test_type = apiMessageCommandType.Api_message_id;
                }
                else if (Bit_selection_step == 3)
                {
                    Bit_name = selected_item;
                    selected_result_name = Bit_name;
                }
            }

            if (apiMessageCommandType != null && apiMessageCommandType.Sub_api_command != null &&
                apiMessageCommandType.Sub_api_command.Count() > 0)
            {
                // The sub message names feed the new box. The box is named after this message, so
                // a later change in it can find its owner again.
                Add_new_sub_api_message_list_box(apiMessageCommandType.Sub_api_command.Select(api_message =>
                                                                 api_message.Name).ToList(),
                                                                 apiMessageCommandType.Name);
                Save_button_visibility = Visibility.Visible;
            }
            else if (apiMessageCommandType != null && apiMessageCommandType.Parameters != null &&
                apiMessageCommandType.Parameters.Count() > 0)
            {
                // add parameters to list.
                double font_size = 5;
                // Builds three columns: auto-width names, a stretching value column at least 120
                // wide, and an auto column for ranges or extra boxes. Each parameter adds one row,
                // and a Table parameter adds two.
                Grid stackpanel = new Grid();

                stackpanel.ColumnDefinitions.Add(
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                stackpanel.ColumnDefinitions.Add(
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), MinWidth = 120 });
                stackpanel.ColumnDefinitions.Add(
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                foreach (GlobalVariables.ApiMessageParameterType param in apiMessageCommandType.Parameters)
                {
                    // font_size is used only as the margin of every control.
                    TextBlock param_name = new TextBlock() { Text = param.Name + ": ", Width = 120, Margin = new Thickness(font_size) };
                    TextBlock param_min_max = new TextBlock
                    {
                        Text = $"[{param.Min_value} - {param.Max_value}]",
                        Margin = new Thickness(font_size)
                    };

                    // Each rebuild starts every parameter at 0, and the control handlers then set
                    // or accumulate into Calculated_value. Values from an earlier build therefore
                    // do not carry over.
                    param.Calculated_value = 0;

                    switch (param.Parameter_value_type)
                    {
                        case GlobalVariables.ApiMessageParameterType.ParameterOptions.Value:

                            stackpanel.RowDefinitions.Add(new RowDefinition());
                            // The control's Name is the parameter name, and the handlers use it to
                            // find the parameter again in Selected_api_message.Parameters.
                            TextBox text_box = new TextBox() { Name = param.Name.ToString(), Margin = new Thickness(font_size) };
                            text_box.TextChanged += Paramter_text_box_text_changed;
                            stackpanel.Children.Add(param_name);
                            stackpanel.Children.Add(text_box);
                            stackpanel.Children.Add(param_min_max);

                            Grid.SetRow(param_name, stackpanel.RowDefinitions.Count - 1);
                            Grid.SetRow(text_box, stackpanel.RowDefinitions.Count - 1);
                            Grid.SetRow(param_min_max, stackpanel.RowDefinitions.Count - 1);

                            Grid.SetColumn(param_name, 0);
                            Grid.SetColumn(text_box, 1);
                            Grid.SetColumn(param_min_max, 2);

                            break;
                        case GlobalVariables.ApiMessageParameterType.ParameterOptions.List:
                            stackpanel.RowDefinitions.Add(new RowDefinition());
                            // Shows the keys of Values. The selection handler stores the int
                            // mapped to the chosen key.
                            ComboBox combo_box = new ComboBox()
                            {
                                ItemsSource = param.Values.Keys,
                                Margin = new Thickness(font_size),
                                Name = param.Name
                            };

                            combo_box.SelectionChanged += Parameter_combo_box_selection_change;

                            // Shares the parameter's name with the combo box, so the check box
                            // handler reaches the same List parameter and sets extend_this_values.
                            // Save then steps the value for each loop.
                            CheckBox extend_param = new CheckBox() { Content = ("Extend this List"), ToolTip = "Select this option to change the selected value for each loop.", Name = param.Name, Margin = new Thickness(font_size)};
                            extend_param.Checked += Paramter_check_box_checke_unchecked;
                            extend_param.Unchecked += Paramter_check_box_checke_unchecked;

                            stackpanel.Children.Add(param_name);
                            stackpanel.Children.Add(combo_box);
                            stackpanel.Children.Add(extend_param);

                            Grid.SetRow(param_name, stackpanel.RowDefinitions.Count - 1);
                            Grid.SetRow(combo_box, stackpanel.RowDefinitions.Count - 1);
                            Grid.SetRow(extend_param, stackpanel.RowDefinitions.Count - 1);

                            Grid.SetColumn(param_name, 0);
                            Grid.SetColumn(combo_box, 1);
                            Grid.SetColumn(extend_param, 2);

                            break;
                        case GlobalVariables.ApiMessageParameterType.ParameterOptions.Bool:
                            stackpanel.RowDefinitions.Add(new RowDefinition());
                            // Toggles bit 0 of Calculated_value through the check box handler.
                            CheckBox check_box = new CheckBox()
                            {
                                Content = param.Name,
                                Name = param.Name,
                                Margin = new Thickness(font_size)
                            };
                            check_box.Checked += Paramter_check_box_checke_unchecked;
                            check_box.Unchecked += Paramter_check_box_checke_unchecked;

                            stackpanel.Children.Add(param_name);
                            stackpanel.Children.Add(check_box);

                            Grid.SetRow(param_name, stackpanel.RowDefinitions.Count - 1);
                            Grid.SetRow(check_box, stackpanel.RowDefinitions.Count - 1);

                            Grid.SetColumn(param_name, 0);
                            Grid.SetColumn(check_box, 1);
                            Grid.SetColumnSpan(check_box, 2);

                            break;
                        case GlobalVariables.ApiMessageParameterType.ParameterOptions.Bitmap:

                            stackpanel.RowDefinitions.Add(new RowDefinition());
                            WrapPanel wrapPanel = new WrapPanel { Margin = new Thickness(font_size) };
                            // Creates one check box per key, all named after the parameter. The
                            // handler turns the key's position into a bit, so the third key sets
                            // value 4.
                            foreach (string check_me in param.Values.Keys)
                            {
                                CheckBox multi_check_box = new CheckBox()
                                {
                                    Content = (check_me),
                                    Name = param.Name,
                                    Margin = new Thickness(font_size),
                                };
                                multi_check_box.Checked += Paramter_check_box_checke_unchecked;
                                multi_check_box.Unchecked += Paramter_check_box_checke_unchecked;
                                wrapPanel.Children.Add(multi_check_box);
                            }

                            stackpanel.Children.Add(param_name);
                            stackpanel.Children.Add(wrapPanel);

                            Grid.SetRow(param_name, stackpanel.RowDefinitions.Count - 1);
                            Grid.SetRow(wrapPanel, stackpanel.RowDefinitions.Count - 1);

                            Grid.SetColumn(param_name, 0);
                            Grid.SetColumn(wrapPanel, 1);
                            Grid.SetColumnSpan(wrapPanel, 2);
                            break;
                        case GlobalVariables.ApiMessageParameterType.ParameterOptions.TimeSpan:

                            stackpanel.RowDefinitions.Add(new RowDefinition());
                            // The handler stores the picked time as whole minutes, so 01:30
                            // becomes 90. The culture is fixed to en-US for the picker's text.
                            TimePicker time_picker = new TimePicker() { Margin = new Thickness(font_size) };
                            time_picker.SelectedTimeChanged += Paramter_time_picker_selected_time_changed;
                            time_picker.Name = param.Name;
                            time_picker.Culture = new System.Globalization.CultureInfo("en-US");
                            time_picker.SelectedTime = new TimeSpan(0, 0, 0);
                            stackpanel.Children.Add(param_name);
                            stackpanel.Children.Add(time_picker);

                            Grid.SetRow(param_name, stackpanel.RowDefinitions.Count - 1);
                            Grid.SetRow(time_picker, stackpanel.RowDefinitions.Count - 1);

                            Grid.SetColumn(param_name, 0);
                            Grid.SetColumn(time_picker, 1);
                            Grid.SetColumnSpan(time_picker, 2);

                            break;

                        case GlobalVariables.ApiMessageParameterType.ParameterOptions.Table:

                            // The first row holds the check box at auto height, and the row added
                            // below gives the grid the remaining space.
                            stackpanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                            // Starts from the parameter's Save_only_changes and sets it when
                            // toggled. Get_param_to_change reads that flag from the message's
                            // first parameter.
                            CheckBox check_box1 = new CheckBox()
                            {
                                Content = "Save only Changes",
                                Name = param.Name,
                                IsChecked = param.Save_only_changes,
                                Margin = new Thickness(font_size)
                            };

                            check_box1.Checked += Paramter_check_box_checke_unchecked;
                            check_box1.Unchecked += Paramter_check_box_checke_unchecked;

                            stackpanel.Children.Add(check_box1);

                            Grid.SetRow(check_box1, stackpanel.RowDefinitions.Count - 1);

                            Grid.SetColumn(check_box1, 0);
                            Grid.SetColumnSpan(check_box1, 3);

                            // Creates new Dynamic Values object
                            Parameters_input = new ObservableCollection<ParametersInput>();
                            // Edits logged for an earlier table are dropped together with its
                            // rows.
                            Parameters_input_changes = new List<ParametersInput>();
                            // fill values for params
                            foreach (KeyValuePair<string, int> value in param.Values)
                            {
                                // Each row starts as a key with its mapped int as text.
                                Parameters_input.Add(new ParametersInput(value.Key, value.Value.ToString()));
                            }

                            // Add existing input fields to so user can change the values.
                            stackpanel.RowDefinitions.Add(new RowDefinition()
                            {
                                Height = new GridLength(1, GridUnitType.Star)
                            });

                            // The grid edits Parameters_input in place through two-way bindings
                            // and grows up to Max_height before it scrolls.
                            DataGrid data_grid = new DataGrid()
                            {
                                ItemsSource = Parameters_input,
                                AutoGenerateColumns = false,
                                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                MaxHeight = Max_height
                            };
                            data_grid.Columns.Add(
                                new DataGridTextColumn()
                                {
                                    Header = "Input Param",
                                    Binding = new System.Windows.Data.Binding("Input_name") { Mode = System.Windows.Data.BindingMode.TwoWay }
                                });
                            data_grid.Columns.Add(
                                new DataGridTextColumn()
                                {
                                    Header = "paramater value",
                                    Binding = new System.Windows.Data.Binding("Input_value") { Mode = System.Windows.Data.BindingMode.TwoWay }
                                });
                            // Every finished cell edit appends to Parameters_input_changes through
                            // DataGrid_RowEditEnding.
                            data_grid.CellEditEnding += DataGrid_RowEditEnding;

                            stackpanel.Children.Add(data_grid);

                            Grid.SetRow(data_grid, stackpanel.RowDefinitions.Count - 1);

                            Grid.SetColumn(data_grid, 0);
                            Grid.SetColumnSpan(data_grid, 3);
                            break;
                        default:
                            break;
                    }

                }
                // A new collection holding just this grid replaces any previous one.
                Command_parameters_list = new ObservableCollection<object>();
                Command_parameters_list.Add(stackpanel);

                Parameters_properties_visibility = Visibility.Visible;
                Save_button_visibility = Visibility.Visible;

            }
            else if (apiMessageCommandType != null && apiMessageCommandType.Result_Values != null &&
                apiMessageCommandType.Result_Values.Count() > 0)
            {
                // The result value names fill the result selector, and the parameter panel is
                // hidden because this message has no parameters.
                Command_results_string = new ObservableCollection<string>(apiMessageCommandType.Result_Values);
                Results_properties_visibility = Visibility.Visible;
                Parameters_properties_visibility = Visibility.Collapsed;

                Save_button_visibility = Visibility.Visible;
            }
            else
            {
                // A message with nothing left to choose can be saved as it is.
                Save_button_visibility = Visibility.Visible;
                Results_properties_visibility = Visibility.Collapsed;
                Api_messages_type_visibility = Visibility.Collapsed;
                Parameters_properties_visibility = Visibility.Collapsed;
            }

            // Set after the controls are built. Their handlers fire later and read this message,
            // and the next list box choice searches its Sub_api_command.
            Selected_api_message = apiMessageCommandType;
        }


        /// <summary>
        /// Stores the int mapped to the chosen key in the parameter whose name matches the combo
        /// box.
        /// </summary>
        private void Parameter_combo_box_selection_change(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo_box = (e.Source as ComboBox);
            GlobalVariables.ApiMessageParameterType parameter_type =
                Selected_api_message.Parameters.Find(param => param.Name == combo_box.Name);

            parameter_type.Calculated_value = parameter_type.Values.First(value => value.Key == combo_box.SelectedItem.ToString()).Value;
        }
        /// <summary>
        /// Stores the picked time as whole minutes. A cleared picker gives empty text that does not
        /// parse, so the time stays zero and 0 is stored.
        /// </summary>
        private void Paramter_time_picker_selected_time_changed(object sender, TimePickerBaseSelectionChangedEventArgs<TimeSpan?> e)
        {
            if (Selected_api_message.Parameters == null) return;
            TimePicker time_picker = (e.Source as TimePicker);
            TimeSpan.TryParse(time_picker.SelectedTime.ToString(), out TimeSpan time);
            Selected_api_message.Parameters.Find(param => param.Name == time_picker.Name).Calculated_value = (int)time.TotalMinutes;
        }
        /// <summary>
        /// Text that is not an integer stores 0.
        /// </summary>
        private void Paramter_text_box_text_changed(object sender, TextChangedEventArgs e)
        {
            TextBox text_box = (e.Source as TextBox);
            GlobalVariables.ApiMessageParameterType param = Selected_api_message.Parameters.Find(param_ => param_.Name == text_box.Name);
            int.TryParse(text_box.Text, out param.Calculated_value);
        }
        /// <summary>
        /// Dispatches on the parameter's type. Bool, Bitmap, Table and the List extend box all use
        /// this handler, and each shares its parameter's name.
        /// </summary>
        private void Paramter_check_box_checke_unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox check_box = (e.Source as CheckBox);
            GlobalVariables.ApiMessageParameterType parameter_type = Selected_api_message.Parameters.Find(param => param.Name == check_box.Name);
            switch (parameter_type.Parameter_value_type)
            {
                case GlobalVariables.ApiMessageParameterType.ParameterOptions.Bool:
                    if (check_box.IsChecked == true)
                    {
                        // Bit 0 is set on check and cleared on uncheck, so a Bool parameter reads
                        // 1 or 0 after its reset to 0.
                        parameter_type.Calculated_value |= 1;
                    }
                    else
                    {
                        parameter_type.Calculated_value &= ~1;
                    }
                    break;
                case GlobalVariables.ApiMessageParameterType.ParameterOptions.Bitmap:
                    // The bit is the key's position. With keys A, B and C, checking C sets bit 2,
                    // adding 4, and unchecking clears only that bit and leaves the others.
                    int bit_position = parameter_type.Values.Keys.ToList().FindIndex(p => p == check_box.Content.ToString());
                    if (check_box.IsChecked == true)
                    {
                        parameter_type.Calculated_value |= (1 << bit_position);
                    }
                    else
                    {
                        parameter_type.Calculated_value &= ~(1 << bit_position);
                    }

                    break;
                case GlobalVariables.ApiMessageParameterType.ParameterOptions.Table:

                    // Checked and Unchecked fire only for true or false, so Value is set here.
                    parameter_type.Save_only_changes = check_box.IsChecked.Value;
                    break;
                case GlobalVariables.ApiMessageParameterType.ParameterOptions.List:
                    parameter_type.extend_this_values = check_box.IsChecked.Value;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Appends a list box named after the owning message and listing its sub message names,
        /// then hooks the selection handler to that new box. Exceptions are swallowed.
        /// </summary>
        public void Add_new_sub_api_message_list_box(List<string> values, string collaction_name)
        {
            try
            {
                List<ListBox> list_boxes = new List<ListBox>(Api_messages_parameters_list_box);

                list_boxes.Add(new ListBox()
                {
                    Name = collaction_name,
                    ItemsSource = values,
                    VerticalAlignment = VerticalAlignment.Top,
                    SelectedItem = new System.Windows.Data.Binding(Selected_api_message_type_string),
                    Margin = new Thickness(5, 0, 5, 0)
                });

                Api_messages_parameters_list_box = list_boxes;
                Api_messages_parameters_list_box[Api_messages_parameters_list_box.Count - 1].SelectionChanged += api_message_list_box_selection_changed;
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Advances the chain from a list box choice, using the last added item. A first choice
        /// continues from Selected_api_message, which is the box's owner right after the box is
        /// added. When a sub message is found by name, its id becomes Api_test_id and
        /// Update_api_messages_lists shows the next step. Without sub messages, the step is shown
        /// with no message.
        /// </summary>
        public void api_message_list_box_selection_changed(object sender, SelectionChangedEventArgs e)
        {
            string selected_item = e.AddedItems[e.AddedItems.Count - 1].ToString();

            // A change to another item in a list box resets the panels and goes back to the
            // message that owns that list box, so the lookup of the new selection starts there.
            if (e.RemovedItems.Count > 0)
            {
                Save_button_visibility = Visibility.Collapsed;
                Results_properties_visibility = Visibility.Collapsed;
                Api_messages_type_visibility = Visibility.Collapsed;
                Parameters_properties_visibility = Visibility.Collapsed;
                GlobalVariables.ApiMessageCommandType top_api_message = Api_messages[Selected_device_type.Device_type, Selected_device_type.Robot_type].Find(api_message => api_message.Api_message_id == Selected_api_message_id);
                // The top-level message is the fallback when no message in the tree has the list
                // box's name.
                Selected_api_message = Find_sub_api_message_owner(top_api_message, (sender as ListBox)?.Name) ?? top_api_message;
            }

            if (Selected_api_message.Sub_api_command != null)
            {
                Api_test_id = Selected_api_message.Sub_api_command.Find(sub_command =>
                                                                        sub_command.Name == selected_item).Api_message_id;
                Command_name = selected_item;

                Update_api_messages_lists(selected_item,
                                          Selected_api_message.Sub_api_command.
                                                Find(api_message => api_message.Name == selected_item));

            }

            else Update_api_messages_lists(selected_item, null);
        }

        /// <summary>
        /// Searches depth-first from message, the message itself included, for the first one whose
        /// Name equals name, and returns null when there is none. Take a tree A with children B and
        /// C, where C has a child D. Searching for "D" checks A, then B and its subtree, then C,
        /// and returns D.
        /// </summary>
        private static GlobalVariables.ApiMessageCommandType Find_sub_api_message_owner(GlobalVariables.ApiMessageCommandType message, string name)
        {
            if (message == null || message.Name == name) return message;
            if (message.Sub_api_command == null) return null;
            foreach (GlobalVariables.ApiMessageCommandType sub_message in message.Sub_api_command)
            {
                GlobalVariables.ApiMessageCommandType found = Find_sub_api_message_owner(sub_message, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Logs the edited row's name with the new cell text. Editing the same row twice logs two
        /// entries, and Get_param_to_change encodes each one in order.
        /// </summary>
        private void DataGrid_RowEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            ParametersInput user = e.Row.Item as ParametersInput;
            Parameters_input_changes.Add(new ParametersInput(user.Input_name, ((e.EditingElement as TextBox)).Text));

        }
        /// <summary>
        /// Builds a TestCommand for one loop from the current form. Ids are parsed with TryParse,
        /// so bad text stores 0. The message chain is stored as three ids: Api_message_id for the
        /// top message, Api_message_type for the last list box choice and Sub_api_message_type for
        /// the bit step-two choice.
        /// </summary>
        private GlobalVariables.TestCommand Get_command_parameters(int loop_id)
        {
            GlobalVariables.TestCommand test_command = new GlobalVariables.TestCommand();

            test_command.Test_id = Test_id;
            int.TryParse(Command_id, out int command_id);
            test_command.Command_id = command_id;
            test_command.Device_id = Selected_device_type.Test_device_id;
            test_command.Loop_id = loop_id;
            test_command.Command_function = selected_command_function;
            test_command.Command_name = Command_name;
            test_command.Api_message_id = Selected_api_message_id;
            test_command.Api_message_type = Api_test_id;
            // The byte cast keeps the low eight bits, so an id of 300 would be stored as 44.
            test_command.Sub_api_message_type = (byte)Selected_api_test_type;
            test_command.Wait_for_result = true;
            test_command.User_message = string.Empty;
            test_command.Image_path = string.Empty;

            // For command 4, Next gives 5 and End gives -1. Any other choice parses
            // Next_command_pass and stores 0 for bad text.
            switch (Selected_next_command_pass)
            {
                case GlobalVariables.NextCommandType.Next:
                    test_command.Pass_next_command = test_command.Command_id + 1;
                    break;
                case GlobalVariables.NextCommandType.End:
                    test_command.Pass_next_command = (-1);
                    break;
                default:
                    int.TryParse(Next_command_pass, out int i);
                    test_command.Pass_next_command = i;
                    break;
            }

            // The fail target is text. For command 4, Next gives "5", End gives "-1", and any
            // other choice copies Next_command_fail unchanged.
            switch (Selected_next_command_fail)
            {
                case GlobalVariables.NextCommandType.Next:
                    test_command.Fail_next_command = (test_command.Command_id + 1).ToString();
                    break;
                case GlobalVariables.NextCommandType.End:
                    test_command.Fail_next_command = "-1";
                    break;
                default:
                    test_command.Fail_next_command = Next_command_fail;
                    break;
            }
            test_command.Pass_user_message = string.Empty;
            test_command.Pass_Image_Path = string.Empty;
            test_command.Fail_user_message = string.Empty;
            test_command.Fail_Image_Path = string.Empty;
            test_command.Internal_command_id = 0;
            test_command.Internal_test_id = Selected_sub_test_id;
            // TryParse writes straight into the command's fields and stores 0 for text that does
            // not parse.
            int.TryParse(Max_communication_retry, out test_command.Max_communication_retry);
            int.TryParse(Command_delay, out test_command.Delay);
            // Encodes the message's parameter values as text; see Get_param_to_change.
            test_command.Parameters = Get_param_to_change();
            test_command.Device_type = Selected_device_type;

            return test_command;
        }

        /// <summary>
        /// Builds the result check for one loop from the result fields. Empty text leaves nullable
        /// targets null, and text that does not parse becomes 0. For Wait_for_value the expected
        /// bounds are copied from the required bounds, so the typed min and max fields are ignored.
        /// </summary>
        private GlobalVariables.TestCommandParam Get_result_parameters(int loop_id)
        {
            GlobalVariables.TestCommandParam test_command_param = new GlobalVariables.TestCommandParam();

            test_command_param.Test_id = Test_id;
            int.TryParse(Command_id, out int command_id);
            test_command_param.Command_id = command_id;
            test_command_param.Result_name = selected_result_name;
            test_command_param.Result_index = Selected_result_index;
            test_command_param.Loop_id = loop_id;

            test_command_param.Required_value_min = null;
            if (Result_min_required_value != string.Empty)
            {
                int.TryParse(Result_min_required_value, out int result_min_required_value);
                test_command_param.Required_value_min = result_min_required_value;
            }

            test_command_param.Required_value_max = null;
            if (Result_max_required_value != string.Empty)
            {
                int.TryParse(Result_max_required_value, out int result_max_required_value);
                test_command_param.Required_value_max = result_max_required_value;
            }

            if (Selected_result_function == GlobalVariables.TestResultFunctions.Wait_for_value)
            {
                // Casting int? to double? keeps null as null and turns 5 into 5.0.
                test_command_param.Min_expected_value = (double?)test_command_param.Required_value_min;
                test_command_param.Max_expected_value = (double?)test_command_param.Required_value_max;
            }
            else
            {
                test_command_param.Min_expected_value = null;
                if (Result_min_value != string.Empty)
                {
                    double.TryParse(Result_min_value, out double result_min_value);
                    test_command_param.Min_expected_value = result_min_value;
                }

                test_command_param.Max_expected_value = null;
                if (Result_max_value != string.Empty)
                {
                    double.TryParse(Result_max_value, out double result_max_value);
                    test_command_param.Max_expected_value = result_max_value;
                }
            }

            test_command_param.Analize_function = Selected_result_analize_function;

            // Empty text leaves these integer fields at whatever the new object started with.
            if (Result_sampling_time != string.Empty) int.TryParse(Result_sampling_time, out test_command_param.Sampling_time);
            if (Result_sampling_count != string.Empty) int.TryParse(Result_sampling_count, out test_command_param.Sampling_number);
            if (Result_sampling_delay != string.Empty) int.TryParse(Result_sampling_delay, out test_command_param.Sampling_delay);

            test_command_param.Sampling_timeout = null;
            if (Result_sampling_timeout != string.Empty)
            {
                int.TryParse(Result_sampling_timeout, out int total_time);
                test_command_param.Sampling_timeout = total_time;
            }

            if (Result_expected_values != string.Empty)
            {
                // Comma-separated values are parsed strictly after empty entries are skipped, so
                // "1,a" throws. A single value falls back to 0 when it does not parse.
                if (Result_expected_values.Contains(','))
                    test_command_param.Expected_values =
                        Result_expected_values.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                else
                {
                    int.TryParse(Result_expected_values, out int expected_value);
                    test_command_param.Expected_values.Add(expected_value);
                }
            }
            return test_command_param;
        }

        /// <summary>
        /// Encodes the parameters to change. For a top-level message named "Bit" it writes the
        /// table rows as "{index:value}" pairs. Other messages with parameters are encoded by
        /// Manager.Get_testing_param_to_change, and anything else gives an empty string.
        /// </summary>
        private string Get_param_to_change()
        {
            GlobalVariables.ApiMessageCommandType api_message = Api_messages[Selected_device_type.Device_type, Selected_device_type.Robot_type].Find(api_message_ =>
                                                                 api_message_.Api_message_id == Selected_api_message_id);

            // A top-level id that matches no message gives no parameters.
            if (api_message == null) return string.Empty;

            if (api_message.Name == "Bit")
            {
                string param = string.Empty;

                // The first parameter's Save_only_changes decides the mode. In changes-only mode,
                // rows a=1 and b=2 with b edited to 7 give "{1:7}", where the index is found by
                // name among the rows. Otherwise every row is written by position, as
                // "{0:...}{1:...}".
                if (Selected_api_message.Parameters[0].Save_only_changes)
                {
                    // find all to position;
                    foreach (ParametersInput input_param in Parameters_input_changes)
                    {
                        int index = Parameters_input.ToList().FindIndex(input => input.Input_name == input_param.Input_name);
                        param += "{" + index + ":" + input_param.Input_value + "}";
                    }
                }
                else
                {
                    for (int i = 0; i < Parameters_input.Count; i++)
                    {
                        param += "{" + i + ":" + Parameters_input[i].Input_value + "}";
                    }
                }

                return (param);
            }
            else if (Selected_api_message != null && Selected_api_message.Parameters != null)
            {
                return Manager.Get_testing_param_to_change(Selected_api_message_id, Selected_api_message);
            }
            else return string.Empty;
        }


    }
}
