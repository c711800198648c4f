/*
 * Grades the outcome of one executed test command by checking each of its parameters' results
 * against their expectations, then sets the command's state so the runner knows whether to
 * continue or stop. The rule used for a parameter depends on the device type, then the command
 * function, then the API message name or production procedure type. Several results come from
 * shared static state instead of the parameter itself: a response flag, the button the user
 * pressed, the built-in test flag and the current production procedure event. These have to
 * reflect the command just run before this is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Server
{
	public static partial class Testing
	{
		/// <summary>
		/// Returns early without touching Command_state when the test is canceled or the command is
		/// skipped; otherwise every path, including any exception, ends with a new Command_state.
		/// </summary>
		private static void Analyze_command_results(GlobalVariables.TestCommand command)
		{
			try
			{
				if(Current_test.Test_state == GlobalVariables.TestState.Canceled)
				{
					Current_test.Test_fail_reason = "Test Canceled";
					return;
				}

				// A skipped command keeps its parameters' previous Result_state values.
				if(command.Command_state == GlobalVariables.TestState.Skip) return;

				// Parameters are graded in order and the loop stops at the first failure, so later
				// parameters keep whatever Result_state they held before.
				foreach (GlobalVariables.TestCommandParam res in command.Test_param_list)
				{
					// Defaulting to Pass means device types and functions with no matching case
					// below (Gsm, or an unlisted command function) leave the parameter passing.
					res.Result_state = GlobalVariables.TestState.Pass;
					if (res.Result_values == null)
					{
						res.Result_state = GlobalVariables.TestState.Fail;
						break;
					}

					switch (command.Device_type.Device_type)
					{
						case GlobalVariables.DeviceType.Ate:
						case GlobalVariables.DeviceType.Docking_station:
							// These devices are judged only by whether a response arrived, not by
							// the value returned.
							res.Result_state = Get_response ? GlobalVariables.TestState.Pass : GlobalVariables.TestState.Fail;
							break;
						case GlobalVariables.DeviceType.Mulitimeter:
							// Range check fails outside the inclusive bounds, e.g. min 10, max 20,
							// value 25 fails and 20 passes; exact-value check truncates the result
							// to int first, so 3.7 is looked up as 3.
							if((res.Result_function == GlobalVariables.TestResultFunctions.Between_Thresholds && (res.Result_values < res.Min_expected_value || res.Result_values > res.Max_expected_value))
							   || (res.Result_function == GlobalVariables.TestResultFunctions.Equal_to_value && !res.Expected_values.Contains((int)res.Result_values)))
							{
								res.Result_state = GlobalVariables.TestState.Fail;
							}
							else
							{
								res.Result_state = GlobalVariables.TestState.Pass;
							}
							break;
						case GlobalVariables.DeviceType.Gsm:
							break;
						case GlobalVariables.DeviceType.Robot:
						default:
							switch (command.Command_function)
							{
								case GlobalVariables.CommandFunctions.Sub_test:
									// A sub-test passes only if the nested test run finished
									// successfully.
									if(command.Internal_test_result == GlobalVariables.TestState.Finish_Success)
										res.Result_state = GlobalVariables.TestState.Pass;
									else
										res.Result_state = GlobalVariables.TestState.Fail;

									break;

								case GlobalVariables.CommandFunctions.User_message:
								case GlobalVariables.CommandFunctions.User_question:
									// Passes only when the pressed button's text equals the
									// command's OK button text exactly.
									if(User_selected_button == command.Ok_button_text)
										res.Result_state = GlobalVariables.TestState.Pass;
									else
										res.Result_state = GlobalVariables.TestState.Fail;
									break;

								case GlobalVariables.CommandFunctions.Api:
									// Cases are chosen by the message name the manager resolves
									// for this API id and device type; unknown names fall through
									// to Fail.
									switch (Manager.Get_api_message_id(command.Api_message_id, command.Device_type.Device_type))
									{
										case "Bit":
											if(Bit_test_pass)
											{
												res.Result_state = GlobalVariables.TestState.Pass;
												// The result values are replaced with a message list
												// so the stored result explains the built-in test
												// outcome.
												res.Result_values = new List<string>{"Test Pass"};
											}
											else
											{
												res.Result_state = GlobalVariables.TestState.Fail;
												res.Result_values = GlobalVariables.Bit_errors_messages;
											}
											break;
										case "Robot_configuration":
										case "Automatic_operation":
										case "Eeprom_param_get_default":
										case "Eeprom_param_get":
										case "Telemetry":
											if((res.Result_function == GlobalVariables.TestResultFunctions.Between_Thresholds && (res.Result_values < res.Min_expected_value || res.Result_values > res.Max_expected_value))
											   || (res.Result_function == GlobalVariables.TestResultFunctions.Equal_to_value && !res.Expected_values.Contains((int)res.Result_values)))
											{
												res.Result_state = GlobalVariables.TestState.Fail;
											}
											else
											{
												res.Result_state = GlobalVariables.TestState.Pass;
											}
											break;

										case "Miscellaneous":
										case "A2d":
											// Unlike the group above, the range check here applies
											// only when at least one bound is set, so with both
											// bounds null the parameter passes under
											// Between_Thresholds.
											if(((res.Result_function == GlobalVariables.TestResultFunctions.Between_Thresholds) && (res.Min_expected_value != null || res.Max_expected_value != null) && (res.Result_values < res.Min_expected_value || res.Result_values > res.Max_expected_value))
											   || (res.Result_function == GlobalVariables.TestResultFunctions.Equal_to_value && !res.Expected_values.Contains((int)res.Result_values)))
											{
												res.Result_state = GlobalVariables.TestState.Fail;
											}
											else
											{
												res.Result_state = GlobalVariables.TestState.Pass;
											}
											break;

										case "Sleep":
										case "Factory_default":
										case "Eeprom_param_set":
											if(Get_response) res.Result_state = GlobalVariables.TestState.Pass;
											else res.Result_state = GlobalVariables.TestState.Fail;
											break;
										case "Eeprom_string_get":
											if(res.Input_mask != null && res.Input_mask != string.Empty)
											{
												// A mask pattern that is not a valid regular
												// expression throws here, which the catch below
												// turns into Finish_Fail.
												Regex reg = new Regex(res.Input_mask);
												if(reg.IsMatch(res.Result_values)) res.Result_state = GlobalVariables.TestState.Pass;
												else res.Result_state = GlobalVariables.TestState.Fail;
											}
											else
											{
												if(res.Result_values != null) res.Result_state = GlobalVariables.TestState.Pass;
												else res.Result_state = GlobalVariables.TestState.Fail;
											}
											break;
										case "Mow_motor":
										case "drive_motor":
											if(res.Result_values != null) res.Result_state = GlobalVariables.TestState.Pass;
											else res.Result_state = GlobalVariables.TestState.Fail;
											break;
										default:
											res.Result_state = GlobalVariables.TestState.Fail;
											break;
									}

									break;

								case GlobalVariables.CommandFunctions.Save_configuration_parameter:
									// A result of -1 marks a failed save; any other value passes.
									if(res.Result_values == -1) res.Result_state = GlobalVariables.TestState.Fail;
									else res.Result_state = GlobalVariables.TestState.Pass;
									break;

								case GlobalVariables.CommandFunctions.Production_procedures:
									// Grading depends on the shared production procedure event,
									// not on the command itself.
									switch (Production_procedure_test_event.Production_procedures_type)
									{
										case GlobalVariables.ProductionProceduresType.Pause:
										case GlobalVariables.ProductionProceduresType.Input:
											if(res.Input_mask != null && res.Input_mask != string.Empty)
											{
												Regex reg = new Regex(res.Input_mask);
												if(reg.IsMatch(res.Result_values)) res.Result_state = GlobalVariables.TestState.Pass;
												else
												{
													res.Result_state = GlobalVariables.TestState.Fail;
													// Only this failure path records a fail reason on
													// the current test.
													Current_test.Test_fail_reason = "Invalid input";
												}

											}
											else
											{
												if(res.Result_values != null) res.Result_state = GlobalVariables.TestState.Pass;
												else res.Result_state = GlobalVariables.TestState.Fail;
											}
											break;
										case GlobalVariables.ProductionProceduresType.Restart_simulation:
										case GlobalVariables.ProductionProceduresType.Test_motors:
										case GlobalVariables.ProductionProceduresType.Sonar_test:
										case GlobalVariables.ProductionProceduresType.Install_coil:
										case GlobalVariables.ProductionProceduresType.Set_clear_dock:
										case GlobalVariables.ProductionProceduresType.Set_clear_heater:
										case GlobalVariables.ProductionProceduresType.Set_clear_grass_detect:
											// These procedures pass only when the result is
											// exactly true.
											if(res.Result_values == true) res.Result_state = GlobalVariables.TestState.Pass;
											else res.Result_state = GlobalVariables.TestState.Fail;
											break;
										default:
											res.Result_state = GlobalVariables.TestState.Fail;
											break;
									}
									break;
							}
							break;
					}
					if(res.Result_state == GlobalVariables.TestState.Fail)
					{
						break;
					}
				}

				// Any failed parameter fails the command; a next-command value of -1 (compared
				// here in its text form) means there is nowhere to go, so the whole test finishes
				// instead of branching.
				if(command.Test_param_list.Find(res => res.Result_state == GlobalVariables.TestState.Fail) != null)
				{
					if (command.Fail_next_command == (-1).ToString()) command.Command_state = GlobalVariables.TestState.Finish_Fail;
					else command.Command_state = GlobalVariables.TestState.Fail;
				}
				else
				{
					// With no failures, a pass target of -1 ends the test successfully; otherwise
					// execution continues to the next command.
					if (command.Pass_next_command == -1) command.Command_state = GlobalVariables.TestState.Finish_Success;
					else command.Command_state = GlobalVariables.TestState.Pass;
				}
			}
			catch(Exception ex)
			{
				// Any exception during grading, such as a bad regex pattern or a null
				// expected-value list, ends the test as failed.
				command.Command_state = GlobalVariables.TestState.Finish_Fail;
			}
		}
	}
}
