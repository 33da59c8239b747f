/*
 * Holds one row of the update list for binding. The constructor fills every value, and afterwards
 * only Check, Status and DownloadedVersion can change; each of their setters stores the value and
 * then raises PropertyChanged with the property's name, so a bound view refreshes that cell.
 */
using System.ComponentModel;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// One row of the update list.
    /// </summary>
    public class SoftwareInfoAdapter : INotifyPropertyChanged
    {
        private bool m_Check;
        private string m_szStatus;
        private string m_szDownloadedVersion;

        /// <summary>
        /// Writes the backing fields directly, so building a row raises no PropertyChanged.
        /// </summary>
        public SoftwareInfoAdapter(int uiIndex, string name, string downloadedVersion, string latestVersion, bool check, string status, ServerInfoSoftware info, string category, string kind)
        {
            UiIndex = uiIndex;
            Name = name;
            m_szDownloadedVersion = downloadedVersion;
            LatestVersion = latestVersion;
            m_Check = check;
            m_szStatus = status;
            Info = info;
            Category = category;
            Kind = kind;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Index of the row in the list
        /// </summary>
        public int UiIndex { get; private set; }
        public string Name { get; private set; }
        public string LatestVersion { get; private set; }
        public ServerInfoSoftware Info { get; private set; }
        public string Category { get; private set; }
        public string Kind { get; private set; }

        /// <summary>Picked for download
        /// </summary>
        public bool Check
        {
            get { return m_Check; }
            set
            {
                // The event is raised even when the new value equals the old one.
                m_Check = value;
                OnPropertyChanged("Check");
            }
        }

        /// <summary>Download status text
        /// </summary>
        public string Status
        {
            get { return m_szStatus; }
            set
            {
                m_szStatus = value;
                OnPropertyChanged("Status");
            }
        }

        /// <summary>Version in the download history
        /// </summary>
        public string DownloadedVersion
        {
            get { return m_szDownloadedVersion; }
            set
            {
                m_szDownloadedVersion = value;
                OnPropertyChanged("DownloadedVersion");
            }
        }

        /// <summary>
        /// With no subscriber nothing is raised; the name passed in must match the property's name
        /// for a binding to pick up the change.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
