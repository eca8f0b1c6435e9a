using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Configurator
{
    /// <summary>
    /// A router's configuration: over the LAN (discover, read, apply, reboot) or offline, saved to
    /// a file that the router reads from a USB stick.
    /// </summary>
    public partial class RouterPage : Page
    {
        private readonly RouterConfigurationViewModel viewModel;

        public RouterPage()
        {
            InitializeComponent();
            viewModel = new RouterConfigurationViewModel(Dispatcher);
            DataContext = viewModel;
        }

        /// <summary>Back to routers on the LAN: looks for them.</summary>
        private void OnDiscover(object sender, RoutedEventArgs e)
        {
            viewModel.IsUSB = false;
            viewModel.LanLoginCommand.Execute(null);
        }

        /// <summary>Starts an offline configuration from the defaults.</summary>
        private void OnOfflineConfiguration(object sender, RoutedEventArgs e)
        {
            viewModel.IsUSB = true;
            viewModel.LoadRouterState();
        }

        private void OnSaveOfflineFile(object sender, RoutedEventArgs e)
        {
            if (!viewModel.IsUSB) OnOfflineConfiguration(sender, e);
            var dialog = new SaveFileDialog { FileName = BrandingResources.AppResources.RouterConfigXmlName, DefaultExt = ".xml", Filter = "Router configuration (*.xml)|*.xml" };
            if (dialog.ShowDialog() != true) return;
            viewModel.RalberaRouterConfigFile = dialog.FileName;
            viewModel.ApplyUSBConfigurationCommand.Execute(null);
        }
    }
}
