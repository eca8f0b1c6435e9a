/*
 * Password prompt bound to a connection view model that blanks the view model's password when the
 * password field gains focus while a stored password is in use.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalizationResources;

namespace Shell
{
	internal sealed partial class PasswordPromptWindow : global::System.Windows.Window
	{
		private ConnectionViewModel _viewModel;

		public PasswordPromptWindow(ConnectionViewModel viewModel)
		{
			InitializeComponent();
			_viewModel = viewModel;
			base.DataContext = viewModel;
		}

		/// <summary>
		/// A password the user typed (UsingStoredPassword false) is kept when focus returns.
		/// </summary>
		private void Password_GotFocus(object sender, RoutedEventArgs e)
		{
			if (_viewModel.UsingStoredPassword)
			{
				_viewModel.Password = string.Empty;
			}
		}
	}
}
