using System;
using Server;
using static Server.GlobalVariables;

namespace ServerExample
{
    /// <summary>
    /// `ServerExample.exe port`: does what RoboTests' start does (registers the robot on the port and
    /// finds it through Manager), then prints the robot's type, configuration, strings, its first
    /// EEPROM parameters and its telemetry. Exit 0 when a robot answered, 1 when not.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RS232, null);
            Manager.Robot_enable_periodic_communication(false, 0);
            if (!Manager.Robot_connection_test(DeviceType.Robot, args[0]))
            {
                Console.WriteLine("No robot on " + args[0]);
                return 1;
            }
            RobotInfoType info = Manager.Robot_info;
            Console.WriteLine("Type: " + info.Robot_type);
            Console.WriteLine("Configuration: id {0}, release {1}, mainboard {2}", info.Software_configuration_id, info.Software_release_id, info.Mainboard_version);
            foreach (var name in Eeprom_string_dictionary)
                Console.WriteLine("String {0}: {1}", name.Key, Manager.Get_robot_eeprom_string_value_by_id(name.Value));
            for (short id = 0; id < 4; id++)
                Console.WriteLine("EEPROM parameter {0}: {1}", id, Manager.Get_robot_eeprom_parameter_value_by_index(id));
            Manager.Get_robot_telemetry();
            foreach (var name in Telemetry_data_dictionary)
                Console.WriteLine("Telemetry {0}: {1}", name.Key, Manager.Get_robot_telemetry_by_index(name.Value));
            return 0;
        }
    }
}
