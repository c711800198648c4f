/*
 * Starts Rigs.exe for the Ate, Docking_station and Mulitimeter, each on its own serial pair, then
 * registers and finds them through Manager and drives them. Stand_in and Stop are shared:
 * ServerProgrammingTests uses them for its RK robot. Start_rigs runs before the robot is added.
 * Stop releases every registered device and then kills the processes in reverse start order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Server;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>Server's test rigs (stubs/Rigs), each on its own serial pair, registered before the robot.</summary>
    [LeaveManagerQuiet]
    public class ServerRigsTests
    {
        /// <summary>
        /// current is passed as the last argument. Only the Mulitimeter gets one, 0.125, which the
        /// test reads back as its ampere value.
        /// </summary>
        public static Process Rig(string dir, string kind, string port, string current = "") => Stand_in(dir, "Rigs.exe", $"{kind} {port} {current}");

        /// <summary>Starts a stand-in program and waits for the first line it prints (its port is open).</summary>
        public static Process Stand_in(string dir, string exe, string args)
        {
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe)}\" {args}")
            { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
            // Each program is started under mono with Run.ModemLines set as LD_PRELOAD and with
            // its output redirected, so its first line can be read.
            psi.EnvironmentVariables["LD_PRELOAD"] = Run.ModemLines;
            Process rig = Process.Start(psi);
            rig.StandardOutput.ReadLine();
            return rig;
        }

        /// <summary>Registers and finds the three rigs on COM201/203/205 (stand-ins on 202/204/206), then a robot on COM207.</summary>
        public static Process[] Start_rigs(string dir)
        {
            // The three pairs start first, then the rigs on the even-numbered ends. Server uses
            // the odd-numbered ends.
            var started = new[] { Run.SerialPair(dir, "COM201", "COM202"), Run.SerialPair(dir, "COM203", "COM204"), Run.SerialPair(dir, "COM205", "COM206"),
                Rig(dir, "Ate", Path.Combine(dir, "COM202")), Rig(dir, "Docking_station", Path.Combine(dir, "COM204")), Rig(dir, "Mulitimeter", Path.Combine(dir, "COM206"), "0.125") };
            Manager.Add_new_device(DeviceType.Ate, ConnectionType.Serial_port, RobotType.None, Path.Combine(dir, "COM201"));
            Manager.Add_new_device(DeviceType.Docking_station, ConnectionType.Serial_port, RobotType.None, Path.Combine(dir, "COM203"));
            Manager.Add_new_device(DeviceType.Mulitimeter, ConnectionType.Serial_port, RobotType.None, Path.Combine(dir, "COM205"));
            try
            {
                // If any rig is not found, everything started is stopped before the failure is
                // rethrown, so no process outlives the test.
                Assert.True(Manager.Robot_connection_test(DeviceType.Ate, Path.Combine(dir, "COM201")));
                Assert.True(Manager.Robot_connection_test(DeviceType.Docking_station, Path.Combine(dir, "COM203")));
                Assert.True(Manager.Robot_connection_test(DeviceType.Mulitimeter, Path.Combine(dir, "COM205")));
            }
            catch
            {
                Stop(started);
                throw;
            }
            return started;
        }

        public static void Stop(params Process[] processes)
        {
            // Each of the four device slots that is set is released over the serial port. Empty
            // slots are skipped.
            foreach (DeviceType device in new[] { DeviceType.Robot, DeviceType.Ate, DeviceType.Docking_station, DeviceType.Mulitimeter })
                if (Manager.Devices[(int)device] != null)
                    Manager.Release_device(device, ConnectionType.Serial_port);
            // Processes are stopped in reverse, so the rigs stop before the serial pairs they run
            // on.
            foreach (Process p in processes.AsEnumerable().Reverse())
                if (!p.HasExited)
                    p.Kill();
        }

        [Fact]
        public void Rigs_added_before_the_robot_are_found_switched_and_report_their_state()
        {
            string dir = Run.NewFolder();
            // Robot_api is cleared first so the test can check that finding the rigs does not
            // create a robot API.
            Manager.Robot_api = null;
            Process[] rigs = Start_rigs(dir);
            try
            {
                Assert.Null(Manager.Robot_api);
                // The Ate link runs at 9600 baud.
                Assert.Equal(9600, Manager.Ate_api.Communication_device.Get_baudrate());
                Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS_robot, Path.Combine(dir, "COM207"));

                Assert.True(Manager.Set_garden_parameters(AteAPI.GardenType.Double_loop, AteAPI.GardenLength.Long, AteAPI.WireThickness.Two_ohm));
                Assert.True(Manager.Switch_pneumatic_pistons(AteAPI.PneumaticPistons.Rear, true));
                Assert.True(Manager.Switch_high_amper_relay(AteAPI.HighAmperRelays.Motors, true));
                Assert.True(Manager.Switch_output_relay(AteAPI.OutputRealys.Output_2, true));
                Assert.True(Manager.Switch_output_relay(AteAPI.OutputRealys.Output_3, true));
                Assert.True(Manager.Switch_output_relay(AteAPI.OutputRealys.Output_2, false));
                Assert.True(Manager.Motor_parameters(AteAPI.MotorDirection.Forward, AteAPI.MotorDirection.Backward, 40, 60));
                Assert.True(Manager.Get_ate_parameter());
                // Get_ate_parameter refreshes the Ate telemetry. The 13 values must reflect the
                // settings sent above; for example, 40 and 60 at indices 10 and 12 come from
                // Motor_parameters.
                Assert.Equal(new long[] { 1, 2, 1, 1, 2, 4, 4, 0, 0, 0, 40, 1, 60 }, Enumerable.Range(0, 13).Select(i => Manager.Get_telemetry_result(DeviceType.Ate, i)));

                Assert.True(Manager.Docking_station_Set_signal_type(DockingStationAPI.WireSignalType.Zone_b));
                Assert.True(Manager.Get_docking_station_parameters());
                // After the signal type is set to Zone_b, docking station telemetry 0 reads 3.
                Assert.Equal(3, Manager.Get_telemetry_result(DeviceType.Docking_station, 0));

                Assert.True(Manager.Multimeter_api.Measurement_valid_ampere());
                // 0.125 is the current the Mulitimeter rig was started with in Start_rigs.
                Assert.Equal(0.125, Manager.Multimeter_api.Ampere);
            }
            finally { Stop(rigs); }
        }
    }
}
