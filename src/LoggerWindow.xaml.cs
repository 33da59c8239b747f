using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Win32;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// LoggerWindow is the logger window class
    /// </summary>
    public partial class LoggerWindow : Window
    {
        /// <summary>
        /// LoggerWindow constructor
        /// </summary>
        /// <param name="logger">Logger instance</param>
        public LoggerWindow(Logger logger)
        {
            InitializeComponent();
            // Binds to the Logger's own collection, so new entries appear live and purged ones
            // disappear.
            this.DataContext = logger.Logs;
        }

        /// <summary>
        /// Save log to a file
        /// </summary>
        /// <param name="target">command source</param>
        /// <param name="e">event info</param>
        private void SaveCommand_Executed(object target, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // set the save file dialog
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Save logs";
            saveFileDialog.FileName = "SoftwareUpdateUtility.log";

            // Show the save file dialog
            if(saveFileDialog.ShowDialog(this) == true)
            {
                string filepath = saveFileDialog.FileName;

                // Write the logs into the specified file
                try
                {
                    using (StreamWriter writer = File.CreateText(filepath))
                    {
                        // Writes the rows as listView1 shows them, in the same format as the live
                        // log file.
                        foreach (Logger.LogMessage message in listView1.Items)
                            writer.WriteLine("[{0}][{1}][{2}] {3}",
                                message.Time, message.Level, message.Tag, message.Message);
                    }
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(this, ex.Message, saveFileDialog.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
