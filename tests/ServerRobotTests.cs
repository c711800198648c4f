using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Server;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>Server's robot jobs through Manager, with the robot stand-in (stubs/Robot) on a serial pair.</summary>
    [LeaveManagerQuiet]
    public class ServerRobotTests
    {
        const string State = @"{'configuration':{'id':3,'release':512,'mainboard':2},'strings':['B-2','RK0001','MB0042'],
            'parameters':[10,20,30,0,50,60],'defaults':[1,2,3,4,5,6],'telemetry':[1250,1,35,7],'a2d':[100,200,300],'rom':'firmware',
            'debug':['hello robot',[100,3,1,20,30]]}";

        /// <summary>A serial pair in a new folder, the robot stand-in on its far end (COM102).</summary>
        sealed class Robot : IDisposable
        {
            /// <summary>
            /// Each Robot gets a folder of its own, so state files, ports, saved files and settings
            /// from one test never meet another's.
            /// </summary>
            public readonly string Folder = Run.NewFolder();
            public string Port => Path.Combine(Folder, "COM101");
            public string State_file => Path.Combine(Folder, "state.json");
            readonly Process pair, robot;

            public Robot(string type, string state = State)
            {
                File.WriteAllText(State_file, JObject.Parse(state).ToString());
                Directory.CreateDirectory(Path.Combine(Folder, "Temp"));   // Server's local folder: temp files, user settings
                Directory.CreateDirectory(Path.Combine(Folder, "User Settings"));
                Manager.Application_local_folder_path = Folder + Path.DirectorySeparatorChar;
                // The pair process is kept so Dispose can kill it after the test.
                pair = Run.SerialPair(Folder, "COM101", "COM102");
                // The working directory is the test folder, so the relative state.json argument
                // names the file written above.
                var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Robot.exe")}\" COM102 {type} state.json")
                { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true };
                psi.EnvironmentVariables["LD_PRELOAD"] = Run.ModemLines;
                robot = Process.Start(psi);
                // Without this blocking read, Connect could probe COM101 before anything listens
                // on COM102.
                robot.StandardOutput.ReadLine();   // it has opened its port
            }

            public JObject Now => JObject.Parse(File.ReadAllText(State_file));

            /// <summary>Stops the stand-in and opens the far end of the pair in its place.</summary>
            public SerialPort Take_over()
            {
                robot.Kill();
                robot.WaitForExit();
                // With a 2000 ms read timeout, Request throws instead of hanging when Server sends
                // nothing.
                var port = new SerialPort(Path.Combine(Folder, "COM102"), 115200) { ReadTimeout = 2000 };
                port.Open();
                return port;
            }

            public void Dispose()
            {
                Manager.Release_device(DeviceType.Robot, ConnectionType.Serial_port);
                Manager.Robot_info = new RobotInfoType();   // no robot left for the next test
                if (!robot.HasExited) robot.Kill();
                if (!pair.HasExited) pair.Kill();
            }
        }

        /// <summary>As RoboTests starts: the robot registered on a serial port, then found there.</summary>
        static void Connect(Robot robot)
        {
            Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS232, null);
            // Periodic communication is turned off before the connection test.
            Manager.Robot_enable_periodic_communication(false, 0);
            // Every test that calls Connect relies on this passing, because Robot_info and
            // Robot_api are filled by it.
            Assert.True(Manager.Robot_connection_test(DeviceType.Robot, robot.Port));
        }

        /// <summary>The last event of type T that Server publishes while the action runs.</summary>
        static T Published<T>(Action action) where T : Server.Events.BaseEventArgs
        {
            // Stays null if no event of type T is raised, so a caller reading a member of the
            // result would then throw.
            T last = null;
            EventHandler<Server.Events.BaseEventArgs> handler = (sender, e) => { if (e is T t) last = t; };
            Server.Events.Publisher.Instance.Raise_custom_event += handler;
            // The handler is removed in finally, so a throwing action does not leave it on the
            // shared publisher for later tests.
            try { action(); }
            finally { Server.Events.Publisher.Instance.Raise_custom_event -= handler; }
            return last;
        }

        [Fact]
        public void A_robot_registered_on_a_serial_port_is_found_with_its_type_and_released()
        {
            using (var robot = new Robot("RK"))
            {
                Connect(robot);
                Assert.Equal(RobotType.RK_robot, Manager.Robot_info.Robot_type);
                Assert.IsType<RkAPI>(Manager.Robot_api);
                // The API object is also stored in the Devices table at the robot's slot.
                Assert.Same(Manager.Robot_api, Manager.Devices[(int)DeviceType.Robot]);
                // RK0001 is strings[1] in State.
                Assert.Equal("RK0001", Manager.Robot_info.Robot_serial_number);

                Manager.Change_com_port(DeviceType.Robot, robot.Port);
                Assert.True(Manager.Robot_connection_test(DeviceType.Robot, robot.Port));
                // After release the same Robot_api object remains, but its communication device
                // reports closed.
                Manager.Release_device(DeviceType.Robot, ConnectionType.Serial_port);
                Assert.False(Manager.Robot_api.Communication_device.Is_open());
            }
            using (var robot = new Robot("RC"))
            {
                Connect(robot);
                Assert.Equal(RobotType.RC_robot, Manager.Robot_info.Robot_type);

                Manager.Find_robot(true, robot.Port);   // the connection thread searches the port
                // Waits up to 50 × 100 ms = 5 s for the connection thread to mark the robot
                // connected.
                for (int i = 0; i < 50 && !Manager.Robot_info.Is_connected; i++)
                    Thread.Sleep(100);
                Run.Quiet_manager();
                Thread.Sleep(1000);   // the thread ends its round (Start_robot_communication) and pauses
                Assert.True(Manager.Robot_info.Is_connected);
                Assert.Equal(RobotType.RC_robot, Manager.Robot_info.Robot_type);
            }
        }

        [Fact]
        public void Robot_info_configuration_telemetry_and_a2d_come_from_the_robot()
        {
            using (var robot = new Robot("RS"))
            {
                Connect(robot);
                // A 500 ms wait for the reply. The values below are configuration 3, release 512
                // and mainboard 2 from State, and MB0042 from strings[2].
                Assert.Equal(RobotType.RS_robot, Manager.Robot_get_type(true, 500));
                RobotInfoType info = Manager.Get_robot_info();
                Assert.Equal(3, info.Software_configuration_id);
                Assert.Equal(512, info.Software_release_id);
                Assert.Equal(2, info.Mainboard_version);
                Assert.Equal("MB0042", info.Mainboard_serial_number);

                Assert.True(Manager.Get_robot_telemetry());
                // The dictionary maps a name to a telemetry index. 1250 is the first telemetry
                // value in State.
                Assert.Equal(1250, Manager.Get_robot_telemetry_by_index(Telemetry_data_dictionary["battery_voltage"]));
                // 7 is the last telemetry value in State.
                Assert.Equal(7, info.Software_test_id);

                var device = new TestDeviceType { Device_type = DeviceType.Robot };
                Manager.Robot_enable_analog_data(true, 0);
                // Analog channel 2 gives the third a2d value in State, 300.
                Assert.Equal(300, Manager.Get_A2d_result(device, 2));

                Manager.Robot_enable_keep_alive(true, 0);
                Assert.True(Manager.Robot_dummy(500));
                Assert.Equal(new[] { 60 }, robot.Now["misc_2"].Select(b => (int)b));
                Assert.True(Manager.Robot_api.Robot_start_bit(1, "test_drive", null, true, 1000));
            }
        }

        [Fact]
        public void Eeprom_parameters_and_strings_are_read_set_saved_and_loaded()
        {
            using (var robot = new Robot("RK"))
            {
                Connect(robot);
                Assert.True(Manager.Get_robot_eeprom_parameters());
                // The six values are the parameters array from State, in order.
                Assert.Equal(new long[] { 10, 20, 30, 0, 50, 60 }, Eeprom_param_values.Select(p => p.Parameter_value));
                // With true, defaults are read as well: default 6 is the last entry of State's
                // defaults.
                Assert.True(Manager.Get_robot_eeprom_parameters(true));
                Assert.Equal(6, Eeprom_param_values[5].Parameter_default_value);
                Assert.Equal("API_EEPROM_PARAM_ID_ROBOT_MODEL_ID", Eeprom_param_values[1].Parameter_name);

                Assert.True(Manager.Set_robot_eeprom_param(4, 77, true));
                Assert.Equal(77, Manager.Get_robot_eeprom_parameter_value_by_index(4));
                Assert.True(Manager.Set_robot_eeprom_string(1, "RK0777"));
                Assert.Equal("RK0777", Manager.Get_robot_eeprom_string_value_by_id(1));
                Assert.Equal("RK0777", (string)robot.Now["strings"][1]);

                Assert.True(Manager.Get_robot_eeprom_parameters());
                Assert.True(Manager.Save_robot_eeprom_to_file());
                // The file name starts with the serial string just set, RK0777. The pattern
                // matches any save made with that serial.
                string saved = Directory.GetFiles(Path.Combine(Manager.Application_local_folder_path, "Temp"), "RK0777 - *.csv").Last();
                // The expected row ends with parameter 4's default from State (5) and the value
                // just set (77).
                Assert.Contains("4,4,5,77", File.ReadAllLines(saved));

                Assert.True(Manager.Save_user_setting());
                Assert.True(Manager.Save_robot_setting());
                var settings = Manager.Get_robot_settings_List();
                Assert.NotEmpty(settings);
                // Setting parameter 4 back to 5 means the final 77 can only come from the loaded
                // settings being written to the robot.
                Assert.True(Manager.Set_robot_eeprom_param(4, 5, true));
                var loaded = Published<Server.Events.LoadSettingsResultEvent>(() => Manager.Load_robot_settings(settings.Last().Value));
                Assert.True(loaded.Success);
                Assert.Equal(77, (long)robot.Now["parameters"][4]);
            }
        }

        [Fact]
        public void Robot_commands_reach_the_robot()
        {
            JObject with_bit = JObject.Parse(State);
            with_bit["bit"] = JObject.Parse("{'4':3}");
            using (var robot = new Robot("RK", with_bit.ToString()))
            {
                Connect(robot);
                var device = new TestDeviceType { Device_type = DeviceType.Robot };
                // Bit_send needs this global table to list bit 4 for the RK robot type.
                BIT_table = new System.Collections.Generic.List<BIT> { new BIT { Robot_type = RobotType.RK_robot, Bit_number = 4 } };
                Assert.True(Manager.Bit_send(device, 1, 4, null, true, 1000));
                // Waits up to 20 × 50 ms = 1 s for the bit state to arrive.
                for (int i = 0; i < 20 && ((RkAPI)Manager.Robot_api).Last_bit_state != 3; i++)
                    Thread.Sleep(50);
                // The global table is cleared before the assert, so a failed wait still leaves it
                // empty for other tests.
                BIT_table = null;
                Assert.Equal(3, ((RkAPI)Manager.Robot_api).Last_bit_state);
                Assert.True(Manager.Robot_reset(false, true, 500));
                Manager.Robot_fake_button_press(2);
                Manager.Set_robot_date_time(new DateTime(2026, 3, 4, 5, 6, 0));
                Assert.True(Manager.Enter_sleep_mode(device, 2, true, 500));
                Assert.True(Manager.Drive_motors_enable(device, new System.Collections.Generic.List<byte> { 1, 2, 3, 4, 0 }, true, 500));
                Assert.True(Manager.Mow_motors_enable(device, new System.Collections.Generic.List<byte> { 100, 0, 1, 50, 0, 0, 1 }, true, 500));
                Assert.True(Manager.Robot_set_ble_name(0));
                Assert.Equal(49114, Published<Server.Events.GeneralEvent>(Manager.Robot_get_rom_crc).Rom_crc);   // CRC-16 of "firmware"
                Manager.Set_signal_type(SignalTypes.B);
                Assert.True(Manager.Set_robot_eeprom_param(0, 99, true));
                Assert.True(Manager.Factory_defualt(device, (int)RobotAPI.FactoryDefaultType.Factory_default_software, true, 500));

                JObject state = robot.Now;
                Assert.Equal(2, (int)state["last_button"]);
                Assert.Equal("2026-03-04 05:06", (string)state["date_time"]);
                Assert.Equal(2, (int)state["sleep"]);
                Assert.Equal(new[] { 1, 2, 3, 4, 0 }, state["drive_motor"].Select(b => (int)b));
                Assert.Equal(9, state["mow_motor"].Count());
                // The expected name is "Mo" followed by strings[1] from State, and the serial is
                // strings[2].
                Assert.Equal("MoRK0001", (string)state["ble_name"]);
                Assert.Equal("MB0042", (string)state["ble_serial"]);
                Assert.Equal(1, (long)state["parameters"][0]);
                Assert.Equal(new[] { 1, 60 }, state["misc_9"].Select(b => (int)b));
            }
        }

        [Fact]
        public void Debug_lines_are_filtered_and_saved_to_text_and_excel_files()
        {
            using (var robot = new Robot("RK"))
            {
                Connect(robot);
                Manager.Clear_debug_filter();
                // State's debug lines are one text line and one numeric line. Only values from the
                // numeric line should pass the filter.
                Manager.Add_debug_filter(3, 1, 3);
                Manager.Debug_set_show_header_filter(false);
                Manager.Enable_debug_excel_file(true);
                Manager.Init_debug_excel_param();
                string rows = "";
                // Accumulates the Selection_debugs text of every DebugEvent that arrives during
                // the one-second wait.
                EventHandler<Server.Events.BaseEventArgs> handler = (sender, e) => { if (e is Server.Events.DebugEvent d) rows += d.Selection_debugs; };
                Server.Events.Publisher.Instance.Raise_custom_event += handler;
                Manager.Robot_debug_enable(true);
                Thread.Sleep(1000);
                Server.Events.Publisher.Instance.Raise_custom_event -= handler;
                Assert.Contains("20", rows);
                Assert.DoesNotContain("hello", rows);

                var line = new DebugInfoType { Debug_name = "Drive", Debug_row_number = 1, Time_stamp = "10:00:00:00",
                    Debug_data = new System.Collections.Generic.List<DebugInfoType.DebugParametersType> { new DebugInfoType.DebugParametersType { Name = "speed", Value = "20", Show_param = true } } };
                // The line is only queued here. The next line checks it is the single entry in the
                // queue.
                Manager.Add_new_debug_line_to_excel_file(line);
                Assert.Same(line, Manager.Debug_selection_data_to_save.Single());
                Manager.Add_debug_row_to_excel(Manager.Debug_selection_data_to_save[0]);   // as the background thread does
                // The queue is cleared by hand because the test did the background thread's work
                // itself.
                Manager.Debug_selection_data_to_save.Clear();
                // A line of the same time, its time stamp read into a string of its own, joins the same selection row.
                Manager.Add_debug_row_to_excel(new DebugInfoType { Debug_name = "Turn", Debug_row_number = 1, Time_stamp = string.Concat("10:00:", "00:00"),
                    Debug_data = new System.Collections.Generic.List<DebugInfoType.DebugParametersType> { new DebugInfoType.DebugParametersType { Name = "angle", Value = "5", Show_param = true } } });

                // Writes debug.txt, Filtered_debug.txt and debug.xlsx into the test folder. It
                // also turns debug off, which the next line checks.
                Manager.Save_debug_file(robot.Folder, "debug", true);
                Assert.False(Manager.Get_robot_debug_enable());
                // The unfiltered file keeps the text line that the filter dropped.
                Assert.Contains("hello robot", File.ReadAllText(Path.Combine(robot.Folder, "debug.txt")));
                string filtered = File.ReadAllText(Path.Combine(robot.Folder, "Filtered_debug.txt"));
                Assert.Contains("20 ", filtered);
                Assert.DoesNotContain("hello", filtered);
                // The sheet name joins the line's Debug_name and Debug_row_number, here Drive and
                // 1.
                var sheet = new ExcelAPI().Get_sheet_data_to_data_table(Path.Combine(robot.Folder, "debug.xlsx"), "Drive_1");
                Assert.Equal("20", sheet.Rows[0]["speed"]);
                var selection = new ExcelAPI().Get_sheet_data_to_data_table(Path.Combine(robot.Folder, "debug.xlsx"), "User Selection");
                var at_ten = Assert.Single(selection.Rows.Cast<System.Data.DataRow>(), row => (string)row["Time Stamp"] == "10:00:00:00");
                // Both lines share the time stamp, so speed and angle sit in one row of the
                // selection sheet.
                Assert.Equal(("20", "5"), ((string)at_ten["speed"], (string)at_ten["angle"]));
            }
        }

        [Fact]
        public void Sd_card_files_logs_and_lawn_options_come_from_the_robot()
        {
            // 130 parameters, all -1 except the ones set next. The operation log and battery log
            // are read from these.
            var parameters = Enumerable.Repeat(-1L, 130).ToArray();
            parameters[10] = 9497; parameters[20] = 5; parameters[30] = 2; parameters[40] = 120; parameters[50] = 24; parameters[60] = 1; parameters[70] = 0;
            parameters[80] = 9497; parameters[90] = 3; parameters[100] = 30; parameters[110] = 25; parameters[120] = 60;
            JObject state = JObject.Parse(State);
            state["parameters"] = new JArray(parameters);
            state["sd_folder"] = "sd";
            using (var robot = new Robot("RK", state.ToString()))
            {
                Directory.CreateDirectory(Path.Combine(robot.Folder, "sd"));
                string log = string.Concat(Enumerable.Range(0, 450).Select(i => "line " + i + "\n"));   // ten replies of the long form, over the 1024-byte ring
                File.WriteAllText(Path.Combine(robot.Folder, "sd", "a.log"), log);
                File.WriteAllText(Path.Combine(robot.Folder, "sd", "b.log"), "b");
                Connect(robot);

                Manager.Get_sd_card_files_name();
                // Waits up to 50 × 50 ms = 2.5 s for the file listing to finish.
                for (int i = 0; i < 50 && !((RkAPI)Manager.Robot_api).Sd_card_proccess_end; i++)
                    Thread.Sleep(50);
                Assert.Equal(new[] { "a.log", "b.log" }, Sd_files.Select(f => f.Name));
                Assert.Equal(log.Length, Sd_files[0].Size);
                Manager.Get_sd_card_files_content("a.log");
                Assert.Equal(log, Sd_files[0].Content);
                Manager.Delete_sd_card_files(new System.Collections.Generic.List<string> { "b.log" });
                Assert.Equal(new[] { "a.log" }, Sd_files.Select(f => f.Name));
                Assert.False(File.Exists(Path.Combine(robot.Folder, "sd", "b.log")));
                Run.Quiet_manager();

                Assert.True(Manager.Get_robot_eeprom_parameters());
                // The second read covers the parameters from 100 to 120.
                Assert.True(Manager.Get_robot_eeprom_parameters(false, 100, 120));   // a range from parameter 100 on
                var logs = Published<Server.Events.OperationLogResponseEvent>(Manager.Get_operation_log_data);
                Assert.Equal("01/01/2026", logs.Operation_events_log_table.Rows[0]["date"]);
                // In State, 24 and 25 appear only at parameters 50 and 110.
                Assert.Equal("24", logs.Operation_events_log_table.Rows[0]["battery_base_voltage"]);
                Assert.Equal("25", logs.Battery_run_time_log_table.Rows[0]["battery_voltage"]);
                logs = Published<Server.Events.OperationLogResponseEvent>(Manager.Erase_operation_log_data);
                Assert.Equal("Not Set", logs.Operation_events_log_table.Rows[0]["date"]);
                // Erasing writes -1 back to parameter 10 on the robot, the same value as the unset
                // entries.
                Assert.Equal(-1, (long)robot.Now["parameters"][10]);
                logs = Published<Server.Events.OperationLogResponseEvent>(Manager.Erase_battery_run_time_log_data);
                Assert.Equal("Not Set", logs.Battery_run_time_log_table.Rows[0]["date"]);

                var lawn = Published<Server.Events.LawnOptionsResponseEvent>(Manager.Get_lawn_options_data);
                Assert.NotNull(lawn.Lawn_options_alternative_info);
                // The lawn options are read from the robot and sent straight back unchanged.
                Assert.True(Manager.Send_lawn_options_data(lawn.Lawn_options_alternative_info));
            }
        }

        /// <summary>A frame in RobotAPI's layout: short form, or long form (length as a word after the 1).</summary>
        static byte[] Frame(bool long_form, params byte[] body)
        {
            // Layout: 0xAA, then the length, then the body, then a check byte. The length counts
            // the whole frame, so a short frame with 4 body bytes is 4 + 3 = 7 bytes long.
            var frame = new System.Collections.Generic.List<byte> { 0xAA };
            int length = body.Length + (long_form ? 5 : 3);
            // In the long form, the byte 1 is followed by the length as two bytes, low byte first.
            // A 9-byte body gives 9 + 5 = 14, written as 14, 0.
            frame.AddRange(long_form ? new byte[] { 1, (byte)length, (byte)(length >> 8) } : new[] { (byte)length });
            frame.AddRange(body);
            // The check byte is the complement of the low byte of the sum of every byte before it,
            // the 0xAA included.
            frame.Add((byte)~(byte)frame.Sum(b => b));
            return frame.ToArray();
        }

        /// <summary>Reads the next request (short form) on the robot's end; returns it whole.</summary>
        static byte[] Request(SerialPort port)
        {
            // Skips any bytes until the next frame start. Because of the port's ReadTimeout, this
            // throws if no request arrives within 2 s.
            while (port.ReadByte() != 0xAA) { }
            int length = port.ReadByte();
            var frame = new byte[length];
            frame[0] = 0xAA; frame[1] = (byte)length;
            for (int read = 2; read < length; )
                read += port.Read(frame, read, length - read);
            return frame;
        }

        [Fact]
        public void An_acknowledge_counts_only_with_the_packet_ids_of_the_request()
        {
            using (var robot = new Robot("RK"))
            {
                Connect(robot);
                using (SerialPort port = robot.Take_over())
                {
                    // The dummy runs on another task because it blocks waiting for the reply this
                    // test writes.
                    var dummy = System.Threading.Tasks.Task.Run(() => Manager.Robot_dummy(1000));
                    byte[] request = Request(port);
                    // The reply echoes request[5] but changes request[4]. The byte cast wraps 255
                    // to 0, so the id still differs, and the dummy fails once its 1000 ms wait
                    // runs out.
                    port.Write(Frame(false, 30, 4, (byte)(request[4] + 1), request[5]), 0, 7);
                    Assert.False(dummy.Result);

                    dummy = System.Threading.Tasks.Task.Run(() => Manager.Robot_dummy(1000));
                    request = Request(port);
                    Assert.Equal(5, request[3]);
                    port.Write(Frame(false, 30, 4, request[4], request[5]), 0, 7);
                    Assert.True(dummy.Result);
                }
            }
        }

        [Fact]
        public void A_frame_with_a_bad_check_sum_is_dropped_and_the_long_form_is_read()
        {
            using (var robot = new Robot("RK"))
            {
                Connect(robot);
                using (SerialPort port = robot.Take_over())
                {
                    var telemetry = System.Threading.Tasks.Task.Run(() => Manager.Get_robot_telemetry());
                    byte[] request = Request(port);
                    byte[] reply = Frame(false, 30, 2, request[4], request[5], 0x10, 0x05);
                    // Incrementing the last byte breaks the check byte. Telemetry must then fail
                    // rather than accept the frame.
                    reply[reply.Length - 1]++;
                    port.Write(reply, 0, reply.Length);
                    Assert.False(telemetry.Result);

                    var type = System.Threading.Tasks.Task.Run(() => Manager.Robot_get_type(true, 1000));
                    request = Request(port);
                    Assert.Equal(15, request[3]);
                    // A long-form reply with 9 body bytes, 14 bytes in all, built after a bad
                    // frame to show the reader still parses what comes next.
                    reply = Frame(true, 30, 15, request[4], request[5], (byte)RobotType.RX_robot, 9, 0x10, 0x05, 4);
                    port.Write(reply, 0, reply.Length);
                    Assert.Equal(RobotType.RX_robot, type.Result);
                    Assert.Equal(9, Manager.Robot_info.Software_configuration_id);
                    // The bytes 0x10 and 0x05 are read low byte first as the word 0x0510. The 9
                    // before them becomes the configuration id.
                    Assert.Equal(0x0510, Manager.Robot_info.Software_release_id);
                }
            }
        }

        [Fact]
        public void A_port_that_cannot_be_opened_finds_no_robot()
        {
            Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS232, null);
            Manager.Robot_enable_periodic_communication(false, 0);
            Assert.False(Manager.Robot_connection_test(DeviceType.Robot, Path.Combine(Run.NewFolder(), "COM404")));
        }

        [Fact]
        public void A_robot_is_found_over_ble_and_over_a_usb_serial_port()
        {
            using (var robot = new Robot("RT"))
            {
                string ble = Path.Combine(robot.Folder, "ble.json");
                // The BLE device list read through BLE_DATA: one device whose port is the pair's
                // near end, COM101.
                File.WriteAllText(ble, "[{'name':'MoRobot-7','address':'C0:FF:EE:00:00:07','rssi':-60,'port':'" + robot.Port + "'}]");
                Environment.SetEnvironmentVariable("BLE_DATA", ble);
                Manager.Add_new_device(DeviceType.Robot, ConnectionType.BLE, RobotType.RS232, null);
                Manager.Robot_enable_periodic_communication(false, 0);
                // Waits up to 5 s for the BLE name to appear among the available ports before
                // testing the connection by that name.
                for (int i = 0; i < 50 && !Manager.Robot_api.Communication_device.Get_available_port_names().Contains("MoRobot-7"); i++)
                    Thread.Sleep(100);
                Assert.True(Manager.Robot_connection_test(DeviceType.Robot, "MoRobot-7"));
                Assert.Equal(RobotType.RT_robot, Manager.Robot_info.Robot_type);
                Assert.Equal(ConnectionType.BLE, Manager.Get_connection_type());
                Assert.True(Manager.Get_robot_telemetry());
                // Index 0 gives the first telemetry value in State, 1250.
                Assert.Equal(1250, Manager.Get_robot_telemetry_by_index(0));
                Manager.Release_device(DeviceType.Robot, ConnectionType.BLE);
                Manager.Set_connection_type(ConnectionType.USB);   // as 006 changes the type: the BLE link closes first
                // Clearing BLE_DATA here keeps the device list from reaching later code.
                Environment.SetEnvironmentVariable("BLE_DATA", null);

                string wmi = Path.Combine(robot.Folder, "wmi.json");
                // The device list read through WMI_DATA, whose caption carries the port name
                // COM101 in parentheses.
                File.WriteAllText(wmi, "{'Win32_PnPEntity':[{'Caption':'STMicroelectronics Virtual COM Port (COM101)','ClassGuid':'{4d36e978-e325-11ce-bfc1-08002be10318}'}]}");
                Environment.SetEnvironmentVariable("WMI_DATA", wmi);
                string folder = Environment.CurrentDirectory;
                Environment.CurrentDirectory = robot.Folder;   // the port name is a path
                try
                {
                    Manager.Add_new_device(DeviceType.Robot, ConnectionType.USB, RobotType.RS232, null);
                    Manager.Get_all_ports();
                    // The port list holds just the name from the caption.
                    Assert.Equal(new[] { "COM101" }, Manager.Robot_api.Communication_device.Get_ports_name());
                    Assert.True(Manager.Robot_connection_test(DeviceType.Robot, "COM101"));
                    Assert.Equal(ConnectionType.USB, Manager.Get_connection_type());
                    Assert.Equal(RobotType.RT_robot, Manager.Robot_get_type(true, 500));
                }
                finally { Environment.CurrentDirectory = folder; }
            }
        }
    }
}
