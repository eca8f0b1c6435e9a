using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using LocalizationResources;
using BrandingResources;
using Serilog;
using Shell;

internal sealed class SubdeviceServiceViewModel : INotifyPropertyChanged
{
    private readonly ICommand launchServiceCommand;
    private readonly RemoteDeviceSession viewModel;
    /// <summary>
    /// Shared by every instance: once any auto-launch countdown starts it stays true, so later view
    /// models neither capture a session ID nor auto-select or auto-launch again.
    /// </summary>
    private static bool launching = false;
    private readonly IEnumerable<IServiceNode> subdevices;
    private readonly Guid selectedSubdeviceID;
    private IServiceNode selectedSubdevice;
    private IDeviceRecord selectedService;

    public SubdeviceServiceViewModel(RemoteDeviceSession viewModel)
    {
        this.viewModel = viewModel;
        // Sorted by name and materialised once; a missing DeviceInfo or subdevice list yields an
        // empty array, so SelectedSubdevice starts as null.
        subdevices = viewModel.DeviceInfo?.Subdevices?.OrderBy(s => s.Name)?.ToArray() ?? Array.Empty<IServiceNode>();

        // Left as Guid.Empty when an auto-launch has already started; SelectDefaultService treats
        // that as nothing to select.
        if (!launching)
            selectedSubdeviceID = viewModel.sessionGuid;

        // default selection
        SelectedSubdevice = subdevices.FirstOrDefault();

        // commands
        launchServiceCommand = new RelayCommand2(
            LaunchServiceCommand_Executed,
            LaunchServiceCommand_CanExecute);
    }

    public ICommand LaunchServiceCommand => launchServiceCommand;
    public RemoteDeviceSession Device => viewModel;
    public IEnumerable<IServiceNode> Subdevices => subdevices;
    public bool IsLocalConnection => Device.PlatformContext.GetCommandHandler().IsLocalConnection;
    public IServiceNode SelectedSubdevice
    {
        get => selectedSubdevice;
        set
        {
            // Changing the subdevice clears the service, because the old service belongs to the
            // previous subdevice's list.
            if (selectedSubdevice != value)
            {
                selectedSubdevice = value;
                SelectedService = null;
                OnPropertyChanged(nameof(SelectedSubdevice));
            }
        }
    }
    public IDeviceRecord SelectedService
    {
        get => selectedService;
        set
        {
            if (selectedService != value)
            {
                selectedService = value;
                OnPropertyChanged(nameof(SelectedService));
            }
        }
    }

    public bool SelectDefaultService()
    {
        // Returns false, and LaunchService does nothing, when a launch has begun or no session ID
        // was captured.
        if (launching || selectedSubdeviceID == Guid.Empty)
            return false;

        // Picks the first subdevice, in name order, that owns a service whose ID equals the
        // captured session ID; if none does, both selections become null but true is still
        // returned.
        SelectedSubdevice = Subdevices.FirstOrDefault(subdevice =>
            subdevice.Services.Any(service => ServiceIsAutoLaunch(service)));

        var service = SelectedSubdevice?.Services.FirstOrDefault(ServiceIsAutoLaunch);
        SelectedService = service;

        return true;
    }

    public void LaunchService()
    {
        if (!SelectDefaultService())
            return;

        // Set before the countdown, so a second call or a new view model cannot queue another
        // auto-launch even if this one is cancelled.
        launching = true;

        var delayCts = new System.Threading.CancellationTokenSource();

        var delayWindow = new LoadingDialog(
            LocalizationResources.LocalizationResources_Global.VPN,
            LocalizationResources.LocalizationResources_DeviceConnection.LaunchingSubdeviceService,
            Device);
        // The dialog's primary button cancels the delay; the cancellation is swallowed below and
        // the window just closes.
        delayWindow.AddPrimaryClicked((sender, args) => delayCts.Cancel());
        delayWindow.ShowWithOperation(async () =>
        {
            try
            {
                // delay for 5 seconds
                await Task.Delay(5000, delayCts.Token);

                // launch auto launch service
                LaunchSubdeviceService(selectedSubdeviceID);
            }
            catch(OperationCanceledException)
            {
                // just close the window if the operation was canceled
            }

            // close the window
            delayWindow.Close();
        });
    }

    private void LaunchSubdeviceService(Guid id)
    {
        // An unknown ID is logged and shown to the user instead of throwing.
        var service = GetService(id);
        if (service == null)
        {
            var logMessage = $"Attempting to launch service that doesn't exist: {id}";
            var message = LocalizationResources.LocalizationResources_DeviceConnection.RequestedServiceNotFound;
            ErrorWhileInConnectionWindow(logMessage, message);
            return;
        }

        ItemDescriptorBase launcher = LaunchActionFactory.CreateAction(service, SelectedSubdevice);
        if (launcher == null)
        {
            var logMessage = $"Unrecognized service type: {launcher?.GetName()}";
            var message = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.ServiceTypeNotRecognized, launcher?.GetName());
            ErrorWhileInConnectionWindow(logMessage, message);
            return;
        }

        try
        {
            // The yes/no confirmation is shown only when Validate returns true; otherwise Launch
            // runs without asking.
            if (launcher.Validate())
            {
                var message = launcher.GetDetails();
                // Prefixed with a newline so a non-empty warning appears on its own line below the
                // question.
                if (!string.IsNullOrWhiteSpace(message))
                    message = Environment.NewLine + message;
                var confirmed = MessageBoxHelper.ShowYesNo(string.Format(LocalizationResources.LocalizationResources_DeviceConnection.AreYouSureYouWantToConnectToTheService, launcher.GetName()) + message, BrandingResources.AppResources.ProductName, MessageKind.Question, true, string.Empty, string.Empty);
                if (confirmed != MessageBoxResult.Yes)
                    return;
            }

            launcher.Apply();
        }
        catch (Exception ex)
        {
            var logMessage = $"{LocalizationResources.LocalizationResources_DeviceConnection.ProblemPreventedExecutionOfService} {launcher.GetName()}: {ex.Message}";
            var message = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.ProblemPreventedExecutionOfService, launcher.GetName());
            ErrorWhileInConnectionWindow(logMessage, message);
        }
    }

    private void ErrorWhileInConnectionWindow(string log, string message)
    {
        Log.Logger.Error(log);
        ShowErrorWhileInConnectionWindow(message);
    }

    private static void ShowErrorWhileInConnectionWindow(string message)
    {
        _ = MessageBoxHelper.ShowMessageWithButtons(
           message,
           LocalizationResources.LocalizationResources_DeviceConnection.ErrorLaunchingService,
           MessageKind.Error,
           false,
           string.Empty);
    }

    private IDeviceRecord? GetService(Guid id)
    {
        return Subdevices.SelectMany(subdevice => subdevice.Services)
            .FirstOrDefault(service => service.ID == id);
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string name)
    {
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(name));
        }
    }

    private void LaunchServiceCommand_Executed(object obj)
    {
        // Guarded by CanExecute, which requires SelectedService to be non-null.
        LaunchSubdeviceService(SelectedService.ID);
    }

    private bool LaunchServiceCommand_CanExecute(object obj)
    {
        return SelectedService != null;
    }

    private bool ServiceIsAutoLaunch(IDeviceRecord s)
    {
        // A service counts as auto-launch when its ID equals the captured session ID.
        return s.ID == selectedSubdeviceID;
    }
}
