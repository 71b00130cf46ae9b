using System;
using System.Linq;

namespace Bentley.InstallFramework.Common
{
    class ConsoleLogger
    {
        public static ConsoleLogger Logger => s_logger;

        /// <summary>
        /// Common format for logging. Example: [28-12-2010 13-34-21-55] [Info]: Hello 123
        /// </summary>
        private const string LogStringFormat = "[{0}] [{1}]: {2}";

        /// <summary>
        /// Format of the timestamp in log lines. Example: 28-12-2010 13-34-21-55
        /// </summary>
        private const string DatetimeFormat = "dd-MM-yyyy HH-mm-ss-ff";

        private static readonly ConsoleLogger s_logger = new ConsoleLogger();

        private ConsoleLogger()
        {
        }

        /// <summary>
        /// Errors go to standard error and every other level to standard output.
        /// </summary>
        public void Write(LogLevel logLevel, string message, params object[] args)
        {
            //If no args are given the message is used as it is, otherwise it is treated as a format string
            var logString = string.Format(LogStringFormat,
                DateTime.Now.ToString(DatetimeFormat),
                logLevel.ToString(),
                args == null || args.Count() == 0 ? message : string.Format(message, args));

            if (logLevel == LogLevel.Error)
            {
                Console.Error.WriteLine(logString);
            }
            else
            {
                Console.WriteLine(logString);
            }
        }

        public void Write(string message, params object[] args)
        {
            Write(LogLevel.Info, message, args);
        }

        public void Write(string message, Exception e)
        {
            // The captured stack trace is where logging was called, which can differ from the
            // exception's own trace.
            message = $"{message};\r\nStackTrace: {Environment.StackTrace};\r\nException: {e}";
            // The message is passed without args so braces in exception text are never parsed as
            // format items.
            Write(LogLevel.Error, message);
        }

        public void Write(Exception e)
        {
            var message = $"StackTrace: {Environment.StackTrace};\r\nException: {e}";
            Write(LogLevel.Error, message);
        }
    }
}
