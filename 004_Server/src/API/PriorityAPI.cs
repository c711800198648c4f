/*
 * Wraps the ERP web service in typed calls. Each public method builds its form fields with Fields
 * and posts them through Call. The result is either the raw trimmed answer, or the answer split
 * into lines by Lines, or those lines narrowed by To_dictionary to an enum-keyed dictionary. Call
 * never throws: a failed request returns its exception message in place of an answer, so callers
 * get that text through the same path as real data. The service address is read from settings on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Server.API
{
    /// <summary>
    /// Client of the ERP (Priority) web service. Each call posts its fields form-encoded to
    /// PRIORITY_SERVICE_URL + the procedure name; the service answers in plain text, one
    /// "Name=Value" line per field, the first two being ErrorNumber (0 = success) and ErrorMsg.
    /// Updates answer with a single text. When the call itself fails the answer is the error message.
    /// </summary>
    public static class PriorityAPI
    {
        /// <summary>
        /// Member names go out as form field names from Set_robot_info_details and are matched
        /// case-insensitively against answer lines by To_dictionary, so renaming a member changes
        /// the name used on the wire.
        /// </summary>
        public enum RobotInfoType
        {
            Robot, PRD, MainboardSN, BatterySN, Model, SwVersion, MainboardVersion, Date, Time,
            Spare1, Spare2, Spare3, Spare4, Spare5, BLEVer, DSSWVer, MonitorSWMain, MonitorSWTest,
            UISWMain, UISWTest, DockingStation, DSMACAddress, SIMID, IMEI, TestFailResult, TestResult
        }

        /// <summary>
        /// ErrorNumber is a member, so the status line of a GetPartInfo answer lands in the
        /// dictionary next to the part fields; ErrorMsg has no member and is dropped.
        /// </summary>
        public enum PartInfoType
        {
            ErrorNumber, Gps, Gsm_region, Backup_battery, Brand_id, Software_id
        }

        /// <summary>
        /// The member name is sent verbatim as the Procedure field of UpdateParameters.
        /// </summary>
        public enum PriorityUpadateParamsProcedure
        {
            Mainboard_replacement
        }

        /// <summary>
        /// Milliseconds, the unit HttpWebRequest.Timeout takes.
        /// </summary>
        const int DEFAULT_TIMEOUT = 10000;

        /// <summary>
        /// Address of the service: the PRIORITY_SERVICE_URL setting, else this machine.
        /// </summary>
        static string Service_url
        {
            // The procedure name is appended directly to this address, so a configured URL needs
            // its trailing slash.
            get { return ConfigurationHelper.AppSettings["PRIORITY_SERVICE_URL"] ?? "http://localhost/priority/"; }
        }

        public static List<string> Get_all_robot_data_from_priority(string robot_serial_number, int timeout = DEFAULT_TIMEOUT)
        {
            // Returns every answer line unparsed, including the ErrorNumber and ErrorMsg lines;
            // after a failed request the list holds only the exception message.
            return Lines(Call("GetRobotData", timeout, Fields(robot_serial_number)));
        }

        public static Dictionary<PartInfoType, string> Get_part_info(string robot_serial_number, int timeout = DEFAULT_TIMEOUT)
        {
            return To_dictionary<PartInfoType>(Lines(Call("GetPartInfo", timeout, Fields(robot_serial_number))));
        }

        public static Dictionary<RobotInfoType, string> Get_robot_info_details(string robot_serial_number, int timeout = DEFAULT_TIMEOUT)
        {
            return To_dictionary<RobotInfoType>(Lines(Call("GetRobotInfoDetails", timeout, Fields(robot_serial_number))));
        }

        public static List<string> Set_robot_info_details(string robot_serial_number, Dictionary<RobotInfoType, string> robot_info, int timeout = DEFAULT_TIMEOUT)
        {
            // The robot info entries follow SerialNumber as extra fields named by enum member, in
            // the dictionary's enumeration order.
            return Lines(Call("SetRobotInfoDetails", timeout, Fields(robot_serial_number).Concat(robot_info.Select(info => new KeyValuePair<string, string>(info.Key.ToString(), info.Value)))));
        }

        public static List<string> Check_stolen_robot_flag(string robot_serial_number)
        {
            return Lines(Call("CheckStolenRobot", DEFAULT_TIMEOUT, Fields(robot_serial_number)));
        }

        public static string Update_priority_mainboard_version(string robot_serial_number, int robot_type, string mainboard_serial_number, int mainboard_version)
        {
            // Returns the whole trimmed text without splitting it into lines.
            return Call("UpdateMainboardVersion", DEFAULT_TIMEOUT, Fields(robot_serial_number, robot_type, mainboard_serial_number, mainboard_version));
        }

        /// <summary>
        /// Runs an update procedure; on success the answer is the robot's software version number.
        /// </summary>
        public static string Update_priority_parameters(string robot_serial_number, int robot_type, int mainboard_version, string mainboard_serial_number, PriorityUpadateParamsProcedure procedure)
        {
            // The body carries SerialNumber, RobotType, MainboardSN, MainboardVersion, then
            // Procedure, for example Procedure=Mainboard_replacement.
            return Call("UpdateParameters", DEFAULT_TIMEOUT, Fields(robot_serial_number, robot_type, mainboard_serial_number, mainboard_version)
                .Append(new KeyValuePair<string, string>("Procedure", procedure.ToString())));
        }

        /// <summary>
        /// Lazy iterator in which robot_type alone gates the three mainboard fields. A null
        /// mainboard serial or version still sends MainboardSN and MainboardVersion, with empty
        /// values, because a null int? gives "" from ToString and Call turns a null string into "".
        /// </summary>
        static IEnumerable<KeyValuePair<string, string>> Fields(string robot_serial_number, int? robot_type = null, string mainboard_serial_number = null, int? mainboard_version = null)
        {
            yield return new KeyValuePair<string, string>("SerialNumber", robot_serial_number);
            if (robot_type != null)
            {
                yield return new KeyValuePair<string, string>("RobotType", robot_type.ToString());
                yield return new KeyValuePair<string, string>("MainboardSN", mainboard_serial_number);
                yield return new KeyValuePair<string, string>("MainboardVersion", mainboard_version.ToString());
            }
        }

        static string Call(string procedure, int timeout, IEnumerable<KeyValuePair<string, string>> fields)
        {
            try
            {
                // The procedure name becomes the last path segment of the request URL.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Service_url + procedure);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Timeout = timeout;
                // Keys go out unescaped and values percent-encoded, with null values sent as
                // empty; for example, a serial "A B" gives "SerialNumber=A%20B".
                byte[] body = Encoding.UTF8.GetBytes(string.Join("&", fields.Select(field => field.Key + "=" + Uri.EscapeDataString(field.Value ?? ""))));
                // The body must be written before GetResponse, which is what sends the request.
                using (Stream request_stream = request.GetRequestStream())
                    request_stream.Write(body, 0, body.Length);
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd().Trim();
            }
            catch (Exception ex)
            {
                // Timeouts, connection failures and HTTP error statuses (which GetResponse raises
                // as WebException) all end here: each is logged, and its message is returned as if
                // it were the answer.
                Logger.Log.ErrorFormat("Priority {0} failed: {1}", procedure, ex.Message);
                return ex.Message;
            }
        }

        static List<string> Lines(string answer)
        {
            // "\r\n" is listed before "\n" so a CRLF ending leaves no stray '\r' on the line. None
            // keeps blank lines, so an empty answer gives a list with one empty string.
            return answer.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
        }

        /// <summary>
        /// The "Name=Value" lines whose name is a member of T; an answer with no such line gives an
        /// empty dictionary.
        /// </summary>
        static Dictionary<T, string> To_dictionary<T>(List<string> lines) where T : struct
        {
            Dictionary<T, string> values = new Dictionary<T, string>();
            foreach (string line in lines)
            {
                int equals = line.IndexOf('=');
                // equals > 0 skips lines that have no name before '='. The value is everything
                // after the first '=', so it may itself contain '='. Numeric text such as "3=x"
                // also parses, to enum value 3, and a repeated name keeps its last value.
                if (equals > 0 && Enum.TryParse(line.Substring(0, equals), true, out T key))
                    values[key] = line.Substring(equals + 1);
            }
            return values;
        }
    }
}
