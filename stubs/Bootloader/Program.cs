using System;
using System.IO;
using System.IO.Ports;

namespace Bootloader
{
    /// <summary>
    /// Stand-in for the bootloader of an RS/RC robot, on the far end of the serial pair:
    /// `Bootloader.exe port baud_rate image_file` (run with LD_PRELOAD of stubs/serial/libmodemlines.so).
    /// It takes one software version as SW_Version_Programmer.FormMain sends it, writes the image it
    /// received to image_file, prints its start address and length, and exits (0; 1 after a NAK).
    ///
    /// Protocol (the plainest the programmer's members support):
    /// - Start packet: start address (4 bytes), image length (4 bytes), both most significant byte first, check sum.
    /// - Then one packet per page of PAGE_SIZE data bytes (the last page filled up with 0xFF), check sum.
    /// - Check sum: the inverted low byte of the sum of the packet's other bytes.
    /// - Each packet is answered with one byte: ACK (0x06) when its check sum is right, else NAK (0x15).
    /// </summary>
    static class Program
    {
        const int PAGE_SIZE = 128;
        const byte ANSWER_ACK = 0x06;
        const byte ANSWER_NAK = 0x15;

        static SerialPort port;

        static int Main(string[] args)
        {
            port = new SerialPort(args[0], int.Parse(args[1]));
            port.ReadTimeout = 20000;
            port.Open();

            byte[] start = Receive_packet(8);
            if (start == null)
                return 1;
            uint address = (uint)(start[0] << 24 | start[1] << 16 | start[2] << 8 | start[3]);
            int length = start[4] << 24 | start[5] << 16 | start[6] << 8 | start[7];

            MemoryStream image = new MemoryStream();
            while (image.Length < length)
            {
                byte[] page = Receive_packet(PAGE_SIZE);
                if (page == null)
                    return 1;
                image.Write(page, 0, (int)Math.Min(PAGE_SIZE, length - image.Length));
            }
            File.WriteAllBytes(args[2], image.ToArray());
            Console.WriteLine("address 0x{0:x8}, {1} bytes", address, length);
            port.Close();
            return 0;
        }

        // Reads a packet of size data bytes and its check sum, and answers it; null after a NAK.
        static byte[] Receive_packet(int size)
        {
            byte[] packet = new byte[size + 1];
            for (int read = 0; read < packet.Length; )
                read += port.Read(packet, read, packet.Length - read);

            int sum = 0;
            for (int i = 0; i < size; i++)
                sum += packet[i];
            bool check_sum_ok = (byte)~sum == packet[size];
            port.Write(new[] { check_sum_ok ? ANSWER_ACK : ANSWER_NAK }, 0, 1);
            if (!check_sum_ok)
                Console.WriteLine("check sum failure");
            return check_sum_ok ? packet : null;
        }
    }
}
