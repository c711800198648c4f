/*
 * Relays a remote robot's bytes over HTTP sessions. Update_port_parameters sets the robot, station
 * and session that every Session_url request carries, so it must run before Open. Open asks for a
 * session, keeps the returned id and starts a timer whose Pull_data fetches bytes into both a
 * bounded queue and the cyclic buffer. Write posts packets and Close stops the timer before ending
 * the session.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// Remote access link: the robot sits at a remote station and its bytes are relayed by the
    /// Robotools HTTP server. Open starts (or resumes) a session; written packets are posted to it and
    /// the robot's bytes are pulled from it every Pull_data_interval ms into the cyclic buffer.
    /// The server is one of the HTTP_ROBOTOOLS_SERVER_DNS_* settings, chosen by the server type.
    /// </summary>
    public class HttpClientDevice : CommunicationType
    {
        /// <summary>
        /// Set_client_setting casts an int to this enum; 0 is Main, 1 Backup1, 2 Backup2, and any
        /// other value reaches the default branch of Session_url, the main server.
        /// </summary>
        public enum HttpServerType { Main, Backup1, Backup2 }

        /// <summary>
        /// Used as Robot_get_configuration_wait_time; it is ten times the serial port's 300 ms
        /// because every byte makes an HTTP round trip.
        /// </summary>
        private const int ROBOT_GET_CONFIGURATION_HTTP_WAIT_TIME = 3000;
        private const int DEFAULT_PULL_DATA_INTERVAL = 50;   // well within Server's shortest wait for a reply (TIME_FOR_ROBOT_RESPONSE)

        /// <summary>
        /// One static client is shared by every instance; each blocking .Result call waits at most
        /// this ten-second timeout.
        /// </summary>
        private static readonly HttpClient http_client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };
        private HttpServerType http_server_type = HttpServerType.Main;
        private int pull_data_interval = DEFAULT_PULL_DATA_INTERVAL;
        private string robot_serial = string.Empty, station_name = string.Empty;
        /// <summary>
        /// It is 0 when no session is resumed, and is then replaced by the id the server returns
        /// from "open".
        /// </summary>
        private int session_id;
        private bool is_open;
        private Timer pull_timer;
        private readonly Queue<byte> received = new Queue<byte>();
        /// <summary>
        /// Lock object that lets only one Pull_data run at a time; it is separate from the lock on
        /// received.
        /// </summary>
        private readonly object pulling = new object();

        public HttpClientDevice(AutoResetEvent incoming_byte_auto_reset_event)
        {
            Incoming_byte_auto_reset_event = incoming_byte_auto_reset_event;
            Robot_get_configuration_wait_time = ROBOT_GET_CONFIGURATION_HTTP_WAIT_TIME;
            Incomming_buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];
            Communication_port = this;
        }

        public HttpServerType Get_http_server_type() { return http_server_type; }
        public int Get_Session_id() { return session_id; }

        /// <summary>A value of -1 leaves that setting unchanged.</summary>
        public void Set_client_setting(int http_server_type = -1, int robot_get_configuration_wait_time = -1, int pull_data_interval = -1)
        {
            if (http_server_type != -1) this.http_server_type = (HttpServerType)http_server_type;
            if (robot_get_configuration_wait_time != -1) Robot_get_configuration_wait_time = robot_get_configuration_wait_time;
            if (pull_data_interval != -1) this.pull_data_interval = pull_data_interval;
        }

        /// <summary>
        /// Example: action "read", robot "A B", station "S1", session 7 gives
        /// "&lt;server&gt;/remote_access/read?robot=A%20B&amp;station=S1&amp;session=7"; a trailing
        /// slash on the server setting is trimmed so the path has no double slash.
        /// </summary>
        string Session_url(string action)
        {
            string server;
            switch (http_server_type)
            {
                case HttpServerType.Backup1: server = HTTP_ROBOTOOLS_SERVER_DNS_BACKUP1; break;
                case HttpServerType.Backup2: server = HTTP_ROBOTOOLS_SERVER_DNS_BACKUP2; break;
                default: server = HTTP_ROBOTOOLS_SERVER_DNS_MAIN; break;
            }
            return string.Format("{0}/remote_access/{1}?robot={2}&station={3}&session={4}", server.TrimEnd('/'), action,
                Uri.EscapeDataString(robot_serial), Uri.EscapeDataString(station_name), session_id);
        }

        public override bool Update_port_parameters(string robot_serial, string station_name, int session_id, bool resume_session)
        {
            this.robot_serial = robot_serial;
            this.station_name = station_name;
            // Without resume_session the open request sends session=0 instead of the given id.
            this.session_id = resume_session ? session_id : 0;
            return true;
        }

        /// <summary>
        /// Asks the server for a session (the reply body is the session id) and starts pulling.
        /// </summary>
        public override bool Open(int max_connection_retry = 5, bool send_user_message = false)
        {
            // The loop ends at the first reply that parses as an int; a non-numeric reply leaves
            // is_open false, TryParse sets session_id to 0, and the next try follows.
            for (int i = 0; i < max_connection_retry && !is_open; i++)
            {
                try
                {
                    // .Result blocks and wraps failures in AggregateException, which is why the
                    // log uses GetBaseException.
                    string reply = http_client.GetStringAsync(Session_url("open")).Result;
                    is_open = int.TryParse(reply.Trim(), out session_id);
                }
                catch (Exception ex)
                {
                    Logger.Log.ErrorFormat("Remote access open failed: {0}", ex.GetBaseException().Message);
                }
            }
            // Due time 0 makes the first pull run at once, then one runs every pull_data_interval
            // ms.
            if (is_open)
                pull_timer = new Timer(o => Pull_data(), null, 0, pull_data_interval);
            else if (send_user_message)
                Manager.Show_user_message("Remote Access", "Unable to open a remote access session");
            return is_open;
        }

        void Pull_data()
        {
            // TryEnter does not wait: if a slow response is still being read, this tick is skipped
            // rather than queued, so two reads never interleave their bytes.
            if (!Monitor.TryEnter(pulling)) return;   // one read at a time keeps the bytes in order
            try
            {
                foreach (byte incoming_byte in http_client.GetByteArrayAsync(Session_url("read")).Result)
                {
                    lock (received)
                    {
                        received.Enqueue(incoming_byte);
                        // Only the newest 1024 bytes are kept; the 1025th unread byte pushes out
                        // the oldest.
                        if (received.Count > COM_INCOMING_BUFFER_BYTES_NUMBER_MAX) received.Dequeue();
                    }
                    // This runs outside the received lock, so readers of the queue are not held
                    // while the wait handle is set.
                    Store_incoming_byte(incoming_byte);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.ErrorFormat("Remote access read failed: {0}", ex.GetBaseException().Message);
            }
            finally { Monitor.Exit(pulling); }
        }

        public override bool Write(byte[] packet_to_send, int offset, int count)
        {
            try
            {
                var content = new ByteArrayContent(packet_to_send, offset, count);
                // Any non-2xx status returns false without an exception.
                return http_client.PostAsync(Session_url("write"), content).Result.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex);
                return false;
            }
        }

        public override bool Close([CallerMemberName] string caller_name = null)
        {
            // The timer is stopped before the is_open check, so pulling ends even when no session
            // was open.
            pull_timer?.Dispose();
            pull_timer = null;
            // A second Close returns true without sending another "close".
            if (!is_open) return true;
            is_open = false;
            try
            {
                return http_client.GetAsync(Session_url("close")).Result.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, caller_name);
                return false;
            }
        }

        public override bool Connect(string port_name) { return Open(); }
        public override void Disconnect() { Close(); }
        public override bool Is_open() { return is_open; }
        /// <summary>
        /// A single attempt, and none when a session is already open.
        /// </summary>
        public override bool Try_open() { return is_open || Open(1); }
        public override string Get_port_name() { return robot_serial; }
        public override List<string> Get_available_port_names(List<string> ports = null) { return Ports_name; }
        /// <summary>
        /// The serial-style overload only takes the name as the robot serial; the device and robot
        /// types are ignored.
        /// </summary>
        public override bool Update_port_parameters(string port_name, DeviceType device_type, RobotType robot_type) { robot_serial = port_name; return true; }
        public override void Update_port_baudrate(int baudrate) { }
        // The pulled bytes go to the cyclic buffer and to a read queue (the last 1024), as a serial port's do.
        public override byte[] Read_all() { lock (received) { byte[] data = received.ToArray(); received.Clear(); return data; } }
        /// <summary>
        /// Queue.Dequeue throws on an empty queue, so callers check Bytes_to_read first.
        /// </summary>
        public override byte Read_byte() { lock (received) return received.Dequeue(); }
        public override void Discard_in_buffer() { lock (received) received.Clear(); }
        public override int Bytes_to_read() { lock (received) return received.Count; }
    }
}
