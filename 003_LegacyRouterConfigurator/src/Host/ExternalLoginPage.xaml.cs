using System.Windows;
using System.Windows.Controls;

namespace Configurator
{
    /// <summary>
    /// Sign-in through an external identity provider (MainWindow.ExternalLoginLink), over the
    /// session's LoginViewModel.
    /// </summary>
    public partial class ExternalLoginPage : Page
    {
        public ExternalLoginPage()
        {
            InitializeComponent();
            DataContext = LoginViewModel.Shared;
        }

        /// <summary>Choosing the other identifier (e-mail or user name) switches the sign-in to it.</summary>
        private void OnIdentifierChosen(object sender, RoutedEventArgs e)
        {
            if (LoginViewModel.Shared.LoginByEmail != (sender == Email)) LoginViewModel.Shared.SwitchLoginMode(true);
        }
    }
}
