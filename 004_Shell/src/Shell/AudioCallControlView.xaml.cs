/*
 * A WPF control that mutes or unmutes a remote audio call and lets the user pick input and output
 * audio devices from two checkable submenus. Each submenu is rebuilt from the remote device's
 * current label list every time it opens, and the item whose label matches the saved selection
 * starts checked. Checking an item during an active call asks the user to restart audio now
 * (toggle off, save, toggle on) or to defer the save until the main window raises
 * DeviceSelectionAcknowledged; with no active call, the save happens at once. Every handler logs
 * failures and shows them in a message box.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Tools.DeviceConnection.WebRtc;

namespace Shell
{
	internal sealed partial class AudioDeviceView : UserControl
	{
		/// <summary>
		/// The setter rejects null, but the handlers dereference Device without checks, so the
		/// owner must assign it before the user can interact.
		/// </summary>
		private RemoteDeviceSession _device = null!;

		public AudioDeviceView()
		{
			InitializeComponent();
			// The controls stay disabled until the owner calls EnableControls.
			DisableControls();
			// A single placeholder item gives each menu item children, so WPF treats it as a
			// submenu header and raises SubmenuOpened, where the real items are loaded.
			inputMenuItem.ItemsSource = new string[] { string.Empty };
			outputMenuItem.ItemsSource = new string[] { string.Empty };
		}

		public RemoteDeviceSession Device
		{
			get => _device;
			// Throws ArgumentNullException on null.
			set => _device = value ?? throw new ArgumentNullException();
		}

		public void EnableControls()
		{
			toggleButton.IsEnabled = true;
			settingsMenu.IsEnabled = true;
			// If the style resource is missing, TryFindResource yields null, which leaves the same
			// unstyled look as DisableControls.
			backgroundBorder.Style = TryFindResource("MicrophoneEnabledIconStyle") as Style;
		}

		private void DisableControls()
		{
			toggleButton.IsEnabled = false;
			settingsMenu.IsEnabled = false;
			backgroundBorder.Style = null;
		}

		private async void AudioButton_Click(object sender, RoutedEventArgs e)
		{
			// Toggling, listing and selecting devices only run when the client runs on Windows
			// (WebView2); elsewhere these handlers return without doing anything.
			if (!Device.PlatformContext.IsWindows)
			{
				return;
			}

			try
			{
				// The exception is caught here because an exception escaping an async void handler
				// would surface on the dispatcher instead of reaching a caller.
				await Device.RemoteFeatures.RemoteAudioCall.ToggleAudioAsync();
			}
			catch (Exception exception)
			{
				Serilog.Log.Logger.Error(exception, "Failed to toggle audio call mute");
				MessageBoxHelper.ShowMessageWithButtons(string.Format(global::LocalizationResources.LocalizationResources_DeviceConnection.UnableToToggleAudioCall, exception.Message), global::LocalizationResources.LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
			}
		}

		private void SaveInputDevice(string label)
		{
			// The old label must be read before SaveSelectedInputDevice replaces it. Unchecking
			// the old item fires RadioMenuItem_OnInputUnchecked, but the newly checked item still
			// counts as checked, so the selection is not cleared.
			UncheckMenuItem(inputMenuItem, Device.RemoteFeatures.RemoteAudioCall.SelectedInputDeviceLabel);
			Device.RemoteFeatures.RemoteAudioCall.SaveSelectedInputDevice(label);
		}

		private async void AudioInputDevicesMenu_OnSubmenuOpened(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!Device.PlatformContext.IsWindows)
			{
				return;
			}

			try
			{
				IReadOnlyList<string> deviceLabels = await Device.RemoteFeatures.RemoteAudioCall.GetInputDeviceLabelsAsync();
				IEnumerable deviceLabelMenuItems;
				// An empty device list falls back to the placeholder, so the submenu can still
				// open next time.
				if (deviceLabels.Count is 0)
				{
					deviceLabelMenuItems = new string[] { string.Empty };
				}
				else
				{
					// Items are materialised once per opening; each is checked when its label
					// equals the saved input label.
					deviceLabelMenuItems = deviceLabels.Select(CreateMenuLabelItem).ToArray();
				}

				inputMenuItem.ItemsSource = deviceLabelMenuItems;
			}
			catch (Exception exception)
			{
				Serilog.Log.Logger.Error(exception, "Failed to detect audio input devices");
				MessageBoxHelper.ShowMessageWithButtons(string.Format(global::LocalizationResources.LocalizationResources_DeviceConnection.UnableToDetectInputDevices, exception.Message), global::LocalizationResources.LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
			}
		}

		private MenuItem CreateMenuItem(string header, string selectedLabel, RoutedEventHandler checkedHandler, RoutedEventHandler uncheckedHandler)
		{
			MenuItem menuItem = new MenuItem();
			menuItem.Header = header;
			menuItem.IsCheckable = true;
			// Keeping the menu open lets the user see the check mark move between devices.
			menuItem.StaysOpenOnClick = true;
			// IsChecked is set before the handlers are attached, so building the menu never
			// triggers a save.
			menuItem.IsChecked = header == selectedLabel;
			menuItem.Checked += checkedHandler;
			menuItem.Unchecked += uncheckedHandler;
			return menuItem;
		}

		private MenuItem CreateMenuLabelItem(string item)
		{
			return CreateMenuItem(item, Device.RemoteFeatures.RemoteAudioCall.SelectedInputDeviceLabel, RadioMenuItem_OnInputChecked, RadioMenuItem_OnInputUnchecked);
		}

		private async void RadioMenuItem_OnInputChecked(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// The header is the device label passed to CreateMenuItem.
				string? selectedInputDevice = ((MenuItem)e.Source).Header.ToString()!;
				// IsEnabled marks an active call, which needs the user's decision; otherwise the
				// label is saved immediately.
				if (Device.RemoteFeatures.RemoteAudioCall.IsEnabled)
				{
					// The lambda captures the label because it may run much later, through
					// ApplyOnNextCall.
					await SelectDeviceAsync(() => SaveInputDevice(selectedInputDevice));
				}
				else
				{
					SaveInputDevice(selectedInputDevice);
				}
			}
			catch (Exception exception)
			{
				Serilog.Log.Logger.Error(exception, "Failed to select input device");
				MessageBoxHelper.ShowMessageWithButtons(string.Format(global::LocalizationResources.LocalizationResources_DeviceConnection.ErrorOccurredWhileSelectingInputDevice, exception.Message), global::LocalizationResources.LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
			}
		}

		private void RadioMenuItem_OnInputUnchecked(object sender, RoutedEventArgs e)
		{
			// The saved selection is cleared only when no item is left checked, for example when
			// the user clicks the currently checked device to uncheck it.
			if (inputMenuItem.Items
					.Cast<MenuItem>()
					.Count(currentRadioButton => currentRadioButton.IsChecked) == 0)
			{
				Device.RemoteFeatures.RemoteAudioCall.SaveSelectedInputDevice(string.Empty);
			}
		}

		/// <summary>
		/// Output Device Selection
		/// </summary>
		private async void AudioOutputDevicesMenu_OnSubmenuOpened(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!Device.PlatformContext.IsWindows)
			{
				return;
			}

			try
			{
				IReadOnlyList<string> deviceLabels = await Device.RemoteFeatures.RemoteAudioCall.GetOutputDeviceLabelsAsync();
				IEnumerable deviceLabelMenuItems;
				// Mirrors the input flow: an empty list keeps the placeholder so the submenu
				// remains openable.
				if (deviceLabels.Count is 0)
				{
					deviceLabelMenuItems = new string[] { string.Empty };
				}
				else
				{
					deviceLabelMenuItems = deviceLabels.Select(CreateOutputMenuLabelItem).ToArray();
				}

				outputMenuItem.ItemsSource = deviceLabelMenuItems;
			}
			catch (Exception exception)
			{
				Serilog.Log.Logger.Error(exception, "Failed to detect audio output devices");
				MessageBoxHelper.ShowMessageWithButtons(string.Format(global::LocalizationResources.LocalizationResources_DeviceConnection.UnableToDetectOutputDevices, exception.Message), global::LocalizationResources.LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
			}
		}

		private MenuItem CreateOutputMenuLabelItem(string item)
		{
			return CreateMenuItem(item, Device.RemoteFeatures.RemoteAudioCall.SelectedOutputDeviceLabel, RadioMenuItem_OnOutputChecked, RadioMenuItem_OnOutputUnchecked);
		}

		private async void RadioMenuItem_OnOutputChecked(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				string? selectedOutputDevice = ((MenuItem)e.Source).Header.ToString()!;
				// Same decision as for input: defer or restart during an active call, save
				// directly otherwise.
				if (Device.RemoteFeatures.RemoteAudioCall.IsEnabled)
				{
					await SelectDeviceAsync(() => SaveOutputDevice(selectedOutputDevice));
				}
				else
				{
					SaveOutputDevice(selectedOutputDevice);
				}
			}
			catch (Exception exception)
			{
				Serilog.Log.Logger.Error(exception, "Failed to select output device");
				MessageBoxHelper.ShowMessageWithButtons(string.Format(global::LocalizationResources.LocalizationResources_DeviceConnection.ErrorOccurredWhileSelectingOutputDevice, exception.Message), global::LocalizationResources.LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
			}
		}

		private void RadioMenuItem_OnOutputUnchecked(object sender, RoutedEventArgs e)
		{
			if (outputMenuItem.Items
					.Cast<MenuItem>()
					.Count(currentRadioButton => currentRadioButton.IsChecked) == 0)
			{
				Device.RemoteFeatures.RemoteAudioCall.SaveSelectedOutputDevice(string.Empty);
			}
		}

		private void SaveOutputDevice(string label)
		{
			// Reads the old output label before overwriting it, so the previous check mark can be
			// removed.
			UncheckMenuItem(outputMenuItem, Device.RemoteFeatures.RemoteAudioCall.SelectedOutputDeviceLabel);
			Device.RemoteFeatures.RemoteAudioCall.SaveSelectedOutputDevice(label);
		}

		/// <summary>
		/// Asks whether the device change is applied now or on the next call
		/// </summary>
		private async Task SelectDeviceAsync(Action action)
		{
			MessageBoxResult messageBoxResult = MessageBoxHelper.ShowYesNoCancelWithLayout(global::LocalizationResources.LocalizationResources_DeviceConnection.DeviceChangeWillBeAppliedToTheNextCall, global::LocalizationResources.LocalizationResources_DeviceConnection.DeviceSelection, MessageKind.Question, false);
			// Cancel runs neither path, so nothing is saved.
			if (messageBoxResult is MessageBoxResult.Cancel)
			{
				return;
			}
			if (messageBoxResult is MessageBoxResult.No)
			{
				ApplyOnNextCall(action);
			}
			else if (messageBoxResult is MessageBoxResult.Yes)
			{
				// Yes applies the change now by restarting the audio around the save.
				await RestartAudioAsync(action);
			}
		}

		private async Task RestartAudioAsync(Action action)
		{
			/// First hangup 
			await Device.RemoteFeatures.RemoteAudioCall.ToggleAudioAsync();

			// The save sits between the two toggles. For example, with a call running, the first
			// toggle stops audio, the new label is saved, and the second toggle starts audio again
			// with the new device.
			action.Invoke();

			/// New start
			await Device.RemoteFeatures.RemoteAudioCall.ToggleAudioAsync();
		}

		private void ApplyOnNextCall(Action action)
		{
			// Each deferral adds one more handler, so choosing No twice attaches two saves that
			// run when the main window raises the event.
			AppBootstrapper.MainWindow.DeviceSelectionAcknowledged += action;
		}

		private void UncheckMenuItem(MenuItem menuItem, string label)
		{
			// Items are matched by header text. When no header equals the label, for example an
			// empty saved label, the menu is left unchanged.
			MenuItem? checkedItem = menuItem.Items
				.Cast<MenuItem>()
				.FirstOrDefault(currentItem => currentItem.Header.ToString() == label);
			if (checkedItem != null)
			{
				checkedItem.IsChecked = false;
			}
		}

		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Shows the pressed colour while the mouse button is held down; OnMouseUp resets it to
			// transparent.
			backgroundBorder.Background = Application.Current.TryFindResource("PressedColor") as SolidColorBrush;
		}

		private void OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			backgroundBorder.Background = Brushes.Transparent;
		}
	}
}
