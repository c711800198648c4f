/*
 * Lists the serial ports of attached devices whose captions match a fixed text, publishes them as
 * USB ports, and keeps the list current through WMI device-change watchers. The constructor builds
 * and logs the first list, then creates the arrival and removal watchers once per process. The
 * watchers are static and forward every event to the newest Usb through the static current field,
 * which reruns Get_available_port_names.
 */
using Server.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using static Server.GlobalVariables;


namespace Server
{
    public class Usb : ComPort
    {
        #region Constructor & Device Setup

        private const int ROBOT_GET_CONFIGURATION_WAIT_TIME = 120;
        private static ManagementEventWatcher arrival;
        private static ManagementEventWatcher removal;
        private static Usb current;   // the watchers (made once) report to the newest Usb
        public Usb(AutoResetEvent incoming_byte_auto_reset_event) : base(incoming_byte_auto_reset_event)
        {
            Incoming_byte_auto_reset_event = incoming_byte_auto_reset_event;
            Robot_get_configuration_wait_time = ROBOT_GET_CONFIGURATION_WAIT_TIME;
            Incomming_buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];
            // Must be set before the watchers can fire, since their handlers call through current.
            // A newer instance takes over all later device-change events.
            current = this;

            // Construct port device list
            Get_available_port_names();
            var list_string = "";
            foreach (String s in Ports_name)
            {
                list_string += s + ", ";
            }

            try
            {
                // Watchers are built only on the first construction; later instances only replace
                // current. In Win32_DeviceChangeEvent, EventType 2 is device arrival and 3 is
                // removal.
                if ((arrival == null) || (removal == null))
                {
                    var q1 = new WqlEventQuery();
                    q1.QueryString = @"SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2";
                    var q2 = new WqlEventQuery();
                    q2.QueryString = @"SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3";
                    var q3 = new WqlEventQuery();
                    q3.QueryString = @"SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 1";
                    var q4 = new WqlEventQuery();
                    q4.QueryString = @"SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 4";
                    arrival = new ManagementEventWatcher(q1);
                    removal = new ManagementEventWatcher(q2);

                    arrival.EventArrived -= (o, args) => RaisePortsChangedIfNecessary(EventType.Insertion, args);
                    removal.EventArrived -= (sender, eventArgs) => RaisePortsChangedIfNecessary(EventType.Removal, eventArgs);

                    arrival.EventArrived += (o, args) => current.RaisePortsChangedIfNecessary(EventType.Insertion, args);
                    removal.EventArrived += (sender, eventArgs) => current.RaisePortsChangedIfNecessary(EventType.Removal, eventArgs);

                    arrival.Start();
                    removal.Start();
          
                }
            }
            catch (ManagementException ex)
            {
                Manager.Catch_exception(ex);
            }

            // The logged list keeps a trailing comma and space after the last name.
            Logger.Log.InfoFormat("Available USB Devices {0}", list_string);
        }
        #endregion

        #region User Actions
        /// <summary>
        /// Queries Win32_PnPEntity for one device class and keeps entries whose caption contains
        /// the fixed text. It takes the text from the last COM in the caption and drops its final
        /// character, so a caption ending in (COM7) gives COM7. The ports argument is ignored, and
        /// the list is published even when empty.
        /// </summary>
        public override List<string> Get_available_port_names(List<string> ports = null)
        {
            var list_names = new List<string>();
            var searcher = new ManagementObjectSearcher("root\\cimv2", "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"");

            foreach (var queryObj in searcher.Get())
            {
                if (queryObj["Caption"].ToString().Contains("STMicro"))
                {
                    var port_name = queryObj["Caption"].ToString().Substring(queryObj["Caption"].ToString().LastIndexOf("COM"));
                    list_names.Add(port_name.Remove(port_name.Length - 1));
                }
            }

            Ports_name = list_names.ToList().Distinct().ToList<string>();
            Manager.Publish(new ServerSettingEvent() { All_ports = Ports_name.ToDictionary(x => x, x => ConnectionType.USB) }, false);

            return Ports_name;
        }

        /// <summary>
        /// Both arguments are ignored: any arrival or removal rebuilds and republishes the full
        /// port list.
        /// </summary>
        public void RaisePortsChangedIfNecessary(EventType eventType, EventArrivedEventArgs event_args)
        {
            Get_available_port_names();
        }
        #endregion
    }
}
