using System;
using System.Windows;
using System.Windows.Controls;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Interaction logic for LoginInformationWindow.xaml
    /// </summary>
    public partial class LoginInformationWindow : Window
    {
        /// <summary>User name and password entered in the window
        /// </summary>
        public string strUserName = String.Empty;
        /// <summary>
        /// Stays empty unless OK is pressed; read these only after ShowDialog returns true.
        /// </summary>
        public string strPassword = string.Empty;

        public LoginInformationWindow()
        {
            InitializeComponent();
        }

        /// <summary>Event Handler of OK Button of LoginInformationWindow
        /// </summary>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            strUserName = TextBoxUserName.Text;
            strPassword = PasswordBoxPassword.Password;
            
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>Event Handler of Cancel Button of LoginInformationWindow
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it, so no Close call is needed here.
            this.DialogResult = false;
        }
    }
}
