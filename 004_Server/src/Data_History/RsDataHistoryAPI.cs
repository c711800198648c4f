using static Server.GlobalVariables;

namespace Server.Data_History
{
    /// <summary>
    /// History of an RS robot: its operations are in the OperationData_RS table.
    /// </summary>
    public class RsDataHistoryAPI : DataHistoryAPI
    {
        public RsDataHistoryAPI(string robot_serial_number)
            : base(robot_serial_number, RobotType.RS_robot, "[SW_ROBOT_OPERATION_DATA].[dbo].[OperationData_RS]") { }
    }
}
