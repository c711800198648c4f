/*
 * Talks to a robot over a serial port, BLE, USB or an HTTP client through one shared communication
 * device. A background incoming thread walks the device's cyclic receive buffer with a byte state
 * machine and checks each frame's check sum. Under packet_lock it hands the frame to
 * Analyze_incoming_communication_packet, whose handlers store values in Response_info and set
 * AutoResetEvents. Requests are built by Robot_prepare_packet_to_send and passed to
 * Robot_packet_send, which clears the reply events and queues the frame for a background outgoing
 * thread. Waiting callers then block on the matching event, and replies are matched through
 * Packet_id_1 and Packet_id_2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using static Server.GlobalFunctions;

namespace Server
{
    /// <summary>
    /// Base class for Robot API.
    /// Frames: 0xAA, length, packet type (30 API message, 9/10 debug), message id, packet ids, data,
    /// check sum; the long form has 1 for the length, then the length as a word. Replies echo the
    /// request's packet ids (the acknowledge, ID 4, is only those). Where this code leaves the layout
    /// open: miscellaneous replies (22) carry the misc id (word) and then their values as words (the
    /// parameter count reply: last parameter id, number of strings); SD-card and BIT replies are read
    /// by RkAPI (RkAPI.Members.cs). stubs/Robot answers in this layout.
    /// </summary>
    public abstract partial class RobotAPI : DeviceTypeAPI, Interfaces.IRobotAPI
    {

        public Thread incoming_communication_buffer_handler_thread;   // Handle the incoming comm messages
        public Thread outgoing_communication_handler_thread;          // Handle the outgoing comm messages
        /// <summary>
        /// Robot_packet_send fills it from any thread. Only the outgoing thread drains it, choosing
        /// items by priority and dropping items that have timed out.
        /// </summary>
        public volatile GlobalVariables.OutgoingPacketsQueue Outgoing_packets_queue;  // Queue for outgoing messages
        public CommunicationType Communication_device = null;         // The required communication device
        /// <summary>
        /// The constructor hands this one event to every device built in Set_Connection_Type, so
        /// received bytes from whichever device is current wake the incoming thread.
        /// </summary>
        public AutoResetEvent Incoming_auto_reset_event;              // Handle read data from communication device
        public AutoResetEvent Outgoing_auto_reset_event;              // Handle send data

        public const int SYSTEM_OPERATION_STOP_EVENT_HISTORY_SIZE = 10;
        public const int BATTERY_RUN_TIME_HISTORY_SIZE = 10;
        public const uint EMPTY_EEPROM = 0xFFFFFFFF;
        /// <summary>
        /// Set only by Update_robot_configuration, when a configuration reply names a defined robot
        /// type. Robot_packet_send does not clear it, so Find_robot and Robot_get_type reset it
        /// themselves before sending.
        /// </summary>
        public AutoResetEvent Find_robot_auto_reset_event;
        public AutoResetEvent Get_configuration_auto_reset_event;

        /// <summary>
        /// Set by Analyze_incoming_rom_memory_test_message only when the reply's result word is
        /// nonzero, and only after that value is stored. A zero result leaves it unsignaled.
        /// </summary>
        public AutoResetEvent Get_rom_crc_reset_event;

        /// <summary>
        /// Data struct that samples robot option bitmap response for debug_misc and Markers eeprom id  
        /// </summary>
        public enum EepromParameterBitmap
        {
            /// <summary>
            /// bitmap_type_fixed_id is the bitmap byte that the eeprom requests in this class pass.
            /// Robot_prepare_packet_to_send puts that byte after the two-byte parameter id, or
            /// before it for Menu_place_set.
            /// </summary>
            bitmap_type_eeprom_index = 0xFF,
            bitmap_type_fixed_id = 0xFE,
            /// <summary>
            /// bitmap_type_bitmap_bit_N is 1 shifted left by N, so any of the eight values can be
            /// combined with | into one byte.
            /// </summary>
            bitmap_type_bitmap_bit_0 = 0x01,
            bitmap_type_bitmap_bit_1 = 0x02,
            bitmap_type_bitmap_bit_2 = 0x04,
            bitmap_type_bitmap_bit_3 = 0x08,
            bitmap_type_bitmap_bit_4 = 0x10,
            bitmap_type_bitmap_bit_5 = 0x20,
            bitmap_type_bitmap_bit_6 = 0x40,
            bitmap_type_bitmap_bit_7 = 0x80,
        };

        /// <summary>
        /// Data struct that samples factory default type
        /// </summary>
        public enum FactoryDefaultType
        {
            /// <summary>
            /// Factory_default_performe casts the chosen value to a byte and sends it as the only
            /// payload byte of a Factory_default frame.
            /// </summary>
            None = 0,
            Factory_default_software = 1,
            Factory_default_hardware = 2,
            Factory_default_erase = 3,
            Factory_default_release = 4,
            Factory_default_out_of_the_box = 5,
            Software_upgrade = 6,
        };

        /// <summary>
        /// Data struct that samples robot configuration parameters id
        /// </summary>
        public enum RobotConfigurationParameters
        {
            /// <summary>
            /// Used as indexes into the api_parameters of the Robot_configuration entry.
            /// Update_robot_configuration fills indexes 0 to 3, putting the robot type at index 0
            /// (family_type). It does not write the members after mainboard_version.
            /// </summary>
            family_type = 0,
            robot_configuration_id,
            software_version_release_id,
            mainboard_version,
            Model_id,
            Brand_id,
            Software_test_id,
            Monitor_release_id,
            Monitor_test_id,
            BLE_software_id,
            UI_software_id
        };

        /// <summary>
        /// Data struct that samples markers parameters id in Markers eeprom parameter
        /// </summary>
        public enum Markers
        {
            /// <summary>
            /// MARKER_ID_DS_ZONE_MAIN is 0 and each following member is one higher, so
            /// MARKER_ID_MISC_10 is 12.
            /// </summary>
            MARKER_ID_DS_ZONE_MAIN= 0,
            MARKER_ID_DS_ZONE_A,
            MARKER_ID_DS_ZONE_B, 
            MARKER_ID_MISC_1,
            MARKER_ID_MISC_2,
            MARKER_ID_MISC_3,
            MARKER_ID_MISC_4,
            MARKER_ID_MISC_5,
            MARKER_ID_MISC_6,
            MARKER_ID_MISC_7,
            MARKER_ID_MISC_8,
            MARKER_ID_MISC_9,
            MARKER_ID_MISC_10,
        };

        /// <summary>
        /// when function returned from incoming communication packet with acknowledge is the result message valid
        /// </summary>
        protected static AutoResetEvent Acknowledge_recived_auto_reset_event;
        /// <summary>
        /// Set at the end of every routed UART or mobile-application reply, whatever its message.
        /// Robot_packet_send clears it before each request, so a wait on it ends at the first such
        /// reply after the send.
        /// </summary>
        public AutoResetEvent Api_params_returned;
        /// <summary>
        /// when all software images robot info received
        /// </summary>
        public AutoResetEvent Eeprom_str_recived_auto_reset_event;

        /// <summary>
        /// Set when a packet of the Bluetooth type is routed. Wait_for_ble_connection resets it and
        /// then waits, so only a packet arriving after that call counts.
        /// </summary>
        public AutoResetEvent ble_connection_type;                // Handle finding the robot connecction type
        public AutoResetEvent Bit_recived_auto_reset_event;       // Handle BIT PACKAGE

        /// <summary>
        /// Set on every UART or mobile-application packet before it is routed by message name.
        /// Wait_for_uart_connection resets it and then waits, in the same way as
        /// ble_connection_type.
        /// </summary>
        public AutoResetEvent uart_connection_type;
        /// <summary>
        /// Set by both eeprom get handlers once their values are in Response_info. It is created
        /// signaled, so a wait before any request returns at once. Robot_packet_send clears it
        /// before every send.
        /// </summary>
        public AutoResetEvent Eeprom_params_received;

        /// <summary>
        /// Created unsignaled and set when a Bit reply is routed, just before
        /// Analyze_incoming_bit_message runs. Robot_packet_send does not clear it.
        /// </summary>
        public AutoResetEvent Bit_results_received;
        /// <summary>
        /// when do not received acknowledge from incoming communication packet
        /// </summary>
        public static bool Acknowledge_recived;

        /// <summary>
        /// data structure to communicate eeprom request and response information between robot api and ui 
        /// </summary>
        public static int Requested_eeprom_param_index;
        /// <summary>
        /// Both eeprom get handlers write the reply's first four-byte value, read from byte 6 and
        /// converted to int, into this field.
        /// </summary>
        public static int Requested_eeprom_param_value;
        public GlobalVariables.RobotType Current_robot_type;    // The current robot type
        /// <summary>
        /// Set only when a Fake_button_press reply is routed. Robot_fake_button_press waits on it,
        /// and Robot_packet_send clears it before each send.
        /// </summary>
        protected static AutoResetEvent Fake_button_auto_reset_event;


        /// <summary>
        /// Replaced by a new instance on every Init_Robot_settings call.
        /// </summary>
        protected GlobalVariables.BIT Current_bit;

        /// <summary>
        /// Hold the random ids given to the last frame built with both ids 0 (except message ids
        /// 22, 15 and 3). A reply whose indication bytes equal both ids sets the acknowledge event.
        /// Frames built with caller-given ids, such as 0x5A 0x5A for eeprom ranges, leave these
        /// unchanged.
        /// </summary>
        protected byte Packet_id_1;
        protected byte Packet_id_2;
        /// <summary>
        /// Written by Update_robot_configuration from a configuration reply and cleared to None by
        /// Init_Robot_settings. Find_robot and Robot_get_type return it, so the type they report is
        /// the robot's answer, not the type being tried.
        /// </summary>
        protected GlobalVariables.RobotType found_robot;        // The robot type that found
        public static AutoResetEvent Sd_card_auto_reset_event; // Handle SD card activities
        /// <summary>
        /// Created once: Init_Robot_settings builds it only while it is null, so filter parameters
        /// survive a re-initialisation. If the filter holds parameters, binary debug text is
        /// limited to the indexes listed for a matching debug type and row.
        /// </summary>
        public static GlobalVariables.DebugFilter Debug_Raw_data_filter;     // Filter incoming debug packages
        /// <summary>
        /// Remote_control_enable sends it in bits 3 and up of the first packet id byte, then steps
        /// it from 0 to 14 and wraps back to 0.
        /// </summary>
        public static Byte Remote_control_safety_counter;                    // Counter request from robot <-> needed to robot remote control
        /// <summary>
        /// Index of the api_parameters slot that the next eeprom string reply is written to.
        /// Robot_get_eeprom_string sets it before sending, so the reply handler never reads the
        /// slot from the reply itself.
        /// </summary>
        public int Requested_string_id;                                      // Requested string id from GUI debug ascii.
        /// <summary>
        /// Byte 5 of the most recent eeprom string reply; it stays -1 until the first one arrives.
        /// </summary>
        public int Received_string_id = -1;
        /// <summary>
        /// Every handler indexes this list by message id, so it needs an entry for each id a reply
        /// can carry. An id past its end throws; Analyze_incoming_communication_packet catches and
        /// logs that, and the frame is dropped.
        /// </summary>
        public List<GlobalVariables.ResponseInfoType> Response_info;         // The response info to api calls
        /// <summary>
        /// Set to null at the start of each debug packet. It is replaced by the matching
        /// Debug_info_Table entry for a parsed binary row and stays null when no entry matches.
        /// </summary>
        public GlobalVariables.DebugInfoType Debug_info;                     // Raw debug information
        /// <summary>
        /// Rebuilt for each binary debug row that is parsed, and handed with that row in the
        /// published DebugEvent.
        /// </summary>
        public List<GlobalVariables.DebugGraphParameterType> Debug_graph_parameters;  // All debug requested graph parameters
        /// <summary>
        /// When true, debug group headers and selection lines get the receive time appended.
        /// </summary>
        public bool Add_timestamp;                                                    // Adding for log file the time stamp
        private int fail = 0;
        private readonly object packet_lock = new object();   // a reply is read whole before a new request clears the events
        /// <summary>
        /// Both start true in Init_Robot_settings. Binary debug rows are parsed against
        /// Debug_info_Table when either flag is set; graph points are collected only while
        /// Debug_graph_enable is true.
        /// </summary>
        public bool Debug_selection_enable, Debug_graph_enable;

        /// <summary>
        /// Placed between a debug line and its HH:mm:ss:ff receive time in each line written to the
        /// debug text file.
        /// </summary>
        public const String DEBUG_FILE_TIMESTAMP_SEPERATOR = " T*";

        /// <summary>
        /// The base returns null for this and the other table and name arrays below, and derived
        /// classes override them. Convert_area_robot_to_pc indexes Zone_area_name_in_feet or
        /// Zone_area_name_in_meters, so a class that calls it must supply those arrays.
        /// </summary>
        public virtual string[] Language_name
        {
            get { return null; }
        }
        public virtual string[] Lawn_options_table_columns
        {
            get { return null; }
        }

        public virtual string[] Operation_events_log_table_columns
        {
            get { return null; }
        }

        public virtual string[] Battery_run_time_log_table_columns
        {
            get { return null; }
        }

        public virtual string[] Zone_area_name_in_meters
        {
            get { return null; }
        }

        public virtual string[] Zone_area_name_in_feet
        {
            get { return null; }
        }

        /// <summary>
        /// Constructor function
        /// </summary>
        /// <param name="connection_type"></param>
        /// <param name="device_type"></param>
        /// <param name="robot_type"></param>
        public RobotAPI(GlobalVariables.ConnectionType connection_type, GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type, string com_port = null) : base(connection_type, device_type, robot_type)
        {
            // Settings are reset before any event or thread exists; Init_Robot_settings touches
            // none of them.
            Init_Robot_settings();

            // An event created signaled lets a wait return at once until something clears it.
            // Robot_packet_send clears the reply events among these before each request. The
            // static events are replaced each time an instance is built, so an earlier instance's
            // waits use the old objects.
            Acknowledge_recived_auto_reset_event = new AutoResetEvent(true);
            Eeprom_str_recived_auto_reset_event = new AutoResetEvent(true);
            Fake_button_auto_reset_event = new AutoResetEvent(true);
            uart_connection_type = new AutoResetEvent(true);
            ble_connection_type = new AutoResetEvent(true);
            Bit_recived_auto_reset_event = new AutoResetEvent(true);
            Eeprom_params_received = new AutoResetEvent(true);
            // Incoming, Find_robot, Get_configuration, Get_rom_crc, Outgoing and
            // Bit_results_received start unsignaled, so waits on them block until a real signal
            // arrives.
            Incoming_auto_reset_event = new AutoResetEvent(false);
            Find_robot_auto_reset_event = new AutoResetEvent(false);
            Get_configuration_auto_reset_event = new AutoResetEvent(false);
            Get_rom_crc_reset_event = new AutoResetEvent(false);
            Outgoing_auto_reset_event = new AutoResetEvent(false);
            Api_params_returned = new AutoResetEvent(true);
            Bit_results_received = new AutoResetEvent(false);
            Sd_card_auto_reset_event = new AutoResetEvent(true);

            Response_info = new List<GlobalVariables.ResponseInfoType>();
            Outgoing_packets_queue = new GlobalVariables.OutgoingPacketsQueue();

            if (incoming_communication_buffer_handler_thread != null)
                incoming_communication_buffer_handler_thread.Abort();
            // Both threads are background threads, so they do not keep the process alive. They
            // start before a device exists: the incoming loop skips its work while
            // Communication_device is null, and the outgoing loop finds an empty queue.
            incoming_communication_buffer_handler_thread = new Thread(Incoming_communication_handler) { IsBackground = true, Name = "Robot Api Incomming thread" };
            incoming_communication_buffer_handler_thread.Start();

            if (outgoing_communication_handler_thread != null)
                outgoing_communication_handler_thread.Abort();
            outgoing_communication_handler_thread = new Thread(Outgoing_communication_handler) { IsBackground = true, Name = "Robot Api Outgoing thread" };
            outgoing_communication_handler_thread.Start();

            // Chooses the device and, when com_port is given, opens or connects it. The robot type
            // is stored afterwards.
            Set_Connection_Type(connection_type, com_port);

            Current_robot_type = robot_type;
        }

        /// <summary>
        /// Initialize all robot settings
        /// </summary>
        public void Init_Robot_settings()
        {
            // Reset requested string id
            Requested_string_id = 0;
            // With both ids 0, any reply routed with indication bytes 0 matches them and sets the
            // acknowledge event. Every short-form reply has indication bytes 0.
            Packet_id_1 = 0;
            Packet_id_2 = 0;
            GlobalVariables.Received_all_robot_settings = false;
            GlobalVariables.Number_of_eeproms_in_robot = 0;
            Requested_eeprom_param_index = 0;
            Requested_eeprom_param_value = 0;

            Remote_control_safety_counter = 0;

            // Acknowledge_recived is static, so this reset is seen by every instance.
            Acknowledge_recived = false;

            Debug_info = new GlobalVariables.DebugInfoType();
            Debug_graph_parameters = new List<GlobalVariables.DebugGraphParameterType>();
            Add_timestamp = false;

            Debug_selection_enable = true;
            Debug_graph_enable = true;

            found_robot = GlobalVariables.RobotType.None;

            if (Debug_Raw_data_filter == null)
                Debug_Raw_data_filter = new GlobalVariables.DebugFilter();

            Current_bit = new GlobalVariables.BIT();
        }

        /// <summary>
        /// Set connection type to the robot
        /// </summary>
        /// <param name="connection_type"></param>
        public void Set_Connection_Type(GlobalVariables.ConnectionType connection_type, string com_port = null)
        {
            // The previous device is closed before the new one replaces it, so switching
            // connection types does not leave the old port held open.
            if (Communication_device != null)
                Communication_device.Close("Set_Connection_Type");

            Logger.Log.InfoFormat("Connection Type set - {0}", connection_type.ToString());

            Connection_type = connection_type;

            switch (connection_type)
            {
                case GlobalVariables.ConnectionType.Serial_port:
                    // Each device gets the shared Incoming_auto_reset_event, so the bytes it
                    // receives wake the incoming thread.
                    Communication_device = new ComPort(Incoming_auto_reset_event);
                    // Without com_port the device is only created. Find_robot later sets its port
                    // parameters and opens it once per attempt.
                    if (com_port != null)
                    {
                        Communication_device.Update_port_parameters(com_port, Device_type, Robot_type);
                        Communication_device.Try_open();
                    }
                    break;

                case GlobalVariables.ConnectionType.BLE:
                    Communication_device = new BLE(Incoming_auto_reset_event);
                    if (com_port != null)
                    {
                        Communication_device.Update_port_parameters(com_port, Device_type, Robot_type);
                        // For BLE the port string only sets the parameters; the link is made with
                        // Connect to the device Manager has selected.
                        bool connected_BLE = Communication_device.Connect(Manager.Ble_selected_device);
                    }
                    break;

                case GlobalVariables.ConnectionType.USB:
                    Communication_device = new Usb(Incoming_auto_reset_event);
                    if (com_port != null)
                    {
                        Communication_device.Update_port_parameters(com_port, Device_type, Robot_type);
                        Communication_device.Try_open();
                    }
                    break;

                case GlobalVariables.ConnectionType.Http_client:
                    // The HTTP client device gets no port parameters and is not opened here.
                    Communication_device = new HttpClientDevice(Incoming_auto_reset_event);
                    break;

            }
        }


        /// <summary>
        /// Handle the incoming buffer
        /// </summary>
        public override void Incoming_communication_handler()
        {
            try
            {
                Manager.incoming_thread_id = Thread.CurrentThread.ManagedThreadId;
                byte incomming_byte=0;
                int last_read_index = 0;
                // Frames are collected in a 512-byte array. A frame that reaches 512 bytes before
                // its declared length is dropped.
                byte[] incomming_packet = new byte[512];
                // Parser stages: 0 looks for the preamble; 1 reads the short length or the
                // long-form marker; 4 and 5 read the two long-form length bytes; 2 checks the
                // packet type; 3 collects the rest of the frame until the declared length.
                byte incomming_comm_phrase = 0;
                int incomming_packet_length = 0;
                int message_size = 0;
                int packet_type = 0;
                int message_id = 0;
                int indication_byte_1 = 0;
                int indication_byte_2 = 0;
                bool is_uart_packet_id = false;

                while (true)
                {
                    if (Communication_device != null && Incoming_auto_reset_event != null)
                    {
                        // Waits at most one second, so even if a signal is missed, bytes are read
                        // at least once a second.
                        Incoming_auto_reset_event.WaitOne(1000);
                        // The device advances Receive_buffer_cyclic_index as it writes. This
                        // thread keeps its own read index and consumes bytes until the two meet,
                        // so each byte is parsed once.
                        while (Communication_device.Receive_buffer_cyclic_index != last_read_index)      // run all time while there is unread bytes in buffer
                        {
                            incomming_byte = Communication_device.Incomming_buffer[last_read_index];        // read byte from buffer
                            // The read index wraps: after slot
                            // COM_INCOMING_BUFFER_BYTES_NUMBER_MAX minus 1, the next index is 0.
                            last_read_index = (last_read_index + 1) % CommunicationType.COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;             // promote read index of buffer
                            switch (incomming_comm_phrase)                                                    // detect phrase state
                            {
                                case 0:                                                                              // still not find packet start byte
                                    if (incomming_byte == GlobalVariables.API_MSG_PREAMBLE)                                                     // start new phrase (get packet header byte 1)
                                    {
                                        // Each frame starts in a fresh array with every counter
                                        // cleared, so bytes from a dropped frame cannot carry into
                                        // the next one.
                                        incomming_packet = new byte[512]; 
                                        incomming_packet_length = 0;                                          // clear packet length parameter
                                        message_size = 0;                                          // clear packet size parameter
                                        packet_type = 0;                                           // clear packet type parameter
                                        message_id = 0;
                                        indication_byte_1 = 0;                                           // clear indication byte parameter
                                        indication_byte_2 = 0;
                                        is_uart_packet_id = false;
                                        incomming_packet[0] = incomming_byte;                                // fill first byte into received packet
                                        incomming_comm_phrase = 1;                                           // mark phrase stage
                                        incomming_packet_length++;                                          // fill packet length parameter
                                    }
                                    break;
                                case 1:                                                                             // get packet header byte 2
                                    incomming_packet[1] = incomming_byte;                                           // fill second byte into received packet
                                    // A second byte of 1 marks the long form. The real length is
                                    // then the word at bytes 2 and 3, which stages 4 and 5 read.
                                    if (incomming_byte == 1)                               // case uart analyze packet
                                    {
                                        incomming_comm_phrase = 4;
                                        is_uart_packet_id = true;
                                        incomming_packet_length++;                                          // fill packet length parameter
                                    }
                                    else // normal packet
                                    {
                                        incomming_comm_phrase = 2;                                           // mark phrase stage 
                                        incomming_packet_length++;                                          // fill packet length parameter
                                        // In the short form this byte is the length of the whole
                                        // frame, preamble and check sum included. A frame with no
                                        // data is 7 bytes: preamble, length, type, message id, two
                                        // packet ids and check sum.
                                        message_size = incomming_byte;                                          // packet size
                                    }
                                    break;
                                case 4:                                                                            // get packet type
                                    incomming_comm_phrase = 5;
                                    incomming_packet[incomming_packet_length] = incomming_byte;                   // fill packet type byte into received packet
                                    incomming_packet_length++;                                          // fill packet length parameter
                                    break;
                                case 5:
                                    incomming_comm_phrase = 2;                                           // mark phrase stage 
                                    incomming_packet[incomming_packet_length] = incomming_byte;                   // fill packet type byte into received packet
                                    // The length word is read only after both bytes 2 and 3 are
                                    // stored.
                                    message_size = GlobalFunctions.Convert_byte_array_to_ushort_value(incomming_packet,2);  // 2 bytes for packet size  
                                    incomming_packet_length++;                                          // fill packet length parameter
                                    break;
                                case 2:                                                                              // get message id
                                    incomming_packet[incomming_packet_length] = incomming_byte;
                                    // Only packet types 7, 9, 10, 30, 31 and 32 are accepted. Any
                                    // other byte sends the parser back to stage 0 and drops the
                                    // frame; the preamble search resumes with the following byte.
                                    if (incomming_byte == 7 ||
                                        (incomming_byte >= 9 && incomming_byte <= 10) ||
                                        (incomming_byte >= 30 && incomming_byte <= 32)
                                        ) // Should get only messages that exist 
                                    {
                                        incomming_packet_length++;                                          // fill packet length parameter
                                        incomming_comm_phrase = 3;                                           // mark phrase stage 
                                        packet_type = incomming_byte;
                                    }
                                    else // Reset instead of getting meaningless messages
                                    {
                                        incomming_comm_phrase = 0;                                           // mark phrase stage 
                                    }
                                    break;

                                case 3:                                                                               // get packet periodic data into packet
                                    if (incomming_packet_length < 512)                                 // in case that recvicved packet reach to its maximum
                                    {
                                        // message_id keeps the first nonzero byte of this stage;
                                        // for a nonzero id that is the byte right after the packet
                                        // type.
                                        if (message_id == 0)
                                            message_id = incomming_byte;
                                        incomming_packet[incomming_packet_length] = incomming_byte;
                                        incomming_packet_length++;
                                        // The frame is complete when the collected count equals
                                        // the declared length; a 7-byte short frame completes on
                                        // the byte at index 6. A declared length below the bytes
                                        // already collected is never matched, so collection goes
                                        // on until the 512-byte limit resets the parser.
                                        if (incomming_packet_length == message_size)
                                        {
                                            // Only long-form frames fill the indication bytes,
                                            // from indexes 6 and 7 where their packet ids sit.
                                            // Short-form frames pass 0 for both, so the router
                                            // matches them only against packet ids of 0.
                                            if (is_uart_packet_id)
                                            {
                                                indication_byte_1 = incomming_packet[6];
                                                indication_byte_2 = incomming_packet[7];
                                            }
                                            incomming_comm_phrase = 0;                                   // set phrase to end - last byte of packet is received
                                            incomming_packet_length = 0;
                                            // The last byte must equal Check_sum over the declared
                                            // length. On a mismatch the frame is dropped and no
                                            // reply event is set, so a waiting caller times out.
                                            if (incomming_packet[message_size - 1] == GlobalFunctions.Check_sum(incomming_packet, message_size))           // end of packet - check packet
                                            {
                                                // Handlers run on this thread, so further bytes are
                                                // not parsed until the handlers and their event
                                                // signals have finished.
                                                lock (packet_lock)
                                                    Analyze_incoming_communication_packet(incomming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2); // in case that checksum success, try analyze packet
                                            }

                                            // The device's per-byte event is cleared after every
                                            // completed frame, whether or not the check sum
                                            // matched.
                                            Communication_device.Incoming_byte_auto_reset_event.Reset();
                                        }
                                    }
                                    else
                                    {

                                        // At 512 bytes the frame is dropped. The byte that
                                        // overflowed is not stored, and the parser goes back to
                                        // searching for a preamble.
                                        Communication_device.Incoming_byte_auto_reset_event.Reset();
                                        incomming_comm_phrase = 0;           // in case that packet length is larger than packet restart state machine
                                    }
                                    break;
                                default:
                                    incomming_comm_phrase = 0;               // in case that unexpected state return to idle
                                    incomming_packet_length = 0;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception)
            {
                // Any other exception starts a replacement thread and lets this one end. The new
                // thread starts with read index 0 and an empty frame, so it parses the cyclic
                // buffer again from its start. A ThreadAbortException ends the thread with no
                // replacement.
                incoming_communication_buffer_handler_thread = new Thread(Incoming_communication_handler) { IsBackground = true, Name = "Robot Api Incomming thread" };
                incoming_communication_buffer_handler_thread.Start();
            }
        }


        /// <summary>
        /// Send packet if queue is not empty
        /// </summary>
        public override void Outgoing_communication_handler()
        {
            try
            {
                Manager.outgoing_thread_id = Thread.CurrentThread.ManagedThreadId;
                byte[] outgoing_package;
                while (true)
                {
                    // Waits at most one second on the queue's own event, so queued frames still go
                    // out at least once a second if a signal is missed.
                    Outgoing_packets_queue.m_outgoing_communication_auto_reset_event.WaitOne(1000);
                    // count is a snapshot, refreshed after each frame, so frames queued during a
                    // pass are picked up in the same pass.
                    int count = Outgoing_packets_queue.Count;
                    while (count > 0)
                    {
                        int index;
                        GlobalVariables.OutgoingPacketsQueue.OutgoingPacketsQueueItem outgoingPacketsQueueItem;
                        // If the BLE link is down,
                        // Manager.Robot_enable_periodic_communication(true, 0) is called and the
                        // pass ends with the frames still queued. An exception from the link check
                        // also ends the pass, but without that call.
                        if (Get_robot_connection_type() == GlobalVariables.ConnectionType.BLE)
                        {
                            try
                            {
                                if (!((BLE)Communication_device).Is_Connect())
                                {
                                    Manager.Robot_enable_periodic_communication(true, 0);
                                    break;
                                }
                            }
                            catch (Exception) { break; }
                        }
                        outgoing_package = null;
                        index = Outgoing_packets_queue.Index_get_by_priority();
                        // An index outside the snapshot ends the pass; the queue waits for the
                        // next wake-up.
                        if (index < 0 || index > (count - 1))
                        {
                            break;
                        }
                        else if (Outgoing_packets_queue.Item_is_timeout(index))
                        {
                            Outgoing_packets_queue.Dequeue(index);
                            index = Outgoing_packets_queue.Index_get_by_priority();
                        }
                        outgoingPacketsQueueItem = Outgoing_packets_queue.Dequeue(index);
                        if (outgoingPacketsQueueItem != null)
                        {
                            outgoing_package = outgoingPacketsQueueItem.Values;
                        }
                        // A frame is written only if it has at least two bytes and no fewer bytes
                        // than its length byte at index 1. That length byte also sets how many
                        // bytes are written.
                        if (outgoing_package != null && 
                            outgoing_package.Count() > 1 &&
                            (outgoing_package.Count() >= outgoing_package[1]))
                        {
                            // If the device is closed, the frame already taken from the queue is
                            // discarded, not requeued.
                            if (Communication_device.Is_open())
                            {
                                // BLE frames longer than 150 bytes go out in 150-byte slices 5 ms
                                // apart. A 200-byte frame is written as bytes 0 to 149, then 150
                                // to 199.
                                if ((this.Connection_type == GlobalVariables.ConnectionType.BLE) && (outgoing_package[1] > 150))
                                {
                                    for (int i = 0; i < outgoing_package[1]; i = i+150)
                                    {
                                        Communication_device.Write(outgoing_package, i, ((outgoing_package[1] - i) > 150) ? 150 : (outgoing_package[1] - i));
                                        Thread.Sleep(5);
                                    }
                                }
                                else 
                                {
                                    Communication_device.Write(outgoing_package, 0, outgoing_package[1]);
                                }
                            }
                        }
                        count = Outgoing_packets_queue.Count;
                    }
                    // Cleared after the pass. A frame queued just before the clear still goes out
                    // when the one-second wait times out.
                    Outgoing_packets_queue.m_outgoing_communication_auto_reset_event.Reset();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
                // After an unexpected exception a replacement thread is started, as for the
                // incoming thread.
                outgoing_communication_handler_thread = new Thread(Outgoing_communication_handler) { IsBackground = true, Name = "Robot Api Outgoing thread" };
                outgoing_communication_handler_thread.Start();
            }            
        }

        /// <summary>
        /// Send packet to the communication queue
        /// </summary>
        /// <param name="outgoing_packet"></param>
        public void Robot_packet_send(byte[] outgoing_packet, int priority = 5)
        {
            object transmit_data = Communication_device;
            // The reply events are cleared before the packet goes out, so a quick reply is not lost
            // to a reset after sending; not while a reply is being read, whose events come after.
            lock (packet_lock)
                foreach (AutoResetEvent reply in new[] { Acknowledge_recived_auto_reset_event, Eeprom_params_received, Eeprom_str_recived_auto_reset_event, Fake_button_auto_reset_event, Bit_recived_auto_reset_event, Api_params_returned })
                    reply.Reset();
            // Priority defaults to 5, and every request in this class passes 5. The Find_robot,
            // uart, ble and Bit_results_received events are not cleared above, so their callers
            // reset them when needed.
            Outgoing_packets_queue.Enqueue(outgoing_packet, ref Communication_device, priority, 1);
        }

        /// <summary>
        /// Locks the mutex.
        /// </summary>
        /// <param name="mutex">The mutex.</param>
        /// <returns></returns>
        public bool Mutex_lock(Mutex mutex)
        {
            // Waits only 5 ms. False means another thread holds the mutex, and the caller must
            // then not call Mutex_unlock.
            return mutex.WaitOne(5) ? true : false;
        }

        /// <summary>
        /// Unlocks the mutex.
        /// </summary>
        /// <param name="mutex">The mutex.</param>
        public void Mutex_unlock(Mutex mutex)
        {
            // ReleaseMutex throws unless the calling thread owns the mutex. Call this only after
            // Mutex_lock returned true on the same thread.
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Try to find connection
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public GlobalVariables.RobotType Find_robot(string port)
        {
            Stopwatch stopWatch;

            // Bytes already in the input buffer are discarded, so an old reply cannot be taken as
            // this search's answer.
            Communication_device.Discard_in_buffer();
            stopWatch = new Stopwatch();

            // Robot types are tried in enum order, and the first configuration reply ends the
            // search.
            foreach (GlobalVariables.RobotType type in Enum.GetValues(typeof(GlobalVariables.RobotType)))
            {
                if (type != GlobalVariables.RobotType.None && type <= GlobalVariables.RobotType.RT_robot)   // the types Set_robot_type makes
                {
                    try
                    {
                        switch (Connection_type)
                        {
                            case GlobalVariables.ConnectionType.Serial_port:
                                bool Opened = true;
                                // The serial port is set up for the type being tried and opened
                                // with 5 as Open's argument. The robot is asked for its
                                // configuration, and the port is closed again whether or not it
                                // answered.
                                bool did_update = Communication_device.Update_port_parameters(port, Device_type, type);
                                Opened = Communication_device.Open(5);
                                stopWatch.Restart();
                                Find_robot_auto_reset_event.Reset();
                                // Ids 0 and 0 make Robot_prepare_packet_to_send choose random
                                // packet ids. The final 30 is the packet type that every request
                                // in this class passes.
                                Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, 30), 5);
                                if (Find_robot_auto_reset_event.WaitOne(Communication_device.Robot_get_configuration_wait_time))
                                {
                                    stopWatch.Stop();
                                    Logger.Log.InfoFormat("Found Robot of type - {0}, Found in {1} ms", type.ToString(), stopWatch.ElapsedMilliseconds);
                                    Communication_device.Close("Find_robot");
                                    // The returned type is the one the reply named, which can
                                    // differ from the loop type written in the log line.
                                    return found_robot;
                                }
                                Communication_device.Close("Find_robot");

                                break;

                            case GlobalVariables.ConnectionType.Http_client:
                                Find_robot_auto_reset_event.Reset();
                                // The HTTP device is not set up or opened per type. One request is
                                // sent per type, with a 200 ms pause after a miss.
                                Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, 30), 5);
                                if (Find_robot_auto_reset_event.WaitOne(Communication_device.Robot_get_configuration_wait_time))
                                {
                                    return found_robot;
                                }
                                Thread.Sleep(200);
                                break;

                            case GlobalVariables.ConnectionType.BLE:
                                // Only BLE names containing "Mo" are tried. With any other name
                                // every type is skipped and the search returns None.
                                if (port.Contains("Mo"))
                                {
                                    stopWatch.Restart();
                                    if (port != "")
                                    {
                                        // A failed Connect is followed by a 2.5 s pause before the
                                        // link is checked again. If the link is still down, the
                                        // search moves on to the next type.
                                        if (!((BLE)Manager.Robot_api.Communication_device).Connect(port))
                                           Thread.Sleep(2500);
                                        if (!((BLE)Manager.Robot_api.Communication_device).Is_Connect())
                                        {
                                            break;
                                        }
                                    }
                                    Find_robot_auto_reset_event.Reset();

                                    // Up to five requests, 50 ms apart, are sent before giving up
                                    // on this type.
                                    for (int i = 0; i < 5; i++)
                                    {
                                        Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, 30), 5);
                                        if (Find_robot_auto_reset_event.WaitOne(Communication_device.Robot_get_configuration_wait_time))
                                        {
                                            stopWatch.Stop();
                                            Logger.Log.InfoFormat("Found Robot of type - {0}, Found in {1} ms", type.ToString(), stopWatch.ElapsedMilliseconds);
                                            return found_robot;
                                        }
                                        Thread.Sleep(50);
                                    }

                                }
                                break;

                            case GlobalVariables.ConnectionType.USB:
                                bool USB_Opened = true;
                                // USB always sets its parameters for a Robot device and RK_robot,
                                // whatever type the loop is on, so each pass repeats the same
                                // attempt.
                                bool did_succeed = Communication_device.Update_port_parameters(port, GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RK_robot);
                                USB_Opened = Communication_device.Open(5);
                                stopWatch.Restart();
                                Find_robot_auto_reset_event.Reset();
                                Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, 30), 5);
                                if (Find_robot_auto_reset_event.WaitOne(Communication_device.Robot_get_configuration_wait_time))
                                {
                                    stopWatch.Stop();
                                    Logger.Log.InfoFormat("Found Robot of type - {0}, Found in {1} ms", type.ToString(), stopWatch.ElapsedMilliseconds);
                                    Communication_device.Close("Find_robot");
                                    return found_robot;
                                }
                                Communication_device.Close("Find_robot");
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // IsAssignableFrom holds when the exception's runtime type is
                        // UnauthorizedAccessException or one of its base types; the port is then
                        // recorded as locked. Every failure is reported and closes the device, and
                        // the search moves to the next type.
                        if (ex.GetType().IsAssignableFrom(typeof(System.UnauthorizedAccessException)))
                        {
                            Communication_device.Add_new_locked_comport(port);
                        }
                        Manager.Catch_exception(ex, "Find_robot");
                        Communication_device.Close("Find_robot");
                        continue;
                    }
                }
            }
            // Reached only when no type got an answer.
            return GlobalVariables.RobotType.None;
        }

        /// <summary>
        /// pars incoming packet
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_communication_packet(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            try
            {
                // Packets are routed by packet type first. Only UART and mobile-application
                // packets are then routed by message name, and types with no case here are
                // ignored.
                switch (packet_type)
                {
                    case GlobalVariables.API_MSG_TYPE_DEBUG_STR:  // debug ascii
                    case GlobalVariables.API_MSG_TYPE_DEBUG_DATA: // debug bytes
                        // Debug packets are parsed only while Manager reports debugging enabled;
                        // otherwise they are dropped.
                        if (Manager.Get_robot_debug_enable())
                        {
                            Analyze_incoming_communication_packet_debug(incoming_packet);
                        }

                        break;

                    case GlobalVariables.API_MSG_TYPE_BLUETOOTH: // ble

                        ble_connection_type.Set();
                        break;

                    case GlobalVariables.API_MSG_TYPE_UART: // uart
                    case GlobalVariables.API_MSG_TYPE_MOBILE_APPLICATION:

                        uart_connection_type.Set();

                        // The message name comes from Manager's table of robot messages. A name
                        // with no case here still reaches the shared steps after the switch.
                        switch (Manager.Get_api_message_id(message_id, GlobalVariables.DeviceType.Robot))
                        {
                            case "A2d":
                                Analyze_incoming_a2d_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                break;
                            case "Telemetry":
                                Analyze_incoming_telemetry_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                break;
                            case "Bit":
                                Bit_results_received.Set();
                                Analyze_incoming_bit_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                break;
                            case "Acknowledge":
                                Analyze_incoming_acknowledge_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                break;
                            case "Eeprom_param_get_default":
                            case "Eeprom_param_get":
                                Analyze_incoming_eeprom_param_get_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                break;
                            case "eeprom_default_params_get":
                            case "eeprom_params_get":
                            case "external_data":
                            case "eeprom_params_get_1":
                                Analyze_incoming_eeprom_params_get_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                break;
                            case "Robot_configuration":
                                // The acknowledge event is set before the configuration is stored,
                                // so a thread waiting on it can run before
                                // Update_robot_configuration finishes. Find_robot_auto_reset_event
                                // is set only after the values are stored.
                                Acknowledge_recived_auto_reset_event.Set();
                                Update_robot_configuration(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                break;
                            case "Automatic_operation":
                                Analyze_incoming_automatic_operation_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                break;
                            case "remote_control":
                                break;
                            case "Eeprom_string_get":
                                if (Analyze_incoming_eeprom_string_get_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2))
                                {
                                    Eeprom_str_recived_auto_reset_event.Set();
                                }
                                break;
                            case "Miscellaneous":
                                Analyze_incoming_miscellaneous_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                // The reply type is stored after the values, and the acknowledge
                                // event is set after that, so Robot_send_miscellaneous sees the
                                // values whenever it sees its type. The type is the word at the
                                // start of the data: byte 6 in the short form, byte 8 in the long
                                // form.
                                Miscellaneous_reply_type = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, Data_index(incoming_packet));
                                Acknowledge_recived_auto_reset_event.Set();
                                break;
                            case "special_information":
                                Analyze_incoming_special_information_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                break;
                            case "rom_memory_test":
                                Analyze_incoming_rom_memory_test_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                break;
                            case "user_message":
                                // User messages are ignored until the robot type is known, because
                                // the message table is looked up by type.
                                if (Manager.Robot_info.Robot_type != GlobalVariables.RobotType.None)
                                    Analyze_incoming_user_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
                                break;
                            case "Fake_button_press":
                                Fake_button_auto_reset_event.Set();
                                break;
                        }
                        // Acknowledged once the reply's values are stored.
                        if (indication_byte_1 == Packet_id_1 && indication_byte_2 == Packet_id_2)
                            Acknowledge_recived_auto_reset_event.Set();
                        // Every routed reply, whatever its message, sets this event after the
                        // acknowledge check.
                        Api_params_returned.Set();
                        // The reply's indication bytes are kept per message id; for short-form
                        // replies both are 0.
                        Response_info[message_id].packet_id[0] = indication_byte_1;
                        Response_info[message_id].packet_id[1] = indication_byte_2;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception in routing or in a handler, such as an index outside Response_info
                // or outside the packet, is logged with code 1010 and the frame is dropped. Events
                // not yet set stay unset.
                Manager.Catch_exception(ex, "Analyze_incoming_communication_packet", 1010, "Analyze incoming communication packet ");
            }

        }

        /// <summary>
        /// Analyze a2d command
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_a2d_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            // Byte 6 holds the number of values, and each value is a word starting at byte 7. A
            // count of 3 reads the words at 7, 9 and 11 into parameters 0 to 2.
            int number_of_a2d = incoming_packet[6];
            for (int i = 0; i < number_of_a2d; i++)
            {
                Response_info[Manager.Get_api_message_id("A2d", GlobalVariables.DeviceType.Robot)].api_parameters[i].parameter =
                GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, ((i * 2) + 7));
            }
        }

        /// <summary>
        /// Analyze the eeorom get packet
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_eeprom_params_get_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            // Values are stored only for replies that echo the 0x5A 0x5A packet ids sent by
            // Robot_get_eeprom_params and Robot_get_eeprom_default_param. Other replies only set
            // the event below.
            if (incoming_packet[4] == 0x5A && incoming_packet[5] == 0x5A)
            {
                int params_index = 1;
                // Each value takes 4 bytes between the 6 header bytes and the check sum. A 15-byte
                // frame holds (15 - 7) / 4 = 2 values, at bytes 6 and 10, stored as parameters 1
                // and 2. The count comes from the short-form length byte: in the long form byte 1
                // is 1, giving (1 - 7) / 4 = -1 and no values.
                Response_info[message_id].api_parameters[0].parameter = (incoming_packet[1] - 7) / 4; // Num of params
                Requested_eeprom_param_value = (int)GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, 6);
                for (int i = 6; i <= (incoming_packet[1] - 1 - 4); i = i + 4)
                {
                    long requested_param_value = GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, i);
                    Response_info[message_id].api_parameters[params_index].parameter=requested_param_value;
                    params_index++;
                }
            }
            // Set even when the ids did not match and nothing was stored, so a waiter cannot tell
            // the two cases apart from the event alone.
            Eeprom_params_received.Set();   // once the values are stored
        }

        /// <summary>
        /// Analyze the bit packet
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_bit_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
        }

        /// <summary>
        /// Analyze the automatic operation packet
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_automatic_operation_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
                // Only byte 8 of the reply is kept, as parameter 0.
                Response_info[Manager.Get_api_message_id("Automatic_operation", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter = incoming_packet[8];
        }

        /// <summary>
        /// Analyze the telemetry packet
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_telemetry_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            
        }

        /// <summary>
        /// Analyze the acknowledge packet
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_acknowledge_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            // Bytes 4 and 5, the packet ids the robot echoed, are stored as parameters 0 and 1;
            // Robot_response_init zeroes them.
            Response_info[Manager.Get_api_message_id("Acknowledge", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter = incoming_packet[4];
            Response_info[Manager.Get_api_message_id("Acknowledge", GlobalVariables.DeviceType.Robot)].api_parameters[1].parameter = incoming_packet[5];

                if (incoming_packet[4] == Packet_id_1 && incoming_packet[5] == Packet_id_2)
                {
                    Acknowledge_recived_auto_reset_event.Set();
                }

            // An echoed pair of 80 and 80 also sets the BIT event that Wait_for_bit_acknowledge
            // waits on.
            if (incoming_packet[4] == 80 && incoming_packet[5] == 80)
            {
                Bit_recived_auto_reset_event.Set();
            }
        }

        /// <summary>
        /// Analyze the eeorom get packet
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_eeprom_param_get_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
                // The value goes into slot Requested_eeprom_param_index, which
                // Robot_get_eeprom_param set before sending; the slot is not read from the reply.
                // A second request sent before this reply arrives moves the slot.
                Response_info[message_id].api_parameters[Requested_eeprom_param_index].parameter = GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, 6);
                Requested_eeprom_param_value = (int)GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, 6);
                Eeprom_params_received.Set();
        }

        /// <summary>
        /// Analyze the eeorom string get packet
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual bool Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            // Byte 5 is the second packet id, which Robot_get_eeprom_string sets to byte 1 of the
            // string id's two-byte form.
            Received_string_id = incoming_packet[5];
            try
            {                
                // The slot is cleared first, so a shorter string does not keep the tail of an
                // older one.
                Response_info[Manager.Get_api_message_id("Eeprom_string_get", GlobalVariables.DeviceType.Robot)].api_parameters[Requested_string_id].parameter_string = string.Empty;
                // The text runs from byte 6 up to the check sum, so a 12-byte frame carries 12 - 7
                // = 5 characters, bytes 6 to 10. Convert.ToChar turns each byte into the char with
                // the same code.
                int message_length = incoming_packet[1] - 7;
                for (int i = 0; i < message_length; i++)
                {
                    Response_info[Manager.Get_api_message_id("Eeprom_string_get", GlobalVariables.DeviceType.Robot)].api_parameters[Requested_string_id].parameter_string += Convert.ToChar(incoming_packet[6 + i]).ToString();
                }
                return true;
            }
            catch (Exception ex)
            {
                // A failure is logged and false is returned. The router then does not set the
                // string event, so a waiting Robot_get_eeprom_string times out.
                Manager.Catch_exception(ex, "Analyze_incoming_eeprom_string_get_message");
            }
            return false;
        }

        /// <summary>
        /// Analyze the miscellaneous packet
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_miscellaneous_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            // Reply data: the miscellaneous id (word), then its values as words (the count reply:
            // last parameter id, number of strings), stored as parameters 0, 1, ...
            int data_index = Data_index(incoming_packet);
            // A word is read only if it ends before the check sum. With data_index 6 and an
            // 11-byte frame, i = 0 reads bytes 8 and 9 (9 < 10) and i = 1 stops (11 < 10 fails),
            // so one value is stored as parameter 0.
            for (int i = 0; data_index + 2 + i * 2 + 1 < message_size - 1; i++)
                Response_info[message_id].api_parameters[i].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, data_index + 2 + i * 2);
        }

        /// <summary>The type of the last Miscellaneous reply stored (-1 none since the last one sent).</summary>
        protected int Miscellaneous_reply_type = -1;

        /// <summary>
        /// Index of a reply's data (after the packet ids): 6 in the short form, 8 in the long form
        /// (0xAA, 1, length word, packet type, message id, packet ids, data, check sum).
        /// </summary>
        protected static int Data_index(byte[] incoming_packet)
        {
            return incoming_packet[1] == 1 ? 8 : 6;
        }

        /// <summary>
        /// Analyze the special information packet
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_special_information_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            int num_of_params;
            int i;
            // The data after byte 6 is signed words. A 14-byte frame gives (14 - 8) / 2 = 3
            // values, at bytes 7, 9 and 11, before the check sum at 13. Parameter 0 gets byte 6
            // and parameter 1 the count, so the values start at parameter 2.
            num_of_params = (incoming_packet[1] - 8) / 2;
            Response_info[Manager.Get_api_message_id("special_information", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter = incoming_packet[6];
            Response_info[Manager.Get_api_message_id("special_information", GlobalVariables.DeviceType.Robot)].api_parameters[1].parameter = num_of_params;
            for (i = 0; i < num_of_params; i++)
            {
                Response_info[Manager.Get_api_message_id("special_information", GlobalVariables.DeviceType.Robot)].api_parameters[2 + i].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 7 + (i * 2)));
            }

        }

        /// <summary>
        /// Analyze the rom memory test
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_rom_memory_test_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            // Only a nonzero result word at byte 6 is stored, and the 50 ms pause comes before the
            // CRC event is set. A zero result stores and signals nothing, so a waiter times out.
            if (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6) != 0) // rom CRC test fails
            {
                Response_info[Manager.Get_api_message_id("rom_memory_test", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter =
                GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);
                Thread.Sleep(50);
                Get_rom_crc_reset_event.Set();
            }
        }

        /// <summary>
        /// Analyze the user robot messages packet
        /// </summary>
        /// <param name="incoming_packet"></param>
        /// <param name="message_size"></param>
        /// <param name="packet_type"></param>
        /// <param name="message_id"></param>
        /// <param name="indication_byte_1"></param>
        /// <param name="indication_byte_2"></param>
        public virtual void Analyze_incoming_user_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            GlobalVariables.RobotUserMessageType current_robot_messages;
            string current_user_message = string.Empty;
            long byte_mask = 1;
            int total_messages = 3;
            // Byte 4 is a bit mask of message kinds: bit 0 user, bit 1 system failure, bit 2 stop
            // reason, tested in turn as byte_mask doubles. A zero mask or an unknown robot type
            // ends the method here.
            if (incoming_packet[4] == 0 || Manager.Robot_info.Robot_type == GlobalVariables.RobotType.None)
                return;
            for (int current_message_index = 0; current_message_index < total_messages; current_message_index++)
            {
                //0 - user 1-system failure 2-stop command
                if (current_message_index == (int)GlobalVariables.RobotMessageType.User_message && ((long)(incoming_packet[4]) & byte_mask) != 0)
                {
                   if (Manager.Robot_info.Robot_type == GlobalVariables.RobotType.RS_robot)
                   {
                       //since RS robot user message expecting time field - there is no reason to send user message
                   }
                   else
                   {
                       // The user message id is the word at byte 5, looked up in
                       // Robot_user_messages by kind, robot type and id. If there is no match, an
                       // RK robot still reports the raw number unless it is 0.
                       current_robot_messages = GlobalVariables.Robot_user_messages.Find(message => (message.Message_type == GlobalVariables.RobotMessageType.User_message && message.Robot_type == Manager.Robot_info.Robot_type && message.Message_id == (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 5))));
                       if (current_robot_messages != null)
                       {
                           current_user_message = current_robot_messages.Message;
                           Manager.Send_robot_message_Notification(current_user_message, GlobalVariables.RobotMessageType.User_message);
                       }
                       else if (Manager.Robot_info.Robot_type == GlobalVariables.RobotType.RK_robot)
                       {
                           
                           current_user_message = (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 5)).ToString();
                           if (current_user_message != "0")
                               Manager.Send_robot_message_Notification(current_user_message, GlobalVariables.RobotMessageType.User_message);
                       }
                   }
                }
                //system failure message
                else if (current_message_index == (int)GlobalVariables.RobotMessageType.System_failure && ((long)(incoming_packet[4]) & byte_mask) != 0)
                {
                    // The system failure id is the word at byte 9. A failure found in the table is
                    // reported and also stops the running test through
                    // Manager.Stop_test_by_system_failure.
                    current_robot_messages = GlobalVariables.Robot_user_messages.Find(message => (message.Message_type == GlobalVariables.RobotMessageType.System_failure && message.Robot_type == Manager.Robot_info.Robot_type && message.Message_id == (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 9))));
                    if (current_robot_messages != null)
                    {
                        current_user_message = current_robot_messages.Message;
                        Manager.Send_robot_message_Notification(current_user_message, GlobalVariables.RobotMessageType.System_failure); 
                        Manager.Stop_test_by_system_failure(current_user_message);
                    }
                    else if (Manager.Robot_info.Robot_type == GlobalVariables.RobotType.RK_robot)
                    {
                        
                        current_user_message = (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 9)).ToString();
                        if (current_user_message != "0")
                           Manager.Send_robot_message_Notification(current_user_message, GlobalVariables.RobotMessageType.System_failure);
                    }
                }
                //robot stop reason
                else if (current_message_index == (int)GlobalVariables.RobotMessageType.Stop_reason && ((long)(incoming_packet[4]) & byte_mask) != 0
                  && ((GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 9)) == 0)) // all lights are off-no debug_active
                {
                    // The stop reason is the word at byte 7. It is reported only while the failure
                    // word at byte 9 is 0.
                    current_robot_messages = GlobalVariables.Robot_user_messages.Find(message => (message.Message_type == GlobalVariables.RobotMessageType.Stop_reason && message.Robot_type == Manager.Robot_info.Robot_type && message.Message_id == (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 7))));
                    if (current_robot_messages != null)
                    {
                        current_user_message = current_robot_messages.Message;
                        Manager.Send_robot_message_Notification(current_user_message, GlobalVariables.RobotMessageType.Stop_reason);
                    }
                    else if (Manager.Robot_info.Robot_type == GlobalVariables.RobotType.RK_robot)
                    {
                        
                        current_user_message = (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 7)).ToString();
                        if (current_user_message != "0")
                            Manager.Send_robot_message_Notification(current_user_message, GlobalVariables.RobotMessageType.Stop_reason);
                    }
                }
                // Moves to the bit for the next message kind: 1, then 2, then 4.
                byte_mask <<= 1;
            }
        }

        /// <summary>
        /// Analyze debug information
        /// </summary>
        /// <param name="incoming_packet"></param>
        public void Analyze_incoming_communication_packet_debug(byte[] incoming_packet)
        {
            try
            {
                String current_row = string.Empty;
                int debug_type;
                int debug_row;
                // One receive time, in hours down to hundredths of a second, stamps every line and
                // event made from this packet.
                String current_time = DateTime.Now.ToString("HH:mm:ss:ff");
                UTF8Encoding encoding = new UTF8Encoding();
                string raw_data_debug_with_timestamp=string.Empty;
                string selection_debugs_with_timestamp=string.Empty;
                String selection_debugs = String.Empty;   // String creaed from debug rows that should be selected
                string debug_properties = null;
                List<string> convert_bytes = new List<string>();
                string converted =  "";
                // Cleared first, so it stays null unless a binary row finds its Debug_info_Table
                // entry.
                Debug_info = null;
                if (incoming_packet[2] == 9) // debug ascii
                {
                    // ASCII text runs from byte 3 up to the check sum, decoded as UTF-8. A length
                    // byte of 10 gives 10 - 4 = 6 characters, bytes 3 to 8.
                    current_row += encoding.GetString(incoming_packet, 3, incoming_packet[1] - 3 - 1);
                    raw_data_debug_with_timestamp = current_row + DEBUG_FILE_TIMESTAMP_SEPERATOR + current_time + Environment.NewLine;
                    current_row = Environment.NewLine + current_row;
                    // The text is published only when the filter shows headers; otherwise the
                    // event carries an empty string. For ASCII packets the selection line for the
                    // file stays empty.
                    if (Debug_Raw_data_filter.Show_header)
                        selection_debugs = current_row;

                    // Add to queue the new debug rows
                    Manager.Publish(new Events.DebugEvent(selection_debugs, null, DateTime.Now), false);
                }
                else if (incoming_packet[2] == 10) // debug bytes
                {

                    // Byte 3 gives the value width: 0 for one byte, 1 for two, 2 for four, each
                    // read as signed. Values run from byte 4 to the byte before the check sum: a
                    // length of 10 with width 0 gives i = 1 to 5, bytes 4 to 8. Any other width
                    // reads no values.
                    switch (incoming_packet[3])
                    {
                        case 0:  // Ubyte - 1 byte
                            for (int i = 1; i <= (incoming_packet[1] - 3 - 2); i += 1)
                            {
                                converted = GlobalFunctions.Convert_ubyte_to_sbyte(incoming_packet[3 + i]).ToString();
                                convert_bytes.Add(converted);    // Get all converted bytes into list                               
                                current_row += converted + " ";
                            }
                            break;

                        case 1: // Ushort - 2 bytes
                            for (int i = 1; i <= (incoming_packet[1] - 3 - 2); i += 2)
                            {

                                Byte[] temp_ushort = new Byte[] { incoming_packet[3 + i], incoming_packet[3 + i + 1] };
                                converted = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(temp_ushort, 0)).ToString();
                                convert_bytes.Add(converted);  // Get all converted bytes into list
                                current_row += converted + " ";
                            }
                            break;

                        case 2: // Slong - 4 bytes
                            for (int i = 1; i <= (incoming_packet[1] - 3 - 2); i += 4)
                            {
                                Byte[] temp_ulong = new Byte[] { incoming_packet[3 + i], incoming_packet[3 + i + 1], incoming_packet[3 + i + 2], incoming_packet[3 + i + 3] };
                                converted = GlobalFunctions.Convert_ulong_to_slong(GlobalFunctions.Convert_byte_array_to_ulong_value(temp_ulong, 0)).ToString();
                                convert_bytes.Add(converted); // Get all converted bytes into list
                                current_row += converted + " ";
                            }
                            break;
                    }

                    // Values 1 and 2 are the debug type and row, and a value that does not parse
                    // gives 0. With fewer than three values the indexing throws, and the outer
                    // catch logs it.
                    Int32.TryParse(convert_bytes[1], out debug_type);
                    Int32.TryParse(convert_bytes[2], out debug_row);

                    // Filter debug rows if required
                    if (Debug_Raw_data_filter.Parameters.Count > 0) // Check if need to filter debug (filter in users)
                    {
                        // Find for current debug if there is a request in users
                        GlobalVariables.DebugFilter.Param current_result = Debug_Raw_data_filter.Parameters.Find(a => a.Debug_type == debug_type && a.Row_number == debug_row);

                        if (current_result != null)  // If there is a filter
                        {
                            foreach (int param_id in current_result.Param_ids)
                            {
                                // Indexes of requested parameters by user
                                if (convert_bytes.Count > param_id)
                                    selection_debugs += convert_bytes[param_id] + " ";
                            }
                        }
                    }
                    else
                        selection_debugs = current_row; // Else show all debug


                    // Parse data for debug selection and for debug graphs
                    if ((Debug_selection_enable || Debug_graph_enable)
                        && convert_bytes.Count() > 1)
                    {
                        try
                        {
                            Debug_info = new GlobalVariables.DebugInfoType();
                            Debug_graph_parameters = new List<GlobalVariables.DebugGraphParameterType>();

                            
                            // look for all debugging rows containing only one debug_prefix value
                            string debug_prefix = convert_bytes[0];
                            int num_of_ignored_prefixes;
                            if (debug_prefix == "100") // only 3 bytes to ignore
                            {
                                num_of_ignored_prefixes = 3;
                                Debug_info = GlobalVariables.Debug_info_Table.Find(recived_debug =>
                                recived_debug.Robot_type == Manager.Robot_info.Robot_type && recived_debug.Debug_id == debug_type
                                && recived_debug.Row_prefix == debug_prefix && recived_debug.Debug_row_number == debug_row);
                            }
                            else // only two bytes to ignore
                            {
                                num_of_ignored_prefixes = 2;
                                Debug_info = GlobalVariables.Debug_info_Table.Find(recived_debug =>
                                recived_debug.Robot_type == Manager.Robot_info.Robot_type
                                && recived_debug.Row_prefix == debug_prefix);

                            }
                            // Parse debug information - get debug forthe selection window and debug for the graph
                            if (Debug_info != null) // Got a debug_data (rk). 
                            {
                                Debug_info.Time_stamp = current_time;

                                // Table entry k takes value k plus the number of skipped values,
                                // and the last entry is not filled. Parameters marked to show go
                                // into the properties text, and into graph points while graphs are
                                // on.
                                for (int debug_row_index = 0; debug_row_index < Debug_info.Debug_data.Count - 1; debug_row_index++) // Go over all debug param (-1 is because last is empty message) - first is for ignored prefix
                                {
                                    Debug_info.Debug_data[debug_row_index].Value = convert_bytes[debug_row_index + num_of_ignored_prefixes];

                                    if (Debug_info.Debug_data[debug_row_index].Show_param)
                                    {
                                        debug_properties += Debug_info.Debug_data[debug_row_index].Name + ": " + Debug_info.Debug_data[debug_row_index].Value + Environment.NewLine;
                                        // double.Parse follows the current culture. A value that
                                        // fails to parse ends this parsing through the empty catch
                                        // below, keeping what was already collected.
                                        if (Debug_graph_enable)
                                            Debug_graph_parameters.Add(new GlobalVariables.DebugGraphParameterType(Debug_info.Debug_data[debug_row_index].Name, new GlobalVariables.DebugGraphParameterType.GraphValueType(DateTime.Now, double.Parse(Debug_info.Debug_data[debug_row_index].Value))));
                                    }
                                }

                                // The group name heads the properties, with the receive time added
                                // when Add_timestamp is set.
                                if (debug_properties != null)
                                {
                                    if (Add_timestamp)
                                        debug_properties = Debug_info.Debug_gruop_name + " - " + Debug_info.Time_stamp + Environment.NewLine + debug_properties + Environment.NewLine;
                                    else
                                        debug_properties = Debug_info.Debug_gruop_name + Environment.NewLine + debug_properties + Environment.NewLine;
                                }

                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // File lines get the separator and the time. An empty row is passed on as an
                    // empty string rather than as a bare time.
                    selection_debugs_with_timestamp = selection_debugs != string.Empty ? selection_debugs + DEBUG_FILE_TIMESTAMP_SEPERATOR + current_time + Environment.NewLine : string.Empty;
                    raw_data_debug_with_timestamp = current_row != string.Empty ? current_row + DEBUG_FILE_TIMESTAMP_SEPERATOR + current_time + Environment.NewLine : string.Empty;
                    if(Add_timestamp)
                        selection_debugs = selection_debugs + " - " + current_time; 
                    if (selection_debugs != string.Empty)
                        selection_debugs += Environment.NewLine;
                    // Add to queue the new debug rows
                    Manager.Publish(new Events.DebugEvent(selection_debugs, debug_properties, DateTime.Now, false, Debug_graph_parameters, debug_type, debug_row, convert_bytes.Count()), false);
                }
                // Both packet kinds reach the file writer; for ASCII packets only the raw line is
                // filled.
                Manager.Add_debug_row_to_text_file(raw_data_debug_with_timestamp, selection_debugs_with_timestamp);


            }
            catch (Exception ex)          // If there was an error in parafin
            {
                Manager.Catch_exception(ex, "Analyze_incoming_communication_packet_debug");

            }
        }
        /// <summary>
        /// Convert robot area index to zone area name
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>        
        public string Convert_area_robot_to_pc(long area)
        {
            // The distance-unit setting picks the name array. An area outside it returns entry 0:
            // with three names, area 5 gives names[0].
            string[] current_area; // string array from area names in robot
            // Check distance format
            if (Server.Properties.Settings.Default.distance_format_feet)
            {
                current_area = Zone_area_name_in_feet;
            }
            else
            {
                current_area = Zone_area_name_in_meters;
            }

            // Get current zone name
            if (area >= 0 && area < current_area.Length) // Check raange for trade number
            {
                return current_area[area];
            }
            else
                return current_area[0]; // "Error"
        }

        #region Robot

        /// <summary>
        /// The base class has no tables or lawn options: these members return null or false unless
        /// a derived class overrides them.
        /// </summary>
        public virtual DataTable Get_lawn_options_table()
        {
            return null;
        }

        public virtual DataTable Get_operation_events_log_table()
        {
            return null;
        }

        public virtual DataTable Get_battery_run_time_log_table()
        {
            return null;
        }

        public virtual GlobalVariables.LawnOptionsInfo Get_lawn_options_info()
        {
            return null;
        }

        public virtual GlobalVariables.LawnOptionsAlternativeInfo Get_lawn_options_alternative_info()
        {
            return null;
        }

        public virtual bool Send_lawn_options_info(GlobalVariables.LawnOptionsInfo lawn_options_info)
        {
            return false;
        }
        public virtual bool Send_lawn_options_info(GlobalVariables.LawnOptionsAlternativeInfo lawn_options_alt_info)
        {
            return false;
        }

        /// <summary>
        ///  Update robot configiration
        /// </summary>
        public virtual void Update_robot_configuration(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            // check if response for robot type
            if (incoming_packet[1] == 1 && // check if robot type
                incoming_packet[8] != 0 && Enum.IsDefined(typeof(GlobalVariables.RobotType), (int)incoming_packet[8]))
            {
                // Long-form replies (byte 1 is 1) carry the type at byte 8, the configuration id
                // at 9, the release word at 10 and the mainboard version at 12. A type of 0 or a
                // value outside RobotType falls through to the short-form check.
                found_robot = (GlobalVariables.RobotType)incoming_packet[8];
                Manager.Robot_info.Software_configuration_id = incoming_packet[9];
                Manager.Robot_info.Software_release_id = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 10);
                Manager.Robot_info.Mainboard_version = incoming_packet[12];
                // update response info valuse default
                Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter = (int)Manager.Robot_info.Robot_type;
                // Parameter 0 above takes the type already in Manager.Robot_info, not the one just
                // read; found_robot holds the type just read.
                Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[(int)RobotConfigurationParameters.robot_configuration_id].parameter = Manager.Robot_info.Software_configuration_id;
                Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[(int)RobotConfigurationParameters.software_version_release_id].parameter = Manager.Robot_info.Software_release_id;
                Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[(int)RobotConfigurationParameters.mainboard_version].parameter = Manager.Robot_info.Mainboard_version;

                // Let manager know
                Find_robot_auto_reset_event.Set();

            }
            else if (incoming_packet[4] != 0 && // check if RA0 robot uart incomming messsagec
                Enum.IsDefined(typeof(GlobalVariables.RobotType), (int)incoming_packet[4]) &&
                GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6) != 0)
            {
                // Short-form replies carry the type at byte 4, the configuration id at 5, the
                // release word at 6 and the mainboard version at 8, and count only if the release
                // word is nonzero. Anything else is ignored, so a Find_robot wait times out.
                Manager.Robot_info.Software_configuration_id = incoming_packet[5];
                Manager.Robot_info.Software_release_id = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);
                Manager.Robot_info.Mainboard_version = incoming_packet[8];
                // update response info valuse default
                Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter = (int)Manager.Robot_info.Robot_type;
                Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[(int)RobotConfigurationParameters.robot_configuration_id].parameter = Manager.Robot_info.Software_configuration_id;
                Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[(int)RobotConfigurationParameters.software_version_release_id].parameter = Manager.Robot_info.Software_release_id;
                Response_info[Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot)].api_parameters[(int)RobotConfigurationParameters.mainboard_version].parameter = Manager.Robot_info.Mainboard_version;
                found_robot = (GlobalVariables.RobotType)incoming_packet[4];
                // Let manager know
                Find_robot_auto_reset_event.Set();
            }
            else
            {
                // Invalid message
            }
        }

        /// <summary>
        /// Build outgoing packet
        /// </summary>
        /// <param name="message_id"></param>
        /// <param name="packet_id1"></param>
        /// <param name="packet_id2"></param>
        /// <param name="parameters"></param>
        /// <param name="parameter_id"></param>
        /// <param name="bitmap"></param>
        /// <param name="uart_type_id"></param>
        public virtual byte[] Robot_prepare_packet_to_send(int message_id, byte packet_id1 = 0, byte packet_id2 = 0, System.Collections.Generic.List<byte> parameters = null, int parameter_id = 0, byte bitmap = 0, byte uart_type_id = GlobalVariables.API_MSG_TYPE_UART)
        {
            System.Collections.Generic.List<byte> outgoing_packet;
            // Both ids 0 ask for random ids, except for message ids 22, 15 and 3, which go out
            // with 0 and 0. The random pair is kept in Packet_id_1 and Packet_id_2 so the reply
            // can be matched.
            if (packet_id1 == 0 && packet_id2 == 0 && message_id != 22 && message_id != 15 && message_id != 3)
            {
                Random prng = new Random();
                byte[] Random_packet_id = new byte[2];
                prng.NextBytes(Random_packet_id);
                Packet_id_1 = Random_packet_id[0];
                Packet_id_2 = Random_packet_id[1];
                packet_id1 = Packet_id_1;
                packet_id2 = Packet_id_2;
            }
            outgoing_packet = new System.Collections.Generic.List<byte>();
            outgoing_packet.Add(GlobalVariables.API_MSG_PREAMBLE);
            // Placeholder for the length byte, filled once the payload is known.
            outgoing_packet.Add(0);
            outgoing_packet.Add(uart_type_id);
            outgoing_packet.Add((byte)message_id);
            outgoing_packet.Add(packet_id1);
            outgoing_packet.Add(packet_id2);
            // The payload depends on the message name. Bit and Factory_default copy parameters
            // with AddRange, which throws on null, so those requests must pass a list. The other
            // cases skip a null list, and names with no case send only the header.
            switch (Manager.Get_api_message_id(message_id, GlobalVariables.DeviceType.Robot))
            {
                case "Telemetry":
                case "Robot_configuration":
                case "Reset":
                case "Final_test_enable":
                case "rom_memory_test":
                case "Charge_prepare":
                case "user_message":
                    break;
                case "A2d":
                    outgoing_packet.Add(255);
                    break;
                case "special_information":
                    outgoing_packet.Add((byte)parameter_id);
                    break;
                case "Bit":
                case "Factory_default":
                    outgoing_packet.AddRange(parameters);
                    break;
                case "Eeprom_string_get":
                case "Eeprom_param_get":
                case "Eeprom_param_get_default":
                    // Eeprom gets send the parameter id as a two-byte short followed by the bitmap
                    // byte; the two set messages below add their value bytes after that.
                    byte[] bTemp = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    outgoing_packet.Add(bTemp[0]);
                    outgoing_packet.Add(bTemp[1]);
                    outgoing_packet.Add(bitmap);
                    break;
                case "eeprom_default_params_get":
                case "eeprom_params_get":
                case "Fake_button_press":
                case "drive_motor":
                case "Mow_motor":
                case "remote_control":
                case "Automatic_operation":
                case "eeprom_params_get_1":
                case "Sleep":
                case "Charge_exit":
                case "Drive_navigation":
                case "robot_operation_information_get":
                case "switch_to_boot_mode":
                    if (parameters != null)
                    {
                        foreach (byte parameter in parameters)
                        {
                            outgoing_packet.Add(parameter);
                        }
                    }
                    break;

                case "Eeprom_param_set":
                case "eeprom_string_set":
                    byte[] aTemp = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    outgoing_packet.Add(aTemp[0]);
                    outgoing_packet.Add(aTemp[1]);
                    outgoing_packet.Add(bitmap);
                    if (parameters != null)
                    {
                        foreach (byte parameter in parameters)
                        {
                            outgoing_packet.Add(parameter);
                        }
                    }
                    break;
                case "Miscellaneous":
                case "external_data":
                case "eeprom_params_set":
                    // Miscellaneous, external_data and eeprom_params_set send the two-byte id and
                    // then the parameters, with no bitmap byte.
                    byte[] cTemp = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    outgoing_packet.Add(cTemp[0]);
                    outgoing_packet.Add(cTemp[1]);
                    if (parameters != null)
                    {
                        foreach (byte parameter in parameters)
                        {
                            outgoing_packet.Add(parameter);
                        }
                    }
                    break;

                case "Menu_place_set":
                    // Menu_place_set puts the bitmap before the id, unlike the eeprom messages.
                    outgoing_packet.Add(bitmap);
                    byte[] dTemp = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    outgoing_packet.Add(dTemp[0]);
                    outgoing_packet.Add(dTemp[1]);
                    break;
            }
            // The length counts the check sum that is still to be added: a frame with no payload
            // has 6 bytes here, so its length is 7. The byte cast keeps only the low 8 bits, so a
            // frame must stay under 256 bytes.
            outgoing_packet[1] = (byte)(outgoing_packet.Count() + 1);
            // Check_sum gets the full length while the array is one byte short of it, the same
            // length the receiver passes with the whole frame.
            outgoing_packet.Add(GlobalFunctions.Check_sum(outgoing_packet.ToArray(), outgoing_packet[1]));
            return outgoing_packet.ToArray();
        }

        /// <summary>
        /// Try to get robot type
        /// </summary>
        /// <returns></returns>
        public virtual GlobalVariables.RobotType Robot_get_type(bool wait_for_ack = false, int max_waiting_time = 500)
        {

            GlobalVariables.RobotType result = GlobalVariables.RobotType.None;
            bool did_receive_answear;

            // Reset before sending, so only a reply to this request ends the wait. Without a wait,
            // the result is found_robot as an earlier reply left it, or None after
            // Init_Robot_settings.
            Find_robot_auto_reset_event.Reset();
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Robot_configuration", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, 30), 5);
            if (wait_for_ack)
            {
                did_receive_answear = Find_robot_auto_reset_event.WaitOne(max_waiting_time);
                if (did_receive_answear)
                {
                    result = found_robot;
                }
            }
            else
            {
                result = found_robot;
            }
            return result;
        }

        /// <summary>
        /// Perform factory_default
        /// </summary>
        /// <param name="factory_default_type"></param>
        /// <returns></returns>
        public virtual bool Factory_default_performe(FactoryDefaultType factory_default_type, bool wait_for_ack = false, int max_waiting_time = 500)
        {

            // create packet
            Manager.Factory_deafult_is_on = true;
                Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Factory_default", GlobalVariables.DeviceType.Robot), 0, 0, new System.Collections.Generic.List<byte> { (byte)factory_default_type }
                       , 0, 0, 30), 5);

                // With a wait, the result is that of the acknowledge wait and
                // Manager.Factory_deafult_is_on stays true. Without one, the flag is cleared at
                // once and true is returned.
                if (wait_for_ack)
            {
                return Wait_for_acknowledge(max_waiting_time);
            }
            else
            {
                Manager.Factory_deafult_is_on = false;
                return true;
            }
        }


        /// <summary>
        /// CONNECTION_ALIVE
        /// </summary>
        /// <param name="parameter_id"></param>
        public virtual void Robot_connector_keep_alive(int parameter_id = 0)
        {
            // The keep-alive payload is the single byte 60. It is sent as a miscellaneous message
            // of type connector_communication_keep_alive unless parameter_id is given, and no
            // reply is waited for.
            System.Collections.Generic.List<byte> current_outgoing_packet = new System.Collections.Generic.List<byte> { (byte)60 };
            Robot_send_miscellaneous(parameter_id != 0 ? parameter_id : Enum_dictionary("MiscellaneousType")["connector_communication_keep_alive"], current_outgoing_packet, false);
        }

        /// <summary>
        /// RESET_SLEEP_COUNTER
        /// </summary>
        /// <param name="parameter_id"></param>
        public virtual void Robot_reset_sleep_counter(int parameter_id = 0)
        {
            // The payload is empty; with the default parameter_id the miscellaneous type sent is
            // 0.
            System.Collections.Generic.List<byte> current_outgoing_packet = new System.Collections.Generic.List<byte> {  };
            Robot_send_miscellaneous(parameter_id, current_outgoing_packet, false);
        }

        /// <summary>
        /// Robot get user messages
        /// </summary>
        public virtual void Robot_get_user_messages()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("user_message", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, 30), 5);
        }

        /// <summary>
        /// Get the bit test id for a specific bit
        /// </summary>
        /// <param name="test_name">The name of the test</param>
        /// <returns>Bit test id</returns>
        public virtual int Get_bit_test_id(string test_name)
        {
            // The base knows no BIT tests and returns 0.
            return 0;
        }

        /// <summary>
        /// Robot enter sleep mode
        /// </summary>
        /// <param name="sleep_type"></param>
        /// <returns>True if the robot entered to sleep mode</returns>
        public virtual bool Robot_enter_sleep_mode(int sleep_type, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            // The sleep type is the only payload byte.
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Sleep", GlobalVariables.DeviceType.Robot), 0, 0, new System.Collections.Generic.List<byte> { (byte)sleep_type }
                   , 0, 0, 30), 5);
            if (wait_for_ack)

                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }


        /// <summary>
        /// Robot get periodic information
        /// </summary>
        public virtual void Robot_get_telemetry()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Telemetry", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, 30), 5);
        }

        /// <summary>
        /// Reset the robot
        /// </summary>
        /// <param name="wait_for_ack">Wait for robot acknowledge</param>
        /// <param name="max_waiting_time">Wait for reset timeout</param>
        /// <returns>bool if reset success</returns>
        public virtual bool Reset(bool wait_for_ack = false, int max_waiting_time = 500)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Reset", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, 30), 5);
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }


        /// <summary>
        /// Send a dummy message and wait for acknowledge
        /// </summary>
        /// <param name="max_waiting_time">Wait for dummy timeout</param>
        /// <returns>bool if acknowledge received</returns>
        public virtual bool Dummy(int max_waiting_time = 500)
        {
            // Always waits, returning whether the acknowledge event was set within
            // max_waiting_time.
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Dummy", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, 30), 5);
            return Wait_for_acknowledge(max_waiting_time);
        }

        /// <summary>
        /// Robot get special information
        /// </summary>
        /// <param name="type"></param>
        public virtual void Robot_get_special_information(int type)
        {

        }

        /// <summary>
        /// Robot get eeprom string
        /// </summary>
        /// <param name="string_id"></param>
        public virtual bool Robot_get_eeprom_string(int string_id, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            byte[] local_eeprom_id = GlobalFunctions.Convert_short_value_to_byte_array((short)string_id);
            // Set before sending, so the reply handler writes into this id's slot.
            Requested_string_id = string_id;
            // The packet ids are 70 and byte 1 of the id's two-byte form. They are nonzero, so no
            // random ids are made, and Packet_id_1 and Packet_id_2 keep their earlier values.
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Eeprom_string_get", GlobalVariables.DeviceType.Robot), 70, local_eeprom_id[1], null, string_id, (byte)EepromParameterBitmap.bitmap_type_fixed_id, 30), 5);

            if (wait_for_ack)
            {
                // Robot_packet_send cleared the string event, so only a reply after this send ends
                // the wait.
                if (!Eeprom_str_recived_auto_reset_event.WaitOne(max_waiting_time))
                    return false;
                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Robot get the periodic analog data
        /// </summary>
        public virtual void Robot_get_analog_data()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("A2d", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, 30), 5);
        }

        /// <summary>
        /// Robot get eeprom param
        /// </summary>
        /// <param name="param_id"></param>
        public virtual void Robot_get_eeprom_param(int param_id)
        {
            // The slot for the reply is set before sending, and
            // Analyze_incoming_eeprom_param_get_message stores the value there.
            Requested_eeprom_param_index = param_id;
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Eeprom_param_get", GlobalVariables.DeviceType.Robot), 0, 0, null, param_id, (byte)EepromParameterBitmap.bitmap_type_fixed_id, 30), 5);
        }

        /// <summary>
        /// Robot get eeprom params
        /// </summary>
        /// <param name="param_id_first">First Eeprom ID</param>
        /// <param name="param_id_last">last Eeprom ID</param>
        /// <param name="get_defaults">Default Eeprom values (not from EEpROM file)</param>
        /// <param name="wait_for_ack">Wait for robot acknowledge</param>
        /// <param name="max_waiting_time">Wait timeout</param>
        /// <returns>bool if command success</returns>
        public virtual bool Robot_get_eeprom_params(int api_msg_id, short param_id_first, short param_id_last, bool get_defaults = false, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            // The range goes out as two shorts, first then last, with packet ids 0x5A 0x5A. The
            // params handler requires those ids before it stores any value.
            System.Collections.Generic.List<byte> params_location = GlobalFunctions.Convert_short_value_to_byte_array(param_id_first).ToList();
            params_location.AddRange(GlobalFunctions.Convert_short_value_to_byte_array(param_id_last).ToList());
            Robot_packet_send(Robot_prepare_packet_to_send(api_msg_id, 0x5A, 0x5A, params_location, 0, 0, 30), 5);
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;

        }

        /// <summary>
        /// Robot get eeprom default param
        /// </summary>
        /// <param name="param_id"></param>
        public virtual void Robot_get_eeprom_default_param(short param_id)
        {
            System.Collections.Generic.List<byte> params_location = GlobalFunctions.Convert_short_value_to_byte_array(param_id).ToList();
            // Sending the same id as first and last asks for a range of one parameter.
            params_location.AddRange(GlobalFunctions.Convert_short_value_to_byte_array(param_id).ToList());
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("eeprom_default_params_get", GlobalVariables.DeviceType.Robot), 0x5A, 0x5A, params_location, 0, (byte)EepromParameterBitmap.bitmap_type_fixed_id, 30), 5);

        }

        /// <summary>
        /// Robot get eeprom params default
        /// </summary>
        /// <param name="param_id_first"></param>
        /// <param name="param_id_last"></param>
        public virtual void Robot_get_eeprom_params_default(short param_id_first, short param_id_last)
        {
            System.Collections.Generic.List<byte> params_location = GlobalFunctions.Convert_short_value_to_byte_array(param_id_first).ToList();
            params_location.AddRange(GlobalFunctions.Convert_short_value_to_byte_array(param_id_last).ToList());
            // Unlike Robot_get_eeprom_default_param, this passes packet ids 0 and 0 rather than
            // 0x5A 0x5A.
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("eeprom_default_params_get", GlobalVariables.DeviceType.Robot), 0, 0, params_location, 0, (byte)EepromParameterBitmap.bitmap_type_fixed_id, 30), 5);
        }

        /// <summary>
        /// Robot send miscellaneous
        /// </summary>
        /// <param name="parameter_id"></param>
        /// <param name="parameters"></param>
        /// <param name="wait_for_ack"></param>
        /// <param name="max_waiting_time"></param>
        /// <returns></returns>
        public virtual bool Robot_send_miscellaneous(int parameter_id, System.Collections.Generic.List<byte> parameters, bool wait_for_ack=false, int max_waiting_time = 500)
        {
            Miscellaneous_reply_type = -1;
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Miscellaneous", GlobalVariables.DeviceType.Robot), 0, 0, parameters, parameter_id, 0, 30), 5);
            // Other replies signal too (one to a message sent just before, with no wait): the wait
            // ends at the reply of this miscellaneous type, its values stored.
            if (wait_for_ack)
            {
                // Each wake-up checks the stored reply type, and the next wait gets only the time
                // left, never below 0. With 500 ms and an unrelated reply at 120 ms, the next wait
                // is at most 380 ms. A timeout returns false.
                for (Stopwatch waited = Stopwatch.StartNew(); Wait_for_acknowledge(Math.Max(0, max_waiting_time - (int)waited.ElapsedMilliseconds));)
                    if (Miscellaneous_reply_type == parameter_id)
                        return true;
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Send api message to robot
        /// </summary>
        /// <param name="message_id"></param>
        /// <param name="parameters"></param>
        /// <param name="parameter_id"></param>
        /// <param name="bitmap"></param>
        /// <param name="wait_for_ack"></param>
        /// <param name="max_waiting_time"></param>
        /// <returns></returns>
        public virtual byte[] Robot_send_api_message(int message_id, System.Collections.Generic.List<byte> parameters = null, int parameter_id = 0, byte bitmap = 0, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            byte[] outgoing_packet;
            bool did_receive_answear;
            outgoing_packet = Robot_prepare_packet_to_send(message_id, 0, 0, parameters, parameter_id, bitmap, 30);
            Robot_packet_send(outgoing_packet, 5);
            if (wait_for_ack)
            {
                did_receive_answear = Wait_for_acknowledge(max_waiting_time);
                if (!did_receive_answear)
                {
                    // On a timeout a one-byte array replaces the frame to mark the failure;
                    // otherwise the frame that was sent is returned.
                    outgoing_packet = new byte[1];
                }
            }
            return outgoing_packet;
        }


        /// <summary>
        /// Robot set eeprom param
        /// </summary>
        /// <param name="param_id"></param>
        /// <param name="param_value"></param>
        /// <param name="wait_for_ack"></param>
        /// <param name="max_waiting_time"></param>
        public virtual bool Robot_set_eeprom_param(int param_id, uint param_value, bool wait_for_ack = false, int max_waiting_time = 1000)
        {
            
            // The value is sent as the bytes from Convert_long_value_to_byte_array, after the id
            // and the fixed-id bitmap.
            System.Collections.Generic.List<byte> bTemp = GlobalFunctions.Convert_long_value_to_byte_array(param_value).ToList();
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Eeprom_param_set", GlobalVariables.DeviceType.Robot), 0, 0, bTemp, param_id, (byte)EepromParameterBitmap.bitmap_type_fixed_id, 30), 5);
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }

        /// <summary>
        /// Robot set eeprom string
        /// </summary>
        /// <param name="param_id"></param>
        /// <param name="param_value"></param>
        public virtual bool Robot_set_eeprom_string(int param_id, string param_value)
        {
            if (param_value == null)
                return false;
            System.Collections.Generic.List<byte> robot_message = new System.Collections.Generic.List<byte>(); ;
            // The string is encoded as ASCII, so characters outside ASCII become '?'. It is sent
            // after one count byte; the count is cast to byte, so only lengths up to 255 are
            // represented.
            var _chars = System.Text.Encoding.ASCII.GetBytes(param_value.ToCharArray()).ToList();
            robot_message.Add((byte)_chars.Count);
            foreach (byte tmp in _chars)
            {
                robot_message.Add(tmp);
            }

            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("eeprom_string_set", GlobalVariables.DeviceType.Robot), 0, 0, robot_message, param_id, (byte)EepromParameterBitmap.bitmap_type_fixed_id, 30), 5);
            // Always waits 500 ms on the acknowledge event directly, without updating
            // Acknowledge_recived.
            if (!Acknowledge_recived_auto_reset_event.WaitOne(500))
                return false;
            return true;
        }

        /// <summary>
        /// Get debug_misc eeprom params for the bitmaps
        /// </summary>
        /// <param name="parameter_id"></param>
        public virtual void Robot_get_debug_misc_bitmap(int parameter_id = 0)
        {
            // Requested_eeprom_param_index is not changed, so the reply is stored in the slot of
            // the last Robot_get_eeprom_param request.
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Eeprom_param_get", GlobalVariables.DeviceType.Robot), 0, 0, null, parameter_id, (byte)EepromParameterBitmap.bitmap_type_fixed_id, 30), 5);
        }

        /// <summary>
        ///  Set debug_misc eeprom params for the bitmaps
        /// </summary>
        /// <param name="param_value"></param>
        /// <param name="parameter_id"></param>
        public virtual void Robot_set_debug_misc_bitmap(uint param_value, int parameter_id = 0)
        {
            // Sends without waiting for an acknowledge.
            Robot_set_eeprom_param(parameter_id, param_value);
        }

        /// <summary>
        /// Do fake button press
        /// </summary>
        /// <param name="button_index"></param>
        public virtual bool Robot_fake_button_press(byte button_index, int max_waiting_time = 500)
        {
            Byte[] DELIMETER = { 0xFE };
            // The button index is followed by the 0xFE delimiter byte. True means the
            // Fake_button_press reply arrived within max_waiting_time.
            System.Collections.Generic.List<byte> robot_message = new System.Collections.Generic.List<byte> { button_index, DELIMETER[0] };
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Fake_button_press", GlobalVariables.DeviceType.Robot), 0, 0, robot_message, 0, 0, 30), 5);
            if (!Fake_button_auto_reset_event.WaitOne(max_waiting_time))
                return false;
            return true;
        }

        /// <summary>
        /// Robot final test enable
        /// </summary>
        public virtual void Final_test_enable()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Final_test_enable", GlobalVariables.DeviceType.Robot), 0, 0, null, 0, 0, 30), 5);
        }

        /// <summary>
        /// Init Acknowledge robot response on new response
        /// </summary>
        public virtual void Robot_response_init()
        {
            // Zeroes the two echoed packet ids that the acknowledge handler stores.
            Response_info[Manager.Get_api_message_id("Acknowledge", GlobalVariables.DeviceType.Robot)].api_parameters[0].parameter = 0;
            Response_info[Manager.Get_api_message_id("Acknowledge", GlobalVariables.DeviceType.Robot)].api_parameters[1].parameter = 0;
        }

        /// <summary>
        /// Activate robot mow motors
        /// </summary>
        /// <param name="time"></param>
        /// <param name="left_pwm"></param>
        /// <param name="right_pwm"></param>
        /// <param name="left_direction"></param>
        /// <param name="right_direction"></param>
        /// <param name="stop_button_respond"></param>
        /// <param name="wait_for_ack"></param>
        /// <param name="max_waiting_time"></param>
        /// <returns></returns>
        public virtual bool Mow_motors_enable(ushort time, byte left_pwm, byte right_pwm, byte left_direction, byte right_direction, bool stop_button_respond, bool wait_for_ack = false, int max_waiting_time = 1000)
        {
            return false;
        }


        /// <summary>
        /// Drive robot motors enable
        /// </summary>
        /// <param name="left_direction"></param>
        /// <param name="right_direction"></param>
        /// <param name="left_pwm"></param>
        /// <param name="right_pwm"></param>
        /// <param name="stop_button_respond"></param>
        /// <param name="wait_for_ack"></param>
        /// <param name="max_waiting_time"></param>
        /// <returns></returns>
        public virtual bool Drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm, bool stop_button_respond, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            return false;
        }


        /// <summary>
        /// Remote control enable
        /// </summary>
        public virtual void Remote_control_enable(bool mow_enable, bool down_enable, bool up_enable, bool right_enable, bool left_enable)
        {
            // The remote safety bit is set in every frame.
            int remote_safety = 1; // remote safety bit

            byte safety_and_mow_enable = 0;
            byte arrows_operation = 0xFF;
            byte speed = 100;

            byte mow = mow_enable ? (byte)1 : (byte)0;

             // Diagonals are checked first, and when several keys are pressed, up wins over right,
             // left and down. The value goes out as the second packet id, and 0xFF means no
             // direction.
             if (up_enable & right_enable)
                arrows_operation = 22; // forward_left
             else if (up_enable & left_enable)
                arrows_operation = 157; // forward_right
             else if (down_enable & right_enable)
                arrows_operation = 67; // backward_left
             else if (down_enable & left_enable)
                arrows_operation = 112; // backward_right
             else if (up_enable)
                arrows_operation = 0; // forward
             else if (right_enable)
                arrows_operation = 45; // right
             else if (left_enable)
                arrows_operation = 135; // left 
             else if (down_enable)
                arrows_operation = 90; // backward


             // Speed is 100 while a direction is pressed and 0 otherwise.
             if (arrows_operation == 0xFF)
                 speed = 0;

             // The first packet id byte holds mow in bit 1, the safety bit in bit 2 and the
             // counter from bit 3; mow on with counter 5 gives 2 + 4 + 40 = 46. The safety bit
             // keeps the byte nonzero, so the given ids are used and no random ids are made.
             safety_and_mow_enable = (byte)(safety_and_mow_enable | mow << 1);
             safety_and_mow_enable = (byte)(safety_and_mow_enable | remote_safety << 2);
             safety_and_mow_enable = (byte)(safety_and_mow_enable | Remote_control_safety_counter << 3);
             // The payload is the speed followed by two zero bytes.
             System.Collections.Generic.List<byte> robot_message = new System.Collections.Generic.List<byte> { speed, 0, 0 };
             Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("remote_control", GlobalVariables.DeviceType.Robot), safety_and_mow_enable, arrows_operation, robot_message, 0, 0, 30), 5);

            // The counter runs 0 to 14 and then back to 0, so it fits in bits 3 to 6.
            Remote_control_safety_counter++;
            if (!(Remote_control_safety_counter < 15))
                Remote_control_safety_counter = 0;

        }

        /// <summary>
        /// R-0 command and operation enable
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="wait_for_ack"></param>
        /// <param name="max_waiting_time"></param>
        /// <returns></returns>
        public virtual bool Robot_automatic_operation(System.Collections.Generic.List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("Automatic_operation", GlobalVariables.DeviceType.Robot), 0, 0, parameters, 0, 0, 30), 5);
            if (wait_for_ack)
            {
                return Wait_for_acknowledge(max_waiting_time);
            }
            else
                return true;
        }

        /// <summary>
        /// Set robot date and time
        /// </summary>
        /// <param name="date_time"></param>
        public virtual void Set_robot_date_time(DateTime? date_time = null)
        {
            // Eight bytes: day, month, the year as a two-byte short, day of week with Sunday as 0,
            // hour, minute and a flags byte.
            byte[] date_time_value = new byte[8];

            if (date_time != null) // If user give specific date
            {
                System.DateTime requested_date_time = (System.DateTime)date_time;
                date_time_value[0] = (byte)requested_date_time.Day; // day
                date_time_value[1] = (byte)requested_date_time.Month; // month
                date_time_value[2] = GlobalFunctions.Convert_short_value_to_byte_array((short)requested_date_time.Year)[0];// low year
                date_time_value[3] = GlobalFunctions.Convert_short_value_to_byte_array((short)requested_date_time.Year)[1];// high year
                date_time_value[4] = (byte)requested_date_time.DayOfWeek; // RK day
                date_time_value[5] = (byte)requested_date_time.Hour; // Hour
                date_time_value[6] = (byte)requested_date_time.Minute; // Minute
            }
            else
            {
                date_time_value[0] = (byte)DateTime.Now.Day; // day
                date_time_value[1] = (byte)DateTime.Now.Month; // month
                date_time_value[2] = GlobalFunctions.Convert_short_value_to_byte_array((short)DateTime.Now.Year)[0];// low year
                date_time_value[3] = GlobalFunctions.Convert_short_value_to_byte_array((short)DateTime.Now.Year)[1];// high year
                date_time_value[4] = (byte)DateTime.Now.DayOfWeek; // RK day
                date_time_value[5] = (byte)DateTime.Now.Hour; // Hour
                date_time_value[6] = (byte)DateTime.Now.Minute; // Minute
            }

            // If the time format is 24h clock (some devices use 12h clock so need to query because the App default format is always 24h)
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.ToString() == "HH:mm")
                date_time_value[7] = (byte)0x00;
            else
                date_time_value[7] = (byte)0x01;

            // If the date format is DD/MM/YYYY
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToString() == "dd/MM/yyyy")
                date_time_value[7] = (byte)(date_time_value[7] | 0x00);
            else
                date_time_value[7] = (byte)(date_time_value[7] | 0x02);



            // Flag bit 0 is set unless the short time pattern is exactly HH:mm, and bit 1 unless
            // the short date pattern is exactly dd/MM/yyyy; a culture using h:mm tt and M/d/yyyy
            // gives 3. The data goes out as external_data, with the id Manager returns for
            // current_date_and_time.
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_api_message_id("external_data", GlobalVariables.DeviceType.Robot), 0, 0, date_time_value.ToList(), Manager.Get_index_of_enum_value("ExternalDataType", "current_date_and_time", ""), 0, 30), 5);
        }

        /// <summary>
        /// Get eeprom params name
        /// </summary>
        /// <returns></returns>
        public virtual System.Collections.Generic.Dictionary<int, string> Get_eeprom_param_names()
        {
            // The base has no names, and derived classes override these lookups.
            return new System.Collections.Generic.Dictionary<int, string>();
        }

        /// <summary>
        /// Get eeprom strings name
        /// </summary>
        /// <returns></returns>
        public virtual System.Collections.Generic.Dictionary<int, string> Get_eeprom_string_names()
        {
            return new System.Collections.Generic.Dictionary<int, string>();
        }

        /// <summary>
        /// Get Miscellaneous names
        /// </summary>
        /// <returns></returns>
        public virtual System.Collections.Generic.Dictionary<int, string> Get_miscellaneous_names()
        {
            return new System.Collections.Generic.Dictionary<int, string>();
        }

        /// <summary>
        /// Get API messages name
        /// </summary>
        /// <returns></returns>
        public virtual System.Collections.Generic.Dictionary<int, string> Get_api_messages_names()
        {
            return new System.Collections.Generic.Dictionary<int, string>();
        }

        /// <summary>
        /// Update eeprom parameter into to robot EEPROM
        /// </summary>
        /// <param name="parameter_id"></param>
        /// <param name="new_value"></param>
        public bool Update_eeprom(int parameter_id, long new_value)
        {
            // With wait_for_ack false the set returns true at once, so success depends on the
            // value Manager reads back afterwards matching new_value.
            bool is_ack = Robot_set_eeprom_param(parameter_id, (uint)new_value, false, 1000);
            long result_param_value = Manager.Get_robot_eeprom_parameter_value_by_index((short)parameter_id, false);
            return is_ack && result_param_value == new_value;
        }

        /// <summary>
        /// Erase operation log
        /// </summary>
        public virtual void Erase_operation_log()
        {
        }

        /// <summary>
        /// Erase battery run time log
        /// </summary>
        public virtual void Erase_battery_run_time_log()
        {
        }

        /// <summary>
        /// Gets the robot connection type.
        /// </summary>
        /// <returns></returns>
        public GlobalVariables.ConnectionType Get_robot_connection_type()
        {
            return Connection_type;
        }

        /// <summary>
        /// Wait for uart acknowledge
        /// </summary>
        /// <param name="max_waiting_time"></param>
        /// <returns></returns>
        public bool Wait_for_uart_connection(int max_waiting_time)
        {
            // Reset first, so only a packet routed after this call counts.
            uart_connection_type.Reset();
            if (!uart_connection_type.WaitOne(max_waiting_time))
                return false;
            return true;
        }

        /// <summary>
        /// Wait for BLE acknowledge
        /// </summary>
        /// <param name="max_waiting_time"></param>
        /// <returns></returns>
        public bool Wait_for_ble_connection(int max_waiting_time)
        {
            ble_connection_type.Reset();
            if (!ble_connection_type.WaitOne(max_waiting_time))
                return false;
            return true;
        }

        /// <summary>
        /// Wait for BIT ACK
        /// </summary>
        /// <param name="max_waiting_time"></param>
        /// <returns></returns>
        public bool Wait_for_bit_acknowledge(int max_waiting_time)
        {
            // No reset here. Robot_packet_send clears the BIT event, so an 80/80 acknowledge after
            // the last send counts.
            if (!Bit_recived_auto_reset_event.WaitOne(max_waiting_time))
                return false;
            return true;
        }

        /// <summary>
        /// Wait for acknowledge from robot
        /// </summary>
        /// <param name="max_waiting_time"></param>
        /// <returns></returns>
        public virtual bool Wait_for_acknowledge(int max_waiting_time = 500)
        {
            // Acknowledge_recived mirrors the result for code that reads the static flag, and it
            // is false while the wait runs.
            Acknowledge_recived = false;
            if (!Acknowledge_recived_auto_reset_event.WaitOne(max_waiting_time))
                return false;
            Acknowledge_recived = true;
            return true;
        }
        #endregion
    }
}
