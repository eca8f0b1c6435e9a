/*
 * Wraps a Tools.DeviceInfo for data binding. It turns raw device values into display text, a
 * status color and an image path, and copies licenses, desktop sessions and a display list into
 * observable collections. It listens to the device's PropertyChanged event and, when one is
 * supplied, the ConnectionManager's. On each change it raises notifications for the derived
 * properties that depend on the changed source property. Status and StatusColor depend on both
 * sources. Dispose must be called to detach these handlers, because each source keeps a delegate
 * that refers to this object.
 */
using LocalizationResources;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using static Tools.DeviceInfo;

internal sealed class DeviceViewModel : INotifyPropertyChanged, IDisposable
{
    private readonly Tools.DeviceInfo deviceInfo;
    /// <summary>
    /// May be null. Status and StatusColor treat null the same as a connection that is not
    /// connected.
    /// </summary>
    private readonly ConnectionManager ConnectionManager;
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Set once Dispose has run, so later calls return early.
    /// </summary>
    private bool IsDisposed;

    // Collections
    private readonly ObservableCollection<DeviceEntry2> licenses;
    private readonly ObservableCollection<Tools.DeviceInfo.SessionInfo> desktopSessions;
    /// <summary>
    /// Built by RefreshDisplays from the display count, not copied from the device.
    /// </summary>
    private readonly ObservableCollection<string> displays = new ObservableCollection<string>();

    /// <summary>
    /// devInfo is required. connectionManager is optional.
    /// </summary>
    public DeviceViewModel(Tools.DeviceInfo devInfo, ConnectionManager connectionManager)
    {
        // Parameters check
        if (devInfo == null)
        {
            throw new ArgumentNullException(nameof(devInfo));
        }

        // Parameters assignation
        deviceInfo = devInfo;
        ConnectionManager = connectionManager;

        // Collections initialization
        licenses = new ObservableCollection<DeviceEntry2>(devInfo.LicensesList);
        desktopSessions = new ObservableCollection<Tools.DeviceInfo.SessionInfo>(devInfo.DesktopSessionsList);

        // Displays collection initialization
        RefreshDisplays();

        // Subscribe to PropertyChanged events
        DeviceInfo.PropertyChanged += deviceInfo_PropertyChanged;

        // Only for desktop environment
        if (connectionManager != null)
        {
            connectionManager.PropertyChanged += deviceConnectionManager_PropertyChanged;
        }
    }

    #region *** Properties ***
    public ObservableCollection<DeviceEntry2> Licenses => licenses;
    public ObservableCollection<Tools.DeviceInfo.SessionInfo> DesktopSessions => desktopSessions;
    public ObservableCollection<string> Displays => displays;
    public Tools.DeviceInfo DeviceInfo => deviceInfo;

    #region *** Status ***
    /// <summary>
    /// The connection is checked first, so Offline appears only while connected. Example: when
    /// disconnected the result is Unknown whatever IsOnline says; when connected with IsOnline
    /// false it is Offline.
    /// </summary>
    public string Status
    {
        get
        {
            if (ConnectionManager == null || !ConnectionManager.IsConnected)
            {
                return LocalizationResources.LocalizationResources_Global.Unknown;
            }

            if (!DeviceInfo.IsOnline)
            {
                return LocalizationResources.LocalizationResources_Global.Offline;
            }

            return LocalizationResources.LocalizationResources_Global.Online;
        }
    }

    /// <summary>
    /// The same gray is used for unknown and offline, and green only for online. Each read creates
    /// a new brush.
    /// </summary>
    public SolidColorBrush StatusColor
    {
        get
        {
            if (ConnectionManager == null || !ConnectionManager.IsConnected)
            {
                return new SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 85, 85));
            }

