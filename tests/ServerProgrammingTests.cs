/*
 * Runs Manager.Robot_programming against helper programs joined to Server by a serial pair. A
 * bootloader serves RS robots, a flash loader serves RX robots, and a robot program answers
 * RkSoftwareProgrammer for RK robots. Each test registers the robot with Add_new_device before
 * programming and stops the serial pair afterwards. The result dictionary maps a target index to a
 * result code. Each test instance gets its own folder in dir, and the constructor resets
 * Manager.Database_api.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Server;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>Manager.Robot_programming for each robot family, with the stand-ins on a serial pair.</summary>
    [LeaveManagerQuiet]
    public class ServerProgrammingTests
    {
        /// <summary>
        /// An xUnit test class is created once per test, so every test gets its own folder.
        /// </summary>
        readonly string dir = Run.NewFolder();

        // The database API that Server's start (Check_network_connection) makes; no SQL server is reached.
        public ServerProgrammingTests() => Manager.Database_api = new Server.API.SqlAPI(false);

        static Process Bootloader(string dir)
        {
            // Bootloader.exe listens on COM302, the far end of the pair, at 115200 baud and writes
            // what it receives to received.bin in dir.
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bootloader.exe")}\" COM302 115200 received.bin") { WorkingDirectory = dir, UseShellExecute = false };
            psi.EnvironmentVariables["LD_PRELOAD"] = Run.ModemLines;
            return Process.Start(psi);
        }

        [Fact]
        public void An_RS_robot_is_programmed_through_the_bootloader_with_the_image_given()
        {
            string mot = Path.Combine(dir, "image.mot");
            // The image is a small S-record file. The bytes it must deliver are the ones asserted
            // at the end.
            File.WriteAllLines(mot, new[] { "S00600004844521B", "S1130100000102030405060708090A0B0C0D0E0F73", "S10701101020304047", "S9030100FB" });
            using (Process pair = Run.SerialPair(dir, "COM301", "COM302"))
            using (Process bootloader = Bootloader(dir))
            {
                Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS_robot, Path.Combine(dir, "COM301"));
                // .Result blocks until the programming task has finished.
                Dictionary<int, int> result = Manager.Robot_programming(RobotType.RS_robot, "115200", mot, Path.Combine(dir, "COM301")).Result;
                // The bootloader gets up to 5 s to exit before the pair is killed and received.bin
                // is read.
                bootloader.WaitForExit(5000);
                pair.Kill();
                Manager.Release_device(DeviceType.Robot, ConnectionType.Serial_port);
                Assert.Equal(2, result[0]);
                // received.bin must hold exactly the 20 bytes listed, in order.
                Assert.Equal(Enumerable.Range(0, 16).Select(i => (byte)i).Concat(new byte[] { 0x10, 0x20, 0x30, 0x40 }), File.ReadAllBytes(Path.Combine(dir, "received.bin")));
            }
        }
    
        [Fact]
        public void An_RX_robot_is_programmed_through_008_and_the_flash_loader()
        {
            // The flash loader executable is copied into both folders, one of them under dir with
            // a C: path segment, and overwritten if it is already there.
            foreach (string folder in new[] { Path.Combine(Path.GetTempPath(), "Flash Loader Demonstrator"), Path.Combine(dir, "C:", "RenbeLio", "IXVIRO Software Programmer", "Flash Loader Demonstrator") })
            {
                Directory.CreateDirectory(folder);
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IXVIROFlashLoader.exe"), Path.Combine(folder, "IXVIROFlashLoader.exe"), true);
            }
            string cwd = Environment.CurrentDirectory;
            // The working directory is process-wide, so it is restored in finally even when the
            // assertion fails.
            Environment.CurrentDirectory = dir;
            File.WriteAllBytes(Path.Combine(dir, "robot.bin"), new byte[] { 1, 2, 3 });
            using (Process pair = Run.SerialPair(dir, "COM311", "COM312"))
            try
            {
                Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RX_robot, "COM311");
                Dictionary<int, int> result = Manager.Robot_programming(RobotType.RX_robot, "115200", Path.Combine(dir, "robot.bin"), "COM311").Result;
                // Release_device runs only if the assertion passes. The finally block still kills
                // the pair and restores the directory.
                Assert.Equal(2, result[0]);
                Manager.Release_device(DeviceType.Robot, ConnectionType.Serial_port);
            }
            finally
            {
                pair.Kill();
                Environment.CurrentDirectory = cwd;
            }
        }
    
        // An RK robot stand-in on COM332 (Server's end COM331) whose telemetry word 35, the battery, is battery_mv.
        Process Rk_robot(int battery_mv)
        {
            // The telemetry holds 35 zeros followed by battery_mv, so battery_mv sits at index 35.
            File.WriteAllText(Path.Combine(dir, "rk.json"), "{'telemetry':[" + string.Join(",", Enumerable.Repeat(0, 35)) + "," + battery_mv + "],'strings':['B1','RK0042','MB7']}");
            // Robot.exe runs on COM332, the end facing away from Server's COM331, and reads
            // rk.json from dir.
            return ServerRigsTests.Stand_in(dir, "Robot.exe", "COM332 RK rk.json");
        }

        // Found as a station finds it, its telemetry read; the periodic connection check runs, as after a robot is found.
        void Connect_rk()
        {
            Manager.User_type = UserType.Dealer;
            Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RK_robot, Path.Combine(dir, "COM331"));
            // Each step carries a label, so a failure names the step that broke. The order is:
            // find the robot, read its telemetry, then start the connection check and periodic
            // communication.
            Assert.True(Manager.Robot_connection_test(DeviceType.Robot, Path.Combine(dir, "COM331")), "found");
            Assert.True(Manager.Get_robot_telemetry(), "telemetry");
            Manager.Robot_check_connection(true);
            Manager.Robot_enable_periodic_communication(true);
        }

        [Fact]
        public void An_RK_robot_is_programmed_through_RkSoftwareProgrammer_and_keeps_the_image()
        {
            // The image is 300 bytes, each i * 3 cast to byte, so values wrap past 255. For
            // example, i = 86 gives 258, which is stored as 2.
            byte[] image = Enumerable.Range(0, 300).Select(i => (byte)(i * 3)).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "controller.bin"), image);
            // The robot reports 24000 at the battery index, which the test expects to be enough
            // for programming.
            Process pair = Run.SerialPair(dir, "COM331", "COM332"), robot = Rk_robot(24000);
            try
            {
                Connect_rk();
                // The robot API is kept so the test can check it is still the same object after
                // programming.
                RobotAPI found = Manager.Robot_api;
                Dictionary<int, int> result = Manager.Robot_programming(RobotType.RK_robot, "115200", Path.Combine(dir, "controller.bin"), Path.Combine(dir, "COM331")).Result;
                // Results are keyed by PackerFile target type. The Controller entry must be the
                // Success result.
                Assert.Equal((int)RkSoftwareProgrammer.RkSoftwareProgrammerResultType.Success, result[(int)PackerFile.PackerTargetType.Controller]);
                // The robot program writes flash_0.bin in dir, and it must match the image byte
                // for byte.
                Assert.Equal(image, File.ReadAllBytes(Path.Combine(dir, "flash_0.bin")));
                // The periodic communication waited: the robot was not taken for lost while its port was closed.
                Assert.Same(found, Manager.Robot_api);
            }
            finally { ServerRigsTests.Stop(pair, robot); }
        }

        [Fact]
        public void RK_programming_refuses_a_robot_whose_battery_is_low()
        {
            File.WriteAllBytes(Path.Combine(dir, "controller.bin"), new byte[] { 1, 2, 3 });
            // The setup is the same, but with 17000 at the battery index.
            Process pair = Run.SerialPair(dir, "COM331", "COM332"), robot = Rk_robot(17000);
            try
            {
                Connect_rk();
                Dictionary<int, int> result = Manager.Robot_programming(RobotType.RK_robot, "115200", Path.Combine(dir, "controller.bin"), Path.Combine(dir, "COM331")).Result;
                // The test expects code 3 under key 0. The absence of flash_0.bin shows that no
                // image reached the robot.
                Assert.Equal(3, result[0]);
                Assert.False(File.Exists(Path.Combine(dir, "flash_0.bin")));
            }
            finally { ServerRigsTests.Stop(pair, robot); }
        }
    }
}
