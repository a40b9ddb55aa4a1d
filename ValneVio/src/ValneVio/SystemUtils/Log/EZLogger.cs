using System;
using System.IO;

namespace ValneVio.SystemUtils
{
    /// <summary>
    /// Process-wide text log. Before CreateLogger and after CloseLogFileAndLogger the calls write
    /// nothing. Each line is flushed at once, so the file can be read back after a crash.
    /// </summary>
    public static class EZLogger
    {
        private static readonly object sync = new object();
        private static StreamWriter writer;
        private static string path;
        private static long maxSizeBytes;

        /// <summary>
        /// Opens the log file; with append false an existing file is overwritten. When the file
        /// grows past maxSizeKB kilobytes it is started anew.
        /// </summary>
        public static void CreateLogger(string logFilePath, bool append, uint maxSizeKB)
        {
            lock (sync)
            {
                CloseLogFileAndLogger();
                path = logFilePath;
                maxSizeBytes = (long)maxSizeKB * 1024;
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(dir);
                writer = new StreamWriter(path, append) { AutoFlush = true };
            }
        }

        public static void Info(string message) { Write("INFO ", message); }

        public static void Error(string message) { Write("ERROR", message); }

        /// <summary>
        /// Logs the class and name of the method that calls this.
        /// </summary>
        public static void LogFunctionNameInfo()
        {
            var method = new System.Diagnostics.StackFrame(1).GetMethod();
            Write("INFO ", method.ReflectedType?.Name + "." + method.Name);
        }

        public static void CloseLogFileAndLogger()
        {
            lock (sync)
            {
                writer?.Dispose();
                writer = null;
            }
        }

        private static void Write(string level, string message)
        {
            lock (sync)
            {
                if (writer == null)
                    return;
                if (maxSizeBytes > 0 && writer.BaseStream.Length > maxSizeBytes)
                {
                    writer.Dispose();
                    writer = new StreamWriter(path, false) { AutoFlush = true };
                }
                writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message);
            }
        }
    }
}
