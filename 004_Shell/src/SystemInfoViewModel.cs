/*
 * Exposes a RemoteDeviceSession's system details to WPF bindings. Most properties read straight
 * through to the session, and each PropertyChanged the session raises is raised again here under
 * the same name, so bindings refresh without copies being stored. The constructor subscribes to
 * the session's event and Dispose unsubscribes, so until Dispose runs the session's handler list
 * keeps this view model reachable. The paired DeviceViewModel is only held and handed out.
 */
using System.ComponentModel;

internal sealed class SystemInfoViewModel : INotifyPropertyChanged, System.IDisposable
{
    private readonly RemoteDeviceSession ReachableDeviceInfo;
    private readonly DeviceViewModel deviceInfoViewModel;
    private PropertyChangedEventHandler? propertyChanged;
    /// <summary>
    /// Set by Dispose so the handler is removed only once.
    /// </summary>
    private bool disposed;

    public SystemInfoViewModel(RemoteDeviceSession deviceInfo, DeviceViewModel deviceZero)
    {
        // Both arguments are checked before the subscription at the end, so a failed construction
        // leaves no handler attached to the session.
        if (deviceInfo == null)
        {
            throw new System.ArgumentNullException(StringDecoder.GetString(1375966319));
        }
        ReachableDeviceInfo = deviceInfo;
        if (deviceZero == null)
        {
            throw new System.ArgumentNullException(StringDecoder.GetString(1375966322));
        }
        deviceInfoViewModel = deviceZero;
        ReachableDeviceInfo.PropertyChanged += OnReachableDeviceInfoPropertyChanged;
    }

    private void OnReachableDeviceInfoPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Passes the session's property name on unchanged: a change to the session's ComputerName
        // refreshes the ComputerName binding here.
        OnPropertyChanged(e.PropertyName);
    }

    public string EditableName
    {
        get
        {
            // A null or empty session name is shown as the localized NoName text.
            if (string.IsNullOrEmpty(ReachableDeviceInfo.EditableName))
            {
                return LocalizationResources.LocalizationResources_Global.NoName;
            }
            return ReachableDeviceInfo.EditableName;
        }
    }

    public string ComputerName
    {
        get { return ReachableDeviceInfo.ComputerName; }
    }

    public string OSInfo
    {
        get { return ReachableDeviceInfo.OSInfo; }
    }

    public string PublicIP
    {
        get { return ReachableDeviceInfo.PublicIP; }
    }

    public string NonReachableIP
    {
        get { return ReachableDeviceInfo.NonReachableIP; }
    }

    public string ReachableIP
    {
        get { return ReachableDeviceInfo.ReachableIP; }
    }

    public string CPUName
    {
        get { return ReachableDeviceInfo.CPUName; }
    }

    public double AvailableMemoryMB
    {
        get { return ReachableDeviceInfo.AvailableMemoryMB; }
    }

    public double TotalMemoryMB
    {
        get { return ReachableDeviceInfo.TotalMemoryMB; }
    }

    public double AvailableDiskMB
    {
        get { return ReachableDeviceInfo.AvailableDiskMB; }
    }

    public double TotalDiskMB
    {
        get { return ReachableDeviceInfo.TotalDiskMB; }
    }

    public bool ArePublicIPsVisible
    {
        get { return ReachableDeviceInfo.ArePublicIPsVisible; }
    }

    public string? DisplayInfo
    {
        get
        {
            // If GetDisplay returns anything but a RemoteDisplay, including null, the property is
            // null.
            RemoteDisplay remoteDisplay = ReachableDeviceInfo.RemoteFeatures.GetDisplay() as RemoteDisplay;
            if (remoteDisplay != null)
            {
                return remoteDisplay.DisplayInfo;
            }
            return null;
        }
    }

    public DeviceViewModel DeviceInfoViewModel
    {
        get { return deviceInfoViewModel; }
    }

    /// <summary>
    /// Explicit add and remove keep handlers in the private propertyChanged field, which
    /// OnPropertyChanged reads.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged
    {
        add
        {
            propertyChanged += value;
        }
        remove
        {
            propertyChanged -= value;
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        // The delegate is copied to a local before the null check, so a handler removed on another
        // thread between check and call cannot lead to invoking null.
        PropertyChangedEventHandler? propertyChangedEventHandler = propertyChanged;
        if (propertyChangedEventHandler != null)
        {
            propertyChangedEventHandler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public void Dispose()
    {
        // Repeated Dispose calls do nothing after the first.
        if (!disposed)
        {
            ReachableDeviceInfo.PropertyChanged -= OnReachableDeviceInfoPropertyChanged;
            disposed = true;
        }
    }
}
