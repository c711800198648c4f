using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;

namespace Rigs
{
    /// <summary>
    /// Stand-in for the production test rigs on the far end of a serial pair (run with LD_PRELOAD of
    /// stubs/serial/libmodemlines.so): `Rigs.exe kind port [current]`, kind Ate, Docking_station or Mulitimeter.
    ///
    /// Ate and Docking_station speak the robot's framing as Server's RobotAPI sends it:
    ///   0xAA, length (whole packet), 30, message id, packet id 1, packet id 2, parameters..., check sum
    ///   (the inverted low byte of the sum of all bytes before it); replies use the same form.
    /// - Robot_configuration (15): kind (1 ATE, 2 docking station) and configuration id in the packet ids' place,
    ///   then release (2 bytes) and board version, as RobotAPI.Update_robot_configuration reads a short reply.
    /// - Telemetry (2): the state below, one 16-bit word (low byte first) per item.
    /// - Miscellaneous (22, parameter id 2 bytes, then its parameters): changes the state, answered with
    ///   a Miscellaneous reply echoing it. drive_motor (24): drive state, answered by Acknowledge (4) with the packet ids.
    /// ATE state words: garden type, length, wire thickness, garden open, pistons bitmap, high-amper relays
    ///   bitmap, output relays bitmap, LEDs bitmap, garden direct, left direction, left pwm, right direction, right pwm.
    ///   Its Miscellaneous types: 1 garden (type, length, thickness, open), 2 piston (index, open),
    ///   5 high-amper relay (index, open), 6 output relay (index, open), 7 LEDs (bitmap low, high, state), 8 garden direct.
    /// Docking station state word: wire signal type, set by Miscellaneous type 1.
    ///
    /// Mulitimeter reads SCPI lines: `*IDN?` is answered with its name, `MEAS:CURR:DC?` with the current
    /// given on the command line (amperes).
    /// </summary>
    static class Program
    {
        static SerialPort port;
        static readonly ushort[] state = new ushort[13];

        static int Main(string[] args)
        {
            port = new SerialPort(args[1], 9600);
            port.Open();
            Console.WriteLine("{0} on {1}", args[0], args[1]);
            if (args[0] == "Mulitimeter")
            {
                while (true)
                {
                    string line = port.ReadLine().Trim();
                    if (line == "*IDN?")
                        port.Write("Rigs,Multimeter stand-in,1,1.0\n");
                    else if (line == "MEAS:CURR:DC?")
                        port.Write(double.Parse(args[2], CultureInfo.InvariantCulture).ToString("E6", CultureInfo.InvariantCulture) + "\n");
                }
            }
            byte kind = (byte)(args[0] == "Ate" ? 1 : 2);
            while (true)
            {
                byte[] packet = Receive_packet();
                if (packet == null)
                    continue;
                byte[] parameters = packet.Skip(6).Take(packet.Length - 7).ToArray();
                switch (packet[3])
                {
                    case 15:
                        Send(15, kind, 1, 1, 0, 1);
                        break;
                    case 2:
                        int words = kind == 1 ? state.Length : 1;
                        Send(2, packet[4], packet[5], state.Take(words).SelectMany(w => new[] { (byte)w, (byte)(w >> 8) }).ToArray());
                        break;
                    case 22:
                        Miscellaneous(kind, packet[6] | packet[7] << 8, parameters.Skip(2).ToArray());
                        Send(22, packet[4], packet[5], parameters);
                        break;
                    case 24:
                        for (int i = 0; i < 4; i++)
                            state[9 + i] = parameters[i];
                        Send(4, packet[4], packet[5]);
                        break;
                }
            }
        }

        static void Miscellaneous(byte kind, int type, byte[] p)
        {
            if (kind == 2)
                state[0] = p[0];
            else if (type == 1)
                for (int i = 0; i < 4; i++)
                    state[i] = p[i];
            else if (type == 2 || type == 5 || type == 6)
            {
                int item = type == 2 ? 4 : type == 5 ? 5 : 6;
                state[item] = (ushort)(p[1] != 0 ? state[item] | 1 << p[0] : state[item] & ~(1 << p[0]));
            }
            else if (type == 7)
                state[7] = (ushort)(p[2] != 0 ? state[7] | (p[0] | p[1] << 8) : state[7] & ~(p[0] | p[1] << 8));
            else if (type == 8)
                state[8] = p[0];
            Console.WriteLine("Miscellaneous {0}: {1}", type, string.Join(" ", state));
        }

        // Reads one packet; null when its check sum is wrong.
        static byte[] Receive_packet()
        {
            while (port.ReadByte() != 0xAA) { }
            int length = port.ReadByte();
            byte[] packet = new byte[length];
            packet[0] = 0xAA;
            packet[1] = (byte)length;
            for (int read = 2; read < length; )
                read += port.Read(packet, read, length - read);
            return packet[length - 1] == Check_sum(packet) ? packet : null;
        }

        static void Send(byte message_id, byte packet_id_1, byte packet_id_2, params byte[] data)
        {
            List<byte> packet = new List<byte> { 0xAA, (byte)(data.Length + 7), 30, message_id, packet_id_1, packet_id_2 };
            packet.AddRange(data);
            packet.Add(0);
            byte[] bytes = packet.ToArray();
            bytes[bytes.Length - 1] = Check_sum(bytes);
            port.Write(bytes, 0, bytes.Length);
        }

        static byte Check_sum(byte[] packet)
        {
            return (byte)~packet.Take(packet.Length - 1).Sum(b => b);
        }
    }
}
