/*
 * Runs a test on a device under test. Start_test stores the caller's test in the shared static
 * Current_test, and Test_init resets its results, timers and production dictionaries and picks the
 * first command. Test_perform then runs the commands one at a time on a worker task until the test
 * state leaves InProgress or a newer run starts. Each command is published as an
 * UpdateTestResultEvent before and after it runs, is performed, read back and analyzed, may be
 * saved to a local file, and then handle_diagnostic_find_next_command chooses the next one. All
 * state is static, so only one run is tracked at a time, and Run_id tells an older loop that it
 * has been replaced.
 */
using Server.API;
using Server.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using static Server.GlobalVariables;

namespace Server
{
    public static partial class Testing
    {
        #region variables

        /// <summary>
        /// Set only by Set_Device_under_test, and only when the device type is Robot.
        /// </summary>
        private static RobotAPI Robot_api;

        /// <summary>
        /// Find_first_command treats Required_loops equal to this value the same as zero: it
        /// matches commands by id alone and ignores their loop.
        /// </summary>
        public const int TEST_END_SIGN = -1;

        /// <summary>
        /// Every method reads and writes this shared object. Start_test replaces it with the
        /// caller's test, so results are written into that caller-owned instance.
        /// </summary>
        private static GlobalVariables.Test Current_test = new GlobalVariables.Test();
        private static Test First_diagnostic_test;
        private static int Current_bit_test_id = 0;
        private static DialogsUserButton User_selected_button;
        public static bool Test_canceled = false;
        public static bool Bit_test_pass = false;
        public static bool Execute_bit_internal_command = false;
        public static BITUserMessage Current_bit_user_message;
        public static string System_failure = "";
        /// <summary>
        /// Replaced with a new empty dictionary by each Test_init.
        /// </summary>
        private static Dictionary<string, object> Configuration_parameters = new Dictionary<string, object>();
        public static Dictionary<PriorityAPI.RobotInfoType, string> Priority_robot_info;
        public static Dictionary<PriorityAPI.PartInfoType, string> Priority_part_info;
        /// <summary>
        /// Rebuilt only for unsaved tests or when still null, so saved modes keep values from
        /// earlier runs.
        /// </summary>
        public static Dictionary<ProductionRobotParameters, string> Production_robot_parameters;
        public static ProductionProcedureTestEvent Production_procedure_test_event;

        private static Dictionary<int, int> Programming_result = new Dictionary<int, int>();
        private static Stopwatch Test_time = new Stopwatch();
        private static Stopwatch Command_time_stopwatch = new Stopwatch();
        private static Stopwatch Param_sampling_time_stopwatch = new Stopwatch();
        private static bool Get_response = false;
        private static bool Is_sub_test = false;
        /// <summary>
        /// A default token never reports cancellation, so the ThrowIfCancellationRequested checks
        /// do nothing until Start_test stores a real token.
        /// </summary>
        private static CancellationToken Cancellation_token = new CancellationToken();
        private static TestCommandParam Current_command_result;
        private static SoftwareUpdatesEvent Software_updates_event;
        private static DateTime Test_started_datetime;
        private static string Parrent_test_name = "";
        private static string Parrent_command_name = "";
        /// <summary>
        /// Incremented by each Test_init. Each Test_perform captures it at start and stops once it
        /// changes.
        /// </summary>
        private static int Run_id = 0;
        #endregion

        static Testing()
        {
            Bit_errors_messages = new List<string>();
        }

