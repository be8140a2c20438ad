/*
 * Appends timestamped lines to a single log file per day under a Logs directory, and Initialize
 * can move that directory; a lock serializes writes from concurrent callers within the process.
 */
using System;
using System.IO;

namespace ePracownik_out.Logging
{
    /// <summary>
    /// Zapis komunikatów usługi do pliku Logs\ePracownik_rrrrMMdd.log pod katalogiem aplikacji.
    /// </summary>
    public static class CustomLogging
    {
        public enum TracingLevel
        {
            DEBUG,
            INFO,
            ERROR
        }

        private static readonly object sync = new object();
        /// <summary>
        /// The default sits under the application base directory until Initialize runs.
        /// </summary>
        private static string logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        /// <summary>
        /// Ustaw katalog aplikacji, pod którym powstaje katalog z logami.
        /// </summary>
        public static void Initialize(string rootPath)
        {
            logDirectory = Path.Combine(rootPath, "Logs");
        }

        public static void LogMessage(TracingLevel level, string message)
        {
            lock (sync)
            {
                // The directory is created on every call, so logging continues even if the folder
                // is deleted.
                Directory.CreateDirectory(logDirectory);
                // The file name uses the current date, so writes move to a new file after
                // midnight.
                File.AppendAllText(Path.Combine(logDirectory, $"ePracownik_{DateTime.Now:yyyyMMdd}.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
            }
        }

        public static void LogMessage(TracingLevel level, Exception ex)
        {
            // A null exception is logged as an empty message.
            LogMessage(level, ex?.ToString());
        }
    }
}
