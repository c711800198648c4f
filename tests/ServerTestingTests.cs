/*
 * Drives Manager's test sequencer through tests built by hand, running on the rig processes from
 * ServerRigsTests and on a robot program reached over a serial pair. Afterwards it checks each
 * command's state, the measured results and what the rigs and result files hold. Operator listens
 * to Publisher's events and answers dialogs and input prompts on background tasks, using the
 * answer and typed fields, which a test may change before its run. Station_test builds a chain of
 * six commands from the Command and Current helpers, and Run_test registers a test, starts it and
 * waits for it to end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Server;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>
    /// The test sequencer (Testing) run through Manager on the rigs' stand-ins and the robot, with an
    /// operator answering the dialogs from the published events as 006 does.
    /// </summary>
    [LeaveManagerQuiet]
    public class ServerTestingTests : IDisposable
    {
        /// <summary>
        /// Working folder for the robot's description file, the serial pair and the local result
        /// files.
        /// </summary>
        readonly string dir = Run.NewFolder();
        readonly Process[] stand_ins;
        /// <summary>
        /// The button Operator presses in a dialog; None makes it cancel the token instead of
        /// answering.
        /// </summary>
        DialogsUserButton answer = DialogsUserButton.Yes;
        /// <summary>
        /// The text Operator enters at an input prompt; it fits Station_test's serial mask.
        /// </summary>
        string typed = "RK0042";

        public ServerTestingTests()
        {
            // As 006 starts: the tests drive the robot, the periodic communication waits.
            Manager.Robot_enable_periodic_communication(false, 0);
            Manager.Database_api = new Server.API.SqlAPI(false);
            Manager.Application_local_folder_path = dir + Path.DirectorySeparatorChar;
            // Description file passed to the robot program below; its telemetry word 0, 24100, is
            // the battery reading the tests expect.
            File.WriteAllText(Path.Combine(dir, "rs.json"), "{'telemetry':[24100,1,30,0],'strings':['B1','RS0007','MB7']}");
            // All the processes are kept in one array so that Stop can end them together; the
            // robot program is on COM208 and Manager uses the other end, COM207.
            stand_ins = ServerRigsTests.Start_rigs(dir).Concat(new[] { Run.SerialPair(dir, "COM207", "COM208"),
                ServerRigsTests.Stand_in(dir, "Robot.exe", Path.Combine(dir, "COM208") + " RS rs.json") }).ToArray();
            Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS_robot, Path.Combine(dir, "COM207"));
            // A throwing constructor leaves no instance for xUnit to dispose, so the processes are
            // stopped here before the test fails.
            if (!Manager.Robot_connection_test(DeviceType.Robot, Path.Combine(dir, "COM207")))
            {
                ServerRigsTests.Stop(stand_ins);
                Assert.Fail("the robot stand-in was not found");
            }
            Manager.Insert_tests_type_table_to_list(new System.Data.DataTable());
            // Operator is subscribed only after the robot has been found.
            Publisher.Instance.Raise_custom_event += Operator;
        }

        public void Dispose()
        {
            Publisher.Instance.Raise_custom_event -= Operator;
            ServerRigsTests.Stop(stand_ins);
        }

        /// <summary>
        /// Only A_cancel_ends_the_run_at_the_operator_question passes this token. Once cancelled it
        /// stays cancelled, so the second run in that test is started without it.
        /// </summary>
        readonly CancellationTokenSource cancel = new CancellationTokenSource();

        // The operator answers a dialog a little after it is shown (no answer: the run is cancelled
        // through its token instead); an input prompt with the text typed.
        void Operator(object sender, BaseEventArgs e)
        {
            // Only dialogs that have an Ok button are answered; the delay and the answer run on a
            // pool thread, so the thread that raised the event is not held.
            if (e is TestResultEvent message && message.Ok_button_text != DialogsUserButton.None)
                Task.Run(async () => { await Task.Delay(100); if (answer == DialogsUserButton.None) cancel.Cancel(); else Manager.User_response_ready(answer); });
            // Only the Init stage of a production procedure is answered, with the typed text set
            // as its result.
            if (e is ProductionProcedureTestEvent procedure && procedure.Production_procedure_state == ProductionProcedureState.Init)
                Task.Run(async () => { await Task.Delay(100); procedure.Result = typed; Manager.Production_procedure_end(procedure); });
        }

        /// <summary>
        /// Each command is named C followed by its id; when no results are given, one empty param
        /// is added so that every command has a result slot.
        /// </summary>
        static TestCommand Command(int id, DeviceType device, CommandFunctions function, int api_message_id, int next, params TestCommandParam[] results) =>
            new TestCommand { Command_id = id, Command_name = "C" + id, Device_type = new TestDeviceType { Device_type = device }, Command_function = function,
                Api_message_id = api_message_id, Pass_next_command = next, Test_param_list = results.Length > 0 ? results.ToList() : new List<TestCommandParam> { new TestCommandParam() } };

        /// <summary>
        /// Each reading is taken from three samples; by default the received value is used as it
        /// is.
        /// </summary>
        static TestCommandParam Current(double min, double max, ResultAnalizeFunction function = ResultAnalizeFunction.Recived_value) =>
            new TestCommandParam { Result_name = "Current", Min_expected_value = min, Max_expected_value = max, Analize_function = function, Sampling_number = 3 };

        // Garden on the ATE, the multimeter's current, an operator question, a typed serial number and
        // the robot's battery voltage (telemetry word 0) averaged over three readings, the docking station's wire signal.
        static Test Station_test(int id, TestMode mode, double max_current = 0.2)
        {
            // The commands are built out of order but listed by id, and their Pass_next_command
            // values chain 1 to 6, with -1 after 6. With the default max of 0.2, the multimeter
            // average of 0.125 passes; a max of 0.1 makes command 2 fail.
            var signal = Command(6, DeviceType.Docking_station, CommandFunctions.Api, 22, -1);
            signal.Parameters = "{0:2}";
            // The battery reading must average between 24000 and 25000 over three readings; the
            // robot file's 24100 passes.
            var battery = Command(5, DeviceType.Robot, CommandFunctions.Api, 2, 6, new TestCommandParam { Result_name = "Battery", Result_index = 0,
                Min_expected_value = 24000, Max_expected_value = 25000, Analize_function = ResultAnalizeFunction.Avg_value, Sampling_number = 3 });
            var garden = Command(1, DeviceType.Ate, CommandFunctions.Api, 22, 2);
            garden.Api_message_type = (int)AteAPI.MiscellaneousType.Ate_config_garden;
            // Values 1, 2 and 1 for indexes 0 to 2; the first test reads them back as the ATE
            // telemetry.
            garden.Parameters = "{0-2:1,2,1}";
            var current = Command(2, DeviceType.Mulitimeter, CommandFunctions.Api, 1, 3, Current(0.1, max_current, ResultAnalizeFunction.Avg_value));
            var question = Command(3, DeviceType.Robot, CommandFunctions.User_question, 0, 4);
            question.User_message = "Is the garden lit?";
            question.Ok_button_text = DialogsUserButton.Yes;
            question.Cancel_button_text = DialogsUserButton.No;
            // A No answer here ends the whole test as canceled, as the last test checks with its
            // Cancel button.
            question.Is_cancel_button_stop_test = true;
            // The typed answer is checked against this mask: RK followed by exactly four digits,
            // so RK0042 fits.
            var serial = Command(4, DeviceType.Robot, CommandFunctions.Production_procedures, (int)ProductionProceduresType.Input, 5, new TestCommandParam { Result_name = "Serial", Input_mask = @"^RK\d{4}$" });
            serial.User_message = "Robot serial number?";
            return new Test { Test_id = id, Test_name = "Station" + id, Test_mode = mode, Save_to_db = false, Test_commands = new List<TestCommand> { garden, current, question, serial, battery, signal } };
        }

        static Test Run_test(Test test, CancellationToken token = default)
        {
            // The test is registered before it starts. If Wait returns false after 30 seconds, the
            // assert fails instead of hanging, and the same object is returned with its states
            // filled in.
            Manager.Add_temp_test(test);
            Task run = Manager.Start_test(test, token);
            Assert.True(run.Wait(30000));
            return test;
        }

        [Fact]
        public void A_test_on_the_rigs_and_the_robot_passes_each_command_and_writes_the_local_file()
        {
            // Save_to_file makes the run write an xlsx under Test Results, named after the test.
            Test test = Station_test(901, TestMode.None_saved);
            test.Save_to_file = true;
            Run_test(test);
            Assert.Equal(TestState.Finish_Success, test.Test_state);
            // The last command's state is Finish_Success rather than Pass.
            Assert.Equal(new[] { TestState.Pass, TestState.Pass, TestState.Pass, TestState.Pass, TestState.Pass, TestState.Finish_Success }, States(test));
            Assert.Equal(24100.0, (double)test.Test_commands[4].Test_param_list[0].Result_values);
            Assert.Equal(0.125, (double)test.Test_commands[1].Test_param_list[0].Result_values);
            Assert.Equal("RK0042", (string)test.Test_commands[3].Test_param_list[0].Result_values);
            // The rigs are read again after the run, to show that the commands reached them.
            Assert.True(Manager.Get_ate_parameter());
            Assert.Equal(new long[] { 1, 2, 1 }, Enumerable.Range(0, 3).Select(i => Manager.Get_telemetry_result(DeviceType.Ate, i)).ToArray());
            Assert.True(Manager.Get_docking_station_parameters());
            Assert.Equal((long)DockingStationAPI.WireSignalType.Zone_a, Manager.Get_telemetry_result(DeviceType.Docking_station, 0));
            string file = Assert.Single(Directory.GetFiles(Path.Combine(dir, "Test Results"), "Station901_*.xlsx"));
            var excel = new ExcelAPI();
            System.Data.DataTable rows = excel.Get_sheet_data_to_data_table(file, "sheet1");
            excel.Release_excel();
            // Row 1, column 2 holds the multimeter reading, and row 3, column 4 the typed serial
            // number.
            Assert.Equal(new[] { "0.125", "RK0042" }, new[] { rows.Rows[1][2], rows.Rows[3][4] });

            // One-command tests of the robot's miscellaneous 9 (its reply echoes the value), each judged on its own reply.
            foreach (int value in new[] { 21, 22, 23 })
            {
                // Min and max both equal the value, so only an exact echo passes; tests 931 to 933
                // each run on their own.
                var misc = Command(1, DeviceType.Robot, CommandFunctions.Api, 22, -1, new TestCommandParam { Result_name = "Signal", Min_expected_value = value, Max_expected_value = value });
                misc.Api_message_type = 9;
                // The value goes to parameter index 0 and zero to index 1.
                misc.Parameters = "{0-1:" + value + ",0}";
                Test one = Run_test(new Test { Test_id = 910 + value, Test_name = "Misc" + value, Save_to_db = false, Test_commands = new List<TestCommand> { misc } });
                Assert.Equal((TestState.Finish_Success, (double)value), (one.Test_state, (double)misc.Test_param_list[0].Result_values));
            }
        }
    
        /// <summary>
        /// The state of each command in list order, so that whole runs can be compared at once.
        /// </summary>
        static TestState[] States(Test test) => test.Test_commands.Select(c => c.Command_state).ToArray();

        [Fact]
        public void A_failed_command_stops_the_run_and_Ignor_fail_goes_on()
        {
            // 0.125 is above the max of 0.1, so command 2 fails and Auto leaves the four commands
            // after it in Init.
            Test test = Run_test(Station_test(902, TestMode.Auto, max_current: 0.1));
            Assert.Equal(TestState.Finish_Fail, test.Test_state);
            Assert.Equal(new[] { TestState.Pass, TestState.Fail, TestState.Init, TestState.Init, TestState.Init, TestState.Init }, States(test));

            // Ignor_fail runs on past the failure and still finishes as a success.
            test = Run_test(Station_test(903, TestMode.Ignor_fail, max_current: 0.1));
            Assert.Equal(TestState.Finish_Success, test.Test_state);
            Assert.Equal(new[] { TestState.Pass, TestState.Fail, TestState.Pass, TestState.Pass, TestState.Pass, TestState.Finish_Success }, States(test));

            // Ignor_fail also ends as a success where the pass chain ends at the failed command.
            test = Station_test(909, TestMode.Ignor_fail, max_current: 0.1);
            // The chain now ends at the failed command, so commands 3 to 6 are never reached.
            test.Test_commands[1].Pass_next_command = -1;
            Assert.Equal(TestState.Finish_Success, Run_test(test).Test_state);
        }

        [Fact]
        public void Start_from_and_Single_command_run_from_the_chosen_command()
        {
            Test test = Station_test(904, TestMode.Start_from);
            // Start_command holds a command id, and ids here match positions, so 3 leaves the
            // first two commands in Init.
            test.Start_command = 3;
            Run_test(test);
            Assert.Equal(TestState.Finish_Success, test.Test_state);
            Assert.Equal(new[] { TestState.Init, TestState.Init, TestState.Pass, TestState.Pass, TestState.Pass, TestState.Finish_Success }, States(test));

            test = Station_test(905, TestMode.Single_command);
            // Single_command runs only command 2 and leaves every other command in Init.
            test.Start_command = 2;
            Run_test(test);
            Assert.Equal(new[] { TestState.Init, TestState.Pass, TestState.Init, TestState.Init, TestState.Init, TestState.Init }, States(test));

            // A last command left unticked (006 then starts from a command) is skipped, and the run ends as a success.
            test = Station_test(908, TestMode.Start_from);
            test.Start_command = 5;
            // Index 5 is command 6, the docking station signal.
            test.Test_commands[5].Command_enable = false;
            Assert.Equal(TestState.Finish_Success, Run_test(test).Test_state);
        }

        [Fact]
        public void A_bit_that_timed_out_or_failed_on_the_robot_does_not_pass()
        {
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            // Private static fields are filled through reflection, so the handler has a test and a
            // command result without a run.
            typeof(Testing).GetField("Current_test", flags).SetValue(null, new Test { Current_command = new TestCommand() });
            typeof(Testing).GetField("Current_command_result", flags).SetValue(null, new TestCommandParam());
            // The timeout flag makes even a passing smart BIT fail.
            Manager.Bit_time_out_reached = true;
            Testing.Diagnostic_bit_result_handler(new BIT { Is_smart_test = true, Test_pass = true });
            Assert.False(Testing.Bit_test_pass);
            Manager.Bit_time_out_reached = false;
            // Without a timeout, a failed result still fails.
            Testing.Diagnostic_bit_result_handler(new BIT { Is_smart_test = false, Test_pass = false });
            Assert.False(Testing.Bit_test_pass);
            // The error bits name the messages by their IDs, whatever their order in the list.
            var bit = new BIT { Error_messages = new List<IDMessage> { new IDMessage(1, "Left wheel"), new IDMessage(0, "Right wheel") } };
            // The mask 2 has only bit 1 set, so only ID 1, Left wheel, is returned.
            Assert.Equal(new[] { "Left wheel" }, Manager.Get_bit_error_ids(bit, 2).Select(error => error.Message));
        }

        [Fact]
        public void A_trial_whose_results_the_erp_does_not_take_does_not_pass()
        {
            // No ERP at its address: the reply to the results holds no answer.
            var serial = Command(1, DeviceType.Robot, CommandFunctions.Production_procedures, (int)ProductionProceduresType.Input, -1, new TestCommandParam { Result_name = "Serial" });
            // The serial command has no input mask and ends the chain, so the typed text is
            // accepted and the test's only command is followed by its ERP update.
            Test trial = new Test { Test_id = 920, Test_name = "Trial", Test_mode = TestMode.Trial, Update_ERP = true, Save_to_db = false, Test_commands = new List<TestCommand> { serial } };
            Assert.Equal(TestState.Finish_Fail, Run_test(trial).Test_state);
        }

        [Fact]
        public void A_cancel_ends_the_run_at_the_operator_question()
        {
            // With None, Operator cancels the token instead of answering command 3, the question.
            answer = DialogsUserButton.None;
            Test test = Run_test(Station_test(906, TestMode.Auto), cancel.Token);
            Assert.NotEqual(TestState.Finish_Success, test.Test_state);
            // Commands 4 to 6 never start.
            Assert.Equal(new[] { TestState.Init, TestState.Init, TestState.Init }, States(test).Skip(3).ToArray());

            // The operator's Cancel stops a command that allows it.
            answer = DialogsUserButton.Cancel;
            test = Station_test(907, TestMode.Auto);
            // The question's cancel button becomes Cancel so that the operator's Cancel answers
            // it; the token is not passed, because it is already cancelled.
            test.Test_commands[2].Cancel_button_text = DialogsUserButton.Cancel;
            Run_test(test);
            Assert.Equal(TestState.Canceled, test.Test_state);
            Assert.Equal(TestState.Canceled, test.Test_commands[2].Command_state);
        }
    }
}
