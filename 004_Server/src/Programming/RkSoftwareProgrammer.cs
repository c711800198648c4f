using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Server.Events;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// Programs the firmware images of an .rks package into an RK robot that is in DFU mode. The
    /// robot API is put in programmer mode first, so the received bytes wake this class.
    /// Frames both ways: 0xAA, length (whole frame), DFU_PACKET_ID, command, data, checksum
    /// (GlobalFunctions.Check_sum); an answer's first data byte is its status, 0 for OK.
    /// Commands: Start; Begin (target, buffer offset, target offset, size, CRC-32, version, force);
    /// Write (offset in the image, up to CHUNK_SIZE bytes); Program (buffer to flash);
    /// Verify (answers the CRC-32 of the flashed image); Finish (reboot, no answer).
    /// </summary>
    public class RkSoftwareProgrammer
    {
        /// <summary>
        /// Manager counts the values above SuccessWithVerificationFail as failures.
        /// </summary>
        public enum RkSoftwareProgrammerResultType
        {
            Success,
            SuccessWithVerificationFail,
            CommunicationFail,
            Rejected,
            FlashFail
        }

        private enum DfuCommand : byte { Start = 1, Begin, Write, Program, Verify, Finish }

        private const byte DFU_PACKET_ID = 40;
        private const int CHUNK_SIZE = 128;
        private const int MAX_RETRY = 3;
        private const int RESPONSE_TIME = 1000;
        private const int PROGRAM_TIME = 20000;

        public CommunicationType Communication_device;
        private int Read_index;
        private byte[] Last_answer;

        public RkSoftwareProgrammer(ref CommunicationType communication_device)
        {
            Communication_device = communication_device;
        }

        public bool Start_dfu(string com_port)
        {
            Logger.Log.InfoFormat("DFU start - {0}", com_port);
            return Send_command(DfuCommand.Start, new List<byte>(), RESPONSE_TIME) == 0;
        }

        /// <summary>
        /// Sends one image of the package to the robot's flash buffer and has it programmed. With
        /// verify, a CRC read back that differs gives SuccessWithVerificationFail.
        /// </summary>
        public RkSoftwareProgrammerResultType Download_to_flash_buffer(Packer.Fw_file fw_file, byte[] rks_data, bool force, bool verify)
        {
            List<byte> begin = new List<byte> { (byte)fw_file.target };
            begin.AddRange(BitConverter.GetBytes(fw_file.fbuff_offset));
            begin.AddRange(BitConverter.GetBytes(fw_file.target_offset));
            begin.AddRange(BitConverter.GetBytes(fw_file.size));
            begin.AddRange(BitConverter.GetBytes(fw_file.crc));
            begin.AddRange(new byte[] { fw_file.version_major, fw_file.version_minor, fw_file.version_patch, Convert.ToByte(force) });
            int? status = Send_command(DfuCommand.Begin, begin, RESPONSE_TIME);
            if (status != 0)
                return status == null ? RkSoftwareProgrammerResultType.CommunicationFail : RkSoftwareProgrammerResultType.Rejected;

            for (int offset = 0; offset < fw_file.size; offset += CHUNK_SIZE)
            {
                List<byte> chunk = BitConverter.GetBytes(offset).ToList();
                chunk.AddRange(rks_data.Skip(fw_file.data_offset + offset).Take(Math.Min(CHUNK_SIZE, fw_file.size - offset)));
                status = Send_command(DfuCommand.Write, chunk, RESPONSE_TIME);
                if (status != 0)
                    return status == null ? RkSoftwareProgrammerResultType.CommunicationFail : RkSoftwareProgrammerResultType.FlashFail;
                Manager.Publish(new UpdateProgressBarEvent(ProcesState.programming, (offset + chunk.Count - 4) * 100.0 / fw_file.size, ((PackerFile.PackerTargetType)fw_file.target).ToString()));
            }

            status = Send_command(DfuCommand.Program, new List<byte>(), PROGRAM_TIME);
            if (status != 0)
                return status == null ? RkSoftwareProgrammerResultType.CommunicationFail : RkSoftwareProgrammerResultType.FlashFail;
            if (verify && (Send_command(DfuCommand.Verify, new List<byte>(), PROGRAM_TIME) != 0 || Last_answer.Length < 10 || BitConverter.ToUInt32(Last_answer, 5) != fw_file.crc))
                return RkSoftwareProgrammerResultType.SuccessWithVerificationFail;
            return RkSoftwareProgrammerResultType.Success;
        }

        /// <summary>
        /// Tells the robot to leave DFU and reboot.
        /// </summary>
        public void Finish_dfu()
        {
            byte[] frame = Frame(DfuCommand.Finish, new List<byte>());
            Communication_device.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// One line per image, for example "Controller - Success".
        /// </summary>
        public string Prepare_user_result_info(Dictionary<PackerFile.PackerTargetType, RkSoftwareProgrammerResultType> results)
        {
            return string.Join(Environment.NewLine, results.Select(result => result.Key + " - " + result.Value));
        }

        /// <summary>
        /// Sends the command up to MAX_RETRY times; returns the status of the answer, or null when
        /// none came within max_waiting_time.
        /// </summary>
        private int? Send_command(DfuCommand command, List<byte> data, int max_waiting_time)
        {
            byte[] frame = Frame(command, data);
            for (int retry = 0; retry < MAX_RETRY; retry++)
            {
                Read_index = Communication_device.Receive_buffer_cyclic_index;
                Communication_device.Write(frame, 0, frame.Length);
                if (Wait_for_answer(command, max_waiting_time))
                    return Last_answer[4];
            }
            return null;
        }

        private static byte[] Frame(DfuCommand command, List<byte> data)
        {
            List<byte> frame = new List<byte> { 0xAA, 0, DFU_PACKET_ID, (byte)command };
            frame.AddRange(data);
            frame[1] = (byte)(frame.Count + 1);
            frame.Add(GlobalFunctions.Check_sum(frame.ToArray(), frame[1]));
            return frame.ToArray();
        }

        /// <summary>
        /// Reads the cyclic buffer from Read_index until a valid answer to the command arrives.
        /// </summary>
        private bool Wait_for_answer(DfuCommand command, int max_waiting_time)
        {
            List<byte> packet = new List<byte>();
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < max_waiting_time)
            {
                while (Read_index != Communication_device.Receive_buffer_cyclic_index)
                {
                    byte incoming_byte = Communication_device.Incomming_buffer[Read_index];
                    Read_index = (Read_index + 1) % CommunicationType.COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
                    if (packet.Count == 0 && incoming_byte != 0xAA) continue;
                    packet.Add(incoming_byte);
                    if (packet.Count == 2 && packet[1] < 6)
                        packet.Clear();
                    else if (packet.Count > 2 && packet.Count == packet[1])
                    {
                        if (packet[2] == DFU_PACKET_ID && packet[3] == (byte)command && packet.Last() == GlobalFunctions.Check_sum(packet.ToArray(), packet[1]))
                        {
                            Last_answer = packet.ToArray();
                            return true;
                        }
                        packet.Clear();
                    }
                }
                Communication_device.Incoming_byte_software_programmer_auto_reset_event.WaitOne(50);
            }
            return false;
        }
    }
}
