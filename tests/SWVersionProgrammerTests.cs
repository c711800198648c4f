/*
 * Tests SW_Version_Programmer and the S-record converters. Record builds S-record lines with
 * correct checksums, and Mot writes a 300-byte image from them. One test runs the programmer as a
 * mono process against Bootloader.exe, which sits at the other end of a serial pair and writes
 * what it receives to received.bin; that file must equal the image. Program_as_Server_does drives
 * FormMain inside the test process and waits until m_result leaves 1. Further tests check the gap
 * filling of both converters, the refusal of a bad S-record checksum, and the packet checksum of
 * Communication.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SoftwareVersionFileConverter;
using SW_Version_Programmer;
using Xunit;

namespace Tests
{
    public class SWVersionProgrammerTests
    {
        // An S-record line: type, byte count, 16-bit address, data, inverted low byte of their sum.
        static string Record(string type, int address, params byte[] data)
        {
            // The count byte covers the two address bytes, the data and the checksum byte, hence
            // data.Length + 3.
            byte[] body = new[] { (byte)(data.Length + 3), (byte)(address >> 8), (byte)address }.Concat(data).ToArray();
            // Example: Record("S9", 0x1000) has body 03 10 00, sum 0x13, inverted 0xEC, giving
            // "S9031000EC".
            return type + BitConverter.ToString(body).Replace("-", "") + ((byte)~body.Sum(b => b)).ToString("X2");
        }

        // Writes dir/image.mot holding 300 bytes at 0x1000, 16 a line, and returns them.
        static byte[] Mot(string dir)
        {
            // i * 7 wraps into a byte, so the values repeat, but neighbouring bytes differ.
            byte[] data = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            var lines = new List<string> { Record("S0", 0, 0x48) };
            // 300 bytes make 18 full records and one of 12 bytes, at 0x1000, 0x1010 and so on up
            // to 0x1120.
            for (int o = 0; o < data.Length; o += 16)
                lines.Add(Record("S1", 0x1000 + o, data.Skip(o).Take(16).ToArray()));
            lines.Add(Record("S9", 0x1000));
            File.WriteAllLines(Path.Combine(dir, "image.mot"), lines);
            return data;
        }

        static Process Bootloader(string dir)
        {
            // Listens on COM102, the far end of the pair, at the same baud rate the programmer
            // uses.
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bootloader.exe")}\" COM102 115200 received.bin")
            { WorkingDirectory = dir, UseShellExecute = false };
            psi.EnvironmentVariables["LD_PRELOAD"] = Run.ModemLines;
            return Process.Start(psi);
        }

        // Manager's argument layout.
        static string[] Args(string dir, string file = "image.mot") =>
            new[] { "False", Path.Combine(dir, file), Path.Combine(dir, "COM101"), "True", "COMPort", "115200", "1", "1" };

        /// <summary>
        /// Start_programming returns before the work ends, so this polls m_result until it leaves
        /// 1; it would loop forever if it never did.
        /// </summary>
        static FormMain Program_as_Server_does(string[] args)
        {
            var form = new FormMain(args);
            form.Start_programming();
            while (form.m_result == 1)
                Thread.Sleep(50);
            return form;
        }

        [Fact]
        public void Program_burns_the_image_and_exits_2()
        {
            string dir = Run.NewFolder();
            byte[] data = Mot(dir);
            using (Process pair = Run.SerialPair(dir, "COM101", "COM102"))
            using (Process device = Bootloader(dir))
            {
                var env = new Dictionary<string, string> { ["LD_PRELOAD"] = Run.ModemLines };
                // image.mot and COM101 are relative names, resolved against the working folder
                // dir.
                int code = Run.Exe("SW_Version_Programmer.exe", dir, env, "False", "image.mot", "COM101", "True", "COMPort", "115200", "1", "1").code;
                // Gives the bootloader up to five seconds to finish writing received.bin before it
                // is compared.
                device.WaitForExit(5000);
                pair.Kill();
                Assert.Equal(2, code);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "received.bin")));
            }
        }

        [Fact]
        public void FormMain_fails_without_an_answer_or_a_file()
        {
            string dir = Run.NewFolder();
            Mot(dir);
            using (Process pair = Run.SerialPair(dir, "COM101", "COM102"))
            {
                // The pair is up but nobody listens on COM102, so the start packet gets no answer.
                FormMain silent = Program_as_Server_does(Args(dir));
                pair.Kill();
                Assert.Equal(3, silent.m_result);
                Assert.Equal("The robot did not answer the start packet", silent.user_info_str);
            }
            // Runs after the pair is killed; the missing file is reported first, so no port is
            // needed.
            FormMain missing = Program_as_Server_does(Args(dir, "none.mot"));
            Assert.Equal(3, missing.m_result);
            Assert.Equal($"The software version file {Path.Combine(dir, "none.mot")} does not exist", missing.user_info_str);
        }

        [Fact]
        public void Converters_give_the_image_with_gaps_filled()
        {
            string dir = Run.NewFolder();
            string mot = Path.Combine(dir, "gap.mot");
            // Four bytes at 0x1000 and two at 0x1006 leave 0x1004 and 0x1005 empty; the image
            // spans 0x1000 to 0x1007, eight bytes with two 0xFF fillers.
            File.WriteAllLines(mot, new[] { Record("S0", 0, 0x48), Record("S1", 0x1000, 1, 2, 3, 4), Record("S1", 0x1006, 5, 6), Record("S9", 0x1000) });

            string c_data = new ConvertSrecordFileToCdata().Convert(File.ReadAllLines(mot), "Tellera");
            new SoftwareVersionFileConverter.SoftwareVersionFileConverter().ConvertMotToTxt(mot, mot);

            Assert.Equal("Tellera = {\r\n\t0x00001000, \r\n\t0x00000008, \r\n\t0x01, 0x02, 0x03, 0x04, 0xff, 0xff, 0x05, 0x06" + Environment.NewLine + "};\r\n", c_data);
            Assert.Equal(new[] { "1", "00001000", "00000008", "01", "02", "03", "04", "ff", "ff", "05", "06" },
                         File.ReadAllLines(Path.Combine(dir, "gap.tellera")).Select(l => l.Trim()).Where(l => l != ""));
        }

        [Fact]
        public void S_record_line_with_a_wrong_check_sum_is_refused()
        {
            string line = Record("S1", 0x1000, 1, 2);
            // Replaces the last hex digit with one certain to differ, 1 for 0 and 0 otherwise, so
            // the checksum no longer fits.
            line = line.Substring(0, line.Length - 1) + (line.EndsWith("0") ? "1" : "0");
            var e = Assert.Throws<Exception>(() => new ConvertSrecordFileToCdata().Convert(new[] { line }, "Tellera"));
            Assert.Equal("CheckSum Failure", e.Message);
        }

        [Fact]
        public void Communication_check_sum_is_the_inverted_low_byte_of_the_sum_before_the_last_byte()
        {
            // The first three bytes sum to 0x120; the low byte 0x20 inverted gives 0xDF, and 0x55
            // is left out.
            Assert.Equal(0xDF, new Communication(false).Communication_check_sum(new byte[] { 0x10, 0x20, 0xF0, 0x55 }, 4));
        }
    }
}
