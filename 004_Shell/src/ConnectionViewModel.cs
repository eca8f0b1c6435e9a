/*
 * Backs a connection dialog in which the user either picks a saved credential or types an address
 * and password, and hands the outcome to an awaiting caller through a TaskCompletionSource.
 * Choosing a saved device with a stored password shows a masked placeholder and sets a flag so the
 * stored password is sent instead of the text. Typing a different password clears that flag. A
 * caller must obtain the task from AwaitConnectionResult before Connect runs, because Connect
 * resolves the pending task and then drops it, so a later call gets a fresh, unresolved one. Close
 * resolves the task with a plain record instead of an endpoint.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Shell;

sealed partial class ConnectionViewModel : ObservableObject
{
    [ObservableProperty]
    private IEnumerable<ConnectionCredential> targetDevices;
    private ConnectionCredential targetDevice;
    public ConnectionCredential TargetDevice{
        get => targetDevice;
        set
        {
            // Runs only on a real change of device. A saved, non-blank password shows the mask and
            // ticks remember; otherwise the field is emptied and remember is unticked.
            if (SetProperty(ref targetDevice, value))
            {
                if (!string.IsNullOrWhiteSpace(TargetDevice?.Password))
                {
                    FillPassword();
                    RememberPassword = true;
                }
                else
                {
                    Password = string.Empty;
                    RememberPassword = false;
                }

                OnPropertyChanged(nameof(Password));
                ConnectCommand.NotifyCanExecuteChanged();
            }
        }
    }
    /// <summary>
    /// The Password setter clears UsingStoredPassword whenever the text changes, so the flag has to
    /// be set after the mask is assigned or it would end up false.
    /// </summary>
    void FillPassword()
    {
        Password = "********";
        UsingStoredPassword = true;
    }
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnect))]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    string address;
    [ObservableProperty]
    bool rememberPassword;
    /// <summary>
    /// True only while Password holds the mask; Connect then sends TargetDevice's stored password
    /// rather than the asterisks.
    /// </summary>
    public bool UsingStoredPassword;
    private string password;
    public string Password
    {
        get => password;
        set
        {
            if (SetProperty(ref password, value))
            {
                UsingStoredPassword = false;
                OnPropertyChanged(nameof(Password));
                ConnectCommand.NotifyCanExecuteChanged();
            }
        }
    }
    [ObservableProperty]
    bool canInsertDatas;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnect))]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))] 
    bool isConnectCommandEnabled;
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ManageDevicesCommand))]
    bool isManageDevicesCommandEnabled;
    TaskCompletionSource<RecordBase> taskCompletionSource;
    /// <summary>
    /// Creates the pending source lazily; the task stays unresolved until Connect or Close
    /// completes it.
    /// </summary>
    internal Task<RecordBase> AwaitConnectionResult()
    {
        if (taskCompletionSource == null) 
            taskCompletionSource = new TaskCompletionSource<RecordBase>();
        return taskCompletionSource.Task;
    }
    readonly ConfigStore configStore;
    public ConnectionViewModel(ConfigStore configStore)
    {
        this.configStore = configStore;
        TargetDevices = configStore.GetCredentials();    
    }

    [RelayCommand]
    void Close()
    {
        // Close does not clear the source, so once it has run, later AwaitConnectionResult calls
        // return the same completed task.
        if (taskCompletionSource == null) 
            taskCompletionSource = new TaskCompletionSource<RecordBase>();
        taskCompletionSource.TrySetResult(new RecordBase.SimpleRecord());
    }
    /// <summary>
    /// For example, Address "host" with an empty Password gives false, while a saved device with a
    /// stored password gives true because Password then holds the mask.
    /// </summary>
    bool CanConnect
    {
        get
        {
        if (IsConnectCommandEnabled && !string.IsNullOrEmpty(Address))
            return !string.IsNullOrEmpty(Password);
        return false;
        }
    }
    [RelayCommand(CanExecute = "CanConnect")]
    void Connect()
    {
        if (taskCompletionSource == null) 
            taskCompletionSource = new TaskCompletionSource<RecordBase>();
        // A selected device's address takes precedence over the typed Address, and its name falls
        // back to empty.
        var _connectWindowDialogResult = new RecordBase.EndpointRecord(
            new ConnectionCredential(TargetDevice?.Address ?? Address, TargetDevice?.Name ?? string.Empty, UsingStoredPassword? TargetDevice!.Password : Password), 
            RememberPassword, 5936);
        taskCompletionSource.TrySetResult(_connectWindowDialogResult);
        // Dropping the resolved source makes the next AwaitConnectionResult start a new wait
        // instead of returning this result again.
        taskCompletionSource = null;
    }
    [RelayCommand(CanExecute = "IsManageDevicesCommandEnabled")]
    async Task ManageDevices()
    {
        // The editor starts from the current list, and its LocalDevices replaces TargetDevices
        // after the modal window closes, whether or not anything was edited.
        var localDevices = new LocalDevicesViewModel(TargetDevices);
        var mw = new DialogWindow(localDevices);
        await Application.Current.MainWindow.Dispatcher.InvokeAsync(mw.ShowDialog);
        TargetDevices = localDevices.LocalDevices;
    }
}
