/*
 * Turns test command results into tree rows that are published to the UI and, for non-null
 * results, kept on the current test, and drives the polling waits for user dialogs, production
 * procedure results and BIT results. The waits loop on shared Manager flags every 20 or 50 ms and
 * end when other code clears the flag, when Test_canceled is set, or when the cancellation token
 * fires. Run_bit_internal_command hands a message to Waiting_for_bit_result through
 * Current_bit_user_message and the Execute_bit_internal_command flag, and that loop may then show
 * a dialog and wait for it. User_response_ready closes each dialog wait by storing the chosen
 * button, and may cancel the test or fake an OK press on the robot.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Protobuf.Collections;
using System.Diagnostics;

namespace Server
{
    public static partial class Testing
    {
        /// <summary>
        /// Publishes one tree row for each parameter of the command, picking a branch by the shape
        /// of its Result_values.
        /// </summary>
        static void Update_test_tree(GlobalVariables.TestCommand command, bool command_end = false)
        {
            try
            {
                // A canceled test publishes no rows at all.
                if (Current_test.Test_state == GlobalVariables.TestState.Canceled) return;
                List<GlobalVariables.TestCommandParam> test_param_list = command.Test_param_list;
                // If no test matches the id, Find returns null and the property access throws; the
                // catch below swallows it, so no rows are published.
                string test_name = GlobalVariables.Test_list.Find(test => test.Test_id == command.Test_id).Test_name;
                GlobalVariables.TestTreeType test_tree_row;
                // The tests visibility comes from First_diagnostic_test, while the calibrations
                // visibility comes from Current_test.
                bool show_in_tests = First_diagnostic_test.Show_in_tests;
                bool show_in_calibrations = Current_test.Show_in_calibrations;

                foreach (GlobalVariables.TestCommandParam test_param in test_param_list)
                {
                    // A parameter without a result gets a row with an empty value, which is
                    // published but not added to Current_test.Test_tree.
                    if (test_param.Result_values == null)
                    {
                        test_tree_row = new GlobalVariables.TestTreeType(command.Test_id, test_param.Command_id, test_param.Result_index, command.Command_state, test_name, command.Command_name, test_param.Result_name, "", test_param.Min_expected_value.ToString(), test_param.Max_expected_value.ToString());
                        test_tree_row.Response_time = test_param.Response_time;
                        Manager.Publish(new Server.Events.UpdateTestTreeEvent(test_tree_row, Current_test.Loop_index, false, show_in_tests, show_in_calibrations, command_end, Current_test), false);
                    }
                    else if (test_param.Result_values.GetType().IsGenericType)
                    {
                        // A generic collection result is joined one item per line; for example, a
                        // list {1, 2} becomes "1", newline, "2" once the trailing newline is
                        // trimmed.
                        string result_values = string.Empty;
                        foreach (var item in test_param.Result_values)
                        {
                            result_values += item.ToString() + Environment.NewLine;
                        }
                        if (result_values.EndsWith(Environment.NewLine)) result_values = result_values.Remove(result_values.Length - 2);
                        // The joined string replaces the collection, so a later call on the same
                        // parameter takes the scalar branch.
                        test_param.Result_values = result_values;
                        test_tree_row = new GlobalVariables.TestTreeType(command.Test_id, test_param.Command_id, test_param.Result_index, command.Command_state, test_name, command.Command_name, test_param.Result_name, test_param.Result_values.ToString(), test_param.Min_expected_value.ToString(), test_param.Max_expected_value.ToString());
                        test_tree_row.Response_time = test_param.Response_time;
                        Current_test.Test_tree.Add(test_tree_row);
                        Manager.Publish(new Server.Events.UpdateTestTreeEvent(test_tree_row, Current_test.Loop_index, false, show_in_tests, show_in_calibrations, command_end, Current_test), false);
                    }
                    else
                    {
                        string min_value, max_value;
                        // Required limits, when set, replace the expected ones in the row; for
                        // example, Required_value_min 5 with an expected minimum of 3 shows "5".
                        min_value = test_param.Required_value_min.HasValue ? test_param.Required_value_min.ToString() : test_param.Min_expected_value.ToString();
                        max_value = test_param.Required_value_max.HasValue ? test_param.Required_value_max.ToString() : test_param.Max_expected_value.ToString();
                        test_tree_row = new GlobalVariables.TestTreeType(command.Test_id, test_param.Command_id, test_param.Result_index, command.Command_state, test_name, command.Command_name, test_param.Result_name, test_param.Result_values.ToString(), min_value, max_value);
                        test_tree_row.Response_time = test_param.Response_time;
                        Current_test.Test_tree.Add(test_tree_row);
                        Manager.Publish(new Server.Events.UpdateTestTreeEvent(test_tree_row, Current_test.Loop_index, false, show_in_tests, show_in_calibrations, command_end, Current_test), false);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public static async Task Send_test_message_event(string message, string image_path = null, GlobalVariables.DialogsUserButton ok_button_text = GlobalVariables.DialogsUserButton.Ok, GlobalVariables.DialogsUserButton cancel_button_text = GlobalVariables.DialogsUserButton.Cancel, string test_tree_string = null, List<GlobalVariables.TestTreeType> test_tree = null)
        {
            // Turns literal backslash-n sequences from message text into real line breaks.
            message = message?.Replace("\\n", Environment.NewLine);
            // If both the message and the image are null or empty, nothing is published and there
            // is no wait.
            if ((message != null && message != string.Empty) || (image_path != null && image_path != string.Empty))
            {
                if (!Is_sub_test) Manager.Publish(new Server.Events.TestResultEvent(Current_test, message, image_path, ok_button_text, cancel_button_text, false, false), false);
                else
                {
                    // For a sub test, the state is set to InProgress only while the event is
                    // published and is then restored.
                    var state = Current_test.Test_state;
                    Current_test.Test_state = GlobalVariables.TestState.InProgress;
                    Manager.Publish(new Server.Events.TestResultEvent(Current_test, message, image_path, ok_button_text, cancel_button_text, false, false), false);
                    Current_test.Test_state = state;
                }

                // Waits only when at least one button is shown; with both buttons None the call
                // returns right after publishing.
                if (ok_button_text != GlobalVariables.DialogsUserButton.None || cancel_button_text != GlobalVariables.DialogsUserButton.None) await Waiting_for_user_resonse();
            }
        }

        public async static Task Waiting_for_user_resonse()
        {
            try
            {
                // The flag is set before the loop; User_response_ready or a test cancel clears it.
                Manager.Wait_for_user_response = true;
                while (Manager.Wait_for_user_response)
                {
                    await Task.Delay(20);
                    // Resets the robot's sleep counter on every 20 ms tick, so the robot stays
                    // awake while the user decides.
                    Manager.Robot_api.Robot_reset_sleep_counter(0);
                    // A cancellation throws here; the empty catch ends the wait without passing
                    // the exception on.
                    Cancellation_token.ThrowIfCancellationRequested();
                    if (Test_canceled)
                    {
                        Manager.Wait_for_user_response = false;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public static void Production_procedure_end(Server.Events.ProductionProcedureTestEvent production_procedures)
        {
            // Only stores the event; Wait_for_production_procedure_result is not cleared here.
            Production_procedure_test_event = production_procedures;
        }

        /// <summary>
        /// The flag is not set here, so the caller must set Wait_for_production_procedure_result
        /// before awaiting; a null time_out waits with no limit.
        /// </summary>
        public async static Task Waiting_for_production_procedure_result(int? time_out = null)
        {
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Restart();
                while (Manager.Wait_for_production_procedure_result)
                {
                    Cancellation_token.ThrowIfCancellationRequested();
                    // The time_out is in milliseconds and is checked about every 50 ms; for
                    // example, 3000 leaves the loop on the first check after 3 s.
                    if (time_out.HasValue && stopwatch.ElapsedMilliseconds > time_out)
                    {
                        break;
                    }
                    await Task.Delay(50);
                    if (Test_canceled)
                    {
                        Manager.Wait_for_production_procedure_result = false;
                    }
                }

                // Clears the flag on a timeout or a normal exit, but not when the token throws.
                Manager.Wait_for_production_procedure_result = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Prefers the entry with the same Message_id in the current command's internal list,
        /// filling its empty fields from the incoming message; otherwise the incoming message is
        /// used as is.
        /// </summary>
        public static void Run_bit_internal_command(GlobalVariables.BITUserMessage bit_user_message)
        {
            if (Current_test.Current_command.internal_bit_command != null)
            {
                Current_bit_user_message = Current_test.Current_command.internal_bit_command.Find(bum => bum.Message_id == bit_user_message.Message_id);
                if (Current_bit_user_message != null)
                {
                    if (Current_bit_user_message.Message == null || Current_bit_user_message.Message == "") Current_bit_user_message.Message = bit_user_message.Message;
                    if (Current_bit_user_message.Image_path == null || Current_bit_user_message.Image_path == "") Current_bit_user_message.Image_path = bit_user_message.Image_path;
                    if (Current_bit_user_message.OK_button_text == GlobalVariables.DialogsUserButton.None) Current_bit_user_message.OK_button_text = bit_user_message.OK_button_text;
                    if (Current_bit_user_message.Cancel_button_text == GlobalVariables.DialogsUserButton.None) Current_bit_user_message.Cancel_button_text = bit_user_message.Cancel_button_text;
                    // An Internal_command_id of 0 means that no internal command is run.
                    if (Current_bit_user_message.Internal_command_id == 0) Current_bit_user_message.Internal_command_id = bit_user_message.Internal_command_id;
                }
                else Current_bit_user_message = bit_user_message;
            }
            else Current_bit_user_message = bit_user_message;
            // Raising this flag is what makes the Waiting_for_bit_result loop act on
            // Current_bit_user_message.
            Execute_bit_internal_command = true;
        }

        public async static Task Waiting_for_bit_result(int? time_out = null)
        {
            try
            {
                // Reset for each wait, so that Bit_time_out_reached reports only this call.
                Manager.Bit_time_out_reached = false;
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Restart();
                while (Manager.Wait_for_bit_result)
                {
                    Cancellation_token.ThrowIfCancellationRequested();
                    if (time_out.HasValue && stopwatch.ElapsedMilliseconds > time_out)
                    {
                        // A timeout fails the BIT, records an error text and leaves the loop.
                        GlobalVariables.Bit_errors_messages.Add("Failed due to timeout");
                        Bit_test_pass = false;
                        Manager.Bit_time_out_reached = true;
                        break;
                    }
                    if (Execute_bit_internal_command)
                    {
                        Logger.Log.InfoFormat("Bit Message Analyze - Testing - Internal Command: {0}, Show message: {1}, user message: {2}", Current_bit_user_message.Internal_command_id, Current_bit_user_message.Show_message, Current_bit_user_message.Message);
                        if (Current_bit_user_message.Internal_command_id != 0)
                        {
                            // Clears Get_response before the internal command is run; the command
                            // is found by id among the current test's commands.
                            Get_response = false;
                            await Test_command_performe(Current_test.Test_commands.Find(command => command.Command_id == Current_bit_user_message.Internal_command_id), true);
                        }
                        if (Current_bit_user_message.Show_message) await Send_test_message_event(Current_bit_user_message.Message, Current_bit_user_message.Image_path, Current_bit_user_message.OK_button_text, Current_bit_user_message.Cancel_button_text, null, null);
                        else User_response_ready(GlobalVariables.DialogsUserButton.Ok);
                        Logger.Log.Info("Bit Message Analyze - Testing - User_response_ready!");
                        // Cleared after handling, so each message is acted on once.
                        Execute_bit_internal_command = false;
                    }
                    await Task.Delay(50);
                    if (Test_canceled)
                    {
                        Manager.Wait_for_bit_result = false;
                    }
                }

                // Clears the flag on a timeout or a normal exit, but not when the token throws.
                Manager.Wait_for_bit_result = false;
            }
            catch (Exception)
            {

            }
        }

        public static void User_response_ready(GlobalVariables.DialogsUserButton user_selected_button)
        {
            // The button is stored before the wait flag is cleared, so it is already set when a
            // waiting loop resumes.
            User_selected_button = user_selected_button;
            Manager.Wait_for_user_response = false;

            // Cancel stops the test only if the current command allows it; otherwise, and for any
            // other button besides OK during a BIT wait, the call only ends the dialog wait.
            if (user_selected_button == GlobalVariables.DialogsUserButton.Cancel && Current_test.Current_command.Is_cancel_button_stop_test)
            {
                Test_canceled = true;
            }
            else if (Manager.Wait_for_bit_result && user_selected_button == GlobalVariables.DialogsUserButton.Ok)
            {
                // Looks up the index of "button_ok" in the FakeButtonPressType enum and sends it
                // as a byte to simulate the press.
                Manager.Robot_fake_button_press((byte)Manager.Get_index_of_enum_value("FakeButtonPressType", "button_ok", ""));
            }
        }
    }
}
