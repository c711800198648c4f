using static Server.GlobalVariables;

namespace Server.Data_History
{
    /// <summary>
    /// History of an RC robot: its operations are in the OperationData_RC table.
    /// </summary>
    public class RcDataHistoryAPI : DataHistoryAPI
    {
        public RcDataHistoryAPI(string robot_serial_number)
            : base(robot_serial_number, RobotType.RC_robot, "[SW_ROBOT_OPERATION_DATA].[dbo].[OperationData_RC]") { }
    }
}