        /// <summary>
        /// Only the Robot case stores anything. The direct cast throws InvalidCastException if
        /// tested_robot is not a RobotAPI.
        /// </summary>
        public static void Set_Device_under_test(DeviceTypeAPI tested_robot, DeviceType deviceType)
        {
            switch (deviceType)
            {
                case DeviceType.Robot:
                    Robot_api = (RobotAPI)tested_robot;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// If Required_loops is TEST_END_SIGN or 0, the loop id is ignored. Otherwise a match must
        /// also have Loop_id equal to loop_id. Without command_id, the target is the smallest
        /// Command_id across the whole list. Example: ids 3, 5 and 7 in loops 1 and 2, loop_id 2,
        /// Required_loops 3 selects the command with id 3 in loop 2.
        /// </summary>
        public static TestCommand Find_first_command(int loop_id, int? command_id = null)
        {
            int index;
            if (Current_test.Required_loops == TEST_END_SIGN || Current_test.Required_loops == 0)
            {
                //test end nontop cycle
                if (command_id != null)
                    index = Current_test.Test_commands.FindIndex(command => command.Command_id == command_id);
                else
                    index = Current_test.Test_commands.FindIndex(command => command.Command_id == Current_test.Test_commands.Min(id => id.Command_id));
            }
            else
            {
                //continue
                if (command_id != null)
                    index = Current_test.Test_commands.FindIndex(command => command.Command_id == command_id && command.Loop_id == loop_id);
                else
                    index = Current_test.Test_commands.FindIndex(command => command.Command_id == Current_test.Test_commands.Min(id => id.Command_id) && command.Loop_id == loop_id);
            }
            // When nothing matches, FindIndex gives -1 and this indexer throws
            // ArgumentOutOfRangeException.
            return Current_test.Test_commands[index];
        }

        /// <summary>
        /// Sets each command back to Init and blanks the result strings on the command, its current
        /// param and every listed param. It then recurses into the test that a Sub_test command
        /// points to through Test_list.
        /// </summary>
        public static void Clear_results(Test test)
        {
            // A sub-test command whose Internal_test_id matches no test has no results to clear.
            if (test == null) return;
            foreach (TestCommand command in test.Test_commands)
            {
                command.Command_state = TestState.Init;
                command.Current_param.Result_values = "";
                command.Current_param.Response_time = "";
                command.Current_param.Result_string = "";
                command.Response_time = "";

                foreach (TestCommandParam param in command.Test_param_list)
                {
                    param.Result_values = "";
                    param.Response_time = "";
                    param.Result_string = "";
                }

                if (command.Command_function == CommandFunctions.Sub_test)
                {
                    Clear_results(Test_list.Find(Test => Test.Test_id == command.Internal_test_id));
                }
            }
        }

        public static void Test_init()
        {
            Current_test.Test_fail_reason = "";
            // A new stopwatch makes the run time start from zero on each run.
            Test_time = new Stopwatch();
            Test_time.Start();
            Current_test.Loop_index = 1;
            Current_test.Cycle_index = 0;
            Current_test.Test_run_time = new TimeSpan(0);

            // A Test_perform loop still running sees the new Run_id and ends. Any loop reads the
            // same static Current_test, so setting Canceled here also ends a loop that checks its
            // while condition in the 150 ms pause before InProgress is set again.
            Interlocked.Increment(ref Run_id);
            Current_test.Test_state = TestState.Canceled;
            Thread.Sleep(150);
            Current_test.Test_state = TestState.InProgress;

            Test_canceled = false;
            System_failure = string.Empty;
            Configuration_parameters = new Dictionary<string, object>();
            Test_started_datetime = DateTime.Now;
            Parrent_test_name = "";
            Parrent_command_name = "";

            // Opens the ports of the test's devices before any command runs.
            Manager.Device_open_port(Current_test.Devices);

            // Every enum member gets an empty string, so each key is present for later lookups.
            if (Current_test.Test_mode == TestMode.None_saved || Production_robot_parameters == null)
            {
                Production_robot_parameters = new Dictionary<GlobalVariables.ProductionRobotParameters, string>();
                foreach (GlobalVariables.ProductionRobotParameters param in Enum.GetValues(typeof(GlobalVariables.ProductionRobotParameters)))
                {
                    Production_robot_parameters.Add(param, "");
                }

                Priority_robot_info = new Dictionary<PriorityAPI.RobotInfoType, string>();
                Priority_part_info = new Dictionary<PriorityAPI.PartInfoType, string>();
            }

            // Results are cleared before the first command is chosen and before anything is
            // published.
            Clear_results(Current_test);

            // Start_from and Single_command begin at Start_command in Start_loop. Other modes
            // begin at the lowest command id in loop 1, since Loop_index was set to 1 above.
            if (Current_test.Test_mode == TestMode.Start_from || Current_test.Test_mode == TestMode.Single_command)
                Current_test.Current_command = Find_first_command(Current_test.Start_loop, Current_test.Start_command);
            else
                Current_test.Current_command = Find_first_command(Current_test.Loop_index);

            Current_test.Test_state = TestState.InProgress;
            First_diagnostic_test = Current_test;
            Get_test_parameter();

            // Sub-tests never create a file. Test_perform appends each command to this file under
            // the same mode and Save_to_file condition.
            if (Current_test.Test_mode == TestMode.None_saved && Current_test.Save_to_file && !Is_sub_test)
                Manager.Create_new_local_testing_file();

            // Throws OperationCanceledException if cancellation arrived during init, after the
            // ports are already open.
            Cancellation_token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Checking the token first leaves the previous Current_test untouched when the request is
        /// already cancelled. Test_init, including its 150 ms sleep, runs on the caller's thread;
        /// only the command loop goes to the thread pool.
        /// </summary>
        public static async Task<TestState> Start_test(Test test, CancellationToken cancellation_token = default(CancellationToken))
        {
            Cancellation_token = cancellation_token;
            Cancellation_token.ThrowIfCancellationRequested();
            Current_test = test;
            Test_init();
            Task<TestState> task = Task.Run(() => Test_perform());
            return await task;
        }

        private static async Task<TestState> Test_perform()
        {
            try
            {
                // Volatile.Read makes sure an increment made by Test_init on another thread is
                // seen.
                int run_id = Volatile.Read(ref Run_id);
                Manager.Robot_api.Robot_reset_sleep_counter(0);

                // Test_init set this to 0, so a fresh run starts at cycle 1.
                Current_test.Cycle_index++;
                Current_test.Total_test_time = new Stopwatch();
                Current_test.Total_test_time.Start();

                while (Current_test.Test_state == TestState.InProgress && run_id == Volatile.Read(ref Run_id))
                {
                    Command_time_stopwatch.Restart();
                    Cancellation_token.ThrowIfCancellationRequested();

                    Current_test.Current_command.Command_state = TestState.InProgress;
                    // Publishing the InProgress state first lets listeners show the command as
                    // running.
                    Manager.Publish(new UpdateTestResultEvent(Current_test, Current_test.Current_command, Current_test.Current_command.Current_param, Is_sub_test));

                    Update_test_tree(Current_test.Current_command);

                    // Read before handle_diagnostic_find_next_command replaces Current_command, so
                    // the pause at the end uses this command's delay.
                    int command_sleep = Current_test.Current_command.Delay;
                    if (Current_test.Current_command.Command_enable)
                    {
                        // After each await a newer Test_init may have run. The loop then returns
                        // Canceled without analyzing, publishing or saving.
                        await Test_command_performe(Current_test.Current_command);
                        Cancellation_token.ThrowIfCancellationRequested();
                        if (run_id != Volatile.Read(ref Run_id))
                            return TestState.Canceled;

                        await Get_command_results(Current_test.Current_command);
                        Cancellation_token.ThrowIfCancellationRequested();
                        if (run_id != Volatile.Read(ref Run_id))
                            return TestState.Canceled;

                        Current_test.Current_command.Command_performed = true;
                    }
                    else
                        Current_test.Current_command.Command_state = TestState.Skip;

                    Analyze_command_results(Current_test.Current_command);
                    Command_time_stopwatch.Stop();
                    // Formats the time as hours, minutes and seconds; for example, 75.4 seconds
                    // gives "00:01:15".
                    Current_test.Current_command.Response_time = Command_time_stopwatch.Elapsed.ToString(@"hh\:mm\:ss");
                    Update_test_tree(Current_test.Current_command, true);
                    Manager.Publish(new UpdateTestResultEvent(Current_test, Current_test.Current_command, Current_test.Current_command.Current_param, Is_sub_test));

                    if (Current_test.Test_mode == TestMode.None_saved && Current_test.Save_to_file)
                        Manager.Save_local_testing_file(Current_test.Current_command, Current_test.Loop_index,
                            Parrent_test_name, Parrent_command_name);

                    // A single-command run stops here without choosing a next command.
                    if (Current_test.Test_mode == TestMode.Single_command)
                        break;

                    // Moves Current_test.Current_command on; it may also change Test_state, which
                    // ends the loop.
                    await handle_diagnostic_find_next_command(Current_test.Current_command);

                    // The check uses the command that is now current, not the one that just ran.
                    if (Current_test.Current_command.Command_enable)
                        await Task.Delay(command_sleep);
                }

                if (run_id != Volatile.Read(ref Run_id))
                    return TestState.Canceled;

                // A final event reports the last command once the loop has ended normally.
                Manager.Publish(new UpdateTestResultEvent(Current_test, Current_test.Current_command, Current_test.Current_command.Current_param, Is_sub_test));

                return Current_test.Test_state;
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e);
                return TestState.Unknown;
            }
        }

        /// <summary>
        /// Reads mainboard temperature and battery voltage telemetry, casts each to int, stores
        /// them in Manager.Robot_info and assigns that to Current_test.Robot_info.
        /// </summary>
        private static void Get_test_parameter()
        {  
            Manager.Robot_info.Ambient_temperature = (int)Manager.Get_robot_telemetry_by_index(Manager.Get_index_of_enum_value("TelemetryIndex", "mainboard_temperature"), true);
            Manager.Robot_info.Battery_voltage = (int)Manager.Get_robot_telemetry_by_index(Manager.Get_index_of_enum_value("TelemetryIndex", "battery_voltage"),false);
            Current_test.Robot_info = Manager.Robot_info;
        }
    }
}
