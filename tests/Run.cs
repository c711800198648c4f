using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Server;

// Several tests change the working folder or Server's static state: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs a built program of the solution under mono, as its README start command does.</summary>
    static class Run
    {
        public static string Repo => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "robot-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static (int code, string output) Exe(string exe, string workDir, Dictionary<string, string> env = null, params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var kv in env ?? new Dictionary<string, string>())
                psi.EnvironmentVariables[kv.Key] = kv.Value;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        /// <summary>Starts the serial null-modem pair stand-in (stubs/serial/pair.sh) in a folder.</summary>
        public static Process SerialPair(string workDir, string a, string b)
        {
            var p = Process.Start(new ProcessStartInfo("bash", $"\"{Path.Combine(Repo, "stubs", "serial", "pair.sh")}\" {a} {b}")
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
            });
            for (int i = 0; i < 50 && !(File.Exists(Path.Combine(workDir, a)) && File.Exists(Path.Combine(workDir, b))); i++)
                System.Threading.Thread.Sleep(100);
            return p;
        }

        public static string ModemLines => Path.Combine(Repo, "stubs", "serial", "libmodemlines.so");

        /// <summary>
        /// Manager's connection thread paused and its periodic requests off (Find_robot, programming and the
        /// SD-card jobs let it run), so that no request of it comes between a test's own.
        /// </summary>
        public static void Quiet_manager()
        {
            Manager.Robot_enable_periodic_communication(false, 0);
            Manager.Robot_enable_telemetry(false);
            Manager.Robot_check_connection(false);
            Manager.Robot_enable_keep_alive(false);
            Manager.Robot_reset_sleep_counter(false);
            Manager.Robot_get_user_messages_enable(false);
        }
    }

    /// <summary>
    /// After each test of a Server class: Manager's periodic requests off and no robot left. Manager is
    /// static and its connection thread outlives a test, so a later test would meet them.
    /// </summary>
    sealed class LeaveManagerQuietAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void After(MethodInfo methodUnderTest)
        {
            Manager.Robot_info = new GlobalVariables.RobotInfoType();
            GlobalVariables.Software_version_table = null;
            Run.Quiet_manager();
        }
    }
}
