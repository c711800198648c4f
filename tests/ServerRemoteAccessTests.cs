/*
 * Drives Manager.Remote_access through Relay.exe, which serves a local HTTP port and joins one
 * robot serial at one station to COM101 of a serial pair. Start_relay points
 * HTTP_ROBOTOOLS_SERVER_DNS_MAIN at that port, and Remote_access waits for the final
 * RemoteAccessEvent. One test runs Robot.exe on COM102 and expects Manager to reach it over
 * HttpClientDevice. The other asks for a serial the relay does not join and expects a refusal,
 * with the robot's link left on the serial port.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Server;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>Server's remote access: a robot reached through the relay stand-in (stubs/Relay) over HttpClientDevice.</summary>
    [LeaveManagerQuiet]
    public class ServerRemoteAccessTests
    {
        // Starts the serial pair and the relay joining robot_serial at station on COM101; Server is pointed at it.
        static Process[] Start_relay(string folder, string robot_serial, string station)
        {
            Process pair = Run.SerialPair(folder, "COM101", "COM102");
            // Listening on port 0 lets the system choose a free port. The port number is read and
            // the listener stopped, so the relay can bind to it.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var relay = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Relay.exe")}\" {port} {robot_serial} {station} COM101")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Reading the first output line waits for the relay to print before Server is pointed
            // at it.
            relay.StandardOutput.ReadLine();
            // The address is a GlobalVariables static, so it is set again each time a relay is
            // started.
            HTTP_ROBOTOOLS_SERVER_DNS_MAIN = "http://localhost:" + port;
            return new[] { relay, pair };
        }

        static RemoteAccessEvent Remote_access(string robot_serial, string station)
        {
            var results = new BlockingCollection<RemoteAccessEvent>();
            // Progress updates are skipped, so only the final result event is collected.
            EventHandler<BaseEventArgs> subscriber = (sender, e) => { if (e is RemoteAccessEvent r && !r.Update_progress) results.Add(r); };
            Publisher.Instance.Raise_custom_event += subscriber;
            try
            {
                Manager.Remote_access(true, robot_serial, station);
                // The test waits up to 10 s for the result. The subscriber is removed in finally
                // whether or not the result arrives.
                Assert.True(results.TryTake(out RemoteAccessEvent result, 10000));
                return result;
            }
            finally { Publisher.Instance.Raise_custom_event -= subscriber; }
        }

        [Fact]
        public void Remote_robot_is_found_and_answers_through_the_relay()
        {
            string folder = Run.NewFolder();
            // The robot's data, read back below: configuration id 7, RK7001 as the second string,
            // telemetry starting at 25100, and parameters 10, 20, 30.
            File.WriteAllText(Path.Combine(folder, "robot.json"), "{'configuration':{'id':7,'release':12,'mainboard':3},'strings':['B3','RK7001','MB0042'],'telemetry':[25100,2,31,5],'parameters':[10,20,30]}");
            Process[] processes = Start_relay(folder, "RK7001", "Lab");
            Process robot = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Robot.exe")}\" COM102 RK robot.json")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // This waits for the robot's first output line before Manager is set up.
            robot.StandardOutput.ReadLine();
            try
            {
                Manager.Robot_info = new RobotInfoType();   // no robot from an earlier test
                // The robot is added as RS232 with no port. The test expects its type to be
                // learned as RK_robot later.
                Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS232);
                Manager.Find_robot(false);
                Manager.Robot_enable_periodic_communication(true);   // as 006 runs it, whatever an earlier test left
                Manager.Robot_check_connection(true);
                // The final event must report a connection before the robot's data is polled.
                Assert.True(Remote_access("RK7001", "Lab").Is_connected);

                // The connection thread finds the robot over HTTP, sets its type (a new link on the same session) and reads its strings.
                for (int i = 0; i < 100 && Manager.Robot_info.Robot_serial_number != "RK7001"; i++)
                    System.Threading.Thread.Sleep(100);
                // The loop above polls up to 100 times at 100 ms, about 10 s, until the connection
                // thread has read the serial number.
                Assert.Equal("RK7001", Manager.Robot_info.Robot_serial_number);
                Assert.Equal(RobotType.RK_robot, Manager.Robot_info.Robot_type);
                // The robot's link is now an HttpClientDevice, not the serial port it was added
                // with.
                Assert.IsType<HttpClientDevice>(Manager.Robot_api.Communication_device);
                Assert.Equal(7, Manager.Robot_info.Software_configuration_id);
                Assert.Equal(25100, Manager.Get_robot_telemetry_by_index(0, true));
                // Parameter index 1 is the second value in robot.json, 20.
                Assert.Equal(20, Manager.Get_robot_eeprom_parameter_value_by_index(1));   // within Server's shortest wait
            }
            finally
            {
                // Remote access is switched off before the robot and relay processes are killed.
                Manager.Remote_access(false, "", "");
                robot.Kill();
                foreach (Process process in processes) process.Kill();
            }
        }

        [Fact]
        public void Remote_access_to_a_robot_the_relay_does_not_join_is_refused_and_the_robot_link_returns_to_serial()
        {
            Process[] processes = Start_relay(Run.NewFolder(), "RK7001", "Lab");
            try
            {
                Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RK_robot, "COM99");
                // RK0099 is not the RK7001 that the relay joins, so the event must report no
                // connection.
                RemoteAccessEvent result = Remote_access("RK0099", "Lab");
                Assert.False(result.Is_connected);
                // After the refusal, the robot device's connection type is Serial_port again.
                Assert.Equal(ConnectionType.Serial_port, Manager.Devices[(int)DeviceType.Robot].Connection_type);
            }
            finally
            {
                foreach (Process process in processes) process.Kill();
            }
        }
    }
}
