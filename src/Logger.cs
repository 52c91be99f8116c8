/*
 * Writes messages to the console, in red for errors and yellow for warnings, and also to a file
 * log once InitializeLogger has run. Before that call _isInitialized is false, so messages reach
 * only the console. InitializeLogger must be called first for anything to reach the file.
 */
using System;
using Alvovio.Logging;
using System.IO;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    internal static class Logger
    {
        private static CategoryLogger _categoryLogger;
        private static bool _isInitialized = false;
        public static void InitializeLogger(string identifier)
        {
            _categoryLogger = LogSingleton.Instance.Category["ESM Policy Converter"];

            // The writer's name joins a fixed prefix with the caller's identifier. Its directory
            // is the process's working directory at the time of this call.
            FileLogger fileLogger = new FileLogger("ESMPolicyToCCSStandard." + identifier);
            fileLogger.LogDirectory = Directory.GetCurrentDirectory();

            LogSingleton.Instance.AddLogWriter("ESM Policy Converter", fileLogger);
            _isInitialized = true;
        }

        public static void DisplayAndLogMessage(LogMessageLevels logLevel, string format, params object[] args)
        {
            // The caller's text is used as the format string, so literal braces in it must be
            // doubled or String.Format throws.
            string msg = String.Format(format, args);

            if (logLevel == LogMessageLevels.Error)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(msg);
                Console.ResetColor();
            }

            else if (logLevel == LogMessageLevels.Warning)
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine(msg);
                Console.ResetColor();
            }
            else
            {
                Console.WriteLine(msg);
            }

            if (_isInitialized)
            {
                _categoryLogger.Write(logLevel, msg);
            }
        }

        public static void DisplayAndLogException(Exception exception)
        {
            // The console shows only the exception message; the file log also gets the stack
            // trace.
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(exception.Message);
            Console.ResetColor();
            if (_isInitialized)
            {
                _categoryLogger.Write(LogMessageLevels.Error, exception.Message + "Stacktrace : " + exception.StackTrace);
            }
        }
    }
}
