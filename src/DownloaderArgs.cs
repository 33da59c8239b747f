using System.Collections.Generic;

namespace SoftwareUpdateUtility.DownloaderArgs
{
    /// <summary>
    /// Result of Downloader.RequestServerInfoAsync.
    /// </summary>
    internal class RequestServerInfoCompletedEventArgs
    {
        internal Downloader.eResult Result { get; set; }
        internal ServerInfoSystem Info { get; set; }
    }

    /// <summary>
    /// Result of Downloader.RequestSoftwareInfoAsync.
    /// </summary>
    internal class RequestSoftwareInfoCompletedEventArgs
    {
        internal Downloader.eResult Result { get; set; }
        internal List<ServerInfoSoftware> Info { get; set; }
        internal FilterInfo FilterInfo { get; set; }
    }

    /// <summary>
    /// Progress of the file that Downloader.RequestFileDownloadAsync is downloading.
    /// </summary>
    internal class RequestFileDownloadProgressChangedEventArgs
    {
        /// <summary>Index of the item in the list
        /// </summary>
        internal int Index { get; set; }
        internal int Percentage { get; set; }
        internal long ReceivedByte { get; set; }
        internal long TotalByte { get; set; }
    }

    /// <summary>
    /// Result of Downloader.RequestFileDownloadAsync.
    /// </summary>
    internal class RequestFileDownloadCompletedEventArgs
    {
        internal Downloader.eResult Result { get; set; }
    }
}
