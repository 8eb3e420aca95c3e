// Stand-in for LotSpec.Logging.LogService (the logger the add-in's Logger class writes through).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LotSpec.Logging
{
    public static class LogService
    {
        // Null until Start is called; the add-in skips logging while it is null.
        public static FileLogger _logger;

        public static void Start(string logFilePath)
        {
            _logger = new FileLogger(logFilePath);
        }
    }

    /// <summary>
    /// Appends one plain line per entry: time, level, message, then the exception or the
    /// properties as key=value.
    /// </summary>
    public class FileLogger
    {
        public FileLogger(string logFilePath)
        {
            LogFilePath = logFilePath;
            string directory = Path.GetDirectoryName(Path.GetFullPath(logFilePath));
            Directory.CreateDirectory(directory);
        }

        public string LogFilePath { get; }

        public void LogCritical(string message, Exception ex)
        {
            Write("CRITICAL", message, ex?.ToString());
        }

        public void LogError(string message, Exception ex)
        {
            Write("ERROR", message, ex?.ToString());
        }

        public void LogWarning(string message)
        {
            Write("WARNING", message, null);
        }

        public void LogInformation(string message)
        {
            Write("INFO", message, null);
        }

        public void LogEvent(string eventName)
        {
            Write("EVENT", eventName, null);
        }

        public void LogDebug(string message, Dictionary<string, string> properties)
        {
            Write("DEBUG", message, Join(properties));
        }

        public void LogTrace(string message, Dictionary<string, string> properties)
        {
            Write("TRACE", message, Join(properties));
        }

        private static string Join(Dictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0) { return null; }
            return string.Join(" ", properties.Select(p => $"{p.Key}={p.Value}"));
        }

        private void Write(string level, string message, string detail)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}";
            if (detail != null) { line += " | " + detail; }
            lock (_lock)
            {
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
        }

        private readonly object _lock = new object();
    }
}
