using System.Collections.Generic;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// Base of every device the server talks to (robots and test rigs). Manager creates each concrete
    /// subclass by reflection with a (ConnectionType, string) constructor to collect its API messages.
    /// </summary>
    public abstract class DeviceTypeAPI
    {
        public ConnectionType Connection_type;
        public DeviceType Device_type;
        public RobotType Robot_type;

        protected DeviceTypeAPI(ConnectionType connection_type, DeviceType device_type, RobotType robot_type = RobotType.None)
        {
            Connection_type = connection_type;
            Device_type = device_type;
            Robot_type = robot_type;
        }

        /// <summary>Reads and parses the bytes the device sends (runs on its own thread).</summary>
        public virtual void Incoming_communication_handler() { }

        /// <summary>Sends the queued packets (runs on its own thread).</summary>
        public virtual void Outgoing_communication_handler() { }

        /// <summary>The commands this device offers to the test and command builders.</summary>
        public abstract List<ApiMessageCommandType> Build_api_messages();
    }
}
namespace Server.Interfaces
{
    /// <summary>Marks the robot APIs (RobotAPI and its robot types).</summary>
    public interface IRobotAPI { }
}
