/*
 * Login window bound to a LocalDeviceViewModel; focusing the password box clears a stored password
 * so the user types a new one.
 */
using System.Windows;

namespace Shell {
    internal sealed partial class LoginWindow : Window {
        private readonly LocalDeviceViewModel _viewModel;

        public LoginWindow(LocalDeviceViewModel viewModel) {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
        }

        private void PasswordTextBox_GotFocus(object sender, RoutedEventArgs e) {
            // Without a stored password, focus leaves the entered text alone.
            if (_viewModel.hasStoredPassword) {
                _viewModel.Password = string.Empty;
            }
        }
    }
}
