/*
 * Backs the visual test designer. Items dropped on the canvas are recognized by the Name of their
 * Path content. Each new test or command item is paired with a fresh Test or TestCommand in a
 * lookup dictionary, and the matching builder control is shown in the properties expander.
 * Selecting an existing item reopens the right builder and passes the item to its view model.
 * Saving checks that a test exists and that a client and project are chosen, then sends all
 * designed tests to the server; a later stored-procedure event reports the result in a message
 * box.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Server;
using Server.Events;
using static Server.GlobalVariables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace RoboTests
{
    public class TestEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Used with the volatile field for the double-checked creation in Instance, so only one
        /// instance is ever built through that property.
        /// </summary>
        private static readonly object lockObj = new object();
        private static volatile TestEditorViewModel instance;
        public static TestEditorViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new TestEditorViewModel();
                        }
                    }
                }
                return instance;
            }
        }

        public RelayCommand Add_sequence_to_sql_server_command { get; set; }

        public RelayCommand<SelectionChangedEventArgs> Selected_client_changed_command { get; set; }

        #region Parameters

        /// <summary>
        /// Static backing fields, so every instance shares the expander state, the shown control
        /// and both selections.
        /// </summary>
        static bool test_property_expender_open;
        public bool Test_property_expender_open
        {
            get { return test_property_expender_open; }
            set { test_property_expender_open = value; On_property_changed("Test_property_expender_open"); }
        }

        static UserControl test_properties_user_control = null;
        public UserControl Test_properties_user_control
        {
            get { return test_properties_user_control; }
            set { test_properties_user_control = value; On_property_changed("Test_properties_user_control"); }
        }

        /// <summary>
        /// The default pair has a null Value; the save check treats that as "no client selected".
        /// </summary>
        static KeyValuePair<ClientType, string> new_test_selected_client;
        public KeyValuePair<ClientType, string> New_test_selected_client
        {
            get { return new_test_selected_client; }
            set { new_test_selected_client = value; On_property_changed("New_test_selected_client"); }
        }


        /// <summary>
        /// The default pair has a null Key; the save check treats that as "no project selected".
        /// </summary>
        static KeyValuePair<Enum, string> new_test_selected_project;
        public KeyValuePair<Enum, string> New_test_selected_project
        {
            get { return new_test_selected_project; }
            set { new_test_selected_project = value; On_property_changed("New_test_selected_project"); }
        }

        #endregion

        public TestEditorViewModel()
        {
            Publisher.Instance.Raise_custom_event += Process_event_core;

            Designer_test_types = new Dictionary<Designer.DesignerItem, Test>();
            Designer_command_types = new Dictionary<Designer.DesignerItem, TestCommand>();
            Test_property_expender_open = false;

            Add_sequence_to_sql_server_command = new RelayCommand(Add_sequence_to_sql_server);
            Selected_client_changed_command = new RelayCommand<SelectionChangedEventArgs>(Selected_client_changed);
            // Both selections start at their defaults, which the save validation reads as "nothing
            // chosen".
            New_test_selected_client = new KeyValuePair<ClientType, string>();
            New_test_selected_project = new KeyValuePair<Enum, string>();
        }

        private void Process_event_core(object sender, BaseEventArgs event_to_process)
        {
            // Only stored-procedure events are handled here; every other event is ignored.
            if (event_to_process is StoredProcedureEvent)
                Handle_stored_procedure_event(event_to_process as StoredProcedureEvent);
        }

        public void Handle_stored_procedure_event(StoredProcedureEvent add_new_test_event)
        {
            // Only the build-test procedure's result is reported. Both the success and the failure
            // message show New_test_id.
            if (add_new_test_event.Stored_procedure_name == "dbo.usp_BuildTest")
            {
                if (add_new_test_event.Success)
                    System.Windows.MessageBox.Show("New Test Added Success : " + add_new_test_event.New_test_id.ToString());
                else
                    System.Windows.MessageBox.Show("New Test Added Faild, Error:" + Environment.NewLine + add_new_test_event.New_test_id.ToString());
            }
        }

        private async void Add_sequence_to_sql_server()
        {
            // The checks run in this order: a designed test, then a client, then a project. The
            // first one that fails shows a dialog and stops the save.
            if (Designer_test_types.Count == 0)
            {
                await Open_message_dialog(GuiVariables.DialogType.Ok, "", "Build a new test", DialogsUserButton.None, DialogsUserButton.None, System.Windows.Visibility.Collapsed);
                return;
            }
            if (New_test_selected_client.Value == null)
            {
                await Open_message_dialog(GuiVariables.DialogType.Ok, "", "Select Client", DialogsUserButton.None, DialogsUserButton.None, System.Windows.Visibility.Collapsed);
                return;
            }
            if (New_test_selected_project.Key == null)
            {
                await Open_message_dialog(GuiVariables.DialogType.Ok, "", "Select Project", DialogsUserButton.None, DialogsUserButton.None, System.Windows.Visibility.Collapsed);
                return;
            }
            // Client and project go to the server as their enum hash codes, which are derived from
            // their underlying values.
            int client = New_test_selected_client.Key.GetHashCode();
            int project = New_test_selected_project.Key.GetHashCode();
            // Every designed test is sent, in the dictionary's value order; commands are not
            // passed separately here.
            Manager.Insert_new_test(Designer_test_types.Values.ToList(), client, project);
        }

        private void Selected_client_changed(SelectionChangedEventArgs selection_changed_event_args)
        {
            Dictionary<Enum, string> project = new Dictionary<Enum, string>();
            // This needs at least one newly selected item of type KeyValuePair<ClientType,
            // string>. If the selection was cleared, AddedItems is empty and indexing it throws.
            ClientType client_type = ((KeyValuePair<ClientType, string>)selection_changed_event_args.AddedItems[0]).Key;
            // The project choice is reset so that a project from the previous client is not kept.
            New_test_selected_project = new KeyValuePair<Enum, string>();
            // None, Dashboard and any other client type leave the project list empty.
            switch (client_type)
            {
                case ClientType.None:
                default:
                    break;
                // Enum.GetValues returns an array of the enum's own type, so the cast succeeds.
                // Each member is added with its name as its display text.
                case ClientType.Robotools:
                    ((IEnumerable<RobotoolsProjectType>)Enum.GetValues(typeof(RobotoolsProjectType))).
                        Cast<RobotoolsProjectType>().ToList().ForEach(proj => project.Add(proj, proj.ToString()));
                    break;
                case ClientType.Robotests:
                    ((IEnumerable<RobotestsProjectType>)Enum.GetValues(typeof(RobotestsProjectType))).
                        Cast<RobotestsProjectType>().ToList().ForEach(proj => project.Add(proj, proj.ToString()));
                    break;
                case ClientType.Dashboard:
                    break;
            }
            // Projects gets a copy of the dictionary built above.
            Projects = new Dictionary<Enum, string>(project);
        }

        public void New_item_droped(Designer.DesignerItem designer_item)
        {
            // The item's content has to be a Path. Otherwise the as-cast yields null and reading
            // Name throws.
            string designer_item_name = (designer_item.Content as System.Windows.Shapes.Path).Name;
            {
                switch (designer_item_name)
                {
                    // A new test opens the expander, creates and registers a fresh Test and shows
                    // the test builder. The return skips the command setup below.
                    case "Robot_new_test":
                        {
                            Test_property_expender_open = true;
                            Selected_designer_item = designer_item;
                            Selected_test = new Test();
                            Designer_test_types.Add(designer_item, Selected_test);
                            TestBuilderViewModel.Instance.Init_variables();
                            Test_properties_user_control = new TestBuilderUserControl();
                            return;
                        }
                    case "Robot_new_command":
                        {
                            // A command can only be dropped after at least one test exists.
                            if (Designer_test_types.Count == 0)
                            {
                                System.Windows.MessageBox.Show("Add new test first");
                                return;
                            }
                        }
                        break;
                    // Items with any other name are ignored.
                    default:
                        return;
                }
                // This is reached only for a new command. Dictionary.Add throws if the same
                // designer item is registered twice.
                Test_property_expender_open = true;
                Selected_designer_item = designer_item;
                Selected_command = new TestCommand();
                Selected_result = new TestCommandParam();
                Designer_command_types.Add(designer_item, Selected_command);
                CommandBuilderViewModel.Instance.Init_variables();
                Test_properties_user_control = new CommandBuilderUserControl();
            }
        }

        public void Selected_item_change(Designer.DesignerItem designer_item)
        {
            // The item becomes the selected one before the switch, even when its name matches
            // neither case.
            string designer_item_name = (designer_item.Content as System.Windows.Shapes.Path).Name;
            Selected_designer_item = designer_item;
            switch (designer_item_name)
            {
                case "Robot_new_test":
                    {
                        Test_property_expender_open = true;
                        // A new builder control is created on every selection, and only then is
                        // the view model given the item to load.
                        Test_properties_user_control = new TestBuilderUserControl();
                        TestBuilderViewModel.Instance.Selected_test_changed(designer_item);
                        return;
                    }
                case "Robot_new_command":
                    break;
                default:
                    return;
            }
            // This is reached only for command items, which reopen the command builder with the
            // selected item.
            Test_property_expender_open = true;
            Test_properties_user_control = new CommandBuilderUserControl();
            CommandBuilderViewModel.Instance.Selected_command_changed(designer_item);

        }

        public void Test_parameters_change()
        {
        }
    }
}
