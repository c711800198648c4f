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
            Try_again = 1,
            Success = 2,
            Fail = 3,
            File_missing = 7,
            Parsing_error = 8
        }
    }
}
