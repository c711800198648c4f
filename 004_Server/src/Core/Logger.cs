using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Server
{
    /// <summary>
    /// The library's log. It configures its own log4net repository, so hosts need no log4net
    /// configuration: one file a day in the Logs folder (Logs\Server_yyyy.MM.dd.log), which
    /// Manager clears of files older than a week.
    /// </summary>
    public static class Logger
    {
        public static readonly ILog Log;

        static Logger()
        {
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level - %message%newline");
            layout.ActivateOptions();
            RollingFileAppender appender = new RollingFileAppender
            {
                File = Path.Combine(DirectoryHelper.ProgramDataPath, "Logs", "Server_"),
                AppendToFile = true,
                StaticLogFileName = false,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                DatePattern = "yyyy.MM.dd'.log'",
                Layout = layout
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Logger).Assembly), appender);
            Log = LogManager.GetLogger(typeof(Logger));
        }
    }
}