            if (!DeviceInfo.IsOnline)
            {
                return new SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 85, 85));
            }

            return new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 153, 0));
        }
    }
    #endregion

    #region *** Shortcuts ***
    #region *** Flags ***
    public bool IsMobileRuntime => DeviceInfo.IsMobileRuntime;

    public bool CanRemoteDesktop => DeviceInfo.CanRemoteDesktop;

    public bool IsAvailableForRemoteSerial => DeviceInfo.IsAvailableForRemoteSerial;

    public bool IsRemoteAccessSerial => DeviceInfo.IsRemoteAccessSerial;
    #endregion

    #region *** Texts ***
    public string OEMIDDisplay
    {
        get
        {
            // Only OEMID 1 shows the company name; every other value gives an empty string.
            if (DeviceInfo.OEMID != 1)
            {
                return string.Empty;
            }

            return BrandingResources.AppResources.CompanyName;
        }
    }

    public string FirmwareVersionDisplay
    {
        get
        {
            // Gives null when FirmwareVersion is null.
            return DeviceInfo.FirmwareVersion?.ToString();
        }
    }

    public string ClientVersionDisplay
    {
        get
        {
            return new ZENSATIA.Common.ZENSATIAVersion(DeviceInfo.ClientVersion).ToString();
        }
    }

    public string MacAddressDisplay
    {
        get
        {
            return PacketParser.FormatMacAddress(DeviceInfo.MacAddress);
        }
    }

    public string PrivateIPDisplay
    {
        get
        {
            // Each ';' in the extracted host text becomes a line break, so each host shows on its
            // own line.
            return IpAddressUtil.ExtractHosts(DeviceInfo.PrivateIP).Replace(';', '\n');
        }
    }

    public string PrivateBridgeIPDisplay
    {
        get
        {
            return IpAddressUtil.ExtractHosts(DeviceInfo.PrivateBridgeIP).Replace(';', '\n');
        }
    }

    public string PrivateWANIPDisplay
    {
        get
        {
            return IpAddressUtil.ExtractHosts(DeviceInfo.PrivateWANIP).Replace(';', '\n');
        }
    }

    public string NonReachableIPDisplay
    {
        get
        {
            // This value is split on ", " rather than ';'.
            return IpAddressUtil.ExtractHosts(DeviceInfo.NonReachableIP).Replace(", ", "\n");
        }
    }
    #endregion

    #region *** Images ***
    public string ImagePath
    {
        get
        {
            if (DeviceInfo.IsOnline)
            {
                return "/images/DeviceTrayIcons/OnlineIcon32x32.png";
            }

            return "/images/DeviceTrayIcons/OfflineIcon32x32.png";
        }
    }
    #endregion
    #endregion

    #region *** CPU Architecture ***
    public string CPUArchitectureDisplay
    {
        get
        {
            // Any architecture value not listed here displays "Unknown".
            switch (DeviceInfo.CPUArchitecture)
            {
                case WindowsReleaseMapper.CpuArchitecture.x86:
                    return "X86";

                case WindowsReleaseMapper.CpuArchitecture.x64:
                    return "X64";

                case WindowsReleaseMapper.CpuArchitecture.ARM32:
                    return "ARM32";

                case WindowsReleaseMapper.CpuArchitecture.ARM64:
                    return "ARM64";

                default:
                    return "Unknown";
            }
        }
    }
    #endregion

    #region *** Update Status ***
    public string UpdateStatusDisplay
    {
        get
        {
            switch (DeviceInfo.UpdateStatus)
            {
                case WindowsReleaseMapper.UpdateStatus.UpToDate:
                    return "✅ " + "UpToDate";

                case WindowsReleaseMapper.UpdateStatus.Available:
                    return "🔔 " + "Available";

                case WindowsReleaseMapper.UpdateStatus.Scheduled:
                    return "⏳ " + "Scheduled";

                case WindowsReleaseMapper.UpdateStatus.Running:
                    return "⚙️ " + "Running";

                case WindowsReleaseMapper.UpdateStatus.Failed:
                    return "❌ " + "Failed";

                default:
                    return "Unknown";
            }
        }
    }

    public string UpdateActionDisplay
    {
        get
        {
            // Scheduled and Failed offer "Reschedule". Every other status, including Running,
            // offers "Schedule".
            if (DeviceInfo.UpdateStatus == WindowsReleaseMapper.UpdateStatus.Scheduled || DeviceInfo.UpdateStatus == WindowsReleaseMapper.UpdateStatus.Failed)
            {
                return "Reschedule";
            }

            return "Schedule";
        }
    }
    #endregion
    #endregion

    #region *** Public Methods ***
    /// <summary>
    /// Maps each source property name to the display properties derived from it. Names not listed
    /// are ignored. Some cases match on string literals, so renaming those DeviceInfo properties
    /// would stop their notifications without a compile error.
    /// </summary>
    private void deviceInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case "IsOnline":
                InvokePropertyChanged(nameof(Status));
                InvokePropertyChanged(nameof(StatusColor));
                InvokePropertyChanged(nameof(ImagePath));
                break;

            case "FirmwareVersion":
                InvokePropertyChanged(nameof(FirmwareVersionDisplay));
                break;

            case "ClientVersion":
                InvokePropertyChanged(nameof(ClientVersionDisplay));
                break;

            case "MacAddress":
                InvokePropertyChanged(nameof(MacAddressDisplay));
                break;

            // Every IP change also re-raises NonReachableIPDisplay.
            case "PrivateIP":
                InvokePropertyChanged(nameof(PrivateIPDisplay));
                InvokePropertyChanged(nameof(NonReachableIPDisplay));
                break;

            case nameof(Tools.DeviceInfo.PrivateBridgeIP):
                InvokePropertyChanged(nameof(PrivateBridgeIPDisplay));
                InvokePropertyChanged(nameof(NonReachableIPDisplay));
                break;

            case nameof(Tools.DeviceInfo.PrivateWANIP):
                InvokePropertyChanged(nameof(PrivateWANIPDisplay));
                InvokePropertyChanged(nameof(NonReachableIPDisplay));
                break;

            case nameof(Tools.DeviceInfo.NonReachableIP):
                InvokePropertyChanged(nameof(NonReachableIPDisplay));
                break;

            case "CPUArchitecture":
                InvokePropertyChanged(nameof(CPUArchitectureDisplay));
                break;

            case "UpdateStatus":
                InvokePropertyChanged(nameof(UpdateStatusDisplay));
                InvokePropertyChanged(nameof(UpdateActionDisplay));
                break;

            case "IsMobileRuntime":
                InvokePropertyChanged(nameof(IsMobileRuntime));
                break;

            case "CanRemoteDesktop":
                InvokePropertyChanged(nameof(CanRemoteDesktop));
                break;

            case "IsAvailableForRemoteSerial":
                InvokePropertyChanged(nameof(IsAvailableForRemoteSerial));
                break;

            case "IsRemoteAccessSerial":
                InvokePropertyChanged(nameof(IsRemoteAccessSerial));
                break;

            // A change to either the count or the primary index rebuilds the whole display list.
            case nameof(Tools.DeviceInfo.DisplayCount):
            case nameof(Tools.DeviceInfo.PrimaryDisplayIndex):
                // Refresh displays
                RefreshDisplays();
                break;

            case nameof(Tools.DeviceInfo.LicensesList):
                // Refresh licenses
                UpdateCollection<DeviceEntry2>(Licenses, DeviceInfo.LicensesList);
                break;

            case nameof(Tools.DeviceInfo.DesktopSessionsList):
                // Refresh desktop sessions
                UpdateCollection<Tools.DeviceInfo.SessionInfo>(DesktopSessions, DeviceInfo.DesktopSessionsList);
                break;

            // A change to the string form also resyncs from LicensesList.
            case "LicensesListString":
                UpdateCollection<DeviceEntry2>(Licenses, DeviceInfo.LicensesList);
                break;

            case "OEMID":
                InvokePropertyChanged("OEMIDDisplay");
                break;
        }
    }

    /// <summary>
    /// The first entry is always the extended-view text; per-monitor entries are added only with
    /// two or more displays. PrimaryDisplayIndex is zero-based and is shifted by one to match the
    /// 1-based loop counter. Example: a count of 3 with a primary index of 1 gives Extended,
    /// Monitor 1, MonitorPrimary 2, Monitor 3. A count of 1 gives only Extended.
    /// </summary>
    private void RefreshDisplays()
    {
        // Clear displays
        Displays.Clear();

        // Create the "Extended" string
        Displays.Add(LocalizationResources.LocalizationResources_Global.ExtendedView);

        // Get the primary index
        int currentPrimaryIndex = DeviceInfo.PrimaryDisplayIndex + 1;

        // If there is more than 1 display
        if (DeviceInfo.DisplayCount > 1)
        {
            // for each display
            for (int i = 1; i <= DeviceInfo.DisplayCount; i++)
            {
                Displays.Add((i == currentPrimaryIndex)
                                    ? string.Format(LocalizationResources.LocalizationResources_Global.MonitorPrimary, i)
                                    : string.Format(LocalizationResources.LocalizationResources_Global.Monitor, i));
            }
        }
    }

    /// <summary>
    /// When the contents already match, nothing is raised. Otherwise it raises one Clear followed
    /// by one Add per item, so bound lists redraw only on a real change.
    /// </summary>
    private static void UpdateCollection<T>(ObservableCollection<T> target, System.Collections.Generic.IReadOnlyList<T> source)
    {
        // Compare the collections
        if (IsSynchronized<T>(target, source))
        {
            return;
        }

        // Clean target
        target.Clear();

        // add the source items to the target
        foreach (T item in source)
        {
            target.Add(item);
        }
    }

    /// <summary>
    /// The collections count as equal only with the same count and equal items, compared position
    /// by position with default equality. The same items in a different order return false.
    /// </summary>
    private static bool IsSynchronized<T>(ObservableCollection<T> target, System.Collections.Generic.IReadOnlyList<T> source)
    {
        // If the count is different
        if (target.Count != source.Count)
        {
            return false;
        }

        // Compare each item
        for (int i = 0; i < target.Count; i++)
        {
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(target[i], source[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Only IsConnected affects the status texts; other connection properties are ignored.
    /// </summary>
    private void deviceConnectionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ConnectionManager.IsConnected))
        {
            InvokePropertyChanged(nameof(Status));
            InvokePropertyChanged(nameof(StatusColor));
        }
    }
    #endregion

    #region *** Private Methods ***
    private void InvokePropertyChanged(string propertyName)
    {
        // The null-conditional call skips raising the event when nothing is subscribed.
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Detaches both handlers so the sources stop calling into this object.
    /// </summary>
    public void Dispose()
    {
        if (IsDisposed)
        {
            return;
        }

        // Unsubscribe from DataModel PropertyChanged events
        DeviceInfo.PropertyChanged -= deviceInfo_PropertyChanged;

        if (ConnectionManager != null)
        {
            ConnectionManager.PropertyChanged -= deviceConnectionManager_PropertyChanged;
        }

        IsDisposed = true;
    }
    #endregion
}
