using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Server
{
    /// <summary>
    /// Converters shared by the robot APIs, Manager and Testing. Multi-byte values travel least
    /// significant byte first, as Set_robot_date_time lays out the year (low byte, then high byte).
    /// </summary>
    public static class GlobalFunctions
    {
        #region Robot protocol bytes

        /// <summary>
        /// Packet check sum: the inverted low byte of the sum of the first length - 1 bytes, so a
        /// length that counts the check sum byte covers everything before it.
        /// </summary>
        public static byte Check_sum(byte[] packet, int length)
        {
            int sum = 0;
            for (int i = 0; i <= length - 2; i++)
                sum += packet[i];
            return (byte)~(byte)(sum % 256);
        }

        public static ushort Convert_byte_array_to_ushort_value(byte[] data, int index)
        {
            return (ushort)(data[index] | (data[index + 1] << 8));
        }

        public static uint Convert_byte_array_to_ulong_value(byte[] data, int index)
        {
            return (uint)(data[index] | (data[index + 1] << 8) | (data[index + 2] << 16) | (data[index + 3] << 24));
        }

        public static int Convert_byte_array_to_slong_value(byte[] data, int index)
        {
            return (int)Convert_byte_array_to_ulong_value(data, index);
        }

        public static byte[] Convert_short_value_to_byte_array(short value)
        {
            return new byte[] { (byte)value, (byte)(value >> 8) };
        }

        /// <summary>Four bytes (a robot "long" is 32 bits).</summary>
        public static byte[] Convert_long_value_to_byte_array(long value)
        {
            return new byte[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
        }

        public static sbyte Convert_ubyte_to_sbyte(byte value) { return unchecked((sbyte)value); }

        public static short Convert_ushort_to_short(ushort value) { return unchecked((short)value); }

        public static int Convert_ulong_to_slong(uint value) { return unchecked((int)value); }

        #endregion
        #region Robot values

        /// <summary>
        /// Value (or default value) of the EEPROM parameter with this id in the list; -1, the erased
        /// value, when the list does not hold it.
        /// </summary>
        public static long Get_eeprom_value_by_id(int id, List<GlobalVariables.APIEepromParameterType> eeprom_params, bool default_value)
        {
            GlobalVariables.APIEepromParameterType param = eeprom_params?.Find(p => p.Parameter_id == id);
            if (param == null) return -1;
            return default_value ? param.Parameter_default_value : param.Parameter_value;
        }

        /// <summary>The robot counts dates in days from 1/1/2000.</summary>
        public static string Convert_date_robot_to_pc(long days)
        {
            return new DateTime(2000, 1, 1).AddDays(days).ToString("dd/MM/yyyy");
        }

        /// <summary>Minutes as hours:minutes, for example 75 gives "01:15".</summary>
        public static string Convert_time_minutes_robot_to_pc(long minutes)
        {
            return string.Format("{0:D2}:{1:D2}", minutes / 60, minutes % 60);
        }

        #endregion
        #region Names and tables

        /// <summary>"Set_date_time" gives "Set date time".</summary>
        public static string Convert_enum_item_to_string(string item) { return item.Replace('_', ' '); }

        /// <summary>"Set date time" gives "Set_date_time".</summary>
        public static string Convert_string_to_enum_item(string text) { return text.Replace(' ', '_'); }

        /// <summary>An empty table with one text column per name.</summary>
        public static DataTable Get_table_with_columns(string[] columns)
        {
            DataTable table = new DataTable();
            foreach (string column in columns)
                table.Columns.Add(column);
            return table;
        }

        #endregion
        #region Database strings

        /// <summary>Comma-separated values as saved to the database: "1,2,3".</summary>
        public static List<string> Convert_db_string_format_to_List(string text)
        {
            return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
        }

        public static List<int> Convert_db_string_format_to_List_int(string text)
        {
            return Convert_db_string_format_to_List(text).Select(int.Parse).ToList();
        }

        /// <summary>
        /// Parses the complex string that the command builder writes: groups "{range1:range2}",
        /// for example "{0:5}{1:9}". Each side lists numbers by commas or as a range "a-b"
        /// (a to b). A doubled "--" stands for a minus sign, so "{2:--7}" gives -7.
        /// </summary>
        public static List<GlobalVariables.DBComplexStringParse> Convert_db_complex_string_to_list(string text)
        {
            List<GlobalVariables.DBComplexStringParse> list = new List<GlobalVariables.DBComplexStringParse>();
            foreach (string group in (text ?? "").Split(new[] { '{', '}' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] sides = group.Split(':');
                if (sides.Length != 2) continue;
                GlobalVariables.DBComplexStringParse item = new GlobalVariables.DBComplexStringParse();
                item.range1 = Parse_db_range(sides[0]);
                item.range2 = Parse_db_range(sides[1]);
                list.Add(item);
            }
            return list;
        }

        private static List<int> Parse_db_range(string text)
        {
            List<int> values = new List<int>();
            foreach (string part in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string value = part.Trim().Replace("--", "-");
                int dash = value.IndexOf('-', 1);
                if (dash < 0)
                    values.Add(int.Parse(value));
                else
                    for (int i = int.Parse(value.Substring(0, dash)); i <= int.Parse(value.Substring(dash + 1)); i++)
                        values.Add(i);
            }
            return values;
        }

        /// <summary>Writes the list in the form Convert_db_complex_string_to_list reads.</summary>
        public static string Convert_db_complex_list_to_string(List<GlobalVariables.DBComplexStringParse> list)
        {
            return string.Concat(list.Select(item => "{" + string.Join(",", item.range1) + ":" + string.Join(",", item.range2) + "}"));
        }

        #endregion

        /// <summary>
        /// Pairs the items of two sequences like Zip, but runs to the end of the longer one; the
        /// shorter side gives its default value past its end.
        /// </summary>
        public static IEnumerable<TResult> ZipAll<TFirst, TSecond, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> result)
        {
            using (IEnumerator<TFirst> a = first.GetEnumerator())
            using (IEnumerator<TSecond> b = second.GetEnumerator())
            {
                bool has_a, has_b;
                while ((has_a = a.MoveNext()) | (has_b = b.MoveNext()))
                    yield return result(has_a ? a.Current : default(TFirst), has_b ? b.Current : default(TSecond));
            }
        }
    }
}
