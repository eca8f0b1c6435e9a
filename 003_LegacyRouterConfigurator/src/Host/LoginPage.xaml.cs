using System.Windows;
using System.Windows.Controls;

namespace Configurator
{
    /// <summary>
    /// Sign-in with a password (MainWindow.LoginLink), over the session's LoginViewModel.
    /// </summary>
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();
            DataContext = LoginViewModel.Shared;
        }

        private void OnExternalSignIn(object sender, RoutedEventArgs e) => LoginViewModel.Shared.SwitchLoginMode(false);

        /// <summary>Choosing the other identifier (e-mail or user name) switches the sign-in to it.</summary>
        private void OnIdentifierChosen(object sender, RoutedEventArgs e)
        {
            if (LoginViewModel.Shared.LoginByEmail != (sender == Email)) LoginViewModel.Shared.SwitchLoginMode(true);
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e) => AppContext.Session.UserPassword = Password.Password;
    }
}
