/*
 * Runs Manager's SQL work against a separate SqlServer.exe process, then checks what comes back
 * through the global lists, Manager calls and published events. That process listens on a free
 * loopback port and loads the INSERT script in DATA. xUnit makes a new instance for each test, so
 * the constructor sets the connection globals again, starts the server with the same rows and
 * subscribes Collect; Dispose removes the subscription and ends the process. Most tests first call
 * Check_network_connection, which fills the lists that later steps read. Last<T> returns the
 * newest collected event of one type, so each assertion reads the result of the call just made.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Server;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>
    /// Server's SQL jobs through Manager against the SQL Server stand-in (stubs/SqlServer), started
    /// on a free port with a data file written here.
    /// </summary>
    [LeaveManagerQuiet]
    public class ServerSqlTests : IDisposable
    {
        /// <summary>
        /// Rows the server loads when it starts; the ids the tests count from come from here. Test
        /// 1 is the only Test row, so a stored copy becomes Test 2, and TestCommandParams row 20
        /// makes the next one 21. Changing a value here changes the numbers the assertions expect.
        /// </summary>
        const string DATA = @"
INSERT INTO [SW_TESTING].[dbo].[Test] (TestID, TestName, RobotType, RobotConfiguration, RequiredLoops, RequiredTime, IsTest, IsCalibration, IsBITTests, IsBITCalibration, SaveToDB) VALUES (1, N'Motors', 1, '1,2', 3, '00:05:00', 1, 0, 0, 0, 1);
INSERT INTO [SW_TESTING].[dbo].[ClientTest] (ClientID, ProjectID, TestID, Show) VALUES (1, 0, 1, 1);
INSERT INTO [SW_TESTING].[dbo].[TestDevice] (TestDeviceID, TestID, DeviceType, RobotType, DeviceName, DefaultCOM, ConnectionTypeID) VALUES (5, 1, 0, 1, 'Robot', 'COM101', 0);
INSERT INTO [SW_TESTING].[dbo].[TestCommand] (TestCommandID, TestID, CommandID, LoopID, TestDeviceID, CommandFunctionID, CommandName, APIMessageID, WaitForResult, PassNextCommand, FailNextCommand) VALUES (10, 1, 1, 0, 5, 0, 'Left motor', 7, 1, 2, '-1'), (11, 1, 2, 0, 5, 0, 'Right motor', 8, 1, -1, '-1');
INSERT INTO [SW_TESTING].[dbo].[TestCommandParams] (TestCommandParamsID, TestID, CommandID, LoopID, ParamIndex, ParamName, MinExpectedValue, MaxExpectedValue, AnalizeFunction, ExpectedValues) VALUES (20, 1, 1, 0, 0, 'Current', 10, 90, 0, '');
INSERT INTO [SW_TESTING].[dbo].[BIT] (BITID, RobotType, RobotConfiguration, BITNumber, BITType, TestName) VALUES (30, 1, '1', 4, 0, 'Battery');
INSERT INTO [SW_ROBOTOOLS].[dbo].[Software Version] (ClientID, ProjectID, [Robot Type], Configuration, [Mainboard Versions], [Software Version Release Id], [Software Version Test Id], ESB, [Cpu Memory Size]) VALUES (1, 0, 1, 2, '3,4', 12, 5, 'A,B', 'M512KB'), (1, 0, 1, 3, '4', 12, 6, 'A', 'M512KB');
INSERT INTO [SW_ROBOTOOLS].[dbo].[Robot Messages] ([Message Type], [Robot Type], [Message Id], Message) VALUES (0, 1, 3, 'Lift the robot');
INSERT INTO [SW_ROBOTOOLS].[dbo].[Translations] (English, German, [Controller Name], [Max Width], [Font Size], [English Validation]) VALUES ('Start', 'Anfang', 'Button', 80, 12, 1);
INSERT INTO [SW_ROBOTOOLS].[dbo].[SWReleases] (Version, UserType, ClientType, DownloadLink, IsMandatory) VALUES ('2.0.0.0', 'Production', 'Robotools', 'http://localhost/setup.exe', 1);
INSERT INTO [SW_PRODUCT_LINE].[dbo].[Model] ([model id], [model name], [product family id], [product line name]) VALUES (2, 'Mower 20', 1, 'Garden');
INSERT INTO [SW_DATA_GENERAL].[dbo].[Stop Reasons] ([product family type], [stop reason id], [stop reason description], [operation status id], [user message], [Stop Alert]) VALUES (1, 4, 'Rain', 2, 'Raining', 1);
INSERT INTO [SW_DATA_GENERAL].[dbo].[Edge End Reasons] ([edge end reason id], [edge end reason description]) VALUES (1, 'Wire lost');
INSERT INTO [SW_DATA_GENERAL].[dbo].[Departure Disable Reasons] ([product family type], [ds departure disable reason id], [RMS ds departure disable reason short description]) VALUES (1, 6, 'Low battery');
INSERT INTO [SW_DATA_GENERAL].[dbo].[Edge Near Wire End Reasons] ([near wire end reason id], [near wire end reason description]) VALUES (2, 'Near end');
INSERT INTO [SW_DATA_GENERAL].[dbo].[Operation Zones Area] ([zone area id], [area square meter], [area square feet], [product family type]) VALUES (1, '100', '1076', 1);
INSERT INTO [SW_ROBOT_OPERATION_DATA].[dbo].[OperationData_RS] ([Robot Serial Number], [Operation Date], [Param 1]) VALUES ('RS100', '2024-05-01 10:00:00', 11), ('RS100', '2024-05-02 10:00:00', 12), ('RS200', '2024-05-03 10:00:00', 13);
INSERT INTO [SW_ROBOT_OPERATION_DATA].[dbo].[OperationData_RK] ([Operation Id], [Email ID], [Email Receive Date], [Robot Serial Number], [Operation Date], [Software Version], [Param 1], [Param 207]) VALUES (1, 31, '2024-05-01 11:00:00', 'RK7', '2024-05-01 10:00:00', 3, 5, 600), (2, 32, '2024-05-02 11:00:00', 'RK7', '2024-05-02 10:00:00', 3, 6, 600);
INSERT INTO [SW_ROBOT_OPERATION_DATA].[dbo].[Robot Operation Data Per Robot Type] ([Robot Type], [Parameter Name], [Parameter Index]) VALUES (1, 'Blade speed', 1);
";
        const string USER = "robot", PASSWORD = "secret";
        /// <summary>
        /// The server process; the last test kills it in the middle of its run, and Dispose allows
        /// for that.
        /// </summary>
        readonly Process stand_in;
        /// <summary>
        /// Every event published while this instance is subscribed; a lock guards it because
        /// Collect and Last can run on different threads.
        /// </summary>
        readonly List<BaseEventArgs> events = new List<BaseEventArgs>();

        public ServerSqlTests()
        {
            string folder = Run.NewFolder();
            File.WriteAllText(Path.Combine(folder, "data.sql"), DATA);
            // Binding to port 0 lets the operating system choose a free port, which is then
            // released so the server process can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Arguments in order: port, user, password, data folder path and script path, with the
            // paths quoted so spaces survive.
            stand_in = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe")}\" {port} {USER} {PASSWORD} \"{Path.Combine(folder, "data")}\" \"{Path.Combine(folder, "data.sql")}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the server writes its first line, so no Manager call is made before the
            // server has started.
            stand_in.StandardOutput.ReadLine();
            // These settings are static and shared by every test, so each constructor sets them
            // again; this also undoes A_wrong_password_is_refused's change.
            SQL_SERVER_PORT = port.ToString();
            SQL_CLIENT_USERNAME = USER;
            SQL_CLIENT_PASSWORD = PASSWORD;
            IsWorkingWithSQLExpress = false;
            // Subscribing before Set_client_type means events raised during that call are
            // collected too.
            Publisher.Instance.Raise_custom_event += Collect;
            Manager.Set_client_type(ClientType.Robotools);
        }

        public void Dispose()
        {
            Publisher.Instance.Raise_custom_event -= Collect;
            // The last test may already have killed the process, and Kill on an exited process can
            // throw.
            if (!stand_in.HasExited)
                stand_in.Kill();
            stand_in.WaitForExit();
        }

        void Collect(object sender, BaseEventArgs e)
        {
            lock (events)
                events.Add(e);
        }

        /// <summary>
        /// LINQ Last throws InvalidOperationException when no event of type T has arrived, which
        /// fails the test.
        /// </summary>
        T Last<T>() where T : BaseEventArgs
        {
            lock (events)
                return events.OfType<T>().Last();
        }

        [Fact]
        public void Check_network_connection_loads_the_lists()
        {
            // Each value below comes straight from DATA: RobotType 1 reads as RS_robot, '00:05:00'
            // as five minutes and '1,2' as the configuration list. Both Software Version rows
            // carry release id 12.
            Manager.Check_network_connection().Wait();

            Test test = Test_list.Single(t => t.Test_id == 1);
            Assert.Equal(("Motors", RobotType.RS_robot, 3, TimeSpan.FromMinutes(5)), (test.Test_name, test.Robot_type, test.Required_loops, test.Required_time));
            Assert.Equal(new List<int> { 1, 2 }, test.Robot_configuration);
            Assert.Equal(new[] { "Left motor", "Right motor" }, test.Test_commands.Select(c => c.Command_name));
            Assert.Equal("Robot", test.Test_commands[0].Device_name);
            Assert.Equal("Current", test.Test_commands[0].Test_param_list.Single().Result_name);
            Assert.Equal(new[] { 12, 12 }, Software_version_table.Select(v => v.software_version_release_id));
            Assert.Equal(4, Robot_stop_reasons.Single().Stop_reason_id);
            Assert.Equal(("Battery", "Mower 20", "Lift the robot"), (BIT_table.Single().Bit_name, Robot_models_table.Single().model_name, Robot_user_messages.Single().Message));
            Assert.Equal(1, Client_test_type_table.Single().Test_id);
        }

        [Fact]
        public void Test_editor_stores_a_test_through_usp_BuildTest()
        {
            Manager.Check_network_connection().Wait();
            Test test = Test_list.Single(t => t.Test_id == 1);
            test.Test_name = "Motors again";
            // The calibration flag is set so that the stored copy can show it survived the round
            // trip, while the BIT calibration flag stays false.
            test.Show_in_calibrations = true;
            Manager.Insert_new_test(new List<Test> { test }, 1, 0);

            StoredProcedureEvent stored = Last<StoredProcedureEvent>();
            Assert.True(stored.Success, stored.Error_messages);
            // The new id is 2 because Test 1 is the only stored test, and the identity of the Test
            // table must agree with it.
            Assert.Equal(2, stored.New_test_id);
            Assert.Equal(2, Manager.Sql_get_current_identity("Test"));
            // The lists are loaded again so that the stored copy appears in Test_list.
            Manager.Check_network_connection().Wait();
            Test copy = Test_list.Single(t => t.Test_id == 2);
            Assert.Equal(("Motors again", TimeSpan.FromMinutes(5)), (copy.Test_name, copy.Required_time));
            Assert.Equal((true, false), (copy.Show_in_calibrations, copy.Show_in_bit_calibration));
            Assert.Equal(new[] { "Left motor", "Right motor" }, copy.Test_commands.Select(c => c.Command_name));
            Assert.Equal(("Robot", "Current"), (copy.Test_commands[0].Device_name, copy.Test_commands[0].Test_param_list.Single().Result_name));
            Assert.Equal(new[] { 12, 13 }, copy.Test_commands.Select(c => c.Test_command_id));   // numbered after the stored 10, 11 and 20
            // One past 20, the only TestCommandParams row in DATA.
            Assert.Equal(21, copy.Test_commands[0].Test_param_list.Single().TestCommandParamID);
            // The two Software Version rows for Robot Type 1 hold configurations 2 and 3, returned
            // as strings.
            Assert.Equal(new List<string> { "2", "3" }, Manager.Get_all_robot_configurations(RobotType.RS_robot));
        }

        [Fact]
        public void Finished_test_results_are_stored_through_usp_InsertClientTestResult()
        {
            Manager.Check_network_connection().Wait();
            Test test = Test_list.Single(t => t.Test_id == 1);
            // Only the first command is marked performed, with 42 as its reading; the serial
            // number and Trial mode go into the result row.
            test.Test_mode = TestMode.Trial;
            test.Robot_info.Robot_serial_number = "RS100";
            test.Test_commands[0].Command_performed = true;
            test.Test_commands[0].Test_param_list[0].Result_values = 42;
            // A second test saved in the same call: each test's details go with its own result.
            Test other = new Test { Test_id = 2, Test_commands = new List<TestCommand> { new TestCommand { Test_id = 2, Test_command_id = 11, Loop_id = 0, Command_performed = true,
                Test_param_list = new List<TestCommandParam> { new TestCommandParam { Result_values = 7 } } } } };
            other.Robot_info.Robot_serial_number = "RS200";
            // Both tests are saved in one call; the join below shows one detail row for each
            // result, each with its own command.
            Assert.True(Manager.Insert_client_test_result(new List<Test> { test, other }));

            StoredProcedureEvent stored = Last<StoredProcedureEvent>();
            Assert.True(stored.Success, stored.Error_messages);
            DataTable results = Manager.Database_api.Send_query("SELECT r.ClientTestResultID, r.RobotSerialNumber, d.TestCommandID, d.MeasuredResultJSON FROM [SW_TESTING].[dbo].[ClientTestResult] r " +
                                                                "JOIN [SW_TESTING].[dbo].[ClientTestResultDetails] d ON d.ClientTestResultID = r.ClientTestResultID ORDER BY r.ClientTestResultID", 30);
            // TestCommandID 10 is the first command of test 1 in DATA, and 11 is the command given
            // to the second test; the id column reads back as a long.
            Assert.Equal(new[] { ("RS100", 10L), ("RS200", 11L) }, results.Rows.Cast<DataRow>().Select(r => ((string)r[1], (long)r[2])));
            // The event carries the id of the later result row, the one for the second test.
            Assert.Equal(stored.Client_test_result_id, (int)results.Rows[1][0]);
            Assert.Contains("42", (string)results.Rows[0][3]);
        }

        [Fact]
        public void Translations_are_read_added_and_updated()
        {
            Manager.Check_network_connection().Wait();
            Manager.Network_connection = true; // the file servers' part of the connection is not tested here
            // German is selected after the defaults are loaded, so the dictionary maps the English
            // Start to its German column from DATA.
            Manager.Load_default_app_translations();
            Manager.Get_selected_language(LanguagesType.German);
            Assert.Equal("Anfang", Languages_dictionary.Single(t => t.Key.Source_string == "Start").Value);

            Manager.Insert_new_traslations(new TranslationRowType("Stop", "Button", 60, "Bold", "Arial", "Normal", "Normal", 11, 0));
            // Only Button rows are requested, with English as column 0 and Font Size as column 1.
            Manager.Get_language_table("[English], [Font Size]", " WHERE [Controller Name] = 'Button'");
            DataTable table = Last<LanguageTableEvent>().Translations_table;
            // Start comes from DATA and Stop from the insert just made; its font size of 11 reads
            // back as a double.
            Assert.Equal(new[] { "Start", "Stop" }, table.Rows.Cast<DataRow>().Select(r => (string)r[0]));
            Assert.Equal(11.0, (double)table.Rows[1][1]);
            // Add_language_key is checked only through New_translation_keys, not through the
            // table.
            Manager.Add_language_key(new TranslationRowType("Pause", "Label", 0, "", "", "", "", 10, 0));
            Assert.Equal("Pause", New_translation_keys.Last().Source_string);
        }

        [Fact]
        public void History_and_robot_operation_data_come_from_the_stored_operations()
        {
            Manager.Check_network_connection().Wait();
            Assert.True(Manager.Check_history_data_connection());
            Manager.Get_history_data("RS100", RobotType.RS_robot);
            RobotHistoryEvent history = Last<RobotHistoryEvent>();
            // RS100 has two operations and they come back newest first, so Param 1 reads 12 and
            // then 11; the RS200 row is not included.
            Assert.Equal(new object[] { 12, 11 }, history.Data_history.History_parameters.Select(operation => operation["Param 1"]));
            Assert.Equal("Rain", Robot_stop_reasons.Single().Stop_reason_descripition);
            Manager.Get_history_data("RK7", RobotType.RK_robot);
            List<Server.Data_History.RkDataHistoryAPI.OperationInfo> operations = Last<RobotHistoryEvent>().Rk_data_history.Operation_info_list;
            // RK7's two operations also come newest first, with email ids 32 and then 31.
            Assert.Equal(new[] { 32, 31 }, operations.Select(operation => operation.General.Email_id));
            Assert.Equal(new DateTime(2024, 5, 1, 11, 0, 0), operations[0].Robot.Last_software_update);   // the version did not change
            string report = Path.Combine(Run.NewFolder(), "history");
            // The report call returns an empty string here, and the CSV holds one line more than
            // the two operations.
            Assert.Equal("", Manager.Create_history_data_report(operations, report));
            Assert.Equal(3, File.ReadAllLines(report + ".csv").Length);

            // The where clause asks for RS200, whose only row holds 13 in Param 1.
            Manager.Get_robot_opreation_data_table("RS", "RS100", " WHERE [Robot Serial Number] = 'RS200'");
            Assert.Equal(13, Last<ServerSettingEvent>().Robot_operation_data_table.Rows[0]["Param 1"]);
            // Robot type "1" matches the single row of Robot Operation Data Per Robot Type.
            Manager.Get_robot_opreation_data_per_robot_type_table("1");
            Assert.Equal("Blade speed", Last<ServerSettingEvent>().Robot_operation_data_per_robot_type_table.Rows[0]["Parameter Name"]);
            // The stop reasons table arrives in a LanguageTableEvent and holds the user message of
            // the only stop reason in DATA.
            Manager.Get_stop_reasons_table();
            Assert.Equal("Raining", Last<LanguageTableEvent>().Stop_reasons_table.Rows[0]["user message"]);
        }

        [Fact]
        public void Statistics_row_and_software_versions_follow_the_client()
        {
            Manager.Check_network_connection().Wait();
            // What Client_up sets for the row; Client_up itself would start Manager's robot and background threads here.
            Manager.App_version = "1.2.3";
            Manager.Project_id = 0;
            Manager.Proccess_update(ProcessType.Test, true, "Motors - Pass");
            DataTable statistics = null;
            // Polls up to 50 times, 100 ms apart (about five seconds), until the row appears, so a
            // row written after Proccess_update returns is still found.
            for (int i = 0; i < 50 && (statistics == null || statistics.Rows.Count == 0); i++, System.Threading.Thread.Sleep(100))
                statistics = Manager.Database_api.Send_query("SELECT AppVersion, ProcessDetails FROM [SW_APP_STATISTICS].[dbo].[AppStatistics]", 30);
            Assert.Equal(("1.2.3", "Motors - Pass"), ((string)statistics.Rows[0][0], (string)statistics.Rows[0][1]));

            // The robot is set up as a connected RS robot on release 12, test 4. The Software
            // Version rows for Robot Type 1 offer release 12 with test ids 5 and 6, and the
            // expected update is named 12.5.
            Manager.Robot_info.Robot_type = RobotType.RS_robot;
            Manager.Robot_info.Is_connected = true;
            Manager.Robot_info.Software_release_id = 12;
            Manager.Robot_info.Software_test_id = 4;
            Manager.Check_for_software_update();
            SoftwareUpdatesEvent update = Last<SoftwareUpdatesEvent>();
            Assert.Equal((false, true, "12.5"), (update.Check_Fail, update.Have_update, update.Version_name));
        }

        [Fact]
        public void A_wrong_password_is_refused()
        {
            // The changed password lasts only for this test, because the next constructor sets it
            // back; Set_client_type is called again before the connection check.
            SQL_CLIENT_PASSWORD = "wrong";
            Manager.Set_client_type(ClientType.Robotools);
            Manager.Check_network_connection().Wait();
            Assert.False(Manager.Remote_sql_server_connection);
        }

        [Fact]
        public void A_history_query_that_fails_is_read_as_a_timeout()
        {
            Manager.Check_network_connection().Wait();
            // The server is killed after the lists have loaded, so the RK history query that
            // follows cannot reach it.
            stand_in.Kill();
            stand_in.WaitForExit();
            Manager.Get_history_data("RK7", RobotType.RK_robot);
            RobotHistoryEvent history = Last<RobotHistoryEvent>();
            // The failed query is reported as a timeout with an empty operation list.
            Assert.True(history.Rk_data_history.Timeout_expired);
            Assert.Empty(history.Rk_data_history.Operation_info_list);
        }
    }
}
