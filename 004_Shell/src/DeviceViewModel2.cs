using System.ComponentModel;

/// <summary>The disconnected toolbar over a cloud session: the session's own online state and status.</summary>
internal sealed class DeviceViewModel2 : DeviceConnectionViewModel2
{
    private readonly RemoteDeviceSession session;

    public DeviceViewModel2(RemoteDeviceSession session, IAsyncSource connection) : base(connection)
    {
        this.session = session;
        session.PropertyChanged += OnSessionPropertyChanged;
    }

    public override bool IsOnline => session.DeviceInfo.IsOnline;

    public override Shell.ConnectionStatus DeviceConnectionStatus => session.DeviceConnectionStatus;

    private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(RemoteDeviceSession.DeviceConnectionStatus))
        {
            RaisePropertyChanged(nameof(DeviceConnectionStatus));
            RaisePropertyChanged(nameof(IsOnline));
        }
    }
}
