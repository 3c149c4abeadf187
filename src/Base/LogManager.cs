/*
 * Writes log lines to a file named by the day, in a Log folder under the application base
 * directory. GetLogger returns a FileLog, which opens its StreamWriter on the first Log call and
 * keeps it open until UnInit closes it. All FileLog instances share one static lock around
 * opening, writing and closing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace RENVEBEX.Base
{
    public static class LogManager
    {
        /// <summary>
        /// Every logger writes to the same daily file in the Log folder beside the program.
        /// </summary>
        public static ILog GetLogger(string name)
        {
            // The name argument is not used. Each call makes a new FileLog over the same folder,
            // and these share only the static lock, not the writer.
            return new FileLog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LogDirectory));
        }

        private const string LogDirectory = "Log";

        /// <summary>
        /// Appends one line a call to Log\yyyyMMdd.log. The timer thread logs too, so every use of
        /// the file is locked.
        /// </summary>
        private class FileLog : ILog
        {
            /// <summary>
            /// Static, so every FileLog instance waits on this one lock.
            /// </summary>
            private static readonly object fileLock = new object();
            private readonly string directory;
            private StreamWriter writer;

            public FileLog(string directory)
            {
                this.directory = directory;
            }

            public void Log(LogLevel level, string message)
            {
                lock (fileLock)
                {
                    // The file is opened on first use and its name takes the date at that moment.
                    // An open writer keeps that file even after the date changes, until UnInit
                    // clears it.
                    if (this.writer == null)
                    {
                        Directory.CreateDirectory(this.directory);
                        string path = Path.Combine(this.directory, DateTime.Now.ToString("yyyyMMdd") + ".log");
                        // Append mode keeps the day's earlier lines, and AutoFlush puts each line
                        // on disk as soon as it is written.
                        this.writer = new StreamWriter(path, true, Encoding.UTF8) { AutoFlush = true };
                    }
                    this.writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, GetItemName(level), message);
                }
            }

            public List<string> GetAllLogFilePath()
            {
                // A folder that doesn't exist yet, as before any Log call, gives an empty list.
                if (!Directory.Exists(this.directory))
                {
                    return new List<string>();
                }
                // Lists every file in the folder with its full path, not only the .log files.
                return Directory.GetFiles(this.directory).ToList();
            }

            public void UnInit()
            {
                lock (fileLock)
                {
                    if (this.writer != null)
                    {
                        this.writer.Dispose();
                        // Cleared so that the next Log call opens a file for the current date.
                        this.writer = null;
                    }
                }
            }

            private static string GetItemName(LogLevel level)
            {
                // Reads the ItemAttribute on the enum field that the level names; its Name becomes
                // the bracketed tag in each line.
                return typeof(LogLevel).GetField(level.ToString()).GetCustomAttribute<ItemAttribute>().Name;
            }
        }
    }
}
