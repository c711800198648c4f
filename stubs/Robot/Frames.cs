using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace Robot
{
    /// <summary>
    /// Frame reading and writing of the robot stand-in (the layout is written at the top of Robot.cs).
    /// </summary>
    public partial class Robot
    {
        public const byte START = 0xAA;
        public const byte UART = 30;              // packet type of API messages
        public const byte DEBUG_ASCII = 9;        // packet type of a debug text line
        public const byte DEBUG_BYTES = 10;       // packet type of a debug line of values

        public SerialPort Port;
        readonly object write_lock = new object();

        /// <summary>The inverted low byte of the sum of the frame's bytes before the check sum.</summary>
        public static byte Check_sum(byte[] frame, int length)
        {
            int sum = 0;
            for (int i = 0; i < length - 1; i++)
                sum += frame[i];
            return (byte)~(byte)sum;
        }

        byte Read_byte()
        {
            int b = Port.ReadByte();
            if (b < 0)
                throw new System.IO.EndOfStreamException();
            return (byte)b;
        }

        /// <summary>
        /// Reads the next whole frame (short or long form) from the port; null when its check sum is
        /// wrong (the frame is dropped).
        /// </summary>
        public byte[] Read_frame()
        {
            while (Read_byte() != START) { }
            byte second = Read_byte();
            int length = second, header = 2;
            List<byte> frame = new List<byte> { START, second };
            if (second == 1)
            {
                byte low = Read_byte(), high = Read_byte();
                frame.Add(low);
                frame.Add(high);
                length = low | high << 8;
                header = 4;
            }
            if (length < header + 1)
                return null;
            while (frame.Count < length)
                frame.Add(Read_byte());
            byte[] bytes = frame.ToArray();
            return bytes[length - 1] == Check_sum(bytes, length) ? bytes : null;
        }

        /// <summary>Offset of the packet type byte: 2 in the short form, 4 in the long form.</summary>
        public static int Body(byte[] frame)
        {
            return frame[1] == 1 ? 4 : 2;
        }

        /// <summary>
        /// Writes a frame of the packet type and body (message id, ...), in the short form when it
        /// fits in 255 bytes, else in the long form.
        /// </summary>
        public void Send(byte packet_type, IEnumerable<byte> body)
        {
            List<byte> frame = new List<byte> { START, 0, packet_type };
            frame.AddRange(body);
            if (frame.Count + 1 > 255)
            {
                frame.InsertRange(1, new byte[] { 1, 0, 0 });
                frame.RemoveAt(4);
                frame[2] = (byte)(frame.Count + 1);
                frame[3] = (byte)((frame.Count + 1) >> 8);
            }
            else
                frame[1] = (byte)(frame.Count + 1);
            frame.Add(0);
            byte[] bytes = frame.ToArray();
            bytes[bytes.Length - 1] = Check_sum(bytes, bytes.Length);
            lock (write_lock)
            {
                Port.Write(bytes, 0, bytes.Length);
                // A serial line carries no more than baud / 10 bytes a second (start, 8 data and stop bits).
                Thread.Sleep((int)Math.Ceiling(bytes.Length * 10000.0 / Port.BaudRate));
            }
        }

        /// <summary>An API reply: message id, the two packet ids, data.</summary>
        public void Reply(int message_id, byte packet_id_1, byte packet_id_2, IEnumerable<byte> data = null)
        {
            List<byte> body = new List<byte> { (byte)message_id, packet_id_1, packet_id_2 };
            if (data != null)
                body.AddRange(data);
            Send(UART, body);
        }

        /// <summary>The acknowledge (ID 4): the request's packet ids echoed.</summary>
        public void Ack(byte packet_id_1, byte packet_id_2)
        {
            Reply(ACKNOWLEDGE, packet_id_1, packet_id_2);
        }

        public static byte[] Word(int value) { return new byte[] { (byte)value, (byte)(value >> 8) }; }
        public static byte[] Long(long value) { return new byte[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) }; }
        public static int Word_at(byte[] data, int index) { return data[index] | data[index + 1] << 8; }
        public static int Long_at(byte[] data, int index) { return data[index] | data[index + 1] << 8 | data[index + 2] << 16 | data[index + 3] << 24; }
    }
}
