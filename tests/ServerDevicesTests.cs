/*
 * Tests Server's device classes. Usb reads plug-and-play rows from the JSON file named by the
 * WMI_DATA variable, lists only certain serial ports in the Ports class, and picks up changes to
 * that file. Manager.Get_api_messges lists API messages by device and robot type. ComPort
 * instances opened one after another on a serial pair each receive only their own reply bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Server;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>Server's device classes and transports (USB over the WMI stand-in).</summary>
    [LeaveManagerQuiet]
    public class ServerDevicesTests
    {
        /// <summary>
        /// The class GUID is used as given; rows default to it.
        /// </summary>
        const string Ports = "{4d36e978-e325-11ce-bfc1-08002be10318}";

        /// <summary>
        /// Builds one Win32_PnPEntity row as single-quoted JSON with a Caption and a ClassGuid.
        /// </summary>
        static string Row(string caption, string guid = Ports) => $"{{'Caption':'{caption}','ClassGuid':'{guid}'}}";

        [Fact]
        public void Usb_lists_the_STMicro_serial_ports_and_rescans_when_a_device_arrives()
        {
            string file = Path.Combine(Run.NewFolder(), "wmi.json");
            // Of the three rows only COM7 is expected. COM1 has a caption that does not match, and
            // COM8 has a different ClassGuid.
            string rows = Row("STMicroelectronics Virtual COM Port (COM7)") + "," + Row("Communications Port (COM1)") + "," + Row("STMicro DFU (COM8)", "{other}");
            File.WriteAllText(file, "{'Win32_PnPEntity':[" + rows + "]}");
            Environment.SetEnvironmentVariable("WMI_DATA", file);

            var usb = new Usb(new AutoResetEvent(false));
            Assert.Equal(new[] { "COM7" }, usb.Get_ports_name());

            File.WriteAllText(file, "{'Win32_PnPEntity':[" + rows + "," + Row("STMicroelectronics Virtual COM Port (COM9)") + "]}");
            // The test polls up to 50 times at 100 ms, about 5 s, for the rescan to pick up COM9.
            for (int i = 0; i < 50 && usb.Get_ports_name().Count < 2; i++)
                Thread.Sleep(100);
            // The order is COM7 then COM9, the order of the rows in the file.
            Assert.Equal(new[] { "COM7", "COM9" }, usb.Get_ports_name());
        }

        [Fact]
        public void Every_device_class_is_created_without_hardware_and_lists_its_api_messages()
        {
            var messages = Manager.Get_api_messges();

            // The result is indexed by device type and robot type. The RK robot list must hold a
            // message named Bit with id 3.
            Assert.Contains(messages[DeviceType.Robot, RobotType.RK_robot], m => m.Name == "Bit" && m.Api_message_id == 3);
        }

        [Fact]
        public void A_serial_port_closed_after_a_reply_leaves_the_next_reply_to_the_port_opened_after_it()
        {
            string folder = Run.NewFolder();
            var pair = Run.SerialPair(folder, "COM101", "COM102");
            try
            {
                using (var robot = new System.IO.Ports.SerialPort(Path.Combine(folder, "COM102"), 19200))
                {
                    robot.Open();
                    // A new ComPort on the pair gets a reply of count bytes (up to 0.5 s), then closes.
                    ComPort Reply(int count)
                    {
                        // A new ComPort is made each time, so any bytes left from the previous,
                        // now closed port would show up in this one's count.
                        var port = new ComPort(new AutoResetEvent(false));
                        port.Connect(Path.Combine(folder, "COM101"));
                        robot.Write(new byte[count], 0, count);
                        // The test waits up to 100 times at 5 ms for the cyclic index to reach
                        // count, then closes the port either way.
                        for (int i = 0; i < 100 && port.Receive_buffer_cyclic_index < count; i++)
                            Thread.Sleep(5);
                        port.Close();
                        return port;
                    }
                    for (int n = 0; n < 20; n++)   // as Find_robot closes its port and Set_robot_type opens a new one
                    {
                        ComPort found = Reply(7), opened = Reply(40);
                        // Each of 20 rounds sends a 7-byte reply and then a 40-byte reply. Each
                        // port's index must equal its own count, so a byte carried over from the
                        // earlier port would make the counts differ.
                        Assert.Equal((7, 40), (found.Receive_buffer_cyclic_index, opened.Receive_buffer_cyclic_index));
                    }
                }
            }
            finally { pair.Kill(); }
        }
    }
}
