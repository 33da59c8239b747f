/*
 * Shows a small window whose text block TB displays the message passed to the constructor; the
 * text is stored first and copied into TB once the window has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// ProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressWindow : Window
    {
        private string m_msg = string.Empty;

        public ProgressWindow(string msg)
        {
            m_msg = msg;
            InitializeComponent();
        }
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TB.Text = m_msg;
        }
    }
}
