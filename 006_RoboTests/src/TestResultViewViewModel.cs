/*
 * Holds the test results screen: it turns a Test into grid rows and a column of shapes on a
 * designer canvas, then keeps those rows and dialogs in step with events raised during the run.
 * Build_Test_view makes one TestResultModel per command parameter, following sub test commands
 * into the referenced tests. It wraps the rows in the ListCollectionView the grid binds to. The
 * constructor subscribes Process_event_core to Publisher, which passes each event by type to a
 * handler that opens or closes dialogs, rewrites the matching row, selects and scrolls
 * Results_datagrid and colours the background when the top-level test ends. Row commands restart
 * the run through TestPropertiesViewModel from the chosen command, and Select_enabled_command
 * copies row enable flags back into the selected test.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Data;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using System.Runtime.CompilerServices;
using log4net;
using RoboTests.Properties;
using System.Windows.Media.Media3D;
using Server;
using System.Windows.Media.Animation;
using Prism.Events;
using static Server.GlobalVariables;
using Server.Events;
using RoboTests.Models;
using RoboTests.Designer;

namespace RoboTests
{
    /// <summary>
    /// Reached through Instance, but the constructor is public, and every construction adds one
    /// more Publisher subscription.
    /// </summary>
    class TestResultViewViewModel : ViewModelBase
    {   
        /// <summary>
        /// volatile, so a thread that sees a non-null instance in the unlocked check below also
        /// sees a fully constructed object.
        /// </summary>
        private static volatile TestResultViewViewModel instance;
        private static object lockObj = new object();

        public static TestResultViewViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        // Checked again under the lock so that two threads that both passed the
                        // outer check do not each build an instance.
                        if (instance == null)
                        {
                            instance = new TestResultViewViewModel();
                        }
                    }
                }

                return instance;
            }
        }

        public RelayCommand<SelectionChangedEventArgs> Selected_bit_changed_command { get; set; }
        public RelayCommand<TestResultModel> Start_single_test_command { get; set; }
        public RelayCommand<TestResultModel> Start_from_command { get; set; }
        public RelayCommand<TestResultModel> Ignor_fail_command { get; set; }
        public RelayCommand<SelectionChangedEventArgs> Selected_result_changed_command { get; set; }

        /// <summary>
        /// Static like most backing fields below, so the value is shared by every instance of the
        /// class; _test_results, bit_tests_list, test_view and selected_data_grid_row are per
        /// instance.
        /// </summary>
        static RoboTests.Designer.DesignerCanvas test_structure;
        public RoboTests.Designer.DesignerCanvas Test_structure
        {
            get { return test_structure; }
            set
            {
                test_structure= value;
                On_property_changed("Test_structure");
            }
        }

        /// <summary>
        /// Row source for the grid; it is null until Build_Test_view runs, and handlers and
        /// Clear_results_view index into it.
        /// </summary>
        private ObservableCollection<TestResultModel> _test_results;

        /// <summary>
        /// View over _test_results; it is replaced, not refreshed, whenever the rows are rebuilt or
        /// cleared.
        /// </summary>
        private static ListCollectionView test_results;
        public ListCollectionView Test_results
        {
            get { return test_results; }
            set
            {
                test_results = value;
                On_property_changed("Test_results");
            }
        }

        private static string results_grid_background;
        public string Results_grid_background
        {
            get { return results_grid_background; }
            set
            {
                results_grid_background = value;
                On_property_changed("Results_grid_background");
            }
        }


        private static string bit_test_state;
        public string Bit_test_state
        {
            get { return bit_test_state; }
            set
            {
                bit_test_state = value;
                On_property_changed("Bit_test_state");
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

        /// <summary>
        /// Set only by Clear_results_view in this class, so that must run before a BIT result
        /// arrives, because the handler calls AddRange on it.
        /// </summary>
        private List<BIT> bit_tests_list;
        public List<BIT> Bit_tests_list
        {
            get { return bit_tests_list; }
            set
            {
                bit_tests_list = value;
                On_property_changed("Bit_tests_list");
            }
        }

        private static BIT selected_bit_results;
        public BIT Selected_bit_results
        {
            get { return selected_bit_results; }
            set
            {
                selected_bit_results = value;
                On_property_changed("Selected_bit_results");
            }
        }

        /// <summary>
        /// Scratch list that Find_all_sub_tests recreates and get_sub_test appends to.
        /// </summary>
        private List<Test> Sub_tests;


        private ObservableCollection<TestResultModel> test_view;
        public ObservableCollection<TestResultModel> Test_view
        {
            get { return test_view; }
            set
            {
                test_view = value;
                On_property_changed("Test_view");
            }
        }

        /// <summary>
        /// Assigned from outside; Handle_update_test_result_event selects and scrolls through it,
        /// so it must be set before update events arrive.
        /// </summary>
        public System.Windows.Controls.DataGrid Results_datagrid;

        private TestResultModel selected_data_grid_row;
        public TestResultModel Selected_data_grid_row
        {
            get
            {
                return selected_data_grid_row;
            }
            set
            {
                selected_data_grid_row = value;
                On_property_changed("Selected_data_grid_row");
            }
        }

        private int counter;

        /// <summary>
        /// Holds the row matched by the latest update event.
        /// </summary>
        TestResultModel test_result_model { get; set; }




        public TestResultViewViewModel()
        {
            // Every Publisher event comes here; the update and programming handlers move their
            // work onto the application dispatcher.
            Publisher.Instance.Raise_custom_event += new EventHandler<BaseEventArgs>(Process_event_core);

            // The false argument is MVVM Light's keepTargetAlive flag, so these commands do not
            // hold this view model strongly.
            Selected_bit_changed_command = new RelayCommand<SelectionChangedEventArgs>(Selected_bit_changed, false);
            Start_single_test_command = new RelayCommand<TestResultModel>(Start_single_test, false);
            Start_from_command = new RelayCommand<TestResultModel>(Start_from, false);
            Ignor_fail_command = new RelayCommand<TestResultModel>(Ignor_fail, false);

            // #00FFFFFF has alpha 00, a fully transparent background; Build_Test_view and
            // Clear_results_view restore the same value.
            Results_grid_background = "#00FFFFFF";

            // The capture controls are shown only outside production projects and only when the
            // EnableCaptureDevice setting is on.
            Project_type_visibility = ViewModelBase.Project_type != RobotestsProjectType.Production && RoboTests.Properties.Settings.Default.EnableCaptureDevice ? Visibility.Visible : Visibility.Collapsed;

            Test_structure = new RoboTests.Designer.DesignerCanvas();

            counter = 0;
        }

        /// <summary>
        /// Checked in order and only the first matching type is handled; events of any other type
        /// are ignored.
        /// </summary>
        private void Process_event_core(object sender, BaseEventArgs event_to_process)
        {
            if (event_to_process is TestResultEvent)
            {
                Handle_test_result_event(event_to_process as TestResultEvent);
            }
            else if (event_to_process is BitTestResultsEvent)
            {
                Handle_bit_test_result_event(event_to_process as BitTestResultsEvent);
            }
            else if (event_to_process is ProductionProcedureTestEvent)
            {
                Handle_production_procedure_test_event(event_to_process as ProductionProcedureTestEvent);
            }
            else if (event_to_process is UpdateTestResultEvent)
            {
                Handle_update_test_result_event(event_to_process as UpdateTestResultEvent);
            }
            else if (event_to_process is UpdateProgressBarEvent)
            {
                Handle_update_progress_bar_event(event_to_process as UpdateProgressBarEvent);
            }
            else if (event_to_process is ProgrammingResponseEvent)
            {
                Handle_programming_response_event(event_to_process as ProgrammingResponseEvent);
            }
        }

        private void Handle_update_test_result_event(UpdateTestResultEvent update_test_result_event)
        {
            // The body runs on the UI thread because it changes rows bound to the grid and the
            // grid itself.
            Application.Current.Dispatcher.Invoke(async () =>
            {
                // Any state other than InProgress means the command is done, so the dialog is
                // closed first.
                if (update_test_result_event.Command.Command_state != TestState.InProgress)
                {
                    await Close_message_dialog();
                }
                List<TestResultModel> test_result_model_list;
                // Rows expanded from a sub test carry the parent test and command ids set in
                // Add_test_to_view, so they match on command id plus both parent ids. Top-level
                // rows match on command id alone. The parameter id then picks one row among those.
                if(update_test_result_event.Test.Parrent_test_id != 0 || update_test_result_event.Test.Parrent_command_id != 0)
                {
                    test_result_model_list = _test_results.ToList().FindAll(result => result.Command.Test_command_id == update_test_result_event.Command.Test_command_id 
                    && result.Test.Parrent_test_id == update_test_result_event.Test.Parrent_test_id && result.Test.Parrent_command_id == update_test_result_event.Test.Parrent_command_id);
                    test_result_model = test_result_model_list.Find(result => result.Command_param.TestCommandParamID == update_test_result_event.Param.TestCommandParamID);
                }
                else 
                {
                    test_result_model_list = _test_results.ToList().FindAll(result => result.Command.Test_command_id == update_test_result_event.Command.Test_command_id);
                    test_result_model = test_result_model_list.Find(result => result.Command_param.TestCommandParamID == update_test_result_event.Param.TestCommandParamID);
                }
                

                // No row matches when, for example, the event is for a command that
                // Add_test_to_view skipped, such as DELAY_IN_MS.
                if (test_result_model == null) return;

                test_result_model.Command = update_test_result_event.Command;
                test_result_model.Command_param = update_test_result_event.Param;
                // Found by reference, so this is the position of the row just updated.
                int index = _test_results.ToList().FindIndex(a => a == test_result_model);
                // Scrolls ten rows past the selected one, clamped to the last row: with 25 rows,
                // index 3 scrolls to 13, while index 20 gives 30 ≥ 25 and so 24.
                int scolling_index = (((index+10)) >= _test_results.Count ? _test_results.Count - 1 : index+10);

                // Only the top-level test's final state ends the run; sub test events never call
                // Test_end.
                if (!update_test_result_event.Is_subtest && update_test_result_event.Test.Test_state == TestState.Finish_Fail)
                    Test_end(false);
                else if (!update_test_result_event.Is_subtest && update_test_result_event.Test.Test_state == TestState.Finish_Success)
                    Test_end(true);

                Results_datagrid.SelectedItem = Results_datagrid.Items[index];
                // Layout is forced so the grid has arranged the new selection before
                // ScrollIntoView runs.
                Results_datagrid.UpdateLayout();
                Results_datagrid.ScrollIntoView(Results_datagrid.Items[scolling_index]);
            }
            );
        }

        /// <summary>
        /// While the test is in progress the message shows in a custom dialog, with a progress bar
        /// only when both button values are 0. Any finished or cancelled state records the stop
        /// time and closes the dialog.
        /// </summary>
        private async void Handle_test_result_event(TestResultEvent diagnostic_test_result_event)
        {
            if(diagnostic_test_result_event.Test.Test_state == TestState.InProgress)
            {
                Visibility progressbar_visibility = diagnostic_test_result_event.Ok_button_text != 0 || diagnostic_test_result_event.Cancel_button_text != 0 ? Visibility.Collapsed : Visibility.Visible;
                await Open_message_dialog(GuiVariables.DialogType.Custom, "TEST", diagnostic_test_result_event.User_message, diagnostic_test_result_event.Ok_button_text, diagnostic_test_result_event.Cancel_button_text, progressbar_visibility);
            }
            else if (diagnostic_test_result_event.Test.Test_state == TestState.Finish_Success || diagnostic_test_result_event.Test.Test_state == TestState.Finish_Fail
                || diagnostic_test_result_event.Test.Test_state == TestState.Canceled)
            {
                TestPropertiesViewModel.Instance.Update_stop_time();
                await Close_message_dialog();
            }
        }

        /// <summary>
        /// Selects the new BIT and appends it to Bit_tests_list; the local list shadows the
        /// _test_results field and only wraps that one item for AddRange.
        /// </summary>
        private void Handle_bit_test_result_event(BitTestResultsEvent bit_result_event)
        {
            Selected_bit_results = bit_result_event.BIT;
            List<BIT> _test_results = new List<BIT>();
            _test_results.Add(bit_result_event.BIT);
            Bit_tests_list.AddRange(_test_results);
        }

        /// <summary>
        /// Acts only at Init with a non-empty message. Input types ask the operator for text and
        /// hand it back through Manager.Production_procedure_end. Tone types show a Cancel-only
        /// dialog with a progress bar and report nothing from here. Other types are ignored.
        /// </summary>
        private async void Handle_production_procedure_test_event(ProductionProcedureTestEvent production_procedure_test_event)
        {
            switch (production_procedure_test_event.Production_procedures_type)
            {
                case ProductionProceduresType.Input:
                case ProductionProceduresType.OPERATOR_REPEAT:
                    if (production_procedure_test_event.Production_procedure_state == ProductionProcedureState.Init && production_procedure_test_event.User_message != null && production_procedure_test_event.User_message != string.Empty)
                    {
                        string result = await Open_input_dialog("TEST", production_procedure_test_event.User_message);
                        production_procedure_test_event.Result = result;
                        Manager.Production_procedure_end(production_procedure_test_event);
                    }
                    break;

                case ProductionProceduresType.PRODUCE_A_TONE:
                case ProductionProceduresType.PRODUCE_A_TONE_OPER:
                    if (production_procedure_test_event.Production_procedure_state == ProductionProcedureState.Init && production_procedure_test_event.User_message != null && production_procedure_test_event.User_message != string.Empty)
                    {
                        await Open_message_dialog(GuiVariables.DialogType.Custom, "TEST", production_procedure_test_event.User_message, DialogsUserButton.None, DialogsUserButton.Cancel, Visibility.Visible);
                    }
                    break;

                default:
                    break;
            }
        }

        private void Handle_update_progress_bar_event(UpdateProgressBarEvent update_progress_bar_event)
        {
            // Refreshes the open dialog's text and progress percent, keeping a Cancel button.
            Update_message_dialog("TEST", update_progress_bar_event.Message, 0, DialogsUserButton.Cancel, Visibility.Visible, Visibility.Collapsed, false, update_progress_bar_event.Status_bar_percent);
        }

        private async void Handle_programming_response_event(ProgrammingResponseEvent programming_response_event)
        {
            // Closes the current dialog and waits 500 ms before any failure dialog opens; a
            // successful response only closes.
            await Application.Current.Dispatcher.Invoke( async () =>
            {
                await Close_message_dialog();
                await Task.Delay(500);
                if (!programming_response_event.Success)
                {
                    await Open_message_dialog(GuiVariables.DialogType.Ok, "TEST", programming_response_event.Message, 0, 0, Visibility.Collapsed);
                }
            }
            );
        }

        public void Selected_bit_changed(SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
            }
        }

        /// <summary>
        /// Start_single_test, Start_from and Ignor_fail differ only in the TestMode passed; each
        /// starts at the row's command id and loop id.
        /// </summary>
        public void Start_single_test(TestResultModel selected_row)
        {
            TestPropertiesViewModel.Instance.Start_test(TestMode.Single_command, start_command: selected_row.Command.Command_id, loop_id:selected_row.Command.Loop_id);
        }

        public void Start_from(TestResultModel selected_row)
        {
            TestPropertiesViewModel.Instance.Start_test(TestMode.Start_from, start_command: selected_row.Command.Command_id, loop_id: selected_row.Command.Loop_id);
        }

        public void Ignor_fail(TestResultModel selected_row)
        {
            TestPropertiesViewModel.Instance.Start_test(TestMode.Ignor_fail, start_command: selected_row.Command.Command_id, loop_id: selected_row.Command.Loop_id);
        }

        /// <summary>
        /// Starts from a transparent background, a fresh row list and a fresh canvas. It adds one
        /// shape per direct sub test of running_test, then the rows, and finally wraps the rows in
        /// a new view.
        /// </summary>
        public void Build_Test_view(Test running_test)
        {
            string loop_group_name = String.Empty;
            string current_loop_name = String.Empty;
            string result_loop_name = String.Empty;
            Results_grid_background = "#00FFFFFF";
            _test_results = new ObservableCollection<TestResultModel>();
            Test_structure = new RoboTests.Designer.DesignerCanvas();

            foreach (Test test in running_test.Sub_tests)
            {
                Add_shape_to_test_structure(test);
            }
            Add_test_to_view(running_test);

            Test_results = new ListCollectionView(_test_results);
            return;
        }

        /// <summary>
        /// Commands go in loop order and then by command id, so all loop 1 rows come before loop 2
        /// rows. Sub test commands recurse with this command's Test_id and Command_id as parent
        /// ids. Flow commands (quit, go-to, delay, loop, counter) produce no row, and every other
        /// command produces one row per parameter.
        /// </summary>
        private void Add_test_to_view(Test running_test, int parrent_test_id = 0, int parrent_command_id = 0)
        {
            foreach (var command in running_test.Test_commands.OrderBy(a => a.Loop_id).ThenBy(b => b.Command_id))
            {
                // Each command's Device_id must match a device in running_test.Devices; otherwise
                // Find returns null and reading Device_name throws.
                var device_name = running_test.Devices.Find(device => device.Test_device_id == command.Device_id).Device_name;

                switch (command.Command_function)
                {
                    case CommandFunctions.Sub_test:
                        // First throws if All_tests has no key with the command's
                        // Internal_test_id.
                        Add_test_to_view(new Test(All_tests.First(test => test.Key.Test_id == command.Internal_test_id).Key), command.Test_id, command.Command_id);
                        break;
                    case CommandFunctions.QUIT_ALL:
                    case CommandFunctions.GO_TO_COMMAND:
                    case CommandFunctions.GO_TO_COMMAND_BASED_ON_BOOL:
                    case CommandFunctions.DELAY_IN_MS:
                    case CommandFunctions.ADD_LOOP:
                    case CommandFunctions.BEGIN_COUNTER:
                        break;
                    default:
                        foreach (var param in command.Test_param_list)
                        {
                            TestResultModel model = new TestResultModel();
                            model.Test = running_test;
                            // model.Test is the same running_test object for every row from this
                            // call, so the parent ids land on that shared object; zero ids leave
                            // top-level tests untouched.
                            if (parrent_test_id != 0) model.Test.Parrent_test_id = parrent_test_id;
                            if(parrent_command_id != 0) model.Test.Parrent_command_id = parrent_command_id;
                            model.Command = new TestCommand(command);
                            model.Command_param = new TestCommandParam(param);
                            model.Result_index = param.Result_index;
                            // A parameter with Loop_id 2 in a test needing 3 loops gives "Loop 2
                            // of 3"; the group name joins it to the test name with no separator,
                            // such as "MainLoop 2 of 3".
                            model.Loop_number = "Loop " + param.Loop_id.ToString() + " of " + running_test.Required_loops.ToString();
                            model.Result_status = "Init";
                            model.Loop_group_name = running_test.Test_name + model.Loop_number;
                            _test_results.Add(model);
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the canvas item whose Name is the converted test name plus the test id and
        /// rewrites its second text block, the loop caption row built in
        /// Add_shape_to_test_structure.
        /// </summary>
        private void Mark_running_test_structure(TestResultModel test_result_model)
        {
            foreach (DesignerItem item in Test_structure.Children)
            {
                if(item.Name == (Server.GlobalFunctions.Convert_string_to_enum_item(test_result_model.Test_name) + test_result_model.Test_id.ToString()))
                {
                    ((item.Content as Grid).Children[1] as TextBlock).Text = "Loop " + test_result_model.Loop_number;
                }
            }
        }

        /// <summary>
        /// Builds a DesignerItem whose grid stacks the test name, a "Loop 1 of N" caption and a
        /// 100×100 path styled by the Robot_test_DragThumb resource.
        /// </summary>
        private void Add_shape_to_test_structure(Test running_test)
        {
            // Test_structure must already sit in a ContentControl inside a DesignerCanvas;
            // otherwise this is null and reading ActualWidth throws.
            RoboTests.Designer.DesignerCanvas designer_canvas = (((Test_structure.Parent as ContentControl).Parent) as RoboTests.Designer.DesignerCanvas);
            
            DesignerItem _designer_item = new DesignerItem();
            double margin = 5;
            double width = designer_canvas.ActualWidth;
            double height = designer_canvas.ActualHeight;
            Brush current_fill = Brushes.Blue;
            double shape_width = 100;
            double shape_height = 100;

            Grid grid = new Grid { HorizontalAlignment = HorizontalAlignment.Center };
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());

            TextBlock textBlock = new TextBlock() { Text = running_test.Test_name, Margin = new Thickness(margin) };
            TextBlock textBlock2 = new TextBlock() { Text = "Loop 1 of " + running_test.Required_loops.ToString(), Margin = new Thickness(margin)};
            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path()
            {
                Height = shape_height,
                Width = shape_width,
                Fill = current_fill,
                Style = (Style)Application.Current.Resources["Robot_test_DragThumb"]
            };
            grid.Children.Add(textBlock);
            grid.Children.Add(textBlock2);
            grid.Children.Add(path);

            Grid.SetRow(textBlock, 0);
            Grid.SetRow(textBlock2, 1);
            Grid.SetRow(path, 2);
            
            _designer_item.Content = grid;
            _designer_item.HorizontalAlignment = HorizontalAlignment.Center;
            // Stacks items vertically: the first sits at 50, the second at 50 + 1×150 = 200, the
            // third at 350.
            Canvas.SetTop(_designer_item, 50 +(Test_structure.Children.Count * (shape_height + 50)));
            Test_structure.Children.Add(_designer_item);
        }

        private void Test_end(bool pass)
        {
            // Light green (#FF90EE90) on pass, light red (#FFFF6A6A) on fail, before the run is
            // finished in TestPropertiesViewModel.
            Results_grid_background = pass ? "#FF90EE90" : "#FFFF6A6A";
            TestPropertiesViewModel.Instance.Finish_test();
        }

        public void Open_relevant_exspender(int loop_id)
        {
            
        }

        /// <summary>
        /// Build_Test_view must have run, since the loop reads _test_results. Every row goes back
        /// to Init with empty values and response time, and the grid gets a new view over the same
        /// rows.
        /// </summary>
        public void Clear_results_view()
        {
            Bit_tests_list=new List<BIT>();
            Results_grid_background = "#00FFFFFF";
            for (int i = 0; i < _test_results.Count; i++)
            {
                _test_results[i].Result_status = "Init";
                _test_results[i].Result_values = "";
                _test_results[i].Response_time = "";
            }
            Test_results = new ListCollectionView(_test_results);
            Task.Delay(50);
            counter = 0;
        }

        /// <summary>
        /// Copies each row's enable flag to the selected test's command with the same command and
        /// loop ids; a command with several parameters is written once per row, so its last row
        /// wins. Any disabled row switches the test to Start_from mode. A row with no matching
        /// command makes Find return null and the assignment throw.
        /// </summary>
        public void Select_enabled_command()
        {
            foreach (var param in _test_results)
            {
                // Rows expanded from a sub test belong to another test's commands.
                if (param.Test.Test_id != TestPropertiesViewModel.Selected_test.Test_id) continue;
                TestPropertiesViewModel.Selected_test.Test_commands.Find(comm => comm.Command_id == param.Command.Command_id && comm.Loop_id == param.Command.Loop_id).Command_enable = param.Command.Command_enable;
                if(param.Command.Command_enable == false)
                {
                    TestPropertiesViewModel.Selected_test.Test_mode = TestMode.Start_from;
                }
            }
            
        }

        /// <summary>
        /// Returns the optional starting test plus every nested sub test, sorted by Test_id; a sub
        /// test referenced more than once appears once per reference.
        /// </summary>
        private List<Test> Find_all_sub_tests(Test test, bool include_this_test)
        {
            Sub_tests = new List<Test>();
            if (include_this_test) Sub_tests.Add(test);
            get_sub_test(test);
            Sub_tests = Sub_tests.OrderBy(i => i.Test_id).ToList();

            return Sub_tests;
        }

        private void get_sub_test(Test test)
        {
            // A non-zero Internal_test_id marks a sub test command, and only its loop 1 entry is
            // followed.
            foreach (TestCommand command in test.Test_commands.FindAll(command => (command.Internal_test_id != 0) && (command.Loop_id == 1)))
            {
                Test sub_test = All_tests.First(_test => _test.Key.Test_id == command.Internal_test_id).Key;
                if (sub_test != null)
                {
                    // Recursing before adding puts deeper sub tests into the list ahead of their
                    // parent, though the sort in Find_all_sub_tests reorders them.
                    get_sub_test(sub_test);
                    Sub_tests.Add(sub_test);
                }
            }
        }
    }
}
