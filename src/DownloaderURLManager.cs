using System;
using System.IO;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Gives the URIs that Downloader requests from the update server.
    /// </summary>
    internal class DownloaderURLManager
    {
        /// <summary>Update server of the vendor
        /// </summary>
        private const string m_szDefaultServerUrl = "https://update.example/" + Common.szTargetProduct + "/";

        /// <summary>
        /// URI of systeminfo.xml: on the server that privateurlinfo.xml beside the program names,
        /// else on the vendor's server.
        /// </summary>
        public Uri GetUriForRequestServerInfo()
        {
            string url = m_szDefaultServerUrl;
            ServerInfoBase.LoadFromFile(ref url, Path.Combine(Common.GetSelfDirectory(), Common.szPrivateUrlXMLFileName));
            return new Uri(url + Common.szSystemInfoXMLFileName);
        }

        /// <summary>
        /// URI of softwareinfo.xml under url; the date in the query keeps a proxy from handing
        /// back an older list. Null for an empty url.
        /// </summary>
        public Uri GetUriForRequestSoftwareInfo(string url, string date)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            return new Uri(url + Common.szSoftwareInfoXMLFileName + "?date=" + date);
        }
    }
}
