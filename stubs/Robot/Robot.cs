using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Robot
{
    /// <summary>
    /// Stand-in for a robot (a device) on the far end of a serial pair:
    /// `Robot.exe port type state.json` (type RK, RS, RC, RX or RT; run with LD_PRELOAD of
    /// stubs/serial/libmodemlines.so). It answers Server's RobotAPI from the state file, which its set
    /// messages change (and write back).
    ///
    /// Frames (as RobotAPI frames them; words and longs low byte first):
    /// - short form: 0xAA, length (whole frame), packet type, body..., check sum
    /// - long form:  0xAA, 1, length (2 bytes), packet type, body..., check sum
    /// - check sum: the inverted low byte of the sum of all bytes before it; a frame with a wrong one is dropped.
    /// - packet type 30 (API message): body = message id, packet id 1, packet id 2, data.
    ///   Replies echo the request's packet ids; ID 4 (acknowledge) is only the echoed ids.
    ///   Two replies carry no packet ids (data straight after the message id):
    ///   configuration (15): robot type, configuration id, release id (word), mainboard version;
    ///   user message (27): bitmap (bit 0 user, 1 failure, 2 stop), user message id, stop reason, failure id (words).
    /// - packet type 9 (debug text): body = the line's characters; packet type 10 (debug values):
    ///   body = 1 (values are words), then the words. Sent every 200 ms, in turn, while debug is on.
    /// Data of the replies:
    /// - A2D (1): count, words; telemetry (2): words (battery voltage first); ROM CRC (34): CRC-16
    ///   (CCITT, 0xFFFF start) of the state's "rom" text; BIT (3): ack, then status word (0 = pass).
    /// - EEPROM parameter get (6, default 12): long value; string get (9): packet id 2 is the string id,
    ///   data = the characters; parameters get (25, default 30, 32): packet ids 0x5A 0x5A, the longs of
    ///   ids first..last (request data: first, last words) that exist.
    /// - miscellaneous (22): request data = misc id (word), data; reply data = misc id (word), then:
    ///   1 parameter count: last parameter id (word), string count (word); others (2 keep-alive, 3 reset
    ///   sleep counter, 9 wire signal type, ...): the request data, kept in the state as "misc_<id>"; 6 BLE name, 7 BLE serial: the name now set ("Mo" and the robot
    ///   serial; the mainboard serial); 66 debug: on/off byte;
    ///   8 SD card (request: command, file name, 0; files are those in the state's "sd_folder"):
    ///   1 names: one reply per file (1, size long, name), then (1) alone;
    ///   2 content: replies (2, 1 = more / 0 = last, up to 400 bytes of the file); 3 delete, 4 delete all: (command, 1 done / 0 not).
    /// - fake button (11): the button; everything else is acknowledged.
    /// </summary>
    public partial class Robot
    {
        public const int A2D = 1, TELEMETRY = 2, BIT = 3, ACKNOWLEDGE = 4, EEPROM_PARAM_GET = 6, EEPROM_PARAM_SET = 7,
            FACTORY_DEFAULT = 8, EEPROM_STRING_GET = 9, FAKE_BUTTON = 11, EEPROM_PARAM_GET_DEFAULT = 12, RESET = 14,
            CONFIGURATION = 15, SLEEP = 16, MOW_MOTOR = 19, MISCELLANEOUS = 22, EEPROM_STRING_SET = 23, DRIVE_MOTOR = 24,
            EEPROM_PARAMS_GET = 25, USER_MESSAGE = 27, EXTERNAL_DATA = 29, EEPROM_DEFAULT_PARAMS_GET = 30,
            EEPROM_PARAMS_SET = 31, EEPROM_PARAMS_GET_1 = 32, ROM_CRC = 34;
        public const int MISC_PARAMETER_COUNT = 1, MISC_BLE_NAME = 6,
            MISC_BLE_SERIAL = 7, MISC_SD_CARD = 8, MISC_DEBUG = 66;
        public const int SD_NAMES = 1, SD_CONTENT = 2, SD_DELETE = 3, SD_DELETE_ALL = 4;
        static readonly string[] TYPES = { "", "RS", "RC", "RX", "RK", "RT" };   // GlobalVariables.RobotType numbers

        public int Type;
        public string State_file;
        public JObject State;
        public volatile bool Debug_on;

        static int Main(string[] args)
        {
            Robot robot = new Robot(args[1], args[2]);
            robot.Port = new SerialPort(args[0], 115200) { ReadTimeout = SerialPort.InfiniteTimeout };
            robot.Port.Open();
            new Thread(robot.Debug_stream) { IsBackground = true }.Start();
            Console.WriteLine("{0} robot on {1}", args[1], args[0]);
            while (true)
            {
                byte[] frame = robot.Read_frame();
                if (frame != null)
                    robot.Handle(frame);
            }
        }

        public Robot(string type, string state_file)
        {
            Type = Array.IndexOf(TYPES, type.ToUpperInvariant());
            State_file = state_file;
            State = JObject.Parse(File.ReadAllText(state_file));
        }

        public void Save()
        {
            File.WriteAllText(State_file, State.ToString());
        }

        List<long> Numbers(string name) { return (State[name] as JArray ?? new JArray()).Select(v => (long)v).ToList(); }
        List<string> Strings() { return (State["strings"] as JArray ?? new JArray()).Select(v => (string)v).ToList(); }
        void Set_item(string name, int index, JToken value)
        {
            JArray list = State[name] as JArray ?? (JArray)(State[name] = new JArray());
            while (list.Count <= index)
                list.Add(name == "strings" ? (JToken)"" : -1);
            list[index] = value;
        }

        /// <summary>Answers one frame: one case per message id.</summary>
        public void Handle(byte[] frame)
        {
            int body = Body(frame);
            if (Programming(frame, body))
                return;
            if (frame[body] != UART || frame.Length < body + 5)
                return;
            int message_id = frame[body + 1];
            byte id_1 = frame[body + 2], id_2 = frame[body + 3];
            byte[] data = frame.Skip(body + 4).Take(frame.Length - body - 5).ToArray();
            switch (message_id)
            {
                case CONFIGURATION:
                    JToken c = State["configuration"] ?? new JObject();
                    Send(UART, new byte[] { CONFIGURATION, (byte)Type, (byte)(int)(c["id"] ?? 1) }.Concat(Word((int)(c["release"] ?? 1))).Concat(new[] { (byte)(int)(c["mainboard"] ?? 1) }));
                    break;
                case A2D:
                    List<long> a2d = Numbers("a2d");
                    Reply(A2D, id_1, id_2, new[] { (byte)a2d.Count }.Concat(a2d.SelectMany(v => Word((int)v))));
                    break;
                case TELEMETRY:
                    Reply(TELEMETRY, id_1, id_2, Numbers("telemetry").SelectMany(v => Word((int)v)));
                    break;
                case EEPROM_PARAM_GET:
                case EEPROM_PARAM_GET_DEFAULT:
                    List<long> values = Numbers(message_id == EEPROM_PARAM_GET ? "parameters" : "defaults");
                    int id = Word_at(data, 0);
                    Reply(message_id, id_1, id_2, Long(id < values.Count ? values[id] : -1));
                    break;
                case EEPROM_PARAMS_GET:
                case EEPROM_PARAMS_GET_1:
                case EEPROM_DEFAULT_PARAMS_GET:
                    values = Numbers(message_id == EEPROM_DEFAULT_PARAMS_GET ? "defaults" : "parameters");
                    int first = Word_at(data, 0), last = Math.Min(Word_at(data, 2), values.Count - 1);
                    Reply(message_id, id_1, id_2, values.Skip(first).Take(Math.Max(0, last - first + 1)).SelectMany(Long));
                    break;
                case EEPROM_STRING_GET:
                    id = Word_at(data, 0);
                    List<string> strings = Strings();
                    Reply(EEPROM_STRING_GET, id_1, (byte)id, Encoding.ASCII.GetBytes(id < strings.Count ? strings[id] : ""));
                    break;
                case EEPROM_PARAM_SET:
                    Set_item("parameters", Word_at(data, 0), Long_at(data, 3));
                    Save();
                    Ack(id_1, id_2);
                    break;
                case EEPROM_PARAMS_SET:
                    for (int i = 2; i + 4 <= data.Length; i += 4)
                        Set_item("parameters", Word_at(data, 0) + (i - 2) / 4, Long_at(data, i));
                    Save();
                    Ack(id_1, id_2);
                    break;
                case EEPROM_STRING_SET:
                    Set_item("strings", Word_at(data, 0), Encoding.ASCII.GetString(data, 4, Math.Min(data[3], data.Length - 4)));
                    Save();
                    Ack(id_1, id_2);
                    break;
                case FACTORY_DEFAULT:
                    State["parameters"] = new JArray(Numbers("defaults"));
                    Save();
                    Ack(id_1, id_2);
                    break;
                case SLEEP:
                    State["sleep"] = data.Length > 0 ? data[0] : 0;
                    Save();
                    Ack(id_1, id_2);
                    break;
                case EXTERNAL_DATA:
                    if (Word_at(data, 0) == 1 && data.Length >= 9)   // current date and time: day, month, year, week day, hour, minute
                        State["date_time"] = new DateTime(Word_at(data, 4), data[3], data[2], data[7], data[8], 0).ToString("yyyy-MM-dd HH:mm");
                    Save();
                    Ack(id_1, id_2);
                    break;
                case MOW_MOTOR:
                case DRIVE_MOTOR:
                    State[message_id == MOW_MOTOR ? "mow_motor" : "drive_motor"] = new JArray(data.Select(b => (int)b));
                    Save();
                    Ack(id_1, id_2);
                    break;
                case RESET:
                    Debug_on = false;
                    Ack(id_1, id_2);
                    break;
                case FAKE_BUTTON:
                    State["last_button"] = data.Length > 0 ? data[0] : 0;
                    Reply(FAKE_BUTTON, id_1, id_2, data.Take(1));
                    break;
                case ROM_CRC:
                    Reply(ROM_CRC, id_1, id_2, Word(Crc16(Encoding.ASCII.GetBytes((string)State["rom"] ?? ""))));
                    break;
                case BIT:
                    Ack(id_1, id_2);
                    int status = data.Length > 2 ? (int)(State["bit"]?[data[2].ToString()] ?? 0) : 0;
                    Reply(BIT, id_1, id_2, Word(status));
                    break;
                case USER_MESSAGE:
                    List<long> m = Numbers("user_message").Concat(new long[4]).ToList();
                    Send(UART, new[] { (byte)USER_MESSAGE, (byte)m[0] }.Concat(Word((int)m[1])).Concat(Word((int)m[2])).Concat(Word((int)m[3])));
                    break;
                case MISCELLANEOUS:
                    Miscellaneous(id_1, id_2, Word_at(data, 0), data.Skip(2).ToArray());
                    break;
                default:
                    Ack(id_1, id_2);
                    break;
            }
        }

        void Miscellaneous(byte id_1, byte id_2, int misc_id, byte[] data)
        {
            List<byte> reply = Word(misc_id).ToList();
            switch (misc_id)
            {
                case MISC_PARAMETER_COUNT:
                    reply.AddRange(Word(Numbers("parameters").Count - 1));
                    reply.AddRange(Word(Strings().Count));
                    break;
                case MISC_BLE_NAME:
                case MISC_BLE_SERIAL:
                    List<string> strings = Strings().Concat(new[] { "", "", "" }).ToList();
                    string name = misc_id == MISC_BLE_NAME ? "Mo" + strings[1] : strings[2];
                    State[misc_id == MISC_BLE_NAME ? "ble_name" : "ble_serial"] = name;
                    Save();
                    reply.AddRange(Encoding.ASCII.GetBytes(name));
                    break;
                case MISC_DEBUG:
                    Debug_on = data.Length > 0 && data[0] != 0;
                    reply.Add((byte)(Debug_on ? 1 : 0));
                    break;
                case MISC_SD_CARD:
                    Sd_card(id_1, id_2, data);
                    return;
                default:   // kept in the state as "misc_<id>"
                    State["misc_" + misc_id] = new JArray(data.Select(b => (int)b));
                    Save();
                    reply.AddRange(data);
                    break;
            }
            Reply(MISCELLANEOUS, id_1, id_2, reply);
        }

        void Sd_card(byte id_1, byte id_2, byte[] data)
        {
            string folder = (string)State["sd_folder"] ?? "sd";
            Directory.CreateDirectory(folder);
            int command = data.Length > 0 ? data[0] : 0;
            string file = Path.Combine(folder, Path.GetFileName(Encoding.UTF8.GetString(data.Skip(1).TakeWhile(b => b != 0).ToArray())));
            List<byte> head = Word(MISC_SD_CARD).Concat(new[] { (byte)command }).ToList();
            switch (command)
            {
                case SD_NAMES:
                    foreach (string f in Directory.GetFiles(folder).OrderBy(f => f))
                        Reply(MISCELLANEOUS, id_1, id_2, head.Concat(Long(new FileInfo(f).Length)).Concat(Encoding.UTF8.GetBytes(Path.GetFileName(f))));
                    Reply(MISCELLANEOUS, id_1, id_2, head);
                    break;
                case SD_CONTENT:
                    byte[] content = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                    for (int i = 0; i == 0 || i < content.Length; i += 400)
                        Reply(MISCELLANEOUS, id_1, id_2, head.Concat(new[] { (byte)(i + 400 < content.Length ? 1 : 0) }).Concat(content.Skip(i).Take(400)));
                    break;
                case SD_DELETE:
                case SD_DELETE_ALL:
                    string[] files = command == SD_DELETE ? new[] { file }.Where(File.Exists).ToArray() : Directory.GetFiles(folder);
                    foreach (string f in files)
                        File.Delete(f);
                    Reply(MISCELLANEOUS, id_1, id_2, head.Concat(new[] { (byte)(files.Length > 0 ? 1 : 0) }));
                    break;
            }
        }

        /// <summary>While debug is on, sends the state's "debug" lines in turn, one every 200 ms.</summary>
        void Debug_stream()
        {
            for (int line = 0; ; Thread.Sleep(200))
            {
                JArray lines = State["debug"] as JArray;
                if (!Debug_on || lines == null || lines.Count == 0)
                    continue;
                JToken next = lines[line++ % lines.Count];
                if (next.Type == JTokenType.Array)
                    Send(DEBUG_BYTES, new byte[] { 1 }.Concat(next.SelectMany(v => Word((int)v))));
                else
                    Send(DEBUG_ASCII, Encoding.ASCII.GetBytes((string)next));
            }
        }

        public static int Crc16(byte[] bytes)
        {
            int crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (crc << 1 ^ 0x1021) & 0xFFFF : crc << 1 & 0xFFFF;
            }
            return crc;
        }
    }
}
