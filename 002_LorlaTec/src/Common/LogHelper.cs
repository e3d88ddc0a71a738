using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.IO;
using System.Text;

namespace LorlaTec.Common
{
    /// <summary>
    /// Writes the program's log through log4net, configured here in code: one file a day,
    /// Logs\yyyy-MM-dd.log beside the program.
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Log files older than this many days are deleted by CleanOldLogs.
        /// </summary>
        private const int KeepDays = 30;

        private static readonly string LogDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        private static readonly ILog Log = CreateLog();

        private static ILog CreateLog()
        {
            var layout = new PatternLayout("%date [%thread] %message%newline");
            layout.ActivateOptions();
            var appender = new RollingFileAppender
            {
                File = LogDirectory + Path.DirectorySeparatorChar,
                AppendToFile = true,
                StaticLogFileName = false,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                DatePattern = "yyyy-MM-dd'.log'",
                Encoding = Encoding.UTF8,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            appender.ActivateOptions();
            var repository = LogManager.CreateRepository(typeof(LogHelper).FullName);
            BasicConfigurator.Configure(repository, appender);
            return LogManager.GetLogger(repository.Name, "LorlaTec");
        }

        /// <summary>
        /// Appends one line with the time and thread to today's log file.
        /// </summary>
        public static void WriteLog(string msg)
        {
            Log.Info(msg);
        }

        /// <summary>
        /// Deletes the log files last written more than KeepDays days ago.
        /// </summary>
        public static void CleanOldLogs()
        {
            if (!Directory.Exists(LogDirectory))
            {
                return;
            }
            DateTime limit = DateTime.Now.AddDays(-KeepDays);
            foreach (string file in Directory.GetFiles(LogDirectory, "*.log"))
            {
                try
                {
                    if (File.GetLastWriteTime(file) < limit)
                    {
                        File.Delete(file);
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
