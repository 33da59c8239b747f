using System.Windows;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Interaction logic for SettingWindow.xaml: the download folder and the proxy credentials.
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
            Setting setting = SettingUtils.GetSettings();
            TextBoxDownloadFolder.Text = setting.DownloadFolderPath;
            TextBoxProxyUser.Text = setting.ProxyUser;
            PasswordBoxProxyPassword.Password = setting.ProxyPassword;
        }

        /// <summary>Event Handler of OK Button: save a copy of the settings with the new values
        /// </summary>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Setting setting = (Setting)SettingUtils.GetSettings().Clone();
            setting.DownloadFolderPath = TextBoxDownloadFolder.Text;
            setting.ProxyUser = TextBoxProxyUser.Text;
            setting.ProxyPassword = PasswordBoxProxyPassword.Password;
            SettingUtils.SetSettings(setting);

            this.DialogResult = true;
        }
    }
}
