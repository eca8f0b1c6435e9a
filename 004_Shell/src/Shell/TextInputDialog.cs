/*
 * Modal prompt for one line of text. PromptForInput fills in default button captions, shows the
 * dialog, and writes the edited text back through the ref argument only when the user confirmed;
 * on cancel or close the caller's input is left unchanged. The OK button stays disabled until the
 * box holds non-whitespace text.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalizationResources;

namespace Shell
{
	internal sealed partial class TextInputDialog : global::System.Windows.Window
	{
		private bool _inputResult;

		public TextInputDialog(string title, string description, string input, string ok, string cancel)
		{
			InitializeComponent();
			PromptText.Text = title;
			CaptionText.Text = description;
			InputBox.Text = input;
			// Prefilled non-blank text is selected so typing replaces it.
			if (!string.IsNullOrWhiteSpace(input))
			{
				InputBox.SelectAll();
			}
			// Set after the initial text, so whatever the text-change handler did for the
			// prefilled value is overridden and OK starts disabled.
			ConfirmButton.IsEnabled = false;
			ConfirmButton.IsDefault = true;
			ConfirmButton.Content = ok;
			CancelButton.Content = cancel;
			InputBox.Focus();
			ConfirmButton.Click += OnOkClick;
			CancelButton.Click += OnCancelClick;
		}

		public bool WasConfirmed()
		{
			return _inputResult;
		}

		private void SetInputResult(bool value)
		{
			_inputResult = value;
		}

		public string InputText
		{
			get
			{
				return InputBox.Text;
			}
		}

		public static bool PromptForInput(string title, string description, ref string input, string okText, string cancelText)
		{
			if (string.IsNullOrWhiteSpace(okText))
			{
				okText = LocalizationResources_Global.OK_Upper;
			}
			if (string.IsNullOrWhiteSpace(cancelText))
			{
				cancelText = LocalizationResources_Global.Cancel;
			}
			TextInputDialog inputDialog = new TextInputDialog(title, description, input, okText, cancelText);
			inputDialog.ShowDialog();
			if (inputDialog.WasConfirmed())
			{
				input = inputDialog.InputText;
			}
			// Cancel, the close button and any other way of closing leave _inputResult false, so
			// only OK returns true.
			return inputDialog.WasConfirmed();
		}

		private void OnInputBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			ConfirmButton.IsEnabled = !string.IsNullOrWhiteSpace(InputBox.Text);
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			SetInputResult(true);
			Close();
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			SetInputResult(false);
			Close();
		}

		private void CloseButton_OnClick(object sender, RoutedEventArgs e)
		{
			SetInputResult(false);
			Close();
		}
	}
}
