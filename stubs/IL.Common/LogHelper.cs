// Stand-in for the maker's IL.Common library, which can't be had: only the members that
// MsgToSIServer calls. LogHelper hands on to log4net, writing logs/log.txt beside the program.
using System;
using System.IO;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace IL.Common
{
    public enum LogCatagories
    {
        A_一般日志,
        B_应用日志,
        D_接口日志,
        E_清洗日志
    }

    public class LogModel
    {
        public string MessageID { get; set; }
        public string Message { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class LogEventArgs : EventArgs
    {
        public DateTime LogTime { get; set; }
        public LogModel LogModel { get; set; }
    }

    public static class LogHelper
    {
        static LogHelper()
        {
            var layout = new PatternLayout("%date %-5level [%logger] %message%newline");
            layout.ActivateOptions();
            var appender = new FileAppender
            {
                File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "log.txt"),
                Encoding = Encoding.UTF8,
                Layout = layout
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(LogHelper).Assembly), appender);
        }

        static ILog Logger(LogCatagories category)
        {
            return LogManager.GetLogger(typeof(LogHelper).Assembly, category.ToString());
        }

        public static void LogDebug(string message, LogCatagories category)
        {
            Logger(category).Debug(message);
        }

        public static void LogInfo(string message, LogCatagories category)
        {
            Logger(category).Info(message);
        }

        public static void LogError(string message, LogCatagories category)
        {
            Logger(category).Error(message);
        }
    }
}
