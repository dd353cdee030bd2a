/*
 * Appends one timestamped line per call to an error log or a system log in the Logs folder under
 * the working directory. AppendAllText creates the file but not the folder, and an exception's
 * ToString adds its stack trace over several lines.
 */
using System;
using System.IO;

namespace PelnoVex.Shared.Helpers
{
    public static class LogHelper
    {
        public const string LogsDirectory = "Logs";

        public static void LogException(Exception ex)
        {
            File.AppendAllText(Path.Combine(LogsDirectory, "error_log.txt"), $"{DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")} {ex.ToString()}{Environment.NewLine}");
        }

        public static void LogSystemInfo(string message)
        {
            File.AppendAllText(Path.Combine(LogsDirectory, "system_log.txt"), $"{DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")} {message}{Environment.NewLine}");
        }
    }
}
