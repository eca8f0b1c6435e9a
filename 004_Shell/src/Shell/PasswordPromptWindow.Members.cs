using System.Windows;

namespace Shell
{
	internal sealed partial class PasswordPromptWindow
	{
		// A PasswordBox's password is not bindable: the typed one goes to the view model.
		private void Password_Changed(object sender, RoutedEventArgs e)
		{
			_viewModel.Password = PasswordInput.Password;
		}
	}
}
