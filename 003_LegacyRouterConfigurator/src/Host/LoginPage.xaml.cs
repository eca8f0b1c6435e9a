using System.Windows;
using System.Windows.Controls;

namespace Configurator
{
    /// <summary>
    /// Sign-in with a password (MainWindow.LoginLink). Its view model, LoginViewModel over
    /// AppContext.Session, comes with the sign-in work ([15 of 15]).
    /// </summary>
    public partial class LoginPage : Page
    {
        public LoginPage() => InitializeComponent();

        private void OnPasswordChanged(object sender, RoutedEventArgs e) => AppContext.Session.UserPassword = Password.Password;
    }
}
