using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Robot
{
    /// <summary>
    /// Programming of the RK robot stand-in, as Server's RkSoftwareProgrammer does it (its frames are
    /// written at the top of 004_Server/src/Programming/RkSoftwareProgrammer.cs).
    /// - switch to boot mode (API message 36): acknowledged; the robot then takes DFU frames.
    /// - DFU frames (packet type 40): command, data. Each is answered with the command and a status
    ///   (0 done, 1 refused: not in boot mode, no image begun, data beyond the image); no answer to Finish.
    ///   Start; Begin (target, buffer offset, target offset, size, CRC-32, version, force): a new image;
    ///   Write (offset, bytes); Program: the image is kept in flash_&lt;target&gt;.bin beside the state file;
    ///   Verify: status, then the CRC-32 (as zip) of the image kept; Finish: leaves boot mode.
    /// </summary>
    public partial class Robot
    {
        public const byte DFU = 40, SWITCH_TO_BOOT_MODE = 36;
        const byte DFU_START = 1, DFU_BEGIN = 2, DFU_WRITE = 3, DFU_PROGRAM = 4, DFU_VERIFY = 5, DFU_FINISH = 6;

        bool boot_mode;
        int dfu_target;
        byte[] dfu_image, flashed_image;

        /// <summary>Handles the programming frames; false for every other frame (then answered by Handle).</summary>
        bool Programming(byte[] frame, int body)
        {
            if (frame[body] == UART && frame.Length > body + 1 && frame[body + 1] == SWITCH_TO_BOOT_MODE)
                boot_mode = true;
            if (frame[body] != DFU || frame.Length < body + 3)
                return false;
            byte command = frame[body + 1];
            byte[] data = frame.Skip(body + 2).Take(frame.Length - body - 3).ToArray();
            bool done = boot_mode;
            List<byte> answer = new List<byte>();
            switch (command)
            {
                case DFU_BEGIN:
                    dfu_target = data[0];
                    dfu_image = done ? new byte[BitConverter.ToInt32(data, 9)] : null;
                    break;
                case DFU_WRITE:
                    int offset = BitConverter.ToInt32(data, 0);
                    done = done && dfu_image != null && offset + data.Length - 4 <= dfu_image.Length;
                    if (done)
                        Array.Copy(data, 4, dfu_image, offset, data.Length - 4);
                    break;
                case DFU_PROGRAM:
                    done = done && dfu_image != null;
                    if (done)
                    {
                        flashed_image = dfu_image;
                        File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(State_file)), "flash_" + dfu_target + ".bin"), flashed_image);
                        Console.WriteLine("programmed target {0}: {1} bytes", dfu_target, flashed_image.Length);
                    }
                    break;
                case DFU_VERIFY:
                    answer.AddRange(BitConverter.GetBytes(Crc32(flashed_image ?? new byte[0])));
                    break;
                case DFU_FINISH:
                    boot_mode = false;
                    return true;
            }
            Send(DFU, new[] { command, (byte)(done ? 0 : 1) }.Concat(answer));
            return true;
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? crc >> 1 ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
