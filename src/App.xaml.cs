using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Starts the program: reads the command line, applies the language, makes the Logger and
    /// MainWindow, and lets a second start bring the running window forward.
    /// </summary>
    public partial class App : Application
    {
        #region Command line

        private const string SILENT_ARG = "/silent";
        private const string TAG_ARG = "/tag:";
        private const string VER_ARG = "/ver:";
        private const string EXIT_ARG = "/exit";

        /// <summary>/silent: start hidden in the tray
        /// </summary>
        public static bool SilentArg { get; private set; }

        /// <summary>/tag:APPTAG: the one item that the auto-download mode downloads
        /// </summary>
        public static string TagArg { get; private set; }

        /// <summary>/ver:VERSION: the caller's current version
        /// </summary>
        public static string VerArg { get; private set; }

        /// <summary>/exit: the caller must be closed before its installer runs
        /// </summary>
        public static bool NeedExitArg { get; private set; }

        /// <summary>Auto-download mode, turned on by /tag
        /// </summary>
        public static bool AUTODOWNLOADER { get; private set; }

        #endregion

        /// <summary>Signalled by a second start of the program
        /// </summary>
        private const string INSTANCE_EVENT_NAME = "SoftwareUpdateUtility.Instance";

        private static Logger m_Logger;
        private EventWaitHandle m_InstanceEvent;

        /// <summary>
        /// Add a log; lines from before the Logger exists (the first read of the settings) are
        /// dropped.
        /// </summary>
        public static void Log(LogLevel level, string tag, string message)
        {
            if (m_Logger != null)
            {
                m_Logger.AddLog(level, tag, message);
            }
        }

        /// <summary>Show the logger window
        /// </summary>
        public static void ShowLogger()
        {
            new LoggerWindow(m_Logger).Show();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;
            m_InstanceEvent = new EventWaitHandle(false, EventResetMode.AutoReset, INSTANCE_EVENT_NAME, out createdNew);
            if (!createdNew)
            {
                // Already running: the running one shows its window.
                m_InstanceEvent.Set();
                Shutdown();
                return;
            }

            foreach (string arg in e.Args)
            {
                if (arg.Equals(SILENT_ARG, StringComparison.OrdinalIgnoreCase))
                {
                    SilentArg = true;
                }
                else if (arg.StartsWith(TAG_ARG, StringComparison.OrdinalIgnoreCase))
                {
                    TagArg = arg.Substring(TAG_ARG.Length);
                    AUTODOWNLOADER = true;
                }
                else if (arg.StartsWith(VER_ARG, StringComparison.OrdinalIgnoreCase))
                {
                    VerArg = arg.Substring(VER_ARG.Length);
                }
                else if (arg.Equals(EXIT_ARG, StringComparison.OrdinalIgnoreCase))
                {
                    NeedExitArg = true;
                }
            }

            CultureResources.ChangeCulture(new CultureInfo(CultureResources.GetCultureName(SettingUtils.GetLanguageSetting())));

            Setting setting = SettingUtils.GetSettings();
            m_Logger = new Logger(Dispatcher, setting._LogLevel);
            if (!string.IsNullOrEmpty(setting._LogFile))
            {
                string logFile = setting._LogFile;
                if (logFile == Common.szLoggerFileWildCard)
                {
                    logFile = Path.Combine(Common.GetSelfDirectory(), Common.szLoggerFileName);
                }
                m_Logger.StartLiveLog(logFile);
            }

            MainWindow window = new MainWindow();
            ThreadPool.RegisterWaitForSingleObject(m_InstanceEvent, delegate { window.ReceiveIpcMessage(); }, null, Timeout.Infinite, false);
            if (!SilentArg)
            {
                window.Show();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (m_Logger != null)
            {
                m_Logger.StopLiveLog();
            }
            m_InstanceEvent.Dispose();
        }
    }
}
