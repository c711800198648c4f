using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Server
{
    /// <summary>
    /// RK firmware packages (.rks). Layout, numbers little-endian:
    /// "RKS" + 1 (format), name (16 bytes ASCII, zero padded), description (32), file count (1),
    /// then per file: target (1), MCU (8 ASCII), flash buffer offset (4), target offset (4),
    /// version major, minor, patch (1 each), data offset in the package (4), data size (4),
    /// CRC-32 of the data (4); the files' data follow the table.
    /// </summary>
    public static class Packer
    {
        private static readonly byte[] MAGIC = { (byte)'R', (byte)'K', (byte)'S', 1 };
        private const int NAME_LENGTH = 16;
        private const int DESCRIPTION_LENGTH = 32;
        private const int MCU_LENGTH = 8;
        private const int HEADER_LENGTH = 4 + NAME_LENGTH + DESCRIPTION_LENGTH + 1;
        private const int ENTRY_LENGTH = 1 + MCU_LENGTH + 4 + 4 + 3 + 4 + 4 + 4;

        /// <summary>
        /// One firmware image of a package, as read from its table.
        /// </summary>
        public class Fw_file
        {
            public int target;
            public string mcu;
            public int fbuff_offset;
            public int target_offset;
            public byte version_major;
            public byte version_minor;
            public byte version_patch;
            public int data_offset;
            public int size;
            public uint crc;
        }

        /// <summary>
        /// Writes the Intel HEX file as a binary image beside it (same name, .bin). The image starts
        /// at the lowest address in the file; gaps are filled with 0xFF. A record with a bad
        /// checksum throws InvalidDataException.
        /// </summary>
        public static void Convert_hex_file_to_bin_file(string hex_file_path)
        {
            SortedDictionary<long, byte> image = new SortedDictionary<long, byte>();
            long base_address = 0;
            foreach (string text_line in File.ReadAllLines(hex_file_path))
            {
                string line = text_line.Trim();
                if (!line.StartsWith(":")) continue;
                byte[] record = Enumerable.Range(0, (line.Length - 1) / 2).Select(i => byte.Parse(line.Substring(1 + i * 2, 2), NumberStyles.HexNumber)).ToArray();
                if (record.Length < 5 || record.Length != record[0] + 5 || record.Aggregate(0, (sum, b) => sum + b) % 256 != 0)
                    throw new InvalidDataException("Bad HEX record: " + line);
                int address = record[1] << 8 | record[2];
                if (record[3] == 1) break; // end of file
                switch (record[3])
                {
                    case 0: // data
                        for (int i = 0; i < record[0]; i++)
                            image[base_address + address + i] = record[4 + i];
                        break;
                    case 2: // extended segment address
                        base_address = (record[4] << 8 | record[5]) * 16L;
                        break;
                    case 4: // extended linear address
                        base_address = (long)(record[4] << 8 | record[5]) << 16;
                        break;
                }
            }
            long first_address = image.Count == 0 ? 0 : image.Keys.First();
            byte[] bin = Enumerable.Repeat((byte)0xFF, image.Count == 0 ? 0 : (int)(image.Keys.Last() - first_address + 1)).ToArray();
            foreach (KeyValuePair<long, byte> item in image)
                bin[item.Key - first_address] = item.Value;
            File.WriteAllBytes(Path.ChangeExtension(hex_file_path, null) + ".bin", bin);
        }

        /// <summary>
        /// Packs the binary files into one .rks package at rks_file_path.
        /// </summary>
        public static void Packer_rks_file(List<GlobalVariables.PackerFile> packer_files, string rks_file_path, string name, string description)
        {
            List<byte[]> files_data = packer_files.Select(file => File.ReadAllBytes(file.Bin_file)).ToList();
            List<byte> package = new List<byte>(MAGIC);
            package.AddRange(Fixed_ascii(name, NAME_LENGTH));
            package.AddRange(Fixed_ascii(description, DESCRIPTION_LENGTH));
            package.Add((byte)packer_files.Count);
            int data_offset = HEADER_LENGTH + ENTRY_LENGTH * packer_files.Count;
            for (int i = 0; i < packer_files.Count; i++)
            {
                GlobalVariables.PackerFile file = packer_files[i];
                package.Add((byte)file.Target);
                package.AddRange(Fixed_ascii(file.Mcu, MCU_LENGTH));
                package.AddRange(BitConverter.GetBytes(file.Fbuff_offset));
                package.AddRange(BitConverter.GetBytes(file.Target_offset));
                package.AddRange(new byte[] { (byte)file.Version_major, (byte)file.Version_minor, (byte)file.Version_patch });
                package.AddRange(BitConverter.GetBytes(data_offset));
                package.AddRange(BitConverter.GetBytes(files_data[i].Length));
                package.AddRange(BitConverter.GetBytes(Crc32(files_data[i], 0, files_data[i].Length)));
                data_offset += files_data[i].Length;
            }
            files_data.ForEach(data => package.AddRange(data));
            File.WriteAllBytes(rks_file_path, package.ToArray());
        }

        /// <summary>
        /// Reads the file table of a package. A package that is not .rks, is cut short or has an
        /// image whose CRC does not match gives an empty list.
        /// </summary>
        public static List<Fw_file> Unpack_fw_info(byte[] rks_data)
        {
            List<Fw_file> fw_files = new List<Fw_file>();
            if (rks_data.Length < HEADER_LENGTH || !rks_data.Take(MAGIC.Length).SequenceEqual(MAGIC))
                return fw_files;
            int count = rks_data[HEADER_LENGTH - 1];
            if (rks_data.Length < HEADER_LENGTH + ENTRY_LENGTH * count)
                return fw_files;
            for (int i = 0, index = HEADER_LENGTH; i < count; i++, index += ENTRY_LENGTH)
            {
                Fw_file fw_file = new Fw_file
                {
                    target = rks_data[index],
                    mcu = Encoding.ASCII.GetString(rks_data, index + 1, MCU_LENGTH).TrimEnd('\0'),
                    fbuff_offset = BitConverter.ToInt32(rks_data, index + 9),
                    target_offset = BitConverter.ToInt32(rks_data, index + 13),
                    version_major = rks_data[index + 17],
                    version_minor = rks_data[index + 18],
                    version_patch = rks_data[index + 19],
                    data_offset = BitConverter.ToInt32(rks_data, index + 20),
                    size = BitConverter.ToInt32(rks_data, index + 24),
                    crc = BitConverter.ToUInt32(rks_data, index + 28)
                };
                if (fw_file.data_offset < 0 || fw_file.size < 0 || (long)fw_file.data_offset + fw_file.size > rks_data.Length
                    || Crc32(rks_data, fw_file.data_offset, fw_file.size) != fw_file.crc)
                    return new List<Fw_file>();
                fw_files.Add(fw_file);
            }
            return fw_files;
        }

        /// <summary>
        /// CRC-32 (IEEE 802.3, as zip) of count bytes from offset.
        /// </summary>
        private static uint Crc32(byte[] data, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        private static byte[] Fixed_ascii(string text, int length)
        {
            byte[] bytes = new byte[length];
            byte[] ascii = Encoding.ASCII.GetBytes(text ?? "");
            Array.Copy(ascii, bytes, Math.Min(ascii.Length, length));
            return bytes;
        }
    }
}
