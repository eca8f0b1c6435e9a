using System.Windows;

namespace Configurator
{
    /// <summary>Message boxes over the main window.</summary>
    internal sealed class DialogService
    {
        public void Show(string message, MessageBoxImage image) =>
            MessageBox.Show(message, LocalizationResources.AppResources.RouterDisplayName, MessageBoxButton.OK, image);

        /// <summary>True when the user answers yes.</summary>
        public bool Show(string message, string title, MessageBoxImage image) =>
            MessageBox.Show(message, title, MessageBoxButton.YesNo, image) == MessageBoxResult.Yes;
    }
}
