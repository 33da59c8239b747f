using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Logger provides debug log functionality
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// When the count passes 5000, the oldest entries are dropped down to 4000, so trimming
        /// runs about once every 1000 logs instead of on every add.
        /// </summary>
        const int MAX_LOGS = 5000;
        const int PURGE_LOGS = 1000;

        /// <summary>
        /// Logger constructor
        /// Get the log from INFO level
        /// </summary>
        /// <param name="dispatcher">logger dispatcher</param>
        public Logger(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            Logs = new ObservableCollection<LogMessage>();
            FilterLevel = LogLevel.Info;
        }

        /// <summary>
        /// Logger constructor
        /// Get the log with the specified filter level
        /// </summary>
        /// <param name="dispatcher">logger dispatcher</param>
        /// <param name="filter">filter level</param>
        public Logger(Dispatcher dispatcher, int filter)
        {
            Dispatcher = dispatcher;
            Logs = new ObservableCollection<LogMessage>();
            // 0 or lower means Debug and each step up raises the level; a value above 4 is not
            // matched, so FilterLevel keeps its default value.
            if (filter <= 0)
            {
                FilterLevel = LogLevel.Debug;
            }
            else if (filter <= 1)
            {
                FilterLevel = LogLevel.Verbose;
            }
            else if (filter <= 2)
            {
                FilterLevel = LogLevel.Info;
            }
            else if (filter <= 3)
            {
                FilterLevel = LogLevel.Warning;
            }
            else if (filter <= 4)
            {
                FilterLevel = LogLevel.Error;
            }
        }

        /// <summary>
        /// Gets a list of log messages
        /// </summary>
        public readonly ObservableCollection<LogMessage> Logs;


        /// <summary>
        ///  Start writing the log to the file
        /// </summary>
        /// <param name="filepath">Log file path</param>
        public void StartLiveLog(string filepath)
        {
            // Closes any earlier file first, so only one live log file is ever open.
            StopLiveLog();

            try
            {
                // If the file cannot be created, live logging stays off without an error.
                LogFileWriter = File.CreateText(filepath);
            }
            catch { }
        }

        /// <summary>
        /// Stop writing the log to the file
        /// </summary>
        public void StopLiveLog()
        {
            if (LogFileWriter != null)
            {
                LogFileWriter.Close();
                LogFileWriter.Dispose();
                LogFileWriter = null;
            }
        }

        /// <summary>
        /// Add a log of the specified level
        /// </summary>
        /// <param name="level">log level</param>
        /// <param name="tag">tag</param>
        /// <param name="message">message</param>
        public void AddLog(LogLevel level, string tag, string message)
        {
            if (level < FilterLevel)
            {
                return;
            }

            // Logs is bound to the UI, so calls from other threads are posted to the dispatcher
            // and run again there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)delegate() { AddLog(level, tag, message); });
                return;
            }

            string level_str;
            switch (level)
            {
            case LogLevel.Debug:
                level_str = "D";
                break;
            case LogLevel.Verbose:
                level_str = "V";
                break;
            case LogLevel.Info:
                level_str = "I";
                break;
            case LogLevel.Warning:
                level_str = "W";
                break;
            case LogLevel.Error:
            default:
                level_str = "E";
                break;
            }

            LogMessage logMessage = new LogMessage();
            logMessage.Time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            logMessage.Level = level_str;
            logMessage.Tag = tag;
            logMessage.Message = message;
            Logs.Add(logMessage);

            if (LogFileWriter != null)
            {
                try
                {
                    LogFileWriter.WriteLine("[{0}][{1}][{2}] {3}",
                        logMessage.Time, logMessage.Level, logMessage.Tag, logMessage.Message);
                    // Flushed after every line so that the file stays complete if the process
                    // ends.
                    LogFileWriter.Flush();
                }
                catch { }
            }

            if ((Logs.Count > MAX_LOGS))
            {
                while ((Logs.Count > (MAX_LOGS - PURGE_LOGS)))
                {
                    Logs.RemoveAt(0);
                }
            }
        }

        private readonly LogLevel FilterLevel;
        private readonly Dispatcher Dispatcher;

        private StreamWriter LogFileWriter;

        /// <summary>
        /// LogMessage holds one log entry
        /// </summary>
        public class LogMessage
        {
            /// <summary>
            /// Gets the time of the log entry
            /// </summary>
            public string Time
            {
                get;
                set;
            }

            /// <summary>
            ///  Set the log level
            /// </summary>
            public string Level
            {
                get;
                set;
            }

            /// <summary>
            ///  Gets the Software update tag of the log entry
            /// </summary>
            public string Tag
            {
                get;
                set;
            }

            /// <summary>
            ///  Gets the message of the log entry
            /// </summary>
            public string Message
            {
                get;
                set;
            }
        }
    }
}
