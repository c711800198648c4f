/*
 * Carries out one step of a test run against the robot, the test rig, the multimeter or the
 * docking station, and reports success only through the shared Get_response flag.
 * Test_command_performe repeats the step up to the command's retry limit. On each pass it picks a
 * branch by device type, then by command function, then by the message name that
 * Manager.Get_api_message_id returns for the command's numeric id. Parameter bytes come from
 * command.Parameters through Convert_db_complex_string_to_list, and many branches call
 * Check_for_internal_command around the device request. Shared static state such as Current_test,
 * Priority_part_info, Production_robot_parameters and Programming_result is read and replaced
 * along the way. A sub-test command swaps Current_test while it runs the sub-test through
 * Test_perform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Ports;

using static Server.GlobalVariables;
using Server.Events;

namespace Server
{
    public static partial class Testing
    {
        /// <summary>
        /// Runs one command of the current test. The outer switch picks the device (robot, test
        /// rig, multimeter); the inner switches pick the command function and API message. The
        /// result is reported through the shared Get_response flag, not a return value. Any
        /// exception thrown inside is caught and written to the trace, so to the caller a
        /// failure shows up only as Get_response staying false.
        /// </summary>
        private static async Task Test_command_performe(TestCommand command, bool show_user_message = true)
        {
            // Every exception from the retry loop lands in the catch at the end, so a branch that
            // indexes a missing parameter byte ends the whole step at once. Get_response then
            // keeps whatever value it had when the exception was thrown.
            try
            {
                // A retry limit of zero still gives one pass. A limit of 3 gives at most three
                // passes, and each failed pass, including the last, is followed by a 10 ms pause.
                int communication_retry_number = (int)command.Max_communication_retry;
                if (communication_retry_number == 0)
                    communication_retry_number = 1;

                // Production procedures skip this prompt. Their User_message is carried instead in
                // the ProductionProcedureTestEvent built in that branch.
                if (show_user_message == true && command.Command_function != GlobalVariables.CommandFunctions.Production_procedures)
                    await Send_test_message_event(command.User_message, command.Image_path, command.Ok_button_text, command.Cancel_button_text, null, null);

                // Get_response is cleared before the loop so that a true left over from the
                // previous command cannot skip the loop before the device is addressed.
                Get_response = false;
                // The loop ends on the first pass that leaves Get_response true, or when the
                // passes run out. Branches that set it true before touching the device therefore
                // never repeat, whatever the device answers.
                while (Get_response == false && communication_retry_number > 0)
                {
                    // The command's Device_type is a wrapper whose inner Device_type field picks
                    // the branch. The whole wrapper is what the robot message sends receive.
                    switch (command.Device_type.Device_type)
                    {
                        case DeviceType.Robot:
                            switch (command.Command_function)
                            {
                                case CommandFunctions.Sub_test:
                                    // Get_response is set before the sub-test starts, so this
                                    // command finishes after one pass whatever the sub-test does.
                                    // The sub-test's outcome travels in Internal_test_result
                                    // instead.
                                    Get_response = true;
                                    Is_sub_test = true;
                                    // processing pathern
                                    await Check_for_internal_command(command);
                                    TestState sub_test_state;
                                    // sub test
                                    int run_id = System.Threading.Volatile.Read(ref Run_id);
                                    Test original_test = Current_test;
                                    // The parent's total time is paused for the length of the
                                    // sub-test and resumed in the finally block when the parent is
                                    // put back.
                                    Current_test.Total_test_time.Stop();
                                    // Current_test is swapped to the sub-test because Test_perform
                                    // and Find_first_command work on Current_test. If no test has
                                    // Internal_test_id, Find returns null and the sub-test is not
                                    // run; the finally block restores the parent.
                                    Current_test = Test_list.Find(Test => Test.Test_id == command.Internal_test_id);
                                    try
                                    {
                                        if (Current_test == null)
                                            throw new InvalidOperationException("Sub test " + command.Internal_test_id + " not found");
                                        // The parent records the sub-test only once, so running
                                        // the same sub-test from several commands leaves a single
                                        // entry in Sub_tests.
                                        if (original_test.Sub_tests.Contains(Current_test) == false)
                                            original_test.Sub_tests.Add(Current_test);
                                        Current_test.Parrent_test_id = original_test.Test_id;
                                        Current_test.Parrent_command_id = command.Command_id;
                                        // These resets set the loop index to 1, the cycle index to
                                        // 0 and the run time to zero before Test_perform runs. A
                                        // sub-test reached a second time therefore does not carry
                                        // on from its old counters.
                                        Current_test.Current_command = Find_first_command(1);
                                        Parrent_test_name = original_test.Test_name;
                                        // The name joins the parent's current command name with
                                        // the Result_name of its first test parameter. An empty
                                        // Test_param_list throws here, and the finally block then
                                        // restores the parent.
                                        Parrent_command_name = original_test.Current_command.Command_name + original_test.Current_command.Test_param_list[0].Result_name;
                                        Current_test.Test_state = TestState.InProgress;
                                        Current_test.Loop_index = 1;
                                        Current_test.Cycle_index = 0;
                                        Current_test.Test_run_time = TimeSpan.Zero;
                                        // Test_perform works on the swapped Current_test, and its
                                        // final state is stored on the calling command.
                                        sub_test_state = await Test_perform();
                                        command.Internal_test_result = sub_test_state;
                                    }
                                    finally
                                    {
                                        // A run that a newer Start_test replaced leaves that run's test in place.
                                        if (run_id == System.Threading.Volatile.Read(ref Run_id))
                                        {
                                            Is_sub_test = false;
                                            // The parent is restored last, after Is_sub_test is cleared,
                                            // also when the sub-test run throws.
                                            Current_test = original_test;
                                            Current_test.Total_test_time.Start();
                                        }
                                    }
                                    break;
                                // The prompt, if any was requested, went out before the loop, so
                                // these functions only run Check_for_internal_command and report
                                // success.
                                case CommandFunctions.User_message:
                                case CommandFunctions.User_question:
                                    Get_response = true;
                                    // processing pathern
                                    await Check_for_internal_command(command);
                                    break;
                                case CommandFunctions.Api:
                                    // protocol message
                                    string api_message;
                                    // The numeric Api_message_id for this device type is turned
                                    // into a message name. The cases below compare that name by
                                    // exact, case-sensitive match, so any other name falls to the
                                    // generic send in the default branch.
                                    api_message = Manager.Get_api_message_id(command.Api_message_id, command.Device_type.Device_type);
                                    switch (api_message)
                                    {
                                        case "Bit":
                                            Dictionary<int, string> parameter_to_change = null;
                                            // Every '-' in Parameters is doubled before parsing,
                                            // which is done only for this message. Each parsed
                                            // range pairs range1[i], used as the parameter slot,
                                            // with range2[i], stored as its text. A slot that
                                            // appears twice across ranges makes Dictionary.Add
                                            // throw.
                                            List<DBComplexStringParse> db_complex_string = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters.Replace("-", "--"));
                                            if (db_complex_string.Count > 0)
                                            {
                                                parameter_to_change = new Dictionary<int, string>();
                                                foreach (var range in db_complex_string)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                        parameter_to_change.Add(range.range1[i], range.range2[i].ToString());
                                                }
                                            }

                                            // Api_message_type is kept in Current_bit_test_id as
                                            // the BIT test id, and the wait flag is raised before
                                            // Bit_send is called.
                                            Current_bit_test_id = command.Api_message_type;
                                            Manager.Wait_for_bit_result = true;

                                            // Only the test_gsm BIT uses part info. The cached
                                            // Priority_part_info is reused while it holds Gps,
                                            // Gsm_region and Backup_battery; otherwise it is
                                            // fetched again by the robot's serial number.
                                            if (Current_bit_test_id == Manager.Get_index_of_enum_value("BitNormalType", "test_gsm"))
                                            {
                                                if (Priority_part_info == null || !Priority_part_info.ContainsKey(Server.API.PriorityAPI.PartInfoType.Gps) || !Priority_part_info.ContainsKey(Server.API.PriorityAPI.PartInfoType.Gsm_region) || !Priority_part_info.ContainsKey(Server.API.PriorityAPI.PartInfoType.Backup_battery))
                                                {
                                                    Priority_part_info = new Dictionary<Server.API.PriorityAPI.PartInfoType, string>();
                                                    Priority_part_info = Server.API.PriorityAPI.Get_part_info(Current_test.Robot_info.Robot_serial_number, 5000);
                                                }

                                                // ErrorNumber is checked for presence before use;
                                                // Gps and Gsm_region are then indexed directly.
                                                if (parameter_to_change != null && Priority_part_info != null && Priority_part_info.ContainsKey(Server.API.PriorityAPI.PartInfoType.ErrorNumber) && Priority_part_info[Server.API.PriorityAPI.PartInfoType.ErrorNumber] == "0")
                                                {
                                                    // The indexer adds or overwrites, so slots 8 and 9
                                                    // are set whether or not Parameters listed them.
                                                    // Example: Gps "Yes" and region "EU" give 8 = "1"
                                                    // and 9 = "972"; any other Gps text gives "0" and
                                                    // any other region gives "148". Nothing changes
                                                    // unless ErrorNumber is "0" and Parameters produced
                                                    // at least one range.
                                                    parameter_to_change[8] = (Priority_part_info[Server.API.PriorityAPI.PartInfoType.Gps] == "Yes" ? "1" : "0");
                                                    parameter_to_change[9] = (Priority_part_info[Server.API.PriorityAPI.PartInfoType.Gsm_region] == "EU" ? "972" : "148");
                                                }
                                            }

                                            // Success is set before the send, so Bit_send's return
                                            // value is not used and this message is never retried.
                                            Get_response = true;
                                            Manager.Bit_send(command.Device_type, command.Sub_api_message_type, command.Api_message_type, parameter_to_change, true, 3000);

                                            // A fresh BIT object is attached after the send and
                                            // before Check_for_internal_command runs.
                                            command.Bit_results = new BIT();
                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            parameter_to_change = null;
                                            break;
                                        case "Telemetry":
                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            // Here the send comes after
                                            // Check_for_internal_command, and its return value
                                            // decides success. A failed telemetry request is
                                            // therefore repeated while passes remain.
                                            Get_response = Manager.Telemetry_send(command.Device_type, false, 500);
                                            break;
                                        case "Miscellaneous":
                                            List<byte> parameters = null;
                                            // Each range contributes only its range2 values, each
                                            // cast to byte. When no ranges are parsed, parameters
                                            // stays null, and null is what Miscellaneous_send
                                            // receives.
                                            List<DBComplexStringParse> db_complex_string_miscellaneous = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_miscellaneous.Count > 0)
                                            {
                                                parameters = new List<byte>();
                                                foreach (var range in db_complex_string_miscellaneous)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                        parameters.Add((byte)range.range2[i]);
                                                }
                                            }

                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            Get_response = Manager.Miscellaneous_send(command.Device_type, command.Api_message_type, parameters, true, 500);
                                            parameters = null;
                                            break;
                                        case "Eeprom_param_get":
                                            // get parameters
                                            parameters = null;
                                            List<DBComplexStringParse> db_complex_string_eeprom_param_get = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_eeprom_param_get.Count > 0)
                                            {
                                                parameters = new List<byte>();
                                                foreach (var range in db_complex_string_eeprom_param_get)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                        parameters.Add((byte)range.range2[i]);
                                                }
                                            }

                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            // The EEPROM parameter index is built from the
                                            // parameter bytes starting at offset 0.
                                            int param_index_param_get = GlobalFunctions.Convert_byte_array_to_ushort_value(parameters.ToArray(), 0);
                                            Get_response = Manager.Eeprom_param_get(command.Device_type, param_index_param_get, true, 500);
                                            parameters = null;
                                            break;
                                        case "Eeprom_param_get_default":
                                            // get parameters
                                            parameters = null;
                                            List<DBComplexStringParse> db_complex_string_eeprom_param_get_default = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_eeprom_param_get_default.Count > 0)
                                            {
                                                parameters = new List<byte>();
                                                foreach (var range in db_complex_string_eeprom_param_get_default)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                        parameters.Add((byte)range.range2[i]);
                                                }
                                            }

                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            int param_index_param_get_default = GlobalFunctions.Convert_byte_array_to_ushort_value(parameters.ToArray(), 0);
                                            Get_response = Manager.Eeprom_param_get(command.Device_type, param_index_param_get_default, true, 500);
                                            parameters = null;
                                            break;
                                        case "Eeprom_string_get":
                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            // For this message only Check_for_internal_command
                                            // runs. No request is sent from here, and the step
                                            // succeeds.
                                            Get_response = true;
                                            break;
                                        case "Factory_default":
                                            parameters = new List<byte>();
                                            List<DBComplexStringParse> db_complex_string_factory_default = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_factory_default.Count > 0)
                                            {
                                                foreach (var range in db_complex_string_factory_default)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                        parameters.Add((byte)range.range2[i]);
                                                }
                                            }

                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            // Only the first parameter byte is used. With no
                                            // parameters the index throws, and the step ends in
                                            // the catch block with Get_response false.
                                            Get_response = Manager.Factory_defualt(command.Device_type, parameters[0], true, 3000);
                                            break;
                                        case "Eeprom_param_set":
                                            // get parameters
                                            List<byte> parameters_param_set = new List<byte>();
                                            List<DBComplexStringParse> db_complex_string_eeprom_param_set = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_eeprom_param_set.Count > 0)
                                            {
                                                foreach (var range in db_complex_string_eeprom_param_set)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                        parameters_param_set.Add((byte)range.range2[i]);
                                                }
                                            }

                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            // The parameter index comes from the bytes at offset 0
                                            // and the value from the bytes at offset 2 of the same
                                            // list, both through the ushort converter.
                                            int param_index_param_set = GlobalFunctions.Convert_byte_array_to_ushort_value(parameters_param_set.ToArray(), 0);
                                            uint param_value_param_set = GlobalFunctions.Convert_byte_array_to_ushort_value(parameters_param_set.ToArray(), 2);
                                            Get_response = Manager.Eeprom_param_set(command.Device_type, param_index_param_set, param_value_param_set, true, 500);
                                            break;
                                        case "Robot_configuration":
                                            // Any robot type other than None counts as success.
                                            // None leaves Get_response false, so the type query
                                            // repeats while passes remain.
                                            if (Manager.Robot_api.Robot_get_type(false, 500) != RobotType.None)
                                            {
                                                Get_response = true;
                                            }
                                            break;
                                        case "Sleep":
                                            parameters = new List<byte>();
                                            List<DBComplexStringParse> db_complex_string_sleep = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_sleep.Count > 0)
                                            {
                                                foreach (var range in db_complex_string_sleep)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                        parameters.Add((byte)range.range2[i]);
                                                }
                                            }

                                            // Only the first parameter byte is passed on, and this
                                            // case does not call Check_for_internal_command.
                                            Get_response = Manager.Enter_sleep_mode(command.Device_type, parameters[0], false, 500);
                                            break;
                                        case "Automatic_operation":
                                            parameters = new List<byte>();
                                            List<DBComplexStringParse> db_complex_string_auto_op = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_auto_op.Count > 0)
                                            {
                                                foreach (var range in db_complex_string_auto_op)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                        parameters.Add((byte)range.range2[i]);
                                                }
                                            }

                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            // The whole byte list is forwarded unchanged, and the
                                            // drive motor and mow motor cases below follow the
                                            // same pattern.
                                            Get_response = Manager.Automatic_operation_start(command.Device_type, parameters, true, 500);
                                            break;
                                        case "drive_motor":
                                            parameters = new List<byte>();
                                            List<DBComplexStringParse> db_complex_string_drive_motors = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_drive_motors.Count > 0)
                                            {
                                                foreach (var range in db_complex_string_drive_motors)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                        parameters.Add((byte)range.range2[i]);
                                                }
                                            }

                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            Get_response = Manager.Drive_motors_enable(command.Device_type, parameters, true, 500);
                                            break;
                                        case "Mow_motor":
                                            parameters = new List<byte>();
                                            List<DBComplexStringParse> db_complex_string_mow_motors = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_mow_motors.Count > 0)
                                            {
                                                foreach (var range in db_complex_string_mow_motors)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                        parameters.Add((byte)range.range2[i]);
                                                }
                                            }

                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            Get_response = Manager.Mow_motors_enable(command.Device_type, parameters, true, 500);
                                            break;
                                        default: //unknow
                                            parameters = new List<byte>();
                                            List<DBComplexStringParse> db_complex_string_default = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_default.Count > 0)
                                            {
                                                foreach (var range in db_complex_string_default)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                        parameters.Add((byte)range.range2[i]);
                                                }
                                            }

                                            // processing pathern
                                            await Check_for_internal_command(command);
                                            // The raw numeric message id is sent with the byte
                                            // list. When the command does not wait for a result,
                                            // success is forced even if the send failed, so no
                                            // retry happens.
                                            Get_response = Manager.Device_send_api_message(command.Device_type, command.Api_message_id, parameters, true, 500);
                                            if (command.Wait_for_result == false)
                                                Get_response = true;
                                            break;
                                    }
                                    break;
                                case CommandFunctions.Save_configuration_parameter:
                                    Get_response = true;
                                    // get value and add for paramater 
                                    long param_value = Get_configuration_param_value(command);
                                    // Parameters both names the EEPROM parameter to read and
                                    // serves as the key under which the value read from the robot
                                    // is saved.
                                    Configuration_parameters.Add(command.Parameters, param_value);
                                    break;
                                case CommandFunctions.Production_procedures:
                                    // For production procedures Api_message_id holds the procedure
                                    // type. The event starts in Get_parameters state and carries
                                    // the shared Production_robot_parameters along with the
                                    // command's user message, which the prompt before the loop
                                    // skipped.
                                    ProductionProceduresType production_procedures_type = (ProductionProceduresType)command.Api_message_id;
                                    Production_procedure_test_event = new ProductionProcedureTestEvent(production_procedures_type, ProductionProcedureState.Get_parameters, null, "", "");
                                    Production_procedure_test_event.Production_robot_parameters = Production_robot_parameters;

                                    Production_procedure_test_event.User_message = command.User_message;

                                    List<byte> parameters_production = new List<byte>();
                                    // Bytes are parsed for every procedure, and only Set_ble_name
                                    // reads them below.
                                    List<DBComplexStringParse> db_complex_string_prod_proc = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                    if (db_complex_string_prod_proc.Count > 0)
                                    {
                                        foreach (var range in db_complex_string_prod_proc)
                                        {
                                            for (int i = 0; i < range.range1.Count; i++)
                                                parameters_production.Add((byte)range.range2[i]);
                                        }
                                    }

                                    switch (production_procedures_type)
                                    {
                                        case ProductionProceduresType.Set_robot_params:
                                            // The event is published in Get_parameters state
                                            // before Waiting_for_production_procedure_result is
                                            // awaited. The step is marked successful once the wait
                                            // returns, whatever it produced.
                                            Manager.Publish(Production_procedure_test_event, false);
                                            Manager.Wait_for_production_procedure_result = true;
                                            await Waiting_for_production_procedure_result();
                                            Get_response = true;
                                            break;
                                        case ProductionProceduresType.Input:
                                            // The client asks the operator at Init and hands the answer back
                                            // through Manager.Production_procedure_end.
                                            Production_procedure_test_event.Production_procedure_state = ProductionProcedureState.Init;
                                            // Unlike Set_robot_params, this case raises the wait
                                            // flag before it publishes the event.
                                            Manager.Wait_for_production_procedure_result = true;
                                            Manager.Publish(Production_procedure_test_event, false);
                                            await Waiting_for_production_procedure_result();
                                            Get_response = true;
                                            break;
                                        case ProductionProceduresType.Set_date_time:
                                            Get_response = Manager.Set_date_time(command.Device_type, false, 500);
                                            break;
                                        case ProductionProceduresType.Set_ble_name:
                                            // The first two parameter bytes are converted into one
                                            // value, which is passed to Robot_set_ble_name.
                                            int waiting_time = GlobalFunctions.Convert_byte_array_to_ushort_value(parameters_production.ToArray(), 0);
                                            Get_response = Manager.Robot_set_ble_name(waiting_time);
                                            break;
                                        case ProductionProceduresType.Wait_for_robot:
                                            Get_response = true;
                                            break;
                                        case ProductionProceduresType.Programing:
                                            Software_updates_event = Manager.Get_Software_Update_Event(null, RobotType.None);
                                            // Programming_result is replaced on every pass, so a
                                            // retried step starts with an empty map, and a retry
                                            // repeats the update check as well.
                                            Programming_result = new Dictionary<int, int>();
                                            if (Software_updates_event != null)
                                                Get_response = true;
                                            // A failed check fails the step, and Programming_result
                                            // stays empty.
                                            if (Software_updates_event.Check_Fail == true)
                                            {
                                                Get_response = false;
                                            }
                                            else if (Software_updates_event.Have_update == true)
                                            {
                                                // When an update exists, the robot is programmed
                                                // with Version_name, the communication device is
                                                // reopened, a robot response is awaited and periodic
                                                // communication is turned off. Success means
                                                // Programming_result came back with at least one
                                                // entry.
                                                Manager.Publish(Production_procedure_test_event, false);
                                                Programming_result = await Manager.Robot_programming(Current_test.Robot_type, "", Software_updates_event.Version_name, null, false);
                                                Manager.Robot_api.Communication_device.Try_open();
                                                await Manager.Wait_for_robot_response(false, 60000);
                                                Manager.Robot_enable_periodic_communication(false, 0);

                                                Get_response = Programming_result != null && Programming_result.Count() > 0;
                                            }
                                            else
                                            {
                                                // add 1 (update done) if the robot is with latest soft version
                                                Get_response = true;
                                                Programming_result.Add(0, 1);
                                                Programming_result.Add(1, 1);
                                                Programming_result.Add(3, 1);
                                            }
                                            break;
                                        case ProductionProceduresType.Get_robot_info:
                                            // All three checks run even after one fails. Part info
                                            // must be non-null and non-empty, the robot type must
                                            // not be None, and telemetry must be answered.
                                            bool results_recived = true;
                                            // get part info
                                            Priority_part_info = new Dictionary<Server.API.PriorityAPI.PartInfoType, string>();
                                            Priority_part_info = Server.API.PriorityAPI.Get_part_info(Current_test.Robot_info.Robot_serial_number, 5000);
                                            if ((Priority_part_info == null) || (Priority_part_info.Count == 0))
                                                results_recived = false;
                                            if (Manager.Robot_api.Robot_get_type(false, 500) == GlobalVariables.RobotType.None)
                                                results_recived = false;
                                            if (Manager.Telemetry_send(command.Device_type, false, 500) == false)
                                                results_recived = false;

                                            Get_response = results_recived;
                                            break;
                                        case ProductionProceduresType.Get_part_info:
                                            Priority_part_info = new Dictionary<Server.API.PriorityAPI.PartInfoType, string>();
                                            Priority_part_info = Server.API.PriorityAPI.Get_part_info(Current_test.Robot_info.Robot_serial_number, 5000);
                                            // This replaces the cached part info that the test_gsm
                                            // BIT reuses, and success needs at least one entry.
                                            Get_response = Priority_part_info.Count > 0;
                                            break;
                                        case ProductionProceduresType.Get_robot_info_details:
                                            // On success only PRD is copied into the shared
                                            // Production_robot_parameters, and the event is
                                            // published again carrying the updated map.
                                            Priority_robot_info = Server.API.PriorityAPI.Get_robot_info_details(Current_test.Robot_info.Robot_serial_number, 5000);
                                            Get_response = (Priority_robot_info != null) && (Priority_robot_info.Count > 0);
                                            if (Get_response == true)
                                            {
                                                Production_robot_parameters[ProductionRobotParameters.PRD] = Priority_robot_info[Server.API.PriorityAPI.RobotInfoType.PRD];
                                                Production_procedure_test_event.Production_robot_parameters = Production_robot_parameters;
                                                Manager.Publish(Production_procedure_test_event, false);
                                            }
                                            break;
                                        case ProductionProceduresType.Set_robot_info_details:
                                            // A fresh Priority_robot_info is built from the shared
                                            // production parameters, the current local date and
                                            // time of day, and the current test's fail reason and
                                            // state. Nothing in this branch sends it, and success
                                            // is set unconditionally.
                                            Priority_robot_info = new Dictionary<Server.API.PriorityAPI.RobotInfoType, string>();
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.Robot, Production_robot_parameters[ProductionRobotParameters.Robot_serial]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.PRD, Production_robot_parameters[ProductionRobotParameters.PRD]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.MainboardSN, Production_robot_parameters[ProductionRobotParameters.Mainboard_serial]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.BatterySN, Production_robot_parameters[ProductionRobotParameters.Battery_serial]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.Model, Production_robot_parameters[ProductionRobotParameters.Model]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.SwVersion, Production_robot_parameters[ProductionRobotParameters.Software_version]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.MainboardVersion, Production_robot_parameters[ProductionRobotParameters.Mainboard_version]);
                                            // DateTime.Now.Date.ToString() uses the current
                                            // culture's default format, which includes a midnight
                                            // time part, while TimeOfDay prints as a TimeSpan.
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.Date, DateTime.Now.Date.ToString());
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.Time, DateTime.Now.TimeOfDay.ToString());
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.BLEVer, Production_robot_parameters[ProductionRobotParameters.Ble_software_version]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.DSSWVer, Production_robot_parameters[ProductionRobotParameters.Ds_software_version]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.MonitorSWMain, Production_robot_parameters[ProductionRobotParameters.Monitor_software_version]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.MonitorSWTest, Production_robot_parameters[ProductionRobotParameters.Monitor_software_version_test]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.UISWMain, Production_robot_parameters[ProductionRobotParameters.Ui_software_version]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.UISWTest, Production_robot_parameters[ProductionRobotParameters.Ui_software_version_test]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.DockingStation, Production_robot_parameters[ProductionRobotParameters.Ds_serial]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.DSMACAddress, Production_robot_parameters[ProductionRobotParameters.Ds_mac_adress]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.SIMID, Production_robot_parameters[ProductionRobotParameters.Sim_id]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.IMEI, Production_robot_parameters[ProductionRobotParameters.IMEI]);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.TestFailResult, Current_test.Test_fail_reason);
                                            Priority_robot_info.Add(Server.API.PriorityAPI.RobotInfoType.TestResult, Current_test.Test_state.ToString());

                                            Get_response = true;
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case DeviceType.Ate:
                            // Rig commands succeed on the first pass. The results of the Manager
                            // calls below are not checked, so these commands are never retried.
                            Get_response = true;
                            // get parameters
                            List<byte> parameters_ate = new List<byte>();
                            List<DBComplexStringParse> db_complex_string_ate = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                            if (db_complex_string_ate.Count > 0)
                            {
                                foreach (var range in db_complex_string_ate)
                                {
                                    for (int i = 0; i < range.range1.Count; i++)
                                        parameters_ate.Add((byte)range.range2[i]);
                                }
                            }

                            // processing pathern
                            await Check_for_internal_command(command);

                            // protocol message
                            string api_message_ate;
                            // For every rig message, the parameters are parsed and
                            // Check_for_internal_command runs before the message name is looked
                            // up.
                            api_message_ate = Manager.Get_api_message_id(command.Api_message_id, command.Device_type.Device_type);
                            switch (api_message_ate)
                            {
                                case "Miscellaneous":
                                    switch ((AteAPI.MiscellaneousType)command.Api_message_type)
                                    {
                                        case AteAPI.MiscellaneousType.Ate_config_garden:
                                            // Byte 0 is the garden type, byte 1 the length and
                                            // byte 2 the wire thickness. Fewer than three bytes
                                            // throws into the catch block, with Get_response
                                            // already true.
                                            AteAPI.GardenType garden_type = (AteAPI.GardenType)parameters_ate[0];
                                            AteAPI.GardenLength garden_length = (AteAPI.GardenLength)parameters_ate[1];
                                            AteAPI.WireThickness wire_thicknes = (AteAPI.WireThickness)parameters_ate[2];
                                            Manager.Set_garden_parameters(garden_type, garden_length, wire_thicknes, true);
                                            break;
                                        case AteAPI.MiscellaneousType.Switch_pneumatic_pistons:
                                            AteAPI.PneumaticPistons Pneumatic_piston = (AteAPI.PneumaticPistons)parameters_ate[0];
                                            // Byte 0 selects the piston. Any non-zero byte 1
                                            // passes open = true, and zero passes false.
                                            bool open = ((parameters_ate[1] == 0) ? false : true);
                                            Manager.Switch_pneumatic_pistons(Pneumatic_piston, open);
                                            break;
                                        case AteAPI.MiscellaneousType.Set_configuration_port_input_output:
                                        case AteAPI.MiscellaneousType.Set_port_enable_disable:
                                        case AteAPI.MiscellaneousType.Switch_high_amper_relay:
                                        case AteAPI.MiscellaneousType.Switch_output_relay:
                                        default:
                                            break;
                                    }
                                    break;
                                case "drive_motor":
                                    // Byte 1 gives the left direction and byte 0 the right, in
                                    // that swapped order. Bytes 2 and 3 are passed on unchanged as
                                    // the last two arguments.
                                    AteAPI.MotorDirection left_direction = (AteAPI.MotorDirection)parameters_ate[1];
                                    AteAPI.MotorDirection right_direction = (AteAPI.MotorDirection)parameters_ate[0];
                                    Manager.Motor_parameters(left_direction, right_direction, parameters_ate[2], parameters_ate[3]);
                                    break;
                                default: //unknow
                                    break;
                            }
                            break;
                        case DeviceType.Mulitimeter:
                            // Api_message_id 1 asks whether the ampere measurement is valid. An id
                            // of 2, or any other id, leaves Get_response false, so those commands
                            // use up every pass and end unsuccessful.
                            int result_type = command.Api_message_id;
                            switch (result_type)
                            {
                                case 1:
                                    Get_response = Manager.Multimeter_api.Measurement_valid_ampere();
                                    break;
                                case 2:
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case DeviceType.Docking_station:
                            // Miscellaneous sets the wire signal type given by the first parameter byte; any
                            // other message reads the station's parameters.
                            await Check_for_internal_command(command);
                            if (Manager.Get_api_message_id(command.Api_message_id, command.Device_type.Device_type) == "Miscellaneous")
                                Get_response = Manager.Docking_station_Set_signal_type((DockingStationAPI.WireSignalType)GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters)[0].range2[0]);
                            else
                                Get_response = Manager.Get_docking_station_parameters();
                            break;
                        case DeviceType.Gsm:
                            // Nothing is done for this device, so Get_response stays false. Every
                            // pass is spent, each followed by a 10 ms pause, and the step reports
                            // failure.
                            break;
                        default:
                            break;
                    }

                    // The pass counter drops on every pass, successful or not. The 10 ms pause
                    // follows only a failed pass.
                    communication_retry_number--;
                    if (Get_response == false)
                        await Task.Delay(10);
                }
                // Cancellation is checked once after the loop, regardless of Get_response. After a
                // restored sub-test, Current_test is the parent again, and the cancel marks that
                // parent and its current command.
                if (Test_canceled == true)
                {
                    Current_test.Test_state = TestState.Canceled;
                    Current_test.Current_command.Command_state = TestState.Canceled;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Finds the position of the enum value named by command.Parameters in EepromParameterId
        /// and narrows it to short. It then reads that EEPROM parameter from the robot and returns
        /// the value as a long, so the name text alone selects the parameter.
        /// </summary>
        private static long Get_configuration_param_value(TestCommand command)
        {
            long value = Manager.Get_robot_eeprom_parameter_value_by_index((short)Manager.Get_index_of_enum_value("EepromParameterId", command.Parameters), false);
            return (value);
        }
    }
}
