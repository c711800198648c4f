/*
 * Starts real local servers as child processes on free ports and points the static settings of
 * Server's Manager at them. This lets file sync, the ERP jobs, feedback mail and the version
 * checks run end to end. LocalServer owns each process: it picks a port, starts the program, waits
 * for the port to answer and kills the process on Dispose, so each using block bounds one server's
 * life. ServerFilesTests.Common_data and Connect build the folder tree and network settings that
 * the mail and version tests reuse, and ServerErpTests.Erp_data and Erp do the same for the ERP
 * server. Manager, Testing and the globals are static, so tests put back what they change in
 * finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Server;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>A server of this machine (Debian's Python servers, stubs/Priority) on a free port, stopped at the end.</summary>
    sealed class LocalServer : IDisposable
    {
        /// <summary>
        /// The port the OS gave a throwaway listener bound to port 0. The server is started on it
        /// after that listener stops.
        /// </summary>
        public readonly int Port;
        readonly Process process;

        /// <summary>Runs the program (python3 when null) with the arguments, "{0}" standing for the port, and waits until the port answers.</summary>
        public LocalServer(string workDir, string arguments, string program = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The arguments are a format string, so the "{{0}}" in the interpolated factory
            // strings below arrives here as "{0}" and becomes the port. Without a program,
            // /usr/bin/python3 is used when it exists, otherwise python3 from the PATH.
            process = Process.Start(new ProcessStartInfo(program ?? (File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3"), string.Format(arguments, Port))
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Both output streams are redirected and read asynchronously with empty handlers,
            // which keeps draining the pipes so the server cannot stall on a full pipe buffer.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Tries a TCP connect up to 100 times, 100 ms apart, for about 10 s. The first
            // connection that succeeds returns from the constructor; a refused one throws
            // SocketException, which is swallowed.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                try { using (new TcpClient("localhost", Port)) return; } catch (SocketException) { }
            throw new InvalidOperationException("Nothing answers on port " + Port + ": " + arguments);
        }

        public void Dispose()
        {
            // Kill is only called on a process that is still running, and WaitForExit runs either
            // way, so Dispose returns only after the server has ended.
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }

        /// <summary>
        /// Serves root over FTP to one user with a password, which lets the refused-login test
        /// supply a wrong one.
        /// </summary>
        public static LocalServer Ftp(string root, string user, string password) =>
            new LocalServer(root, $"-m pyftpdlib -i localhost -p {{0}} -d \"{root}\" -u {user} -P {password}");

        public static LocalServer Http(string root) =>
            new LocalServer(root, $"-m http.server {{0}} --bind localhost --directory \"{root}\"");

        /// <summary>
        /// The aiosmtpd Mailbox handler stores each received mail as a file in the maildir at
        /// maildir, where the mail test reads it from the new folder.
        /// </summary>
        public static LocalServer Smtp(string maildir) =>
            new LocalServer(Path.GetDirectoryName(maildir), $"-m aiosmtpd -n -l localhost:{{0}} -c aiosmtpd.handlers.Mailbox \"{maildir}\"");

        /// <summary>The SQL Server stand-in (stubs/SqlServer) with the T-SQL rows of data_file, logging in user "station", password "secret".</summary>
        public static LocalServer Sql(string dataFile) =>
            new LocalServer(Path.GetDirectoryName(dataFile), $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe")}\" {{0}} station secret db \"{dataFile}\"", "mono");

        public static LocalServer Priority(string dataFile) =>
            new LocalServer(Path.GetDirectoryName(dataFile), $"\"{Path.Combine(Run.Repo, "stubs", "Priority", "priority.py")}\" {{0}} \"{dataFile}\"");
    }

    /// <summary>Server's file sync: common data listed over FTP, downloaded over HTTP, archives extracted.</summary>
    [LeaveManagerQuiet]
    public class ServerFilesTests
    {
        /// <summary>FTP serves root (CommonData), HTTP serves root too (rt/CommonData, a link to the same folder).</summary>
        internal static string Common_data(out string root)
        {
            // Returns the CommonData folder and hands back its parent as root, the folder both the
            // FTP and HTTP servers serve.
            root = Run.NewFolder();
            string common = Path.Combine(root, "CommonData");
            // Every folder that Robotools takes from the server is there: listing a missing one fails the whole check.
            foreach (string folder in new[] { "Test Images", "Software Versions", "Button Icons", "TroubleShootDocs", "Local DB" })
                Directory.CreateDirectory(Path.Combine(common, folder));
            Directory.CreateDirectory(Path.Combine(root, "rt"));
            // The symbolic link lets HTTP reach, under /rt/CommonData/, the same files that FTP
            // lists under /CommonData/, so a listing and a download name one file tree.
            Process.Start("ln", $"-s \"{common}\" \"{Path.Combine(root, "rt", "CommonData")}\"").WaitForExit();
            return common;
        }

        /// <summary>Points Robotools at the servers and checks the network (true with SQL and the ERP there too).</summary>
        internal static async Task<bool> Connect(LocalServer ftp, LocalServer http, string password, LocalServer sql = null)
        {
            SQL_SERVER_DNS_MAIN = SQL_SERVER_DNS_BACKUP1 = SQL_SERVER_DNS_BACKUP2 = "localhost,";
            // With no SQL server the port is 1, where nothing listens, so the SQL part of the
            // check cannot succeed.
            SQL_SERVER_PORT = sql?.Port.ToString() ?? "1";
            SQL_CLIENT_USERNAME = "station";
            SQL_CLIENT_PASSWORD = "secret";
            IsWorkingWithSQLExpress = false; // no SQL Server Express LocalDB under Mono
            // The backup servers are down (nothing on port 1).
            FTP_ROBOTOOLS_SERVER_DNS_MAIN = $"ftp://localhost:{ftp.Port}/CommonData/";
            FTP_ROBOTOOLS_SERVER_DNS_BACKUP1 = FTP_ROBOTOOLS_SERVER_DNS_BACKUP2 = "ftp://localhost:1/CommonData/";
            HTTP_ROBOTOOLS_SERVER_DNS_MAIN = $"http://localhost:{http.Port}";
            HTTP_ROBOTOOLS_SERVER_DNS_BACKUP1 = HTTP_ROBOTOOLS_SERVER_DNS_BACKUP2 = "http://localhost:1";
            FTP_ROBOTOOLS_CLIENT_USERNAME = "station";
            FTP_ROBOTOOLS_CLIENT_PASSWORD = password;
            // The servers, credentials and client type are all static settings and persist into
            // later tests. The result of Check_network_connection is returned unchanged.
            Manager.Set_client_type(ClientType.Robotools);
            return await Manager.Check_network_connection();
        }

        [Fact]
        public async Task Common_data_files_listed_over_ftp_arrive_over_http_and_the_ble_archive_unpacks()
        {
            string common = Common_data(out string root);
            File.WriteAllText(Path.Combine(common, "Test Images", "arm.png"), "arm picture");
            string ble = Path.Combine(Run.NewFolder(), "ble");
            Directory.CreateDirectory(ble);
            File.WriteAllText(Path.Combine(ble, "ble_firmware.bin"), "ble firmware");
            ZipFile.CreateFromDirectory(ble, Path.Combine(common, "Robotools Ble V2.zip"));
            // web.config is never taken; the root files listed after it still are.
            File.WriteAllText(Path.Combine(common, "web.config"), "<configuration/>");
            File.WriteAllText(Path.Combine(common, "welcome.txt"), "welcome");
            // Copies left by earlier runs are deleted, so each downloaded file and the extracted
            // firmware must come from this run.
            foreach (string old in new[] { "Test Images/arm.png", "Robotools Ble V2.zip", "Robotools Ble/ble_firmware.bin", "welcome.txt" })
                File.Delete(Path.Combine(DirectoryHelper.ProgramDataPath, old));

            // An empty SQL data file still gives a SQL server to connect to. Together with the ERP
            // server it lets Connect return true.
            File.WriteAllText(Path.Combine(root, "sql.txt"), "");
            using (LocalServer ftp = LocalServer.Ftp(root, "station", "secret"), http = LocalServer.Http(root), sql = LocalServer.Sql(Path.Combine(root, "sql.txt")),
                   erp = ServerErpTests.Erp(ServerErpTests.Erp_data("")))
            {
                Assert.True(await Connect(ftp, http, "secret", sql));
                Assert.Equal($"http://localhost:{http.Port}/rt/CommonData/", Manager.Http_server_folder_path);
                // The listing step is private, so it is called through reflection. It fills
                // Remote_server_files_to_download with pairs of source URL and local path.
                typeof(Manager).GetMethod("Check_for_new_files_to_download", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { ClientType.Robotools });

                // Three files are queued: arm.png, the BLE zip and welcome.txt, with web.config
                // left out.
                Assert.Equal(3, Manager.Remote_server_files_to_download.Count);
                // As the background thread's download state does, one file after the other.
                foreach (var file in Manager.Remote_server_files_to_download)
                    await Manager.File_download_http(file.Key, file.Value);
            }
            Assert.Equal("arm picture", File.ReadAllText(Path.Combine(DirectoryHelper.ProgramDataPath, "Test Images", "arm.png")));
            Assert.Equal("welcome", File.ReadAllText(Path.Combine(DirectoryHelper.ProgramDataPath, "welcome.txt")));
            // Extraction unpacks the downloaded zip into the Robotools Ble folder, which the next
            // assertion reads.
            Assert.True(Manager.Extract_ble_zip());
            Assert.Equal("ble firmware", File.ReadAllText(Path.Combine(DirectoryHelper.ProgramDataPath, "Robotools Ble", "ble_firmware.bin")));
            // A second extraction finds the files there: it fails and says so.
            Assert.False(Manager.Extract_ble_zip());
        }

        [Fact]
        public void Only_backslash_paths_inside_the_application_folder_are_downloaded()
        {
            // Mono keeps the backslashes in full paths unless MONO_IOMAP maps them (run this without it, too).
            Manager.Set_client_type(ClientType.Robotools);
            // Is_inside_application_folder is private and called through reflection. The second
            // path climbs out of the folder with ..\\ and must be refused.
            MethodInfo inside = typeof(Manager).GetMethod("Is_inside_application_folder", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.True((bool)inside.Invoke(null, new object[] { Manager.Application_local_folder_path + "Test Images\\arm.png" }));
            Assert.False((bool)inside.Invoke(null, new object[] { Manager.Application_local_folder_path + "..\\ServerData2\\arm.png" }));
        }

        [Fact]
        public async Task A_refused_ftp_login_or_a_file_missing_on_the_http_server_downloads_nothing()
        {
            string common = Common_data(out string root);
            using (LocalServer ftp = LocalServer.Ftp(root, "station", "secret"), http = LocalServer.Http(root))
            {
                // With the wrong password the FTP login is refused, so no FTP folder is chosen and
                // the network counts as down even though HTTP answers.
                await Connect(ftp, http, "wrong");
                Assert.Equal("", Manager.Ftp_server_folder_path);
                Assert.False(Manager.Network_connection);

                // The background thread catches this and keeps the file queued.
                await Assert.ThrowsAsync<WebException>(() => Manager.File_download_http(Manager.Http_server_folder_path + "Test Images/missing.png",
                    Path.Combine(DirectoryHelper.ProgramDataPath, "Test Images", "missing.png")));
            }
        }
    }
}

namespace Tests
{
    /// <summary>Server's ERP jobs against the Priority stand-in (stubs/Priority) and the data file it keeps.</summary>
    [LeaveManagerQuiet]
    public class ServerErpTests
    {
        /// <summary>
        /// Writes a JSON file whose robots object holds the given entries, possibly none, for the
        /// ERP server to read and update.
        /// </summary>
        internal static string Erp_data(string robots)
        {
            string data = Path.Combine(Run.NewFolder(), "priority.json");
            File.WriteAllText(data, "{\"robots\": {" + robots + "}}");
            return data;
        }

        internal static LocalServer Erp(string data)
        {
            LocalServer erp = LocalServer.Priority(data);
            // The service URL lives in the shared AppSettings, so every later ERP call goes to
            // this server until another Erp call replaces it.
            ConfigurationHelper.AppSettings["PRIORITY_SERVICE_URL"] = $"http://localhost:{erp.Port}/priority/";
            return erp;
        }

        /// <summary>Saves a finished Trial test's results as Testing does when the test has Update_ERP set.</summary>
        static bool Save_erp_results(string robot_serial, TestState state)
        {
            var test = new Test { Test_name = "Final check", Test_state = state, Test_fail_reason = "", Robot_info = new RobotInfoType { Robot_serial_number = robot_serial } };
            // Current_test is private static state of Testing. It is set through reflection before
            // the private Save_erp_results is invoked with no arguments.
            typeof(Testing).GetField("Current_test", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, test);
            Testing.Production_robot_parameters = new System.Collections.Generic.Dictionary<ProductionRobotParameters, string>();
            // Every production parameter first gets an empty value so that each key is present;
            // only the software version, 306, carries data.
            foreach (ProductionRobotParameters parameter in Enum.GetValues(typeof(ProductionRobotParameters)))
                Testing.Production_robot_parameters[parameter] = "";
            Testing.Production_robot_parameters[ProductionRobotParameters.Software_version] = "306";
            Testing.Priority_part_info = new System.Collections.Generic.Dictionary<Server.API.PriorityAPI.PartInfoType, string>();
            return (bool)typeof(Testing).GetMethod("Save_erp_results", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void Erp_gives_connection_serial_type_and_stolen_flag_and_takes_mainboard_and_test_results()
        {
            // RS0007 has an RS serial on an RK platform, is reported stolen and has software 305,
            // which the saved results later replace.
            string data = Erp_data("\"RS0007\": {\"Platform\": \"RK Robot\", \"Stolen\": true, \"SwVersion\": \"305\"}");
            var notices = new System.Collections.Concurrent.BlockingCollection<string>();
            // Only non-empty user notifications are kept, so the two TryTake calls see the update
            // notice first and the stolen alert second.
            EventHandler<Server.Events.BaseEventArgs> subscriber = (sender, e) => { if (e is Server.Events.UserNotificationEvent n && n.Message != "") notices.Add(n.Message); };
            using (Erp(data))
            {
                Assert.True(Manager.Check_priority_connection());
                Assert.True(Manager.Check_robot_serial_vs_priority("RS0007"));
                // The ERP's platform wins over the letters of the serial number.
                Assert.Equal(RobotType.RK_robot, Manager.Check_robot_type_vs_priority("RS0007"));

                // A connected RS robot with mainboard 4 and software 2.0, version 3.1 in the table.
                Manager.Network_connection = true;
                // The table row matches this client, project, RS type and mainboard 4, and names
                // release 3, test 1, which is newer than the robot's release 2.
                Software_version_table = new System.Collections.Generic.List<SoftwareVerions> { new SoftwareVerions {
                    Client_id = (int)Manager.Client_type, Project_id = Manager.Project_id, Robot_type = (int)RobotType.RS_robot,
                    Mainboard_versions = new System.Collections.Generic.List<int> { 4 }, software_version_release_id = 3, software_version_test_id = 1 } };
                RobotInfoType robot_info = Manager.Robot_info;
                Manager.Robot_info = new RobotInfoType { Is_connected = true, Robot_type = RobotType.RS_robot, Robot_serial_number = "RS0007",
                    Mainboard_serial_number = "MB42", Mainboard_version = 4, Software_release_id = 2 };
                Server.Events.Publisher.Instance.Raise_custom_event += subscriber;
                try
                {
                    Manager.Check_for_notifications();
                    Assert.True(notices.TryTake(out string notice, 5000));
                    Assert.Equal("A new robot software is available", notice);
                    Assert.True(notices.TryTake(out notice, 5000));
                    Assert.StartsWith("Alert: this robot has reported as stolen.", notice);
                }
                finally
                {
                    // The publisher, Robot_info, Network_connection and the version table are
                    // static, so they are put back here whatever the assertions did.
                    Server.Events.Publisher.Instance.Raise_custom_event -= subscriber;
                    Manager.Robot_info = robot_info;
                    Manager.Network_connection = false;
                    Software_version_table = null;
                }

                // By this point the ERP data file holds the mainboard serial and version of the
                // Robot_info set above.
                var robot = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(data))["robots"]["RS0007"];
                Assert.Equal("MB42", (string)robot["MainboardSN"]);
                Assert.Equal("4", (string)robot["MainboardVersion"]);

                Assert.True(Save_erp_results("RS0007", TestState.Finish_Success));
                robot = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(data))["robots"]["RS0007"];
                // Finish_Success is stored as P, the software version 306 replaces 305, and the
                // test name goes into Spare5.
                Assert.Equal("P", (string)robot["TestResult"]);
                Assert.Equal("306", (string)robot["SwVersion"]);
                Assert.Equal("Final check", (string)robot["Spare5"]);
            }
        }

        [Fact]
        public void An_unknown_robot_serial_is_not_in_the_erp_and_its_results_are_refused()
        {
            string data = Erp_data("\"RS0007\": {\"Platform\": \"RK Robot\"}");
            using (Erp(data))
            {
                Assert.True(Manager.Check_priority_connection());
                Assert.False(Manager.Check_robot_serial_vs_priority("RC0404"));
                // Not in the ERP: the type comes from the serial number.
                Assert.Equal(RobotType.RC_robot, Manager.Check_robot_type_vs_priority("RC0404"));
                // Saving results for the unknown serial fails and also marks the current test
                // failed, with the ERP's reason in the message.
                Assert.False(Save_erp_results("RC0404", TestState.Finish_Success));
                var test = (Test)typeof(Testing).GetField("Current_test", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Equal(TestState.Finish_Fail, test.Test_state);
                Assert.Equal("Save to Priority Failed, Fail reason: No Data Found", test.Test_fail_reason);
            }
            // The service stopped: no connection.
            Assert.False(Manager.Check_priority_connection());
        }

        [Fact]
        public async Task Mainboard_replacement_of_a_robot_unknown_to_the_erp_stops_before_the_robot_is_written()
        {
            // The RK robot stand-in (stubs/Robot) on a serial pair, its strings: board version, serial, mainboard serial.
            string folder = Run.NewFolder(), state = Path.Combine(folder, "state.json");
            // The robot program reads its configuration, strings, parameters, defaults and
            // telemetry from state.json. The file is compared at the end to show that nothing was
            // written to the robot.
            File.WriteAllText(state, "{\"configuration\":{\"id\":3,\"release\":512,\"mainboard\":2},\"strings\":[\"B-2\",\"RK0404\",\"MB0042\"],\"parameters\":[10,20,30],\"defaults\":[1,2,3],\"telemetry\":[1250,1,35,7]}");
            // COM101 and COM102 are the two ends of a serial pair in folder: the robot listens on
            // COM102 and the test connects to COM101.
            Process pair = Run.SerialPair(folder, "COM101", "COM102");
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Robot.exe")}\" COM102 RK state.json")
            { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["LD_PRELOAD"] = Run.ModemLines;
            Process robot = Process.Start(start);
            // Reading one line of the robot's output blocks until the program prints, so the
            // connection test below starts only after that.
            robot.StandardOutput.ReadLine();
            string message = null, before = null;
            EventHandler<Server.Events.BaseEventArgs> subscriber = (sender, e) => { if (e is Server.Events.MainboardReplecementEvent m) message = m.Message; };
            try
            {
                // The ERP data holds only RS0007, so the robot's serial RK0404 is unknown to it.
                using (Erp(Erp_data("\"RS0007\": {\"Platform\": \"RS Robot\", \"SwVersion\": \"305\"}")))
                {
                    await Manager.Check_network_connection();
                    Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS232, null);
                    Manager.Robot_enable_periodic_communication(false, 0);
                    Assert.True(Manager.Robot_connection_test(DeviceType.Robot, Path.Combine(folder, "COM101")));
                    Server.Events.Publisher.Instance.Raise_custom_event += subscriber;
                    before = File.ReadAllText(state);
                    Manager.Robot_mainboard_replacement("RK0404");
                }
            }
            finally
            {
                Server.Events.Publisher.Instance.Raise_custom_event -= subscriber;
                Manager.Release_device(DeviceType.Robot, ConnectionType.Serial_port);
                Manager.Robot_info = new RobotInfoType(); // nothing of this robot left for later checks
                robot.Kill();
                pair.Kill();
            }
            Assert.Equal("Replacement procedure was: Unsuccessful, No Data Found", message);
            // The replacement stopped at the ERP lookup, so the robot's state file is exactly what
            // it was before the call.
            Assert.Equal(before, File.ReadAllText(state));
        }
    }
}

namespace Tests
{
    /// <summary>Server's feedback mail, with the mail settings from SQL's [Mail Configuration] table, to the SMTP server.</summary>
    [LeaveManagerQuiet]
    public class ServerMailTests
    {
        [Fact]
        public async Task Feedback_mail_with_the_logs_attached_reaches_the_smtp_server_named_by_sql()
        {
            // Common_data also supplies root, which holds the mail folder and the SQL data file.
            string common = ServerFilesTests.Common_data(out string root);
            string maildir = Path.Combine(root, "mail");
            var responses = new System.Collections.Concurrent.BlockingCollection<Server.Events.SendFeedbackResponseEvent>();
            EventHandler<Server.Events.BaseEventArgs> subscriber = (sender, e) => { if (e is Server.Events.SendFeedbackResponseEvent r) responses.Add(r); };
            using (LocalServer smtp = LocalServer.Smtp(maildir))
            {
                string sql_data = Path.Combine(root, "sql.txt");
                // The Mail Configuration row names localhost with the port of the SMTP server just
                // started, plus two recipients. The SMTP server therefore has to start before the
                // SQL data is written.
                File.WriteAllText(sql_data, "INSERT INTO [SW_ROBOTOOLS].[Mail Configuration] VALUES ('Robotools', 2, 'station@robots.example', 'station', 'secret', "
                    + smtp.Port + ", 'localhost', 'service@robots.example,quality@robots.example', 1000000);");
                using (LocalServer sql = LocalServer.Sql(sql_data), ftp = LocalServer.Ftp(root, "station", "secret"), http = LocalServer.Http(root),
                       erp = ServerErpTests.Erp(ServerErpTests.Erp_data("")))
                {
                    Assert.True(await ServerFilesTests.Connect(ftp, http, "secret", sql));
                    // As Client_up names the application; the robot whose telemetry goes with the logs.
                    typeof(Manager).GetField("App_name", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "Robotools");
                    Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS_robot, "COM_NONE");
                    Server.Events.Publisher.Instance.Raise_custom_event += subscriber;
                    try
                    {
                        Manager.Send_Feedback("Robot stops", "It stops at the wire.", true, "Bug_report");
                        // The feedback is answered by an event, which is waited for up to 30 s.
                        Assert.True(responses.TryTake(out var response, 30000));
                        Assert.Equal("Thank you for your feedback!", response.Message);
                    }
                    finally { Server.Events.Publisher.Instance.Raise_custom_event -= subscriber; }
                }
            }
            // The Mailbox handler wrote exactly one file under new. It holds the subject, a
            // recipient and the names of the attached archive and log file.
            string mail = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(maildir, "new"))));
            Assert.Contains("Subject: Robot stops", mail);
            Assert.Contains("service@robots.example", mail);
            Assert.Contains("zip temp.zip", mail);
            Assert.Contains("system_view.txt", mail);
        }

        [Fact]
        public void Email_address_is_valid_only_as_a_bare_address()
        {
            // Only a plain local@domain string passes; a display name with angle brackets fails,
            // and so does a string without @.
            Assert.True(Manager.Validate_Email_address("service@robots.example"));
            Assert.False(Manager.Validate_Email_address("Service <service@robots.example>"));
            Assert.False(Manager.Validate_Email_address("service.robots.example"));
        }
    }
}

namespace Tests
{
    /// <summary>Server's new versions: the robot software row and the tool's release row from SQL, the setup from HTTP.</summary>
    [LeaveManagerQuiet]
    public class ServerVersionTests
    {
        [Fact]
        public async Task New_robot_software_is_offered_and_the_new_tool_setup_downloads_over_http()
        {
            string common = ServerFilesTests.Common_data(out string root);
            // This is the file that the SWReleases row's URL reaches through the rt link.
            File.WriteAllText(Path.Combine(common, "RobotoolsSetup.exe"), "setup of 9.1");
            string sql_data = Path.Combine(root, "sql.txt");
            var updates = new System.Collections.Concurrent.BlockingCollection<Server.Events.BaseEventArgs>();
            EventHandler<Server.Events.BaseEventArgs> subscriber = (sender, e) => { if (e is Server.Events.SoftwareUpdatesEvent || e is Server.Events.UpdateProgressBarEvent) updates.Add(e); };
            using (LocalServer ftp = LocalServer.Ftp(root, "station", "secret"), http = LocalServer.Http(root), erp = ServerErpTests.Erp(ServerErpTests.Erp_data("")))
            {
                // The SQL data is written inside the servers' using block because the release URL
                // needs the HTTP port. The SQL server is started only after the file is written.
                File.WriteAllText(sql_data, "INSERT INTO [SW_ROBOTOOLS].[Software Version] (ClientID, ProjectID, [Robot Type], Configuration, [Mainboard Versions], [Software Version Path], [Software Version Release Id], [Software Version Test Id]) "
                    + $"VALUES ({(int)ClientType.Robotools}, 0, {(int)RobotType.RS_robot}, 0, '4', 'Software Versions/RS_3_1.mot', 3, 1);\n"
                    + $"INSERT INTO [SW_ROBOTOOLS].[SWReleases] VALUES ('9.1.0.0', '{Manager.User_type}', 'Robotools', 'http://localhost:{http.Port}/rt/CommonData/RobotoolsSetup.exe', 1);");
                using (LocalServer sql = LocalServer.Sql(sql_data))
                {
                    Assert.True(await ServerFilesTests.Connect(ftp, http, "secret", sql));
                    // A connected RS robot with mainboard 4 and software 2.0: version 3.1 of the table is offered.
                    RobotInfoType robot_info = Manager.Robot_info;
                    Manager.Robot_info = new RobotInfoType { Is_connected = true, Robot_type = RobotType.RS_robot, Robot_serial_number = "RS0007", Mainboard_serial_number = "MB42", Mainboard_version = 4, Software_release_id = 2 };
                    Server.Events.Publisher.Instance.Raise_custom_event += subscriber;
                    try
                    {
                        // The software row was inserted with project 0, so Project_id is set to
                        // match it.
                        Manager.Project_id = 0;
                        Manager.Check_for_software_update();
                        Assert.True(updates.TryTake(out var update, 5000));
                        Assert.True(((Server.Events.SoftwareUpdatesEvent)update).Have_update);
                        Assert.Equal("3.1", ((Server.Events.SoftwareUpdatesEvent)update).Version_name);

                        // The tool's own release, as the background check announces it to the client, which asks for it.
                        Server.Events.NewVersionAvailableEvent release = null;
                        Manager.EventAggregator.GetEvent<Server.Events.NewVersionAvailableEvent>().Subscribe(e => release = e);
                        // Check_for_new_version is private and called through reflection. It
                        // publishes NewVersionAvailableEvent on the EventAggregator, which the
                        // subscription above captures.
                        typeof(Manager).GetMethod("Check_for_new_version", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { ClientType.Robotools });
                        Assert.Equal("9.1.0.0", release.Version);
                        Manager.Download_and_Install_new_version(CancellationToken.None, release);
                        Server.Events.UpdateProgressBarEvent progress;
                        // Progress events are taken, each with a 10 s wait, until one reports
                        // finish. That last event's Message is the path of the downloaded setup,
                        // read with its backslashes turned into slashes.
                        do Assert.True(updates.TryTake(out update, 10000));
                        while ((progress = (Server.Events.UpdateProgressBarEvent)update).Proces_state != ProcesState.finish);
                        Assert.Equal("setup of 9.1", File.ReadAllText(progress.Message.Replace('\\', '/')));

                        // A user type without a release row is offered nothing.
                        UserType user_type = Manager.User_type;
                        // Switching to whichever of Dev and Beta is not current gives a user type
                        // with no SWReleases row. The user type is put back before the assertion,
                        // so a failure leaves it unchanged.
                        Manager.User_type = user_type == UserType.Dev ? UserType.Beta : UserType.Dev;
                        release = null;
                        typeof(Manager).GetMethod("Check_for_new_version", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { ClientType.Robotools });
                        Manager.User_type = user_type;
                        Assert.Null(release);
                    }
                    finally
                    {
                        Server.Events.Publisher.Instance.Raise_custom_event -= subscriber;
                        Manager.Robot_info = robot_info;
                        Software_version_table = null; // a version table makes a robot found later ask for telemetry
                    }
                }
            }
        }
    }
}
