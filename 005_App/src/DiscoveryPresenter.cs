/*
 * Builds the main window around a view model from the session factory, passing this presenter in
 * as the view model's callback, and answers the view model's device requests with modal dialogs.
 * An address change runs through an edit dialog and SetIpAddressAsync. When the returned flag is
 * set, it then asks whether to restart and probes the device's status. Each path returns an
 * OperationResult subtype and shows an error dialog on failure.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using App.Dialogs;
using LocalizationResources;

internal sealed class DiscoveryPresenter : IDeviceOperations, IWindowHost
{
    private readonly IDeviceDiscovery discovery;
    private readonly ISessionFactory sessionFactory;
    private readonly MainWindow mainWindow;

    public DiscoveryPresenter(IDeviceDiscovery discovery, ISessionFactory sessionFactory)
    {
        this.discovery = discovery;
        this.sessionFactory = sessionFactory;

        // The factory gets this presenter before mainWindow is assigned, so GetWindow returns null
        // until the cast below has run.
        DiscoveryViewModel viewModel = sessionFactory.CreateSession(discovery, this);
        IDataContextHost host = CreateWindow(viewModel);
        mainWindow = (MainWindow)host;
    }

    public void ShowWindow()
    {
        GetWindow().Show();
    }

    public async Task<OperationResult> GetDeviceInfoAsync(DeviceInfo deviceInfo)
    {
        OperationResult result;
        IResultHolder<AddressMaskBase> holder = sessionFactory.QueryResults(deviceInfo);
        // ShowDialog blocks until the dialog closes. Result is read only afterwards, and anything
        // other than an AddressMask ends with an ErrorResult.
        CreatePage(holder).ShowDialog();
        if (holder.Result is not AddressMaskBase.AddressMask editDevice)
        {
            return new OperationResult.ErrorResult();
        }

        // IPAddress.Parse throws FormatException for text that is not an address, and nothing in
        // this method catches it.
        var ip = IPAddress.Parse(editDevice.IPAddress);
        var mask = IPAddress.Parse(editDevice.Mask);
        var result1 = await discovery.SetIpAddressAsync(deviceInfo, ip, mask, CancellationToken.None);
        // A result that is not a flag record shows an error and returns EmptyResult. A true flag
        // leads to the restart prompt, and a false flag reports Ok with no restart.
        if (result1 is not RecordBase.FlagRecord flagRecord)
        {
            await ConnectAsync(LocalizationResources_DeviceDiscovery.ErrorOccurredWhileSettingIP);
            result = new OperationResult.EmptyResult();
        }
        else if (flagRecord.GetFlag())
        {
            // Passing null makes GetDeviceTagAsync fall back to the mandatory-restart message.
            result = await GetDeviceTagAsync(deviceInfo, null);
        }
        else
        {
            result = new OperationResult.StatusResult(RestartState.Ok);
        }

        return result;
    }

    public async Task<OperationResult> GetDeviceTagAsync(DeviceInfo request, string? message = null)
    {
        message ??= LocalizationResources_DeviceDiscovery.MandatoryRestart;

        // Only a Yes answer starts the status probe. Any other answer reports that the device
        // still needs a restart.
        var answer = await ConfirmActionAsync(message, LocalizationResources_DeviceDiscovery.DeviceRestart);
        OperationResult result;
        if (answer == MessageBoxResult.Yes)
        {
            result = await RestartDeviceAsync(request);
        }
        else
        {
            result = new OperationResult.StatusResult(RestartState.NeedsToBeRestarted);
        }

        return result;
    }

    /// <summary>
    /// Shows the message modally and returns an already completed task, so awaiting it adds no
    /// asynchrony; DisconnectAsync differs only in caption and icon.
    /// </summary>
    public Task ConnectAsync(string error)
    {
        MessageDialog.ShowChoice(
            error,
            LocalizationResources_Global.Error,
            DialogIcon.Error,
            false,
            string.Empty);
        return Task.CompletedTask;
    }

    public Task DisconnectAsync(string error)
    {
        MessageDialog.ShowChoice(
            error,
            LocalizationResources_Global.Warning,
            DialogIcon.Warning,
            false,
            string.Empty);
        return Task.CompletedTask;
    }

    public Task<MessageBoxResult> ConfirmActionAsync(string warning, string caption) => Task.FromResult(MessageDialog.ShowYesNo(warning,
            caption,
            DialogIcon.Question,
            false,
            string.Empty,
            string.Empty));

    public void ResetDevice()
    {
        GetWindow().WindowState = WindowState.Minimized;
    }

    public void RefreshDevices()
    {
        Application.Current.Shutdown();
    }

    protected IDataContextHost CreateWindow(DiscoveryViewModel viewModel)
    {
        MainWindow window = new MainWindow();
        window.DataContext = viewModel;

        return window;
    }

    protected IDialogHost CreatePage(IResultHolder<AddressMaskBase> holder)
    {
        DialogWindow dialog = new DialogWindow();
        dialog.DataContext = holder;
        // The dialog's view model closes the window that carries this title.
        dialog.Title = ResourceStrings.GetString(-1659881462);

        return dialog;
    }

    private async Task<OperationResult> RestartDeviceAsync(DeviceInfo deviceInfo)
    {
        // A Found outcome is reported as Restarting. Any other outcome shows the failure message
        // and reports NeedsToBeRestarted.
        var outcome = await discovery.GetStatusAsync(deviceInfo, CancellationToken.None);
        if (outcome is ProbeOutcome.Found)
        {
            return new OperationResult.StatusResult(RestartState.Restarting);
        }

        await ConnectAsync(LocalizationResources_DeviceDiscovery.DeviceFailedToRestart);
        return new OperationResult.StatusResult(RestartState.NeedsToBeRestarted);
    }

    public Window GetWindow() => mainWindow;

    public void Close()
    {
        // BeginInvoke queues activation on the window's dispatcher thread, so Close returns before
        // the window is brought forward.
        GetWindow().Dispatcher.BeginInvoke(new Action(activateMainWindow));
    }

    private void activateMainWindow()
    {
        if (GetWindow().WindowState == WindowState.Minimized
            || GetWindow().Visibility != Visibility.Visible)
        {
            GetWindow().Show();
            GetWindow().WindowState = WindowState.Normal;
        }

        GetWindow().Activate();
        // Switching Topmost on and then off raises the window above others without leaving it
        // pinned there.
        GetWindow().Topmost = true;
        GetWindow().Topmost = false;
        GetWindow().Focus();
    }
}
