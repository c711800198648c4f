/*
 * Runs three console tools as separate mono processes through Run.Exe and checks their exit codes
 * or printed lines. The WMI answers each tool sees come from a JSON file that Wmi writes into the
 * test's own folder and names in WMI_DATA. The serial test instead preloads Run.ModemLines and
 * starts a COM101/COM102 pair in the folder, but only for its second run. Each test makes a new
 * folder with Run.NewFolder, so no files carry over between tests.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class ConsoleToolsTests
    {
        /// <summary>
        /// Always writes to the same wmi.json, so a second call in a test overwrites the first;
        /// that is fine here because Run.Exe waits for each process to exit before the next call.
        /// </summary>
        static Dictionary<string, string> Wmi(string dir, string json)
        {
            File.WriteAllText(Path.Combine(dir, "wmi.json"), json);
            return new Dictionary<string, string> { ["WMI_DATA"] = Path.Combine(dir, "wmi.json") };
        }

        [Fact]
        public void CheckBLEDriverState_exits_1_only_when_the_signed_driver_is_listed()
        {
            string dir = Run.NewFolder();
            // The JSON uses single quotes, which JObject.Parse accepts.
            var present = Wmi(dir, "{'Win32_PnPSignedDriver':[{'Description':'Other'},{'Description':'CSR8510 A10'}]}");
            Assert.Equal(1, Run.Exe("CheckBLEDriverState.exe", dir, present).code);
            // The name only contains the wanted description, so exit 0 here shows that the tool
            // compares the whole Description, not a substring.
            var absent = Wmi(dir, "{'Win32_PnPSignedDriver':[{'Description':'CSR8510 A10 other'}]}");
            Assert.Equal(0, Run.Exe("CheckBLEDriverState.exe", dir, absent).code);
        }

        [Fact]
        public void CSRUninstall_asks_pnputil_for_each_found_inf_and_the_device()
        {
            string dir = Run.NewFolder();
            string repo = Path.Combine(dir, "DriverStore", "FileRepository");
            foreach (string package in new[] { "csr8510_a10.inf_x", "csr8510_a10.inf_o'k" })
            {
                Directory.CreateDirectory(Path.Combine(repo, package));
                File.WriteAllText(Path.Combine(repo, package, "csr8510_a10.inf"), "");
            }
            // This folder holds no inf file, so it adds no line; the four expected lines are the
            // signed-driver command, the two inf commands and the device command.
            Directory.CreateDirectory(Path.Combine(repo, "csr8510_a10.inf_empty"));
            // Inside the C# literal, four backslashes become two in the JSON text, and those
            // become one in the value: USB\VID_0A12.
            var env = Wmi(dir, "{'Win32_PnPEntity':[{'Caption':'Mouse','DeviceID':'HID1'},{'Caption':'CSR8510 A10','DeviceID':'USB\\\\VID_0A12'}]}");

            string[] lines = Run.Exe("CSRUninstall.exe", dir, env).output.Trim().Split('\n');

            Assert.Equal(4, lines.Length);
            Assert.StartsWith("pnputil /delete-driver ((Get-WmiObject Win32_pnpsigneddriver| where {$_.devicename -like '*CSR8510 A10*'})", lines[0]);
            Assert.Contains("pnputil /delete-driver ((Get-WindowsDriver -Online | where {$_.OriginalFileName -eq 'DriverStore/FileRepository/csr8510_a10.inf_x/csr8510_a10.inf'}).Driver) /force", lines);
            Assert.Contains("pnputil /delete-driver ((Get-WindowsDriver -Online | where {$_.OriginalFileName -eq 'DriverStore/FileRepository/csr8510_a10.inf_o''k/csr8510_a10.inf'}).Driver) /force", lines);
            // The device command is expected last, after both inf commands, whatever order they
            // come in.
            Assert.Contains("{$_.DeviceID -like '*USB\\VID_0A12*'}", lines[3]);
        }

        [Fact]
        public void CSRUninstall_skips_the_device_script_without_a_CSR_device()
        {
            string dir = Run.NewFolder();
            var env = Wmi(dir, "{'Win32_PnPEntity':[{'Caption':'Mouse','DeviceID':'HID1'}]}");
            Directory.CreateDirectory(Path.Combine(dir, "DriverStore", "FileRepository"));

            string[] lines = Run.Exe("CSRUninstall.exe", dir, env).output.Trim().Split('\n');

            // Without a CSR8510 A10 caption among the entities, only the signed-driver command is
            // printed.
            Assert.Single(lines);
            Assert.DoesNotContain("DeviceID", lines[0]);
        }

        [Fact]
        public void Com0ComInstaller_exits_0_when_COM101_opens_and_1_when_missing()
        {
            string dir = Run.NewFolder();
            var preload = new Dictionary<string, string> { ["LD_PRELOAD"] = Run.ModemLines };
            // No serial pair exists yet, so COM101 cannot open and the installer exits 1.
            Assert.Equal(1, Run.Exe("Com0ComInstaller.exe", dir, preload).code);
            var pair = Run.SerialPair(dir, "COM101", "COM102");
            try
            {
                Assert.Equal(0, Run.Exe("Com0ComInstaller.exe", dir, preload).code);
            }
            finally
            {
                // Killing the pair in finally keeps its process from outliving a failed assertion.
                pair.Kill();
            }
        }
    }
}
