using ToolsResources;

internal sealed partial class SerialPortConnection
{
    /// <summary>Starts idle, with the virtual COM port driver, and listens for the device's answers.</summary>
    public SerialPortConnection(RemoteDeviceSession device)
        : base(device)
    {
        _serialPortListener = new PortReleaser();
        _currentState = new StateTransition(this);
        device.AddStatusChangedHandler(new Callback(OnDeviceMessage));
    }

    /// <summary>Refreshes the status texts bound to this connection.</summary>
    public void ExecuteOnUIThread()
    {
        OnPropertyChanged(nameof(StatusDisplay));
        OnPropertyChanged(nameof(ErrorDisplay));
    }

    /// <summary>Keeps the chosen physical port for the next session.</summary>
    public void ApplyLocalConfiguration()
    {
        ConfigStore.GetInstance().SetString(CommonToolKitSettings.EntryPhysicalPort, PhysicalPort);
        ConfigStore.GetInstance().Save();
    }

    /// <summary>
    /// The device answers SerialPortConfig: an accepted request goes on to the local port setup, a
    /// refusal (with its reason) or the answer to an update ends the session.
    /// </summary>
    private void OnDeviceMessage(object? sender, DataEventArgs e)
    {
        if (e.Message.Header.Event != ChannelEvent.SerialPortConfig)
        {
            return;
        }

        var reply = e.Message.Read<SerialPortConfigResult>();
        lock (_stateLocker)
        {
            if (reply.Operation == ConfigOperation.Request && reply.Error == ErrorCode.NoError)
            {
                CurrentState.OnAccepted();
                return;
            }

            if (reply.Operation == ConfigOperation.Request)
            {
                errorCode = reply.Error;
            }

            CurrentState.OnCancel();
        }
    }
}
