/*
 * Gathers the Manager's firmware-programming and server-connectivity helpers: reformatting
 * configuration tables, reflecting over per-device API enums, checking and timing FTP, HTTP and
 * SQL connections, downloading files, and flashing a new software version onto the connected
 * robot. The enum helpers build nested type names such as "Server.RsAPI+SomeEnum" from Robot_api,
 * the Devices list or Get_api_name_of_device, so they depend on which API object is current.
 * Programming_new_software_verion closes the shared robot communication device and holds
 * Programming_mode true while it runs. It branches per robot type into an external programmer
 * (RS/RC, RX/RT) or the RK DFU path, then reopens the device and reports through published
 * ProgrammingResponseEvent messages. Download and connection helpers share the static FTP, HTTP
 * and SQL credential fields.
 */
using Server.API;
using Server.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;
using SW_Version_Programmer;
using System.IO.Compression;
using EvnoVex;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// Rewrites every non-null cell from column index 8 onward into title-cased words, in place
        /// through the ref table, and also returns that same table; columns 0 to 7 are left
        /// untouched. For example "MOTOR_speed-max.v2" becomes "motor_speed-max.v2", then "motor
        /// speed max v2", then "Motor Speed Max V2".
        /// </summary>
        public static DataTable Order_datatable(ref DataTable data_table)
        {
            //Removing _ and - and . and Capitalize the first letter in full sentence in DataTable
            for (int i = 0; i < data_table.Rows.Count; i++)
            {
                // The loop bound is the row's current item count, so the start index of 8 is the
                // only thing that shields the first eight columns.
                for (int j = 8; j < data_table.Rows[i].ItemArray.Count(); j++)
                {
                    if (!data_table.Rows[i][j].Equals(DBNull.Value))
                    {
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().ToLower();
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().Replace("_", " ");
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().Replace("-", " ");
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().Replace(".", " ");
                        // Splitting on single spaces yields empty entries wherever separators were
                        // adjacent (for example "a__b" gives "a", "", "b"); those entries are
                        // skipped below, so runs of separators collapse to one space.
                        List<string> words = data_table.Rows[i][j].ToString().Split(' ').ToList();
                        // The cell is cleared and then rebuilt word by word, each word followed by
                        // a trailing space.
                        data_table.Rows[i][j] = string.Empty;
                        for (int k = 0; k < words.Count(); k++)
                        {
                            // The empty-word check also protects words[k][0] from an index error
                            // on an empty string.
                            if (words[k] != "")
                                data_table.Rows[i][j] = data_table.Rows[i][j]?.ToString() + char.ToUpper(words[k][0]) + words[k].Substring(1) + " ";
                        }
                        //Remove last space
                        if (data_table.Rows[i][j].ToString().Length > 0)
                            data_table.Rows[i][j] = data_table.Rows[i][j].ToString().Remove(data_table.Rows[i][j].ToString().Length - 1);
                    }

                }
            }
            return data_table;
        }
        /// <summary>
        /// Lists the Configuration value of every Software_version_table entry whose Robot_type
        /// equals the requested enum's hash code, converted to strings; with no matching entries
        /// the result is an empty list.
        /// </summary>
        public static List<string> Get_all_robot_configurations(GlobalVariables.RobotType robot_type)
        {
            return (GlobalVariables.Software_version_table.FindAll(configurations => configurations.Robot_type == robot_type.GetHashCode()).
                 Select(configuration => configuration.Configuration)).ToList().ConvertAll<string>(x => x.ToString());
        }

        /// <summary>
        /// Looks up the numeric value of the member named value in the nested enum robot_type+type.
        /// It returns -1 when the member is not found, and also when any step throws, for example
        /// when no Robot device exists for First(), when Type.GetType gives null, or when the
        /// unboxing cast fails. Only the throwing cases are logged through Catch_exception.
        /// </summary>
        public static int Get_index_of_enum_value(string type, string value, string robot_type = "") //Used in employee tsk
        {
            int index;
            try
            {
                // With no robot_type given, the runtime type name of the first Robot device in
                // Devices supplies the enclosing class name.
                if (robot_type == "")
                    robot_type = Devices.First(d => d.Device_type == GlobalVariables.DeviceType.Robot).GetType().ToString();
                // "+" is the CLR separator for nested types, so this resolves an enum declared
                // inside that API class.
                Type c = Type.GetType(robot_type + "+" + type);
                foreach (object x in Enum.GetValues(c))
                {
                    if (x.ToString() == value)
                    {
                        // Unboxing to int only succeeds for int-backed enums; any other underlying
                        // type throws and ends in the catch and the -1 result.
                        index = (int)x;
                        return index;
                    }
                }
            }
            catch (Exception)
            {
                Catch_exception(new Exception("invalid enum index: " + type + "," + value), nameof(Get_index_of_enum_value), 6675, "");
            }
            index = -1;
            return index;
        }

        /// <summary>
        /// Returns the member names of the enum nested in the current Robot_api's class, in
        /// Enum.GetValues order. It returns an empty list while the robot is disconnected, unless
        /// get_last_connected_robot asks to use the API object left from the last connection.
        /// </summary>
        public static List<string> Get_enum_as_list(string enum_type, Boolean get_last_connected_robot = false)
        {
            if (!Robot_info.Is_connected && !get_last_connected_robot)
                return new List<string>();

            // No null check is made here, so an unknown enum_type makes Enum.GetValues throw to
            // the caller.
            Type c = Type.GetType(Robot_api.GetType().ToString() + "+" + enum_type);
            List<string> l = new List<string>();
            foreach (object x in Enum.GetValues(c))
            {
                l.Add(x.ToString());
            }
            return l;
        }

        /// <summary>
        /// Maps each member's hash code to its name for the enum nested in the API class chosen by
        /// device and robot type. An unknown device or enum gives an empty dictionary instead of an
        /// exception.
        /// </summary>
        public static Dictionary<int, string> Get_enum_as_dictionary(GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type, string enum_name)
        {
            Dictionary<int, string> dict = new Dictionary<int, string>();
            string api_name = Get_api_name_of_device(device_type, robot_type);
            if (api_name == string.Empty)
                return dict; //Maybe the device API does not exist

            Type c = Type.GetType(api_name + "+" + enum_name);
            if (c == null)
                return dict;

            foreach (object x in Enum.GetValues(c))
            {
                // Dictionary.Add throws on a repeated key, so two enum members sharing one value
                // would end the call with an exception.
                dict.Add(x.GetHashCode(), x.ToString());
            }
            return dict;
        }

        /// <summary>
        /// Returns the largest numeric member of the enum nested in the current Robot_api class;
        /// Cast&lt;int&gt; needs an int-backed enum, and an enum with no members makes Max throw.
        /// </summary>
        public static int Get_max_value_of_enum(string type)
        {
            Type ret_type = Type.GetType(Robot_api.GetType().ToString() + "+" + type);
            return Enum.GetValues(ret_type).Cast<int>().Max();
        }

        /// <summary>
        /// Translates a device type, and for robots the robot type, into the fully qualified API
        /// class name that the enum helpers prefix to nested enum names. Gsm and any unlisted type
        /// give the empty string.
        /// </summary>
        public static string Get_api_name_of_device(GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type)
        {
            switch (device_type)
            {
                case GlobalVariables.DeviceType.Robot:
                    switch (robot_type)
                    {
                        case GlobalVariables.RobotType.RS_robot:
                            return "Server.RsAPI";
                        case GlobalVariables.RobotType.RC_robot:
                            return "Server.RcAPI";
                        case GlobalVariables.RobotType.RX_robot:
                            return "Server.RxAPI";
                        case GlobalVariables.RobotType.RK_robot:
                            return "Server.RkAPI";
                        // RT robots share the RX API class, so enum lookups for RT resolve inside
                        // Server.RxAPI.
                        case GlobalVariables.RobotType.RT_robot:
                            return "Server.RxAPI";
                        default:
                            return "";
                    }
                case GlobalVariables.DeviceType.Mulitimeter:
                    return "Server.MultimeterAPI";
                case GlobalVariables.DeviceType.Ate:
                    return "Server.AteAPI";
                case GlobalVariables.DeviceType.Docking_station:
                    return "Server.DockingStationAPI";
                case GlobalVariables.DeviceType.Gsm:
                    break;
            }

            return "";
        }
        /// <summary>
        /// Discovers every concrete DeviceTypeAPI subclass in that class's assembly by reflection
        /// and constructs each one for a serial-port connection with a null second argument. It
        /// replaces the static Api_messages with a fresh two-key table of each API's message list,
        /// keyed by that API's device and robot type. Every subclass therefore needs a constructor
        /// that accepts those two arguments, or CreateInstance throws.
        /// </summary>
        public static GlobalVariables.TwoKeyDictionary<GlobalVariables.DeviceType, GlobalVariables.RobotType, List<GlobalVariables.ApiMessageCommandType>> Get_api_messges()
        {
            // The Select is lazy, so the instances are created one by one only as the foreach
            // below enumerates them.
            IEnumerable<DeviceTypeAPI> Devices = typeof(DeviceTypeAPI).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(DeviceTypeAPI)) && !t.IsAbstract).Select(t => (DeviceTypeAPI)Activator.CreateInstance(t, GlobalVariables.ConnectionType.Serial_port, null));
            Api_messages = new GlobalVariables.TwoKeyDictionary<GlobalVariables.DeviceType, GlobalVariables.RobotType, List<GlobalVariables.ApiMessageCommandType>>();
            foreach (DeviceTypeAPI d in Devices)
            {
                Api_messages.Add(d.Device_type, d.Robot_type, d.Build_api_messages());
            }
            return Api_messages;
        }

        /// <summary>
        /// Returns the text of the edge-end reason with the given id, or an empty string when no
        /// entry has that id.
        /// </summary>
        public static string Get_Robot_edge_end_reasons(int id)
        {
            GlobalVariables.EdgeEndReason reason = GlobalVariables.Robot_edge_end_reasons.Find(r => r.Id == id);
            return reason != null ? reason.Edge_end_reason : string.Empty;
        }

        /// <summary>
        /// Downloads over HTTP with the shared HTTP server credentials; a failure in HttpAPI
        /// reaches the caller through the awaited task.
        /// </summary>
        public static async Task File_download_http(string remote_server_http_path, string local_path)
        {
            await HttpAPI.File_download(remote_server_http_path, local_path, Http_server_user_name, Http_server_pass);
        }

        async static Task<int> File_size_http(string remote_server_http_path)
        {
            return await HttpAPI.File_size(remote_server_http_path);
        }

        /// <summary>
        /// Fetches the robot's update file from FTP into the local "Software Versions" folder
        /// unless a file with that name is already there. It sets the shared
        /// software_version_local_full_path either way, so later steps find the file at the same
        /// path.
        /// </summary>
        static void Download_software_verion()
        {
            string software_version_file_name;
            int file_size = 0;
            int software_version_local_file_size = 0;
            int download_counter = 0;

            software_version_file_name = Path.GetFileName(Robot_info.Software_update_version_path);
            software_version_local_full_path = Application_local_folder_path + "Software Versions\\" + software_version_file_name;

            if (!File.Exists(software_version_local_full_path))
            {
                FtpAPI ftp_api = new FtpAPI(Ftp_server_user_name, Ftp_server_pass);
                file_size = ftp_api.File_size(Robot_info.Software_update_version_path);

                // A reported size of 0 is treated as a missing file or a bad connection, but the
                // message is only published; the download loop below still runs.
                if (file_size == 0)
                    Publish(new Server.Events.UpdateProgressBarEvent(GlobalVariables.ProcesState.file_download, 0, "Can't find the file in the server, Please check your FTP connection and the robot serial number"));
                else
                    Publish(new Server.Events.UpdateProgressBarEvent(GlobalVariables.ProcesState.file_download, 0, "Download Programming file"));
                // Retries until the local size equals the FTP size, with at most three downloads
                // because the counter stops the loop at 3.
                do
                {
                    ftp_api.File_download(Robot_info.Software_update_version_path, software_version_local_full_path, true, file_size);

                    software_version_local_file_size = (int)new System.IO.FileInfo(software_version_local_full_path).Length;
                    download_counter++;
                }
                while (software_version_local_file_size != file_size && download_counter != 3);
            }
        }

        /// <summary>
        /// Tries a remote SQL connection to the SW_ROBOTOOLS catalog, appending port directly to
        /// db_path, and returns whether Connect reported success. The FTP check timeout is reused
        /// as the SQL timeout. The connection is closed again before returning, and any exception
        /// counts as not connected.
        /// </summary>
        static bool Check_sql_connection(string db_path, string user_name, string pass, string port)
        {
            try
            {
                SqlAPI sql_api = new SqlAPI(false)
                {
                    Database_path = db_path + port,
                    Database_username = user_name,
                    Database_password = pass,
                    Database_initial_catalog = "SW_ROBOTOOLS"
                };
                bool connected = sql_api.Connect(Check_ftp_connection_timeout.ToString(), false);
                sql_api.Disconnect();
                return connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the local database, chosen by GlobalVariables.IsWorkingWithSQLExpress: an Access
        /// OleDb database at db_path, or the SW_ROBOTOOLS.mdf file attached from the local SQL
        /// Server Express folder. The user name and password are only used for the Access case.
        /// Exceptions are logged and reported as false.
        /// </summary>
        static bool Check_local_sql_connection(string db_path, string user_name, string pass)
        {

            try
            {
                DatabaseAPI tmp;
                if (!GlobalVariables.IsWorkingWithSQLExpress)
                {
                    tmp = new AccessOleDbAPI()
                    {
                        Database_path = db_path,
                        Database_username = user_name,
                        Database_password = pass,
                        Database_initial_catalog = "SW_ROBOTOOLS"
                    };
                }
                else
                {
                    string attachDbFilename = Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, "SW_ROBOTOOLS.mdf");
                    tmp = new SqlAPI(true)
                    {
                        Database_path = attachDbFilename,
                        Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL
                    };
                }

                // A fixed timeout of "3" is passed here, unlike the remote check, which uses the
                // FTP timeout field.
                bool connected = tmp.Connect("3", false);
                tmp.Disconnect();
                return connected;
            }
            catch (Exception ex)
            {
                Catch_exception(ex, nameof(Check_local_sql_connection), 6907, "");
                return false;
            }
        }

        /// <summary>
        /// Estimates FTP download speed in KB per second by downloading ftp_path into a temp file
        /// named dlFile for at most about 1500 ms, then dividing the bytes received by the elapsed
        /// time. The elapsed time starts before the File_size request, so that request's time is
        /// counted too.
        /// </summary>
        static double CheckFTPConnectionSpeed(string ftp_path, string user_name, string pass)
        {
            string dlPath = Path.GetTempPath() + "dlFile";
            long dlFileSize = 0;

            // create an instance of Cancellation Token Source
            CancellationTokenSource cts = new CancellationTokenSource();
            // create an instance of Cancellation Token
            CancellationToken ct = cts.Token;
            DateTime start = DateTime.Now;
            // Setting Enabled to true already starts the timer; when it elapses it cancels the
            // token handed to the download, which caps the measurement window.
            System.Timers.Timer reSetTimer = new System.Timers.Timer(1500);
            reSetTimer.Enabled = true;
            reSetTimer.Elapsed += (object o, ElapsedEventArgs e) =>
            {
                //Cancels after 1500 milli seconds
                cts.Cancel();
            };

            FtpAPI fa = new FtpAPI(user_name, pass);
            reSetTimer.Start();
            fa.File_download(ftp_path, dlPath, true, fa.File_size(ftp_path), ct);

            // If the download ends without creating dlFile, FileInfo.Length throws and the
            // exception reaches the caller.
            dlFileSize = new FileInfo(dlPath).Length;
            reSetTimer.Stop();
            reSetTimer.Dispose();
            DateTime end = DateTime.Now;
            //return speed in KB/second
            return Math.Round((dlFileSize / 1024 / (end - start).TotalSeconds), 2);
        }

        /// <summary>
        /// Returns true when an FTP directory listing of ftp_path answers within the timeout, which
        /// is the product of Check_ftp_connection_timeout and LONG_TIME_FOR_ROBOT_RESPONSE. Any
        /// failure, including timeouts and login errors, returns false.
        /// </summary>
        static bool Check_ftp_connection(string ftp_path, string user_name, string pass)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftp_path);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential(user_name, pass);
                request.UsePassive = true;
                request.UseBinary = true;
                request.Timeout = Check_ftp_connection_timeout * LONG_TIME_FOR_ROBOT_RESPONSE;

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                if (response != null)
                {
                    response.Close();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (SocketException)
            {
                return false;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Estimates HTTP download speed in KB per second with the same 1500 ms cancellation window
        /// and temp dlFile as the FTP variant. Cancellation or download errors surface as an
        /// AggregateException from Wait, which is swallowed so that a partial download still yields
        /// a speed. For example, 3,000,000 bytes in 1.5 s gives 2929 / 1.5 = 1952.67, because the
        /// byte count is divided by 1024 as an integer before the division by seconds.
        /// </summary>
        static double CheckHTTPConnectionSpeed(string http_path, string user_name, string pass)
        {
            string dlPath = Path.GetTempPath() + "dlFile";
            long dlFileSize = 0;

            // create an instance of Cancellation Token Source
            CancellationTokenSource cts = new CancellationTokenSource();
            // create an instance of Cancellation Token
            CancellationToken ct = cts.Token;
            DateTime start = DateTime.Now;

            System.Timers.Timer reSetTimer = new System.Timers.Timer(1500);
            reSetTimer.Enabled = true;
            reSetTimer.Elapsed += (object o, ElapsedEventArgs e) =>
            {
                //Cancels after 1500 milli seconds
                cts.Cancel();
            };
            reSetTimer.Start();
            // The download task is waited on before the size and end time below are read.
            Task t = HttpAPI.File_download(http_path, dlPath, user_name, pass, ct, (o, e) =>
            {
                // This callback records the size and stops and disposes the timer; the file is
                // measured again after Wait in case the callback did not run.
                dlFileSize = new FileInfo(dlPath).Length;
                reSetTimer.Stop();
                reSetTimer.Dispose();
            });
            try
            {
                t.Wait();
            }
            catch (AggregateException)
            {
            }
            // A missing dlFile leaves dlFileSize at 0 (or at the callback's value), so the result
            // is 0 rather than an exception.
            if (File.Exists(dlPath))
                dlFileSize = new FileInfo(dlPath).Length;

            DateTime end = DateTime.Now;
            //return speed in KB/second
            return Math.Round((dlFileSize / 1024 / (end - start).TotalSeconds), 2);
        }
        /// <summary>
        /// Sends an HTTP HEAD request with the given credentials and returns true only for status
        /// 200. Error statuses make GetResponse throw, and those exceptions, like network failures,
        /// return false.
        /// </summary>
        static bool Check_http_connection(string http_path, string user_name, string pass)
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(http_path) as HttpWebRequest;
                request.Credentials = new System.Net.NetworkCredential(user_name, pass);
                request.Method = "HEAD";
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                response.Close();
                return (response.StatusCode == HttpStatusCode.OK);

            }
            catch (SocketException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads one FTP file into destination_path, creating the folder first and keeping the
        /// remote file name. It repeats the download until the local size matches the remote size.
        /// </summary>
        private static void Download_file_from_ftp(string ftp_file_path, string destination_path)
        {
            int download_counter = 0;
            int ftp_file_size = 0;
            int local_file_size = 0;
            string local_file_destination = destination_path + "\\" + Path.GetFileName(ftp_file_path);

            if (!Directory.Exists(destination_path))
                Directory.CreateDirectory(destination_path);

            FtpAPI ftp_api = new FtpAPI(Ftp_server_user_name, Ftp_server_pass);
            ftp_file_size = ftp_api.File_size(ftp_file_path);

            // The counter is checked with "> 3", so this loop allows up to four downloads (counter
            // values 1 to 4), one more than Download_software_verion allows.
            do
            {
                ftp_api.File_download(ftp_file_path, local_file_destination, true, ftp_file_size);

                local_file_size = (int)new System.IO.FileInfo(destination_path + "\\" + Path.GetFileName(ftp_file_path)).Length;
                download_counter++;
            }
            while (local_file_size != ftp_file_size && !(download_counter > 3));
        }
        /// <summary>
        /// Offers a fixed list of five baud rates, from 9600 to 115200, as strings.
        /// </summary>
        public static List<string> Get_Baud_rate_List()
        {
            return new List<string>() { "9600", "19200", "38400", "57600", "115200" };
        }

        /// <summary>
        /// Flashes a firmware file onto the robot and reports through events. Key 0 of the returned
        /// dictionary holds the overall status: 1 at the start, 2 when the RS/RC or RX/RT
        /// programmer reports success, 3 for failures, 7 for a missing .rks file and 8 for an
        /// unparsable one. The RK path also adds one key per firmware target holding its programmer
        /// result. Programming_mode is set false again before every return so that telemetry
        /// reading resumes. The method blocks its calling thread with Thread.Sleep throughout.
        /// </summary>
        public async static Task<Dictionary<int, int>> Programming_new_software_verion(GlobalVariables.RobotType robot_type,
                                                                                    string baud_rate, string path,
                                                                                    string com_port = null, Boolean verify = false)
        {
            Programming_mode = true; //Dont read telemetreis messages from robot
            Dictionary<int, int> programming_result = new Dictionary<int, int>();
            programming_result[0] = 1; //Try again
            // The chosen baud rate is persisted in the user settings before programming starts.
            Properties.Settings.Default.update_version_baud_rate = baud_rate;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();
            try
            {

                int update_result = 0;
                string[] update_version_data = new string[8];
                // Without an explicit port, the robot's current port name is read before the
                // device is closed below.
                if (com_port == null)
                    com_port = Robot_api.Communication_device.Get_port_name();

                Robot_api.Communication_device.Close("Programming_new_software_verion");

                Thread.Sleep(200); //Make sure all relevant messages are send to the robot (Such as Set_is_conneted(0)); relevant if we cancel the programming suddenly

                // Close is repeated every 50 ms until it reports success, so programming never
                // starts while the normal link can still send.
                while (!Robot_api.Communication_device.Close("Programming_new_software_verion")) //make sure the comport is close before we update- make sure no messages are sent during the programming process
                {
                    Thread.Sleep(50);
                }

                path.Replace("\\\\", "\\");
                // The eight strings form the argument set handed to both external programmers
                // below: verify flag, file path, port, baud rate and the CPU memory size's hash
                // code in slots 0, 1, 2, 5 and 6, with fixed literals in the other slots.
                update_version_data[0] = verify.ToString();
                update_version_data[1] = path;
                update_version_data[2] = com_port;
                update_version_data[3] = "True";
                update_version_data[4] = "COMPort";
                update_version_data[5] = baud_rate;
                update_version_data[6] = Robot_info.Cpu_memory_size.GetHashCode().ToString();
                update_version_data[7] = "1";
                Logger.Log.InfoFormat("Start programming Process for Robot Type - {0}, Burning Path - {1}, , Com - {2}, baud_rate - {3}",
                                        robot_type.ToString(), path, com_port, baud_rate);

                switch (robot_type)
                {
                    case GlobalVariables.RobotType.RS_robot:
                    case GlobalVariables.RobotType.RC_robot:
                        try
                        {
                            // RS and RC robots are flashed by the SW_Version_Programmer form;
                            // m_result stays 1 while burning, and the loop ends on any other
                            // value.
                            var software_programer = new SW_Version_Programmer.FormMain(update_version_data);
                            software_programer.Start_programming();
                            while (software_programer.m_result == 1) //continue burning
                            {
                                Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);
                                uint received_pages = software_programer.Get_received_pages_number();
                                uint total_pages = software_programer.Get_total_pages_number();
                                // The progress is a percentage of pages received, for example 150
                                // of 600 pages gives 25.0; because the division is in double, a
                                // zero page total gives infinity or NaN instead of an exception.
                                double progress = (received_pages * 100) / (double)total_pages;
                                Publish(new UpdateProgressBarEvent(GlobalVariables.ProcesState.programming, progress));
                            }

                            Thread.Sleep(SHORT_TIME_FOR_ROBOT_RESPONSE);
                            update_result = software_programer.m_result;

                            // The robot link is reopened before the result is examined, so it is
                            // restored after a failure as well as after success.
                            Robot_api.Communication_device.Open(5); //we prefer to Reconnect even if update failed
                            Thread.Sleep(300);
                            // Only result 2 counts as success; any other value is a failure,
                            // reported with the programmer's user message when it has one and with
                            // the numeric result otherwise.
                            if (update_result == 2) //Success
                            {
                                programming_result[0] = 2;
                                Publish(new ProgrammingResponseEvent(true, ""));
                                Logger.Log.InfoFormat("Programming Finish Success - {0}", update_result);
                            }
                            else if (software_programer.user_info_str != "") //Fail with message
                            {
                                programming_result[0] = 3;
                                Logger.Log.ErrorFormat("Programming Finish Failed {0}", software_programer.user_info_str);
                                Publish(new ProgrammingResponseEvent(false, software_programer.user_info_str));
                            }
                            else //Fail
                            {
                                programming_result[0] = 3;
                                Logger.Log.ErrorFormat("Programming Finish Failed {0}", software_programer.user_info_str);
                                Publish(new ProgrammingResponseEvent(false, update_result.ToString()));
                            }
                        }
                        catch (ThreadAbortException ex)
                        {
                            programming_result[0] = 3;
                            Logger.Log.ErrorFormat("Programming Finish Failed! Error - {0}", ex.Message);
                            Publish(new ProgrammingResponseEvent(false, ""));
                            Robot_enable_periodic_communication(true);
                        }
                        catch (Exception ex)
                        {
                            programming_result[0] = 3;
                            Logger.Log.ErrorFormat("Programming Finish Failed! Exeption - {0}", ex.Message);
                            Publish(new ProgrammingResponseEvent(false, update_result.ToString()));
                            Robot_enable_periodic_communication(true);
                        }
                        break;
                    case GlobalVariables.RobotType.RX_robot:
                    case GlobalVariables.RobotType.RT_robot:
                        // RX and RT robots are programmed by the EvnoVex form, and its m_result
                        // uses the same value 2 for success.
                        EvnoVex.FormMain EvnoVex = new EvnoVex.FormMain(null);
                        try
                        {
                            EvnoVex.Start(true, update_version_data);
                        }
                        catch (Exception ex)
                        {
                            update_result = 1;
                        }
                        EvnoVex.Start(true, update_version_data);
                        EvnoVex.Software_version_program_start();
                        update_result = EvnoVex.m_result;
                        //if Evnovex closes the Comport (Unpluged/close robotcontrol) it should open it after  closing the form
                        bool connection_ok = false;
                        // The external programmer may leave the port closed, so reopening is tried
                        // up to five times with a pause between attempts, and a failure message is
                        // published if none succeeds.
                        for (int i = 0; i < 5; i++)
                        {
                            if (Robot_api.Communication_device.Open(5))
                            {
                                connection_ok = true;
                                break;
                            }
                            Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                        }
                        if (!connection_ok)
                            Publish(new ProgrammingResponseEvent(false, "Can't Open Comport"));

                        Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                        // A telemetry request is sent so the connection state is refreshed before
                        // the success check below.
                        Get_robot_telemetry();
                        Thread.Sleep(1500); //Make sure the Get_robot_telemetry() message get response

                        if (update_result == 2) //Success
                        {
                            programming_result[0] = 2;

                            //Wait for connected telemetry message for 5s
                            connection_ok = false;
                            Wait_for_robot_response(false, ROBOT_GET_MESSAGES_DEFAULT_TIME);
                            // After a successful burn, success is only published once Robot_dummy
                            // gets an answer, with up to three tries; otherwise the robot is
                            // reported as unreachable although key 0 already holds 2.
                            for (int i = 0; i < 3; i++)
                            {
                                if (Robot_dummy(300))
                                {
                                    Logger.Log.InfoFormat("Programming Finish Success - {0}", update_result);
                                    connection_ok = true;
                                    Publish(new ProgrammingResponseEvent(true, ""));
                                    break;
                                }
                            }

                            if (!connection_ok)
                                Publish(new ProgrammingResponseEvent(false, "Can't Communicate With The Robot"));
                        }
                        else
                        {
                            programming_result[0] = 3;
                            Publish(new ProgrammingResponseEvent(false, ""));
                        }
                        break;
                    case GlobalVariables.RobotType.RK_robot:
                        // RK robots accept .hex or .bin images, which are packed into a temporary
                        // .rks package, or a ready .rks file. force is true only for packed
                        // images, and it is passed to every flash download.
                        Boolean force = false;
                        List<byte> file_byte_data = new List<byte>();
                        if (path.EndsWith(".hex") || path.EndsWith(".bin"))
                        {
                            force = true;
                            string temp_bin_file = string.Empty;
                            string rks_file_name = string.Concat("rks_temp.rks");
                            List<GlobalVariables.PackerFile> packer_files = new List<GlobalVariables.PackerFile>();
                            // A .hex image is copied into the temp folder first, so the conversion
                            // writes its .bin beside the copy and not beside the user's file.
                            if (path.Contains(".hex"))
                            {
                                File.Copy(path,
                                    DirectoryHelper.TempPath + "\\" + Path.GetFileName(path),
                                    true);
                                path = DirectoryHelper.TempPath + "\\" + Path.GetFileName(path);
                                Packer.Convert_hex_file_to_bin_file(path);
                                temp_bin_file = Path.ChangeExtension(path, null) + ".bin";
                                path = temp_bin_file;
                            }

                            // The target is chosen from words in the path, checked in the order
                            // controller, monitor, ui; a path with none of them leaves
                            // packer_files empty, and the package then lists no images.
                            if (path.Contains("controller"))
                                packer_files.Add(new GlobalVariables.PackerFile(GlobalVariables.PackerFile.PackerTargetType.Controller, "IXVIRO32", path, 0x000000, 0x08000000, 0x00, 0x00, 3));
                            else if (path.Contains("monitor"))
                                packer_files.Add(new GlobalVariables.PackerFile(GlobalVariables.PackerFile.PackerTargetType.Monitor, "IXVIRO32", path, 0x080000, 0x08000000, 0x00, 0x00, 3));
                            else if (path.Contains("ui"))
                                packer_files.Add(new GlobalVariables.PackerFile(GlobalVariables.PackerFile.PackerTargetType.UI_app, "IXVIRO32", path, 0x000000, 0x08000000, 0x00, 0x00, 3));

                            Packer.Packer_rks_file(packer_files,
                                DirectoryHelper.TempPath + "\\\\" + rks_file_name,
                                rks_file_name.Split('.')[0],
                                "");

                            // The packed temp file is read back so that packed and ready .rks
                            // input continue below as the same byte list.
                            file_byte_data = File.ReadAllBytes(DirectoryHelper.TempPath + "\\\\" + rks_file_name).ToList();
                        }
                        else if (path.Contains(".rks"))
                        {
                            if (!File.Exists(path))
                            {
                                Proccess_update(GlobalVariables.ProcessType.Programming, false, "File is missing");
                                programming_result[0] = 7;

                                Publish(new ProgrammingResponseEvent(false, "File is missing"));
                                Programming_mode = false; //continue to read telemetreis messages from robot
                                return programming_result;
                            }
                            file_byte_data = File.ReadAllBytes(path).ToList(); ;
                        }
                        else
                        {
                            programming_result[0] = 3;

                            Publish(new ProgrammingResponseEvent(false, "Select *.rks or *.hex (Monitor/Controller/UI)"));

                            Programming_mode = false; //continue to read telemetreis messages from robot
                            return programming_result;
                        }
                        // While connected, programming is refused for non-Dev users when telemetry
                        // value 35 is under 18000; the message published states the limit as 18V.
                        if (Robot_info.Is_connected && Get_telemetry_result(GlobalVariables.DeviceType.Robot, 35) < 18000 && User_type != GlobalVariables.UserType.Dev)
                        {
                            programming_result[0] = 3;
                            Publish(new ProgrammingResponseEvent(false, "Battery capacity is low (below 18V)"));

                            Programming_mode = false; //continue to read telemetreis messages from robot
                            return programming_result;
                        }
                        // A disconnected robot gets a fresh RkAPI for its USB or BLE connection
                        // type, replacing Robot_api; BLE also needs an explicit Connect call
                        // before use.
                        if (!Robot_info.Is_connected && Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.USB)//Found automaticallt
                        {
                            Robot_api = new RkAPI(GlobalVariables.ConnectionType.USB, com_port);
                        }
                        else if (!Robot_info.Is_connected && Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.BLE)
                        {
                            Robot_api = new RkAPI(GlobalVariables.ConnectionType.BLE, com_port);
                            Boolean success = Robot_api.Communication_device.Connect(com_port); //Connected by ble library and not thru my code so I call connect manually
                            Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);
                        }

                        // The programmer receives the API's communication device by reference, so
                        // it drives the same link that Robot_api uses.
                        RkSoftwareProgrammer softwareProgrammer = new RkSoftwareProgrammer(ref Robot_api.Communication_device);
                        List<Packer.Fw_file> fw_info = Packer.Unpack_fw_info(file_byte_data.ToArray());
                        // An image with no firmware entries stops here with key 0 set to 8, before
                        // anything is sent to the robot.
                        if (fw_info.Count == 0)
                        {
                            programming_result[0] = 8;
                            Publish(new ProgrammingResponseEvent(false, "Software update failed (parsing error)"));

                            Programming_mode = false; //continue to read telemetreis messages from robot
                            return programming_result;
                        }

                        if (Get_connection_type(GlobalVariables.DeviceType.Robot) != GlobalVariables.ConnectionType.BLE)
                            softwareProgrammer.Communication_device.Open(5);
                        Robot_api.Communication_device.Set_programmer_mode(true);
                        var result_from_rk_software_programmer = new Dictionary<GlobalVariables.PackerFile.PackerTargetType, RkSoftwareProgrammer.RkSoftwareProgrammerResultType>();

                        Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                        List<byte> parmeters = new List<byte>();
                        // Over USB the message carries one byte set to true; over other links it
                        // is sent with no parameters.
                        if (Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.USB)
                            parmeters.Add(Convert.ToByte(true));
                        // Message 36 is sent three times without waiting for a reply, each
                        // followed by a pause, so the robot switches into DFU mode.
                        for (int i = 0; i < 3; i++)
                        {
                            Robot_api.Robot_send_api_message(36, parmeters, 0, 0, false, SHORT_TIME_FOR_ROBOT_RESPONSE); //Enter Dfu - did not expect response during programming
                            Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                        }

                        // For non-BLE links the port is closed for six seconds and then reopened,
                        // because the robot reconnects after entering DFU.
                        if (Get_connection_type(GlobalVariables.DeviceType.Robot) != GlobalVariables.ConnectionType.BLE)
                        {
                            softwareProgrammer.Communication_device.Close("Programming_new_software_verion"); //Reconnect in a few seconds
                            Thread.Sleep(6000);
                            softwareProgrammer.Communication_device.Open(5);
                        }
                        Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);

                        // If DFU cannot be started, programmer mode is switched off and the method
                        // returns with key 0 set to 2 and a failure message published.
                        if (!softwareProgrammer.Start_dfu(com_port))
                        {
                            Publish(new ProgrammingResponseEvent(false, "Unable to communicate with the robot"));

                            Robot_api.Communication_device.Set_programmer_mode(false);
                            programming_result[0] = 2; //Retry
                            Programming_mode = false;
                            return programming_result;
                        }

                        // Each firmware entry is flashed in turn and its result is stored under
                        // its target number; Add on the first dictionary throws for a repeated
                        // target, which ends in the outer catch. A target numbered 0 shares key 0
                        // with the overall status and overwrites it.
                        foreach (Packer.Fw_file fw_file in fw_info)
                        {
                            result_from_rk_software_programmer.Add((GlobalVariables.PackerFile.PackerTargetType)fw_file.target,
                                                                    softwareProgrammer.Download_to_flash_buffer(fw_file, file_byte_data.ToArray(), force, true));
                            if (!programming_result.ContainsKey(fw_file.target))
                                programming_result.Add(fw_file.target, (int)result_from_rk_software_programmer[(GlobalVariables.PackerFile.PackerTargetType)fw_file.target]);
                            else
                                programming_result[fw_file.target] = (int)result_from_rk_software_programmer[(GlobalVariables.PackerFile.PackerTargetType)fw_file.target];
                        }
                        // DFU is finished, which reboots the robot, before programmer mode is
                        // cleared and the non-BLE port is closed.
                        softwareProgrammer.Finish_dfu(); //Reboot the robot
                        Robot_api.Communication_device.Set_programmer_mode(false);

                        if (Get_connection_type(GlobalVariables.DeviceType.Robot) != GlobalVariables.ConnectionType.BLE)
                            softwareProgrammer.Communication_device.Close("Programming_new_software_verion");
                        // Results with a value above 1 are counted as failures; one or more of
                        // them makes the published response a failure, but both cases carry the
                        // per-target summary.
                        List<KeyValuePair<GlobalVariables.PackerFile.PackerTargetType, RkSoftwareProgrammer.RkSoftwareProgrammerResultType>> result =
                            result_from_rk_software_programmer.ToList().FindAll(error => ((int)error.Value > 1));
                        if (result.Count > 0)
                        {
                            Publish(new ProgrammingResponseEvent(false, softwareProgrammer.Prepare_user_result_info(result_from_rk_software_programmer), result_from_rk_software_programmer));
                        }
                        else
                        {
                            Publish(new ProgrammingResponseEvent(true, softwareProgrammer.Prepare_user_result_info(result_from_rk_software_programmer), result_from_rk_software_programmer));
                        }
                        break;
                    default:
                        break;
                }
                //Clears messages sent to the View
                Publish(new UserNotificationEvent("", "", "", "", true, ""));

                Programming_mode = false; //continue to read telemetreis messages from robot
                return programming_result;
            }
            catch (Exception ex)
            {
                // Any exception that escapes the branches ends here: the robot link leaves
                // programmer mode, the error is logged, and key 0 is set to 3.
                Publish(new ProgrammingResponseEvent(false, ""));
                Logger.Log.Error("Programming Finish Failed");
                Robot_api.Communication_device.Set_programmer_mode(false);
                Catch_exception(ex, nameof(Programming_new_software_verion), 7443, "");
                programming_result[0] = 3;
                Programming_mode = false;
                return programming_result;
            }
        }

        /// <summary>
        /// Starts a new local test-results workbook: it resets the output folder, the column list
        /// (only "Time") and the last-row counter to 1, then creates a one-sheet Excel application
        /// with the Time header written at position 1, 1. Later writes rely on these shared fields,
        /// so this must run before results are added.
        /// </summary>
        public static void Create_new_local_testing_file()
        {
            Local_testing_file_path = Application_local_folder_path + "Test Results\\";
            Local_testing_file_columns = new List<string>() { "Time" };
            Local_testing_last_row = 1;
            Local_testing_excel = new ExcelAPI();
            Local_testing_excel.Create_excel_application("sheet1");
            Local_testing_excel.Add_value("Time", 1, 1);
        }

    }
}
