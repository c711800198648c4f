/*
 * Records test results in two places: a local spreadsheet that gets one row per executed command,
 * and a SQL database reached through stored procedures. The void Save_local_testing_file overload
 * creates the sheet on first use and fills it, using the shared Local_testing_last_row counter and
 * the Local_testing_file_columns header list; the bool overload then saves and releases it. For
 * SQL, Insert_client_test_result flattens a list of tests into three DataTables and hands them to
 * Run_insert_client_test_result_stored_procedure. Run_build_test_stored_procedure sends test
 * definitions, and Run_get_test_results_stored_procedure queries results. Each SQL method runs
 * only with a remote connection or SQL Express, may switch Database_api's catalog, and the insert
 * and build methods report their outcome as a StoredProcedureEvent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using Server.Events;
using log4net.Appender;
using Newtonsoft.Json;
using Server.API;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// Returns true only when both steps succeed. Release_excel is called even if Save_excel
        /// returned false, so the sheet is released either way.
        /// </summary>
        public static bool Save_local_testing_file(string file_name)
        {
            bool file_save = false;
            bool exell_release = false;
            file_save = Local_testing_excel.Save_excel(Local_testing_file_path, file_name, true);
            exell_release = Local_testing_excel.Release_excel();
            if (file_save && exell_release)
                return true;
            return false;
        }

        /// <summary>
        /// Writes one row per command, with one cell per result parameter. Row 1 holds the column
        /// headers and column 1 holds a timestamp. Any exception is caught here and not reported,
        /// so a failed write leaves the row partly filled.
        /// </summary>
        public static void Save_local_testing_file(GlobalVariables.TestCommand command, int row_index, string parrent_test_name, string parrent_command_name)
        {
            try
            {
                // Creates the sheet on first use, so callers need no separate setup step before
                // the first command.
                if (Local_testing_excel == null)
                {
                    Create_new_local_testing_file();
                }
                // Advanced once per command, not once per parameter, so all parameters of one
                // command share the same row.
                Local_testing_last_row++;
                for (int i = 0; i < command.Test_param_list.Count(); i++)
                {
                    // Writes into the same cell on every parameter, so the row keeps the time of
                    // its last parameter.
                    Local_testing_excel.Add_value(DateTime.Now.ToString("yy/MM/dd HH:mm:ss"), 1, Local_testing_last_row);
                    // The key makes a column unique per test, parent command, command, parameter,
                    // command id and result index. For example, test "T", parent "P", command
                    // "Read", parameter "Volt", id 5 and index 0 give "T\P\Read_Volt - 5 _ 0".
                    string key = parrent_test_name + @"\" + parrent_command_name + @"\" + command.Command_name + "_" + command.Test_param_list[i].Result_name + " - " + command.Command_id.ToString() + " _ " + command.Test_param_list[i].Result_index.ToString();
                    // A new key is appended and its header written in row 1 at column number equal
                    // to the new list count. The key is also appended whenever the list holds
                    // exactly one entry.
                    if (Local_testing_file_columns.Count == 1 || !Local_testing_file_columns.Contains(key))
                    {
                        Local_testing_file_columns.Add(key);
                        Local_testing_excel.Add_value(key, Local_testing_file_columns.Count, 1);
                    }
                    // List position 0 maps to sheet column 1. For example, a key appended as the
                    // 4th entry sits at index 3, so its value lands in column 4 under the header
                    // written just above.
                    var col_index = Local_testing_file_columns.IndexOf(key) + 1;
                    var cell_result = command.Test_param_list[i].Result_string;
                    Local_testing_excel.Add_value(cell_result, col_index, Local_testing_last_row);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Nothing happens unless a remote SQL connection is flagged or SQL Express is in use.
        /// Exceptions are caught and not reported, and no event is published.
        /// </summary>
        public static void Run_get_test_results_stored_procedure(int test_id, GlobalVariables.RobotType robot_type, GlobalVariables.ClientType client_type = GlobalVariables.ClientType.None, int? client_test_result_id = null)
        {
            if (Remote_sql_server_connection || GlobalVariables.IsWorkingWithSQLExpress)
            {
                try
                {
                    // ClientType.None means "use the current Manager-wide client type", which is
                    // why that value is the default.
                    if (client_type == GlobalVariables.ClientType.None)
                        client_type = Client_type;

                    // On SQL Express the catalog is left as it is; otherwise it is switched to
                    // SW_TESTING, and that change stays on the shared Database_api after this
                    // call.
                    if (!Database_api.Is_sql_express)
                    {
                        Database_api.Database_initial_catalog = "SW_TESTING";
                    }
                    var sqlTestingTables = new GlobalVariables.SQLTestingTableType();
                    sqlTestingTables.Proc_parameters.Add("@TestID", test_id);
                    // Enums are sent as the number their GetHashCode yields. The same conversion
                    // is used for every enum column in this file.
                    sqlTestingTables.Proc_parameters.Add("@RobotType", robot_type.GetHashCode());
                    sqlTestingTables.Proc_parameters.Add("@ClientID", client_type.GetHashCode());
                    // The result id may be null, and it is passed to the procedure as given.
                    sqlTestingTables.Proc_parameters.Add("@ClientTestResultID", client_test_result_id);
                    // Names of the result sets the procedure returns, handed to the MARS call so
                    // it can read them in this order.
                    sqlTestingTables.Stored_proc_output_param = new List<string>()
                    {
                        "ClientTestResult",
                        "ClientTestResultDetails",
                        "TestCommandParams",
                        "TestCommand",
                        "Test"
                    };

                    var store_output = (Database_api as Server.API.SqlAPI).Run_mars_stored_procedure("dbo.usp_GetTestResults", sqlTestingTables.Proc_parameters, sqlTestingTables.Stored_proc_output_param);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Builds all rows in memory first, then sends them in one stored procedure call. On any
        /// exception it sets result to false and rethrows, so a normal return always yields true.
        /// </summary>
        public static bool Insert_client_test_result(List<GlobalVariables.Test> tests)
        {
            bool result = true;
            // A fresh SQLTestingTableType supplies empty DataTables whose columns the row
            // assignments below must match by name.
            var sqlTestingTables = new GlobalVariables.SQLTestingTableType();
            DataTable table_client_test_result = sqlTestingTables.TVP_client_test_result;
            DataTable table_client_test_result_details = sqlTestingTables.TVP_client_test_result_details;
            DataTable table_bit_test_result = sqlTestingTables.TVP_bit_test_result;
            try
            {
                GlobalVariables.TestMeasuredResultJSON measured_result;
                string JSON_measured_result;
                // Compact JSON with DictionaryAsArrayResolver is used for every JSON cell in the
                // bit and detail rows.
                JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();

                jsonSerializerSettings.Formatting = Newtonsoft.Json.Formatting.None;
                jsonSerializerSettings.ContractResolver = new GlobalVariables.DictionaryAsArrayResolver();

                foreach (var test in tests)
                {
                    // One summary row per test, stamped with the local time at the moment it is
                    // built rather than when the test ran.
                    DataRow client_test_result_row = table_client_test_result.NewRow();
                    client_test_result_row["TestID"] = test.Test_id;
                    // The format puts a colon, not a dot, before the milliseconds, so the string
                    // carries millisecond precision in that layout.
                    client_test_result_row["ResultDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff");
                    client_test_result_row["Result"] = test.Test_state;
                    client_test_result_row["ClientVersion"] = App_version;
                    client_test_result_row["StationName"] = test.Station_name;
                    // Uses the first device whose type is Robot; a test with no robot device
                    // records 0.
                    client_test_result_row["ConnectionType"] = test.Devices.Find(device => device.Device_type == GlobalVariables.DeviceType.Robot) == null ? 0 : test.Devices.Find(device => device.Device_type == GlobalVariables.DeviceType.Robot).Connection_type.GetHashCode();
                    // A reading of zero or below is stored as 0.
                    client_test_result_row["AmbientTemperature"] = test.Robot_info.Ambient_temperature > 0 ? test.Robot_info.Ambient_temperature : 0;
                    client_test_result_row["BatteryVoltage"] = test.Robot_info.Battery_voltage;
                    client_test_result_row["RobotType"] = test.Robot_type.GetHashCode();
                    client_test_result_row["RobotModelID"] = test.Robot_info.Model_id;
                    client_test_result_row["RobotBrandID"] = test.Robot_info.Brand_id;
                    client_test_result_row["RobotConfiguration"] = test.Robot_info.Robot_configuration;
                    client_test_result_row["RobotSerialNumber"] = test.Robot_info.Robot_serial_number;
                    client_test_result_row["MainboardSerial"] = test.Robot_info.Mainboard_serial_number;
                    client_test_result_row["SoftwareVersionRelease"] = test.Robot_info.Software_release_id;
                    client_test_result_row["SoftwareVersionTest"] = test.Robot_info.Software_test_id;
                    client_test_result_row["MonitorSoftwareVersionRelease"] = test.Robot_info.Monitor_release_id;
                    client_test_result_row["MonitorSoftwareVersionTest"] = test.Robot_info.Monitor_test_id;
                    client_test_result_row["UISoftwareVersion"] = test.Robot_info.UI_software_id;
                    client_test_result_row["BLESoftwareVersion"] = test.Robot_info.BLE_software_id;
                    client_test_result_row["TestLoop"] = test.Loop_index;
                    client_test_result_row["TestCycle"] = test.Cycle_index;
                    client_test_result_row["TestRunTime"] = test.Test_run_time;

                    table_client_test_result.Rows.Add(client_test_result_row);
                    // Only commands that were actually performed in the test's current loop
                    // contribute rows. Commands from other loops or ones skipped are left out.
                    foreach (var command in test.Test_commands.FindAll(comm => comm.Command_performed && comm.Loop_id == test.Loop_index))
                    {
                        // A bit row is added only when bit results exist and carry a nonzero
                        // Bit_id.
                        if (command.Bit_results != null && command.Bit_results.Bit_id != 0)
                        {
                            DataRow bit_result_row = table_bit_test_result.NewRow();
                            bit_result_row["BITID"] = command.Bit_results.Bit_id;
                            bit_result_row["TestID"] = command.Test_id;
                            bit_result_row["TestCommandID"] = command.Test_command_id;
                            bit_result_row["RobotType"] = test.Robot_type.GetHashCode();
                            bit_result_row["BITNumber"] = command.Bit_results.Bit_number;
                            bit_result_row["Pass"] = command.Bit_results.Test_pass;
                            bit_result_row["ErrorNumber"] = command.Bit_results.Bit_error;
                            // Inputs, outputs and received errors are each stored as compact JSON
                            // text in their own column.
                            bit_result_row["InputParameters"] = JsonConvert.SerializeObject(command.Bit_results.Actual_input_parameters, jsonSerializerSettings);
                            bit_result_row["OutputParameters"] = JsonConvert.SerializeObject(command.Bit_results.Output_parameters, jsonSerializerSettings);
                            bit_result_row["ErrorMessages"] = JsonConvert.SerializeObject(command.Bit_results.Bit_recived_errors, jsonSerializerSettings);
                            table_bit_test_result.Rows.Add(bit_result_row);
                        }


                        // Every parameter of an included command gets a detail row, whether or not
                        // it produced a value.
                        foreach (var param in command.Test_param_list)
                        {
                            DataRow client_test_result_details_row = table_client_test_result_details.NewRow();
                            client_test_result_details_row["TestCommandParamsID"] = param.TestCommandParamID;
                            client_test_result_details_row["TestID"] = command.Test_id;
                            client_test_result_details_row["TestCommandID"] = command.Test_command_id;
                            // The result type is chosen in steps. With no value it stays Object
                            // and the measured value is an empty string. Any value makes it String
                            // holding its ToString. A command with Bit_results overrides this to
                            // Bit, even when Bit_id is 0. Otherwise a value that parses as an int
                            // becomes Numeric.
                            var result_type = GlobalVariables.ResultType.Object;
                            string measured_result_val = "";
                            if (param.Result_values != null)
                            {
                                result_type = GlobalVariables.ResultType.String;
                                measured_result_val = param.Result_values.ToString();
                            }
                            if (command.Bit_results != null)
                            {
                                result_type = GlobalVariables.ResultType.Bit;

                            }
                            else
                            {
                                if (param.Result_values != null)
                                {
                                    int outValue;
                                    // For example, "42" becomes Numeric, while "4.2" or "1e3" fail
                                    // int.TryParse and stay String.
                                    if (int.TryParse(param.Result_values.ToString(), out outValue))
                                    {
                                        result_type = GlobalVariables.ResultType.Numeric;
                                    }
                                }
                            }
                            // Only the text form of the value is stored, so a Numeric result still
                            // travels as a string inside the JSON.
                            measured_result = new GlobalVariables.TestMeasuredResultJSON()
                            {
                                Command_name = command.Command_name,
                                Param_name = param.Result_name,
                                Result_type = result_type,
                                Measured_result = measured_result_val
                            };


                            JSON_measured_result = JsonConvert.SerializeObject(measured_result, jsonSerializerSettings);
                            client_test_result_details_row["MeasuredResultJSON"] = JSON_measured_result;

                            table_client_test_result_details.Rows.Add(client_test_result_details_row);
                        }
                    }
                }

                // Sends the three tables under the Manager-wide Client_type, not a per-test
                // client.
                Run_insert_client_test_result_stored_procedure(Client_type.GetHashCode(), table_client_test_result, table_client_test_result_details, table_bit_test_result);
            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Sends the three tables as table-valued parameters together with the client id. On
        /// success it publishes an event carrying the new ClientTestResultID. On any failure,
        /// including the int cast of that output, it publishes a failure event with the exception
        /// message instead of throwing.
        /// </summary>
        public static void Run_insert_client_test_result_stored_procedure(int client_id, DataTable client_test_result_table, DataTable client_test_result_details_table, DataTable bit_test_result_table)
        {
            if (Remote_sql_server_connection || GlobalVariables.IsWorkingWithSQLExpress)
            {
                try
                {
                    // Same catalog switch as the other SQL methods: skipped on SQL Express,
                    // otherwise SW_TESTING stays set afterwards.
                    if (!Database_api.Is_sql_express)
                    {
                        Database_api.Database_initial_catalog = "SW_TESTING";
                    }
                    var sqlTestingTables = new GlobalVariables.SQLTestingTableType();
                    sqlTestingTables.Proc_parameters.Add("@ClientID", client_id);
                    // Output parameter names are read back from store_output after the call; only
                    // @ClientTestResultID is used.
                    sqlTestingTables.Stored_proc_output_param = new List<string>()
                    {
                        "@ClientTestResultID",
                        "@ClientTestResultDetailID",
                        "@BITTestResultID"
                    };
                    sqlTestingTables.TVP_client_test_result = client_test_result_table;
                    sqlTestingTables.TVP_client_test_result_details = client_test_result_details_table;
                    sqlTestingTables.TVP_bit_test_result = bit_test_result_table;
                    sqlTestingTables.Proc_parameters.Add("@TVP_ClientTestResult", sqlTestingTables.TVP_client_test_result);
                    sqlTestingTables.Proc_parameters.Add("@TVP_ClientTestResultDetails", sqlTestingTables.TVP_client_test_result_details);
                    sqlTestingTables.Proc_parameters.Add("@TVP_BITTestResult", sqlTestingTables.TVP_bit_test_result);

                    var store_output = (Database_api as Server.API.SqlAPI).Run_stored_procedure("dbo.usp_InsertClientTestResult", sqlTestingTables.Proc_parameters, sqlTestingTables.Stored_proc_output_param);
                    Publish(new StoredProcedureEvent("dbo.usp_InsertClientTestResult", true, "")
                    { Client_test_result_id = (int)store_output["@ClientTestResultID"] }, false);
                }
                catch (Exception ex)
                {
                    Publish(new StoredProcedureEvent("dbo.usp_InsertClientTestResult", false, ex.Message), false);
                }
            }
        }

        /// <summary>
        /// Makes one stored procedure call per test, and each call publishes its own event with the
        /// new TestID. A single try wraps the whole loop, so the first failure publishes one
        /// failure event and skips all remaining tests.
        /// </summary>
        public static void Run_build_test_stored_procedure(List<GlobalVariables.Test> tests, int client_id, int project_id)
        {
            if (Remote_sql_server_connection || GlobalVariables.IsWorkingWithSQLExpress)
            {
                try
                {
                    if (!Database_api.Is_sql_express)
                    {
                        Database_api.Database_initial_catalog = "SW_TESTING";
                    }
                    foreach (var test in tests)
                    {
                        // A new instance per test keeps each call's tables and parameters limited
                        // to that one test.
                        var sqlTestingTables = new GlobalVariables.SQLTestingTableType();
                        sqlTestingTables.Stored_proc_output_param = new List<string>()
                        {
                            "@TestID"
                        };
                        DataRow test_table_row = sqlTestingTables.TVP_test.NewRow();
                        string test_configuration = "";
                        // Joins the configuration entries with commas, so [1, 3] becomes "1,3". A
                        // null or empty configuration is stored as "".
                        if (test.Robot_configuration != null)
                        {
                            foreach (var conf in test.Robot_configuration)
                            {
                                test_configuration += conf.ToString() + ",";
                            }
                            // Drops only the trailing comma left by the loop.
                            if (test_configuration.EndsWith(","))
                                test_configuration = test_configuration.Remove(test_configuration.Length - 1);
                        }

                        test_table_row["TestName"] = test.Test_name;
                        test_table_row["RobotType"] = test.Robot_type.GetHashCode();
                        test_table_row["RobotConfiguration"] = test_configuration;
                        test_table_row["RequiredLoops"] = test.Required_loops;
                        test_table_row["RequiredTime"] = test.Required_time;
                        test_table_row["ButtonText"] = test.Button_text;
                        test_table_row["ButtonImagePath"] = test.Button_image_path;
                        test_table_row["TestMessage"] = test.Test_message;
                        test_table_row["TestImagePath"] = test.Test_image_path;
                        test_table_row["IsTest"] = test.Show_in_tests;
                        test_table_row["IsCalibration"] = test.Show_in_calibrations;
                        test_table_row["IsBITTests"] = test.Show_in_bit_test;
                        test_table_row["IsBITCalibration"] = test.Show_in_bit_calibration;
                        test_table_row["IndicationID"] = test.Indication_id;
                        test_table_row["TestDescription"] = test.Test_description;
                        test_table_row["WhenToRun"] = test.When_to_run;
                        // Version and mainboard fields come from the test's Robot_info, so that
                        // object must be set or this row throws and the run ends in the catch.
                        test_table_row["SoftwareReleaseID"] = test.Robot_info.Software_release_id;
                        test_table_row["SoftwareTestID"] = test.Robot_info.Software_test_id;
                        test_table_row["MainboardID"] = test.Robot_info.Mainboard_version;
                        test_table_row["APIVersionID"] = test.Robot_info.Api_version;

                        sqlTestingTables.TVP_test.Rows.Add(test_table_row);

                        foreach (var device in test.Devices)
                        {
                            DataRow test_device_table_row = sqlTestingTables.TVP_test_device.NewRow();
                            test_device_table_row["TestDeviceID"] = device.Test_device_id;
                            test_device_table_row["DeviceType"] = device.Device_type.GetHashCode();
                            test_device_table_row["RobotType"] = device.Robot_type.GetHashCode();
                            test_device_table_row["DeviceName"] = device.Device_name;
                            test_device_table_row["DefaultCOM"] = device.Default_com;
                            test_device_table_row["ConnectionTypeID"] = device.Connection_type.GetHashCode();

                            sqlTestingTables.TVP_test_device.Rows.Add(test_device_table_row);
                        }
                        foreach (var command in test.Test_commands)
                        {
                            DataRow test_command_table_row = sqlTestingTables.TVP_test_command.NewRow();
                            test_command_table_row["CommandID"] = command.Command_id;
                            test_command_table_row["LoopID"] = command.Loop_id;
                            // TestDeviceID is set only when this test listed devices. Otherwise
                            // the column keeps its default for a new DataRow.
                            if (sqlTestingTables.TVP_test_device.Rows.Count != 0)
                                test_command_table_row["TestDeviceID"] = command.Device_id;
                            test_command_table_row["CommandFunctionID"] = command.Command_function.GetHashCode();
                            test_command_table_row["CommandName"] = command.Command_name;
                            test_command_table_row["APIMessageID"] = command.Api_message_id;
                            test_command_table_row["APIMessageType"] = command.Api_message_type;
                            test_command_table_row["SubAPIMessageType"] = command.Sub_api_message_type;
                            test_command_table_row["WaitForResult"] = command.Wait_for_result;
                            test_command_table_row["CommandParameters"] = command.Parameters;
                            test_command_table_row["UserMessage"] = command.User_message;
                            test_command_table_row["ImagePath"] = command.Image_path;
                            test_command_table_row["PassNextCommand"] = command.Pass_next_command;
                            test_command_table_row["FailNextCommand"] = command.Fail_next_command;
                            test_command_table_row["PassUserMessage"] = command.Pass_user_message;
                            test_command_table_row["FailUserMessage"] = command.Fail_user_message;
                            test_command_table_row["PassImagePath"] = command.Pass_Image_Path;
                            test_command_table_row["FailImagePath"] = command.Fail_Image_Path;
                            test_command_table_row["OkButtonText"] = command.Ok_button_text;
                            test_command_table_row["CancelButtonText"] = command.Cancel_button_text;
                            test_command_table_row["InternalCommandID"] = command.Internal_command_id;
                            test_command_table_row["InternalTestID"] = command.Internal_test_id;
                            test_command_table_row["MaxCommunicationRetry"] = command.Max_communication_retry;
                            test_command_table_row["CommandDelay"] = command.Delay;
                            test_command_table_row["IsCancelButtonStopTest"] = command.Is_cancel_button_stop_test;
                            if (command.internal_bit_command.Count > 0)
                            {

                            }
                            // Every command row stores an empty string here, whatever
                            // internal_bit_command holds.
                            test_command_table_row["InternalBitCommand"] = "";

                            sqlTestingTables.TVP_test_command.Rows.Add(test_command_table_row);

                            foreach (var param in command.Test_param_list)
                            {
                                DataRow test_params_table_row = sqlTestingTables.TVP_test_command_params.NewRow();
                                string expected_values = "";
                                // Expected values are comma-joined the same way as the
                                // configuration. A null list makes the foreach throw, which ends
                                // the whole run through the catch.
                                foreach (var values in param.Expected_values)
                                {
                                    expected_values += values.ToString() + ",";
                                }
                                if (expected_values.EndsWith(","))
                                    expected_values = expected_values.Remove(expected_values.Length - 1);

                                test_params_table_row["CommandID"] = param.Command_id;
                                test_params_table_row["LoopID"] = param.Loop_id;
                                test_params_table_row["ParamIndex"] = param.Result_index;
                                test_params_table_row["ParamName"] = param.Result_name;
                                test_params_table_row["MinExpectedValue"] = param.Min_expected_value;
                                test_params_table_row["MaxExpectedValue"] = param.Max_expected_value;
                                test_params_table_row["AnalizeFunction"] = param.Analize_function.GetHashCode();
                                test_params_table_row["SamplingTime"] = param.Sampling_time;
                                test_params_table_row["SamplingNumber"] = param.Sampling_number;
                                test_params_table_row["SamplingDelay"] = param.Sampling_delay;
                                test_params_table_row["SamplingTimeout"] = param.Sampling_timeout;
                                test_params_table_row["RequiredValueMin"] = param.Required_value_min;
                                test_params_table_row["RequiredValueMax"] = param.Required_value_max;
                                test_params_table_row["ExpectedValues"] = expected_values;
                                test_params_table_row["InputMask"] = param.Input_mask;
                                test_params_table_row["MaxRetry"] = param.Max_retry;

                                sqlTestingTables.TVP_test_command_params.Rows.Add(test_params_table_row);
                            }
                        }

                        // Scalar ids and the four filled tables are attached only after all rows
                        // are built, so the procedure receives the complete test in one call.
                        sqlTestingTables.Proc_parameters.Add("@ClientID", client_id);
                        sqlTestingTables.Proc_parameters.Add("@ProjectID", project_id);
                        sqlTestingTables.Proc_parameters.Add("@TVP_Test", sqlTestingTables.TVP_test);
                        sqlTestingTables.Proc_parameters.Add("@TVP_TestDevice", sqlTestingTables.TVP_test_device);
                        sqlTestingTables.Proc_parameters.Add("@TVP_TestCommand", sqlTestingTables.TVP_test_command);
                        sqlTestingTables.Proc_parameters.Add("@TVP_TestCommandParams", sqlTestingTables.TVP_test_command_params);

                        // The cast of @TestID to int assumes the procedure returned an integer.
                        // Otherwise the exception lands in the catch and is reported as a failure.
                        var store_output = (Database_api as Server.API.SqlAPI).Run_stored_procedure("dbo.usp_BuildTest", sqlTestingTables.Proc_parameters, sqlTestingTables.Stored_proc_output_param);
                        Publish(new StoredProcedureEvent("dbo.usp_BuildTest", true, "")
                        { New_test_id = (int)store_output["@TestID"] }, false);
                    }
                }
                catch (Exception ex)
                {
                    Publish(new StoredProcedureEvent("dbo.usp_BuildTest", false, ex.Message), false);
                }
            }
        }



        /// <summary>
        /// Leaves destination unchanged when source is null or DBNull, or when conversion fails.
        /// This lets callers preset a default and overwrite it only with a usable database value.
        /// </summary>
        public static void Get_object_value<T>(ref T destination, object source)
        {
            if (source == null || source == DBNull.Value)
                return;

            Type t = typeof(T);
            // Convert.ChangeType cannot target Nullable<T> directly, so int? is converted as int.
            // For example, a long 5 becomes a boxed int 5, which the cast then turns into an int?
            // of 5.
            t = Nullable.GetUnderlyingType(t) ?? t;

            try
            {
                // A source that cannot be converted, such as "abc" for int, throws here. The catch
                // swallows it and the previous value is kept.
                destination = (T)Convert.ChangeType(source, t);
            }
            catch (Exception ex)
            {

            }
        }
    }

}
