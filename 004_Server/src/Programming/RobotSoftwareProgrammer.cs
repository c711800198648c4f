namespace Server
{
    /// <summary>
    /// Results of programming an RS/RC/RX/RT robot, as Manager stores them under key 0 of the
    /// programming result.
    /// </summary>
    public class RobotSoftwareProgrammer
    {
        public enum RobotSoftwareProgrammerResultType
        {
            Success = 2
        }
    }
}
