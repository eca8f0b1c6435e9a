using System.Windows;
using System.Windows.Controls;

namespace Configurator
{
    /// <summary>Server, proxy and CA settings of the session, the appearance, and help.</summary>
    public partial class SettingsPage : Page
    {
        public SettingsPage()
        {
            InitializeComponent();
            DataContext = AppContext.Session;
            Appearance.DataContext = AppContext.Theme;
        }

        private void OnHelp(object sender, RoutedEventArgs e) => HelpLauncher.OpenHelp();
    }
}
