/*
 * Picks the diagnostic test command that runs after a finished one, and ends or repeats the test
 * when the flow runs out. handle_diagnostic_find_next_command reads the finished command's state,
 * which Ignor_fail mode forces to Pass or Finish_Success. It shows the pass or fail message and
 * points Current_test.Current_command at the pass or fail target, filtered by Loop_id when loops
 * are counted. When no target applies it calls Finish_diagnostic_test, which stops Test_time,
 * saves through Save_test_results and Save_erp_results, then either starts another loop or sends
 * the end message and publishes the result. Check_for_internal_command runs a nested command after
 * its delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Server.API;
using Server.Events;

namespace Server
{
    static public partial class Testing
    {
        #region [-->Privates Methods<--]

        /// <summary>
        /// Any exception thrown in here is caught below and not rethrown, so the caller gets no
        /// error and Current_command may be left unchanged.
        /// </summary>
        private static async Task handle_diagnostic_find_next_command(GlobalVariables.TestCommand command)
        {
            try
            {
                // Cancellation overrides the command's own result, so the switch below routes to
                // Finish_diagnostic_test with Canceled.
                if (Test_canceled)
                    command.Command_state = GlobalVariables.TestState.Canceled;

                GlobalVariables.TestState test_state = command.Command_state;

                // In Ignor_fail mode the real result is ignored, so the Fail branch is never
                // taken: a Pass_next_command of -1 marks the end of the flow and finishes with
                // success, and any other value is treated as Pass. The !Test_canceled check keeps
                // a cancel from being turned into a pass.
                if (Current_test.Test_mode == GlobalVariables.TestMode.Ignor_fail && !Test_canceled)
                {
                    if (command.Pass_next_command == -1)
                        test_state = GlobalVariables.TestState.Finish_Success;
                    else
                        test_state = GlobalVariables.TestState.Pass;
                }

                switch (test_state)
                {
                    // For Skip, a Pass_next_command of -1 marks the last command of a loop. With
                    // Required_loops 3 and Loop_index 1, Loop_index becomes 2 and the flow
                    // restarts from that loop's first command, without calling
                    // Finish_diagnostic_test and so without saving results. At Loop_index 3 the
                    // test finishes with success.
                    case GlobalVariables.TestState.Skip:
                        {
                            if (command.Pass_next_command == -1)
                            {
                                if (Current_test.Required_loops > Current_test.Loop_index)
                                {
                                    Current_test.Loop_index += 1;
                                    Current_test.Current_command = Find_first_command(loop_id: Current_test.Loop_index);
                                }
                                else
                                    await Finish_diagnostic_test(GlobalVariables.TestState.Finish_Success);
                            }
                            else
                            {
                                // The button is Ok only when both the message and the image path
                                // are non-empty; otherwise it is None. A null value also differs
                                // from string.Empty and counts as present.
                                GlobalVariables.DialogsUserButton user_button = (command.Pass_user_message != string.Empty && command.Pass_Image_Path != string.Empty) ? GlobalVariables.DialogsUserButton.Ok : GlobalVariables.DialogsUserButton.None;

                                await Send_test_message_event(command.Pass_user_message, command.Pass_Image_Path, GlobalVariables.DialogsUserButton.Ok, user_button);

                                // Unlike the Pass branch, Skip always filters by Loop_id, even
                                // when loops are not counted. Find returns null when no command
                                // matches.
                                Current_test.Current_command = Current_test.Test_commands.Find(next_command => next_command.Command_id == command.Pass_next_command && next_command.Loop_id == Current_test.Loop_index);
                            }
                        }
                        break;

                    case GlobalVariables.TestState.Pass:
                        {
                            GlobalVariables.DialogsUserButton user_button = (command.Pass_user_message != string.Empty && command.Pass_Image_Path != string.Empty) ? GlobalVariables.DialogsUserButton.Ok : GlobalVariables.DialogsUserButton.None;

                            await Send_test_message_event(command.Pass_user_message, command.Pass_Image_Path, GlobalVariables.DialogsUserButton.Ok, user_button);

                            // A Required_loops of -1 or 0 means commands are matched by id alone,
                            // and the first one in list order wins.
                            if (Current_test.Required_loops == -1 || Current_test.Required_loops == 0)
                                Current_test.Current_command = Current_test.Test_commands.Find(next_command => next_command.Command_id == command.Pass_next_command);
                            else
                                Current_test.Current_command = Current_test.Test_commands.Find(next_command => next_command.Command_id == command.Pass_next_command && next_command.Loop_id == Current_test.Loop_index);
                        }
                        break;

                    // Fail_next_command is a string that holds either a plain command id or a
                    // complex string that maps error ids to next commands.
                    case GlobalVariables.TestState.Fail:
                        int next_command_id;
                        GlobalVariables.DialogsUserButton user_button1 = (command.Fail_user_message != string.Empty && command.Fail_Image_Path != string.Empty) ? GlobalVariables.DialogsUserButton.Ok : GlobalVariables.DialogsUserButton.None;

                        if (int.TryParse(command.Fail_next_command, out next_command_id))
                        {
                            await Send_test_message_event(command.Fail_user_message, command.Fail_Image_Path, GlobalVariables.DialogsUserButton.Ok, user_button1);

                            // With a plain id, the fail message goes out before the lookup, and
                            // the lookup uses the same loop filter as the Pass branch.
                            Current_test.Current_command = Current_test.Test_commands.Find(next_command => next_command.Command_id == next_command_id && (Current_test.Required_loops == -1 || Current_test.Required_loops == 0 || next_command.Loop_id == Current_test.Loop_index));
                        }
                        else
                        {
                            List<GlobalVariables.DBComplexStringParse> db_complex_string = new List<GlobalVariables.DBComplexStringParse>();
                            // The conversion result replaces the empty list created on the line
                            // above.
                            db_complex_string = GlobalFunctions.Convert_db_complex_string_to_list(command.Fail_next_command);
                            bool test_end = true;

                            // Each range pairs error ids in range1 with next command ids in range2
                            // by position, and the first listed error id found in
                            // Bit_test_errors_bit wins. For example, range1 [4, 7], range2 [20,
                            // 21] and an active error 7 give index 1, so the next id is 21.
                            // FindIndex returns the first occurrence, so a repeated error id maps
                            // to its first position.
                            foreach (var range in db_complex_string)
                            {
                                foreach (var errorId in range.range1)
                                {
                                    if (GlobalVariables.Bit_test_errors_bit.Contains(errorId))
                                    {
                                        next_command_id = range.range2[range.range1.FindIndex(a => a == errorId)];
                                        Current_test.Current_command = Current_test.Test_commands.Find(next_command => next_command.Command_id == next_command_id && (Current_test.Required_loops == -1 || Current_test.Required_loops == 0 || next_command.Loop_id == Current_test.Loop_index));
                                        test_end = false;
                                        break;
                                    }
                                }

                                // Leaves the outer loop too once a match has set the next command.
                                if (!test_end)
                                    break;
                            }

                            // If none of the listed errors is active, the test ends with
                            // Finish_Fail. No fail message is sent here, because
                            // Finish_diagnostic_test sends its own end message.
                            if (test_end)
                            {
                                await Finish_diagnostic_test(GlobalVariables.TestState.Finish_Fail);
                                return;
                            }

                            // On this path the button order differs from the other calls: the
                            // computed button is passed third and Cancel fourth.
                            await Send_test_message_event(command.Fail_user_message, command.Fail_Image_Path, user_button1, GlobalVariables.DialogsUserButton.Cancel);
                        }

                        break;

                    // Only Finish_Success passes test_state, which Ignor_fail may have forced. In
                    // the two cases below, test_state always equals Command_state. Any other
                    // state, such as InProgress, falls through the switch and does nothing.
                    case GlobalVariables.TestState.Finish_Success:
                        await Finish_diagnostic_test(test_state);
                        break;

                    case GlobalVariables.TestState.Finish_Fail:
                        await Finish_diagnostic_test(command.Command_state);
                        break;

                    case GlobalVariables.TestState.Canceled:
                        await Finish_diagnostic_test(command.Command_state);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the step timer and saves the results, then either starts another loop or shows the
        /// end message to the operator. An exception is logged and fails a test that was not cancelled.
        /// </summary>
        private async static Task Finish_diagnostic_test(GlobalVariables.TestState test_state)
        {
            try
            {
                // Only this header line is sent as the diagram text with the end message.
                string test_tree = "Test Diagram:" + Environment.NewLine;
                string end_message = string.Empty;
                string end_image_path = string.Empty;

                // The timer is stopped before Test_run_time is read, so the time spent saving is
                // not counted.
                Test_time.Stop();

                // Test_state is set before saving, so Save_erp_results reports P or F from it.
                Current_test.Test_state = test_state;
                Current_test.Test_run_time = Test_time.Elapsed;
                // When saving a success fails, test_state takes Current_test.Test_state, which
                // Save_erp_results sets to Finish_Fail. If only the database insert fails,
                // Test_state is still Finish_Success from the assignment above. A failed save
                // after a fail or a cancel changes nothing.
                if (!Save_test_results() && test_state == GlobalVariables.TestState.Finish_Success)
                    test_state = Current_test.Test_state;

                switch (test_state)
                {
                    case GlobalVariables.TestState.Finish_Success:
                        {
                            // Another loop starts when Required_loops is -1, when loops remain, or
                            // when Total_test_time is still under Required_time. For example, with
                            // Required_loops 2, Loop_index 2 and 5 of 10 required minutes elapsed,
                            // the test still loops. Results are saved on every pass through this
                            // method.
                            if ((Current_test.Required_loops == -1 || Current_test.Required_loops > Current_test.Loop_index) ||
                                 Current_test.Total_test_time.Elapsed < Current_test.Required_time)
                            {
                                // Stopwatch.Start resumes without resetting, so the next
                                // Test_run_time also includes earlier loops.
                                Test_time.Start();
                                Current_test.Test_state = GlobalVariables.TestState.InProgress;
                                Current_test.Loop_index += 1;

                                Current_test.Current_command = Find_first_command(loop_id: Current_test.Loop_index);

                                // Cycle_index counts only top-level runs, never sub-test runs.
                                if (!Is_sub_test)
                                {
                                    Current_test.Cycle_index += 1;
                                }

                                // The early return skips the end message, the cancel reset and the
                                // result publish, which happen only at the true end of the test.
                                return;
                            }
                            else
                            {
                                // Total_test_time is stopped only here, on the final success.
                                Current_test.Total_test_time.Stop();

                                // The end message and image come from the command that led to the
                                // finish.
                                end_message = Current_test.Current_command.Pass_user_message;
                                end_image_path = Current_test.Current_command.Pass_Image_Path;
                            }
                        }
                        break;

                    case GlobalVariables.TestState.Finish_Fail:
                        {
                            end_message = Current_test.Current_command.Fail_user_message;
                            end_image_path = Current_test.Current_command.Fail_Image_Path;
                        }
                        break;

                    case GlobalVariables.TestState.Canceled:
                        {
                            // Cancel publishes its own result event, with empty texts and
                            // Ok/Cancel buttons. end_message stays empty, so the message sent
                            // below is blank.
                            Manager.Publish(new TestResultEvent(Current_test, string.Empty, string.Empty, GlobalVariables.DialogsUserButton.Ok, GlobalVariables.DialogsUserButton.Cancel, false, false), new_task: false);
                        }
                        break;
                }
                await Send_test_message_event(end_message, end_image_path, GlobalVariables.DialogsUserButton.Ok, GlobalVariables.DialogsUserButton.None, test_tree);

                // The flag is cleared so that the next test does not start out cancelled.
                if (test_state == GlobalVariables.TestState.Canceled)
                    Test_canceled = false;

                #region [--> Publish test result detail to MMI <--]
                // Sub-tests neither update the test tree nor publish result details.
                if (!Is_sub_test)
                {
                    Update_test_tree(Current_test.Current_command, false);
                    Manager.Publish(new UpdateTestResultEvent(Current_test, Current_test.Current_command, Current_test.Current_command.Current_param, Is_sub_test), new_task: true);
                }
                #endregion
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex);
                // A cancel is kept as it is, and any other state becomes Finish_Fail.
                if (Current_test.Test_state != GlobalVariables.TestState.Canceled)
                    Current_test.Test_state = GlobalVariables.TestState.Finish_Fail;
            }
        }

        /// <summary>
        /// Results are written only for Trial runs that are not sub-tests; every other case returns
        /// true without saving. The method returns true only when every enabled save reports
        /// success.
        /// </summary>
        private static bool Save_test_results()
        {
            bool save_to_priority_result = true;
            bool save_to_db_result = true;
            bool save_to_file_result = true;

            if (Current_test.Test_mode == GlobalVariables.TestMode.Trial && !Is_sub_test)
            {
                // ERP is saved first, so an ERP failure has already set Test_state to Finish_Fail
                // in the Test object that is then passed to the database insert.
                if (Current_test.Update_ERP)
                    save_to_priority_result = Save_erp_results();

                if (Current_test.Save_to_db)
                    save_to_db_result = Manager.Insert_client_test_result(new List<GlobalVariables.Test>() { Current_test });
            }
            if (save_to_priority_result & save_to_db_result & save_to_file_result)
                return true;
            else
                return false;
        }

        private static bool Save_erp_results()
        {
            // A new dictionary is built on each call, so the Add calls below never meet keys from
            // an earlier save; Dictionary.Add throws on a duplicate key.
            Priority_robot_info = new Dictionary<API.PriorityAPI.RobotInfoType, string>();

            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.Robot, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Robot_serial]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.PRD, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.PRD]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.MainboardSN, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Mainboard_serial]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.BatterySN, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Battery_serial]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.Model, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Model]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.SwVersion, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Software_version]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.MainboardVersion, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Mainboard_version]);
            // Date is formatted as day, month and two-digit year. The TimeSpan format gives hours
            // and minutes without a separator, so 14:05 becomes "1405".
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.Date, DateTime.Now.Date.ToString("ddMMyy"));
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.Time, DateTime.Now.TimeOfDay.ToString("hhmm"));
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.Spare1, Current_test.Robot_type.ToString());
            // Spare2 and Spare3 are sent only when the part info holds a brand or software id.
            if (Priority_part_info.ContainsKey(API.PriorityAPI.PartInfoType.Brand_id))
                Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.Spare2, Priority_part_info[API.PriorityAPI.PartInfoType.Brand_id].ToString());
            if (Priority_part_info.ContainsKey(API.PriorityAPI.PartInfoType.Software_id))
                Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.Spare3, Priority_part_info[API.PriorityAPI.PartInfoType.Software_id].ToString());
            // Client type and app version are joined with no separator.
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.Spare4, Manager.Client_type.ToString() + Manager.App_version);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.Spare5, Current_test.Test_name);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.BLEVer, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Ble_software_version]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.DSSWVer, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Ds_software_version]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.MonitorSWMain, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Monitor_software_version]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.MonitorSWTest, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Monitor_software_version_test]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.UISWMain, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Ui_software_version]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.UISWTest, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Ui_software_version_test]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.DockingStation, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Ds_serial]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.DSMACAddress, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Ds_mac_adress]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.SIMID, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.Sim_id]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.IMEI, Production_robot_parameters[GlobalVariables.ProductionRobotParameters.IMEI]);
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.TestFailResult, Current_test.Test_fail_reason);
            // Only Finish_Success reports "P"; every other state reports "F".
            Priority_robot_info.Add(API.PriorityAPI.RobotInfoType.TestResult, (Current_test.Test_state == GlobalVariables.TestState.Finish_Success) ? "P" : "F");

            // The reply is read as key=value entries. The first entry's value "0" means success,
            // and on failure the second entry's value is the reason. Split('=')[1] takes the text
            // between the first and second '='.
            List<string> Set_robot_info_details = PriorityAPI.Set_robot_info_details(Current_test.Robot_info.Robot_serial_number, Priority_robot_info, 5000);
            bool Save_erp_result = Set_robot_info_details[0].Split('=')[1] == "0";

            if (!Save_erp_result)
            {
                // The test is marked failed and the reason stored here; Finish_diagnostic_test
                // then reads this state when the save returns false.
                Current_test.Test_state = GlobalVariables.TestState.Finish_Fail;
                Current_test.Test_fail_reason = "Save to Priority Failed, Fail reason: " + Set_robot_info_details[1].Split('=')[1];
                Manager.Publish(new UserMessageEvent("Save test result", "Save to Priority Failed.", null), new_task: false);
            }

            return Save_erp_result;
        }

        /// <summary>
        /// An Internal_command_id of 0 means there is no nested command. Otherwise the first
        /// command with that id is found by id alone, without the loop filter, and is run after
        /// waiting its Delay, with true as the second argument.
        /// </summary>
        private async static Task Check_for_internal_command(GlobalVariables.TestCommand command)
        {
            if (command.Internal_command_id != 0)
            {
                GlobalVariables.TestCommand command1 = Current_test.Test_commands.Find(internal_command => internal_command.Command_id == command.Internal_command_id);
                await Task.Delay(command1.Delay);
                await Test_command_performe(command1, true);
            }
        }
        #endregion

    }
}
