/*
 * Sends debug messages to one log4net logger for this class. The static field initializer builds
 * it and loads the repository's XML configuration the first time any member of the class is
 * touched.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;

namespace Converter
{
    /// <summary>
    /// The program's log, configured from log4net.config beside the executable.
    /// </summary>
    static class AppLog
    {
        private static readonly ILog log = createLog();

        private static ILog createLog()
        {
            XmlConfigurator.Configure(LogManager.GetRepository(typeof(AppLog).Assembly),
                new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config")));
            return LogManager.GetLogger(typeof(AppLog));
        }

        public static void Debug(string message)
        {
            log.Debug(message);
        }
    }
}
