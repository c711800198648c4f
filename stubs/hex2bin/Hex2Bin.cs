// Stand-in for the hex2bin command line tool that 008_EvnoVex writes out of its resources and starts
// to convert an Intel-HEX file. The conversion is real: `hex2bin <file.hex>` writes <file>.bin beside
// it, from the lowest to the highest address the records fill, gaps filled with 0xFF, and prints
// what it did. Exit 0 on success, 1 on a missing file or a bad record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

static class Hex2Bin
{
    static int Main(string[] args)
    {
        if (args.Length < 1 || !File.Exists(args[0]))
        {
            Console.WriteLine("hex2bin: input file not found: " + (args.Length > 0 ? args[0] : "(none)"));
            return 1;
        }

        var memory = new Dictionary<long, byte>();
        long upper_address = 0;
        int line_number = 0;
        foreach (string line in File.ReadLines(args[0]))
        {
            line_number++;
            string text = line.Trim();
            if (text.Length == 0) continue;

            byte[] record = new byte[(text.Length - 1) / 2];
            bool hex = text[0] == ':' && text.Length % 2 == 1 && text.Skip(1).All(Uri.IsHexDigit);
            for (int i = 0; hex && i < record.Length; i++) record[i] = Convert.ToByte(text.Substring(1 + 2 * i, 2), 16);
            if (!hex || record.Length < 5 || record.Length != record[0] + 5 || record.Aggregate(0, (sum, b) => sum + b) % 256 != 0)
            {
                Console.WriteLine("hex2bin: bad record at line " + line_number);
                return 1;
            }

            int address = record[1] << 8 | record[2];
            int data = record[4] << 8 | (record[0] > 1 ? record[5] : 0);
            if (record[3] == 0) for (int i = 0; i < record[0]; i++) memory[upper_address + address + i] = record[4 + i];
            else if (record[3] == 1) break;
            else if (record[3] == 2) upper_address = (long)data << 4;
            else if (record[3] == 4) upper_address = (long)data << 16;
        }

        long lowest = memory.Count > 0 ? memory.Keys.Min() : 0;
        long highest = memory.Count > 0 ? memory.Keys.Max() : -1;
        byte[] binary = Enumerable.Repeat((byte)0xFF, (int)(highest - lowest + 1)).ToArray();
        foreach (var cell in memory) binary[cell.Key - lowest] = cell.Value;

        string bin_file = Path.ChangeExtension(args[0], ".bin");
        File.WriteAllBytes(bin_file, binary);
        Console.WriteLine("Lowest address  = " + lowest.ToString("X8"));
        Console.WriteLine("Highest address = " + highest.ToString("X8"));
        Console.WriteLine("Wrote " + binary.Length + " bytes to " + bin_file);
        return 0;
    }
}
