using System;
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

/// <summary>
/// The main window's toolbar while the device is disconnected: whether the device is online, its
/// connection status, and the reconnect command, which runs the connection window's LoadAsync and
/// counts as reconnecting until the window reports the connection ready or closed.
/// </summary>
internal abstract class DeviceConnectionViewModel2 : IConnectionState, INotifyPropertyChanged
{
    private readonly IAsyncSource connection;
    private bool isReconnecting;

    protected DeviceConnectionViewModel2(IAsyncSource connection)
    {
        this.connection = connection;
        ReconnectCommand = new AsyncRelayCommand(ReconnectAsync);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public abstract bool IsOnline { get; }

    public abstract Shell.ConnectionStatus DeviceConnectionStatus { get; }

    public ICommand ReconnectCommand { get; }

    public bool IsReconnecting
    {
        get => isReconnecting;
        private set
        {
            isReconnecting = value;
            RaisePropertyChanged(nameof(IsReconnecting));
        }
    }

    protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    private async System.Threading.Tasks.Task ReconnectAsync()
    {
        IsReconnecting = true;
        connection.AddReadyHandler(OnReconnectEnded);
        connection.AddClosedHandler(OnReconnectEnded);
        await connection.LoadAsync();
    }

    private void OnReconnectEnded(object sender, EventArgs e)
    {
        connection.RemoveReadyHandler(OnReconnectEnded);
        connection.RemoveClosedHandler(OnReconnectEnded);
        IsReconnecting = false;
    }
}
