/*
 * A WPF control that lets the user toggle a remote audio call and pick its input and output
 * devices from two submenus. The submenus are refilled with device labels each time they open, and
 * the selected label is marked checked. Checking an entry saves that label. If the call is
 * enabled, the user is first asked whether to apply the change now, which toggles the call around
 * the save, or to defer the save to the main window's kpp event. Device must be assigned before
 * any handler runs, because every handler reads it.
 */
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace App.AudioDevices
{
    internal sealed partial class AudioDeviceSelector : UserControl
    {
        public AudioDeviceSelector()
        {
            InitializeComponent();
            // The toggle button and device menu stay disabled until EnableControls is called.
            DisableControls();

            // Each menu starts with one empty-string entry, so neither is empty before its device
            // list is fetched.
            inputMenu.ItemsSource = new[] { string.Empty };
            outputMenu.ItemsSource = new[] { string.Empty };
        }

        private DeviceSession device;

        /// <summary>
        /// Only the setter rejects null. The getter returns null until a device is assigned.
        /// </summary>
        public DeviceSession Device { get => device; set => device = value ?? throw new ArgumentNullException(); }

        public void EnableControls()
        {
            toggleButton.IsEnabled = true;
            deviceMenu.IsEnabled = true;
            // The style is looked up by resource key. If the key is not found, the cast receives
            // null and the border is left without a style.
            highlightBorder.Style = (Style)TryFindResource("dje_VolumeMeterStyle_ehn");
        }

        private void DisableControls()
        {
            toggleButton.IsEnabled = false;
            deviceMenu.IsEnabled = false;
            highlightBorder.Style = null;
        }

        private async void btnRemoteAudio_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await Device.RemoteAudioCall.ToggleAudioAsync();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(btnRemoteAudio_Click)} failed");
                DialogService.ShowMessage(string.Format(LocalizationResources.LocalizationResources_DeviceConnection.UnableToToggleAudioCall, ex.Message), LocalizationResources.LocalizationResources_Global.Error, DialogButtons.Error);
            }
        }

        private async void MainMenu_SubmenuOpened(object sender, EventArgs e)
        {
            try
            {
                var inputDevices = await Device.RemoteAudioCall.GetInputDeviceLabelsAsync();
                if (inputDevices.Count == 0)
                {
                    // An empty device list is replaced by the single empty-string entry instead of
                    // an empty menu.
                    inputMenu.ItemsSource = new[] { string.Empty };
                    return;
                }

                // Each label becomes a checkable item that starts checked when it equals the
                // call's currently selected input label.
                inputMenu.ItemsSource = inputDevices.Select(e => GetDeviceMenuItem(e, Device.RemoteAudioCall.SelectedInputDeviceLabel, SelectAudioInputDevice_Checked, SelectAudioInputDevice_Unchecked));
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(MainMenu_SubmenuOpened)} failed");
                DialogService.ShowMessage(string.Format(LocalizationResources.LocalizationResources_DeviceConnection.UnableToDetectInputDevices, ex.Message), LocalizationResources.LocalizationResources_Global.Error, DialogButtons.Error);
            }
        }

        private MenuItem GetDeviceMenuItem(string header, string label, RoutedEventHandler CheckedHandler, RoutedEventHandler UncheckedHandler)
        {

            // StaysOpenOnClick keeps the submenu open while the user checks or unchecks items.
            var item = new MenuItem()
            {
                Header = header,
                IsCheckable = true,
                StaysOpenOnClick = true,
                IsChecked = header == label
            };

            item.Checked += CheckedHandler;
            item.Unchecked += UncheckedHandler;
            return item;
        }

        private async void SelectAudioInputDevice_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var label = ((MenuItem)e.Source).Header.ToString();
                // While the call is enabled, the change goes through the user's confirmation.
                // Otherwise it is saved at once.
                if (Device.RemoteAudioCall.IsEnabled)
                {
                    await ExecuteWithRestoreOutgoingAudio(() => SelectAudioInputDevice_Checked(label));
                }
                else
                {
                    SelectAudioInputDevice_Checked(label);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(SelectAudioInputDevice_Checked)} failed");
                DialogService.ShowMessage(string.Format(LocalizationResources.LocalizationResources_DeviceConnection.ErrorOccurredWhileSelectingInputDevice, ex.Message), LocalizationResources.LocalizationResources_Global.Error, DialogButtons.Error);
            }
        }

        private void SelectAudioInputDevice_Checked(string label)
        {
            // The previous selection is unchecked before the new label is saved. That uncheck
            // raises the Unchecked handler while the new item is already checked.
            UncheckItem(inputMenu, Device.RemoteAudioCall.SelectedInputDeviceLabel);
            Device.RemoteAudioCall.SaveSelectedInputDevice(label);
        }

        private void SelectAudioInputDevice_Unchecked(object sender, RoutedEventArgs e)
        {
            // A zero count means the user cleared the only checked item. In that case an empty
            // label is saved. For example, with A checked, clicking B checks B and then unchecks
            // A; the count is 1, so nothing is cleared. Clicking A again leaves 0 checked, so the
            // empty label is saved.
            if (inputMenu.Items.Cast<MenuItem>().Count(e => e.IsChecked == true) == 0)
            {
                /*
                 * Empty device
                 */
                Device.RemoteAudioCall.SaveSelectedInputDevice(string.Empty);
            }
        }

        private async void MainMenu_SubmenuOpened_1(object sender, EventArgs e)
        {
            try
            {
                var outputDevices = await Device.RemoteAudioCall.GetOutputDeviceLabelsAsync();
                if (outputDevices.Count == 0)
                {
                    outputMenu.ItemsSource = new[] { string.Empty };
                    return;
                }

                // Builds output items the same way as the input menu, using the selected output
                // label.
                outputMenu.ItemsSource = outputDevices.Select(GetAudioOutputDevice);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(MainMenu_SubmenuOpened)} failed");
                DialogService.ShowMessage(string.Format(LocalizationResources.LocalizationResources_DeviceConnection.UnableToDetectOutputDevices, ex.Message), LocalizationResources.LocalizationResources_Global.Error, DialogButtons.Error);
            }
        }

        private MenuItem GetAudioOutputDevice(string label)
        {
            return GetDeviceMenuItem(
                label,
                Device.RemoteAudioCall.SelectedOutputDeviceLabel,
                new RoutedEventHandler(SelectAudioOutputDevice_Checked),
                new RoutedEventHandler((sender, e) =>
                {
                    // Mirrors the input Unchecked handler: an empty output label is saved only
                    // when no output item remains checked.
                    if (outputMenu.Items.Cast<MenuItem>().Count(item => item.IsChecked) == 0)
                    {
                        Device.RemoteAudioCall.SaveSelectedOutputDevice(string.Empty);
                    }
                }));
        }

        private async void SelectAudioOutputDevice_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var label = ((MenuItem)e.Source).Header.ToString();
                if (Device.RemoteAudioCall.IsEnabled)
                {
                    await ExecuteWithRestoreOutgoingAudio(() =>
                   {
                       SelectAudioOutputDevice_Checked(label);
                   });
                }
                else
                {
                    SelectAudioOutputDevice_Checked(label);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(SelectAudioOutputDevice_Checked)} failed");
                DialogService.ShowMessage(string.Format(LocalizationResources.LocalizationResources_DeviceConnection.ErrorOccurredWhileSelectingOutputDevice, ex.Message), LocalizationResources.LocalizationResources_Global.Error, DialogButtons.Error);
            }
        }

        private async Task ExecuteWithRestoreOutgoingAudio(Action action)
        {
            // The answer to this question decides the path. Yes applies the change now by toggling
            // the call. No defers it. Any other result does nothing, and the item keeps its
            // checked state without the label being saved.
            var result = DialogService.ShowQuestion(LocalizationResources.LocalizationResources_DeviceConnection.DeviceChangeWillBeAppliedToTheNextCall,
                                       LocalizationResources.LocalizationResources_DeviceConnection.DeviceSelection,
                                       DialogButtons.Information,
                                       false);
            switch (result)
            {
                case System.Windows.MessageBoxResult.Yes:
                    await ExecuteWithReconstruct(action);
                    break;

                case System.Windows.MessageBoxResult.No:
                    SubscribeToNextActiveOutgoingAudioLocally(action);
                    break;

                default:
                    break;
            }
        }

        private void SubscribeToNextActiveOutgoingAudioLocally(Action action)
        {
            // The action is added as a handler with +=, so it runs each time kpp is raised.
            // Nothing in this class removes it.
            ClientApplication.MainWindow.kpp += action;
        }

        private void SelectAudioOutputDevice_Checked(string label)
        {
            UncheckItem(outputMenu, Device.RemoteAudioCall.SelectedOutputDeviceLabel);
            Device.RemoteAudioCall.SaveSelectedOutputDevice(label);
        }

        private void UncheckItem(MenuItem menu, string label)
        {
            // Matches on the header text. If no item has that label, for example when no device
            // was selected before, nothing is unchecked.
            var item = menu.Items.Cast<MenuItem>().FirstOrDefault(e => e.Header.ToString() == label);
            if (item != null)
            {
                item.IsChecked = false;
            }
        }

        private async Task ExecuteWithReconstruct(Action action)
        {
            // The call is toggled once before the action and once after it, so the save happens
            // between two toggles of the running call. If the first toggle throws, the action does
            // not run.
            await Device.RemoteAudioCall.ToggleAudioAsync();
            action();
            await Device.RemoteAudioCall.ToggleAudioAsync();
        }

        private void btnRemoteAudio_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Paints the border while the button is pressed. If the resource is missing or is not
            // a SolidColorBrush, the background becomes null.
            highlightBorder.Background = Application.Current.TryFindResource("dje_ProgressBarBackgroundLight_ehn") as SolidColorBrush;
        }

        private void btnRemoteAudio_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the mouse clears the pressed highlight.
            highlightBorder.Background = Brushes.Transparent;
        }
    }
}
