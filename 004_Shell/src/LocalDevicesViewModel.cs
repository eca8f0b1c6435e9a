/*
 * Keeps an editable list of connection credentials for a window and mirrors each add, edit and
 * removal into the ConfigStore singleton, saving after each one. Add and edit open a
 * LocalDeviceViewModel in a dialog through ShowDeviceWindow and read back its result. They reject
 * addresses that Uri.CheckHostName classifies as Unknown, and entries equal to another listed
 * device. On rejection they show an error and reopen the dialog by calling themselves again. Edit
 * and remove act on SelectedLocalDevice, and their commands are enabled only while it is non-null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalizationResources;
using Shell;

internal sealed partial class LocalDevicesViewModel : ObservableObject
{
    #region CTOR

    /// <summary>
    /// The sequence is copied into a new ObservableCollection, so later adds and removals here do
    /// not change the passed sequence.
    /// </summary>
    public LocalDevicesViewModel(IEnumerable<ConnectionCredential> localDevicesArgument)
    {
        LocalDevices = new ObservableCollection<ConnectionCredential>(localDevicesArgument);
    }

    #endregion

    #region Binding

    [ObservableProperty]
    public partial ObservableCollection<ConnectionCredential> LocalDevices { get; set; }

    /// <summary>
    /// Changing the selection raises a change notification for IsLocalDeviceSelected and re-queries
    /// CanExecute of the edit and remove commands, which enables or disables them in the view.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLocalDeviceSelected))]
    [NotifyCanExecuteChangedFor(nameof(EditLocalDeviceCommand))]
    [NotifyCanExecuteChangedFor(nameof(RemoveLocalDeviceCommand))]
    public partial ConnectionCredential? SelectedLocalDevice { get; set; }

    #endregion

    #region Commands

    [RelayCommand]
    private async Task AddLocalDeviceAsync()
    {
        // A null argument starts the dialog with no existing credential; a null result after the
        // dialog means nothing is added.
        LocalDeviceViewModel newLocalDevice = new(null);

        await ShowDeviceWindow(newLocalDevice);

        if (newLocalDevice.result is not null)
        {
            if (Uri.CheckHostName(newLocalDevice.result.Address) == UriHostNameType.Unknown)
            {
                ShowError(LocalizationResources_DeviceConnection.EnteredAddressIsNotValid, LocalizationResources_DeviceConnection.ErrorAddingLocalDevice);

                // Retrying is recursive: each rejected entry nests one more awaited call, and the
                // chain ends when the dialog yields a null result or a valid, new entry.
                await AddLocalDeviceAsync();
            }
            else
            {
                // Duplicates are found with the == operator of ConnectionCredential against each
                // listed device.
                if (LocalDevices.Any(device => device == newLocalDevice.result))
                {
                    ShowError(LocalizationResources_DeviceConnection.DeviceWithSameNameAndAddressAlreadyExists,
                            LocalizationResources_DeviceConnection.ErrorAddingLocalDevice);

                    await AddLocalDeviceAsync();
                }
                else
                {
                    // The store is updated and saved before the visible list, so if saving throws,
                    // the list does not show the new entry.
                    ConfigStore.GetInstance().AddCredential(newLocalDevice.result);
                    ConfigStore.GetInstance().Save();

                    LocalDevices.Add(newLocalDevice.result);
                }
            }
        }
    }

    [RelayCommand(CanExecute = nameof(IsLocalDeviceSelected))]
    private async Task EditLocalDeviceAsync()
    {
        // The dialog works on a view model built from the selected credential, and its result is
        // read back after the window closes.
        LocalDeviceViewModel localDeviceCopy = new(SelectedLocalDevice!);

        await ShowDeviceWindow(localDeviceCopy);

        if (localDeviceCopy.result is not null)
        {
            if (Uri.CheckHostName(localDeviceCopy.result.Address) == UriHostNameType.Unknown)
            {
                ShowError(LocalizationResources_DeviceConnection.EnteredAddressIsNotValid, LocalizationResources_DeviceConnection.ErrorEditingLocalDevice);

                await EditLocalDeviceAsync();
            }
            else
            {
                // Except drops the selected entry, so saving an edit that keeps the same values is
                // not reported as a duplicate of itself.
                if (LocalDevices.Except(new[] { SelectedLocalDevice }).Any(device => device == localDeviceCopy.result))
                {
                    ShowError(LocalizationResources_DeviceConnection.DeviceWithSameNameAndAddressAlreadyExists,
                            LocalizationResources_DeviceConnection.ErrorEditingLocalDevice);

                    await EditLocalDeviceAsync();
                }
                else
                {
                    // The old credential is replaced in the store by a remove followed by an add,
                    // then a single save.
                    ConfigStore.GetInstance().RemoveCredential(SelectedLocalDevice!);
                    ConfigStore.GetInstance().AddCredential(localDeviceCopy.result);
                    ConfigStore.GetInstance().Save();

                    LocalDevices.Remove(SelectedLocalDevice!);
                    // The edited entry is appended, so it moves to the end of the list.
                    LocalDevices.Add(localDeviceCopy.result);
                }
            }
        }
    }

    [RelayCommand(CanExecute = nameof(IsLocalDeviceSelected))]
    private void RemoveLocalDevice()
    {
        if (ConfirmRemove(LocalizationResources_DeviceConnection.DoYouWantToRemoveLocalDevice, LocalizationResources_DeviceConnection.RemoveLocalDevice))
        {
            ConfigStore.GetInstance().RemoveCredential(SelectedLocalDevice!);
            ConfigStore.GetInstance().Save();

            LocalDevices.Remove(SelectedLocalDevice!);
        }
    }

    /// <summary>
    /// The window arrives as the command parameter; anything that is not a Window, including null,
    /// is ignored.
    /// </summary>
    [RelayCommand]
    private static void CloseWindow(object? window)
    {
        if (window is Window currentWindow)
        {
            currentWindow.Close();
        }
    }

    private bool IsLocalDeviceSelected => SelectedLocalDevice is not null;

    #endregion
}
