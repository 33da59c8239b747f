using System;
using System.IO;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Folders of the program under the user's local application data.
    /// </summary>
    internal static class DownloaderWorkDir
    {
        private static string RootDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ExampleVendor", "Touch Display Downloader");
            }
        }

        /// <summary>Folder of the downloaded server lists and the temporary files
        /// </summary>
        public static string WorkDirectory
        {
            get { return Path.Combine(RootDirectory, "Work"); }
        }

        /// <summary>Folder of the download history and the filter setting
        /// </summary>
        public static string HistoryInfoDirectory
        {
            get { return Path.Combine(RootDirectory, "History"); }
        }

        /// <summary>Create both folders
        /// </summary>
        public static void InitDirectories()
        {
            Directory.CreateDirectory(WorkDirectory);
            Directory.CreateDirectory(HistoryInfoDirectory);
        }
    }
}
