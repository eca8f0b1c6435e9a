using System.Windows;

namespace Shell {
    internal sealed partial class LoginWindow {
        // A PasswordBox's password is not bindable: the typed one goes to the view model.
        private void PasswordInput_PasswordChanged(object sender, RoutedEventArgs e) {
            _viewModel.Password = PasswordInput.Password;
        }
    }
}
