/*
 * Holds the state of one VPN connection for a bound user interface: its status, the tap adapter
 * addresses, the IP assignment mode and the routing rules. Subclasses supply connecting,
 * disconnecting and event handling. Setting vpnStatus updates the static activeInstance and raises
 * change notifications. The setters for the user tap address, mask and assignment mode write all
 * three through settingsStore, keyed by the device ID, and the constructor reads them back.
 * LoadRoutingRules collects rules and pushes them to the adapter through DeviceService, and
 * RemoveRoutingRules withdraws them. A converter at the end maps an enum value to Visibility.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using Shell;

internal abstract partial class VpnConnectionBase : Item3, IDisposable, INotifyPropertyChanged
{
    protected IDocumentHost settings;
    protected IStreamHost deviceInfo;
    protected readonly ICryptoService settingsStore;
    private VpnStatus _vpnStatus;
    string _UserTapIP;
    string _UserTapMask;
    bool _flag;
    string _TapIP;
    string _TapMask;
    protected TransportKind2 transportType;
    IpAssignmentMode _IPAssignmentMode;
    protected RemoteDeviceSession deviceContext;
    bool _IsSameNetwork;
    /// <summary>
    /// Fixed two-entry list of assignment choices built in the constructor, one per
    /// IpAssignmentMode value, for binding to a selector.
    /// </summary>
    private readonly IList<AssignmentOption> _IPAssignmentEntries;
    /// <summary>
    /// Each triplet holds destination, netmask and gateway in that order, as AddRoutingRule builds
    /// them and the log and display code read them.
    /// </summary>
    private readonly List<TextTriplet> _RoutingRuleList = new List<TextTriplet>();
    bool _RoutingRulesApplied;
    bool _IsVPNReady;
    bool _UseVPNPromiscuousMode;
    bool _disposed;

    public static string defaultTapName = StringDecoder.GetString(1375972118);

    /// <summary>
    /// Shared by every instance: holds the last instance set to connecting or connected, and is
    /// cleared only when that same instance is set to disconnected.
    /// </summary>
    protected static VpnConnectionBase activeInstance = null;

    private event ObjectHandler StateChanged;

    public event PropertyChangedEventHandler PropertyChanged;

    public VpnConnectionBase(RemoteDeviceSession deviceContext, IDocumentHost settings, IStreamHost deviceInfo, ICryptoService settingsStore)
    {
        this.deviceContext = deviceContext;
        this.settings = settings;
        this.deviceInfo = deviceInfo;
        // Only settingsStore is null-checked here, but deviceContext must also be non-null because
        // LoadTapIpAddressMode reads its DeviceID.
        this.settingsStore = settingsStore ?? throw new ArgumentNullException(StringDecoder.GetString(1375972202));
        // Goes through the setter, but activeInstance cannot equal this yet, so the static field
        // is left as it was.
        vpnStatus = VpnStatus.VPN_DISCONNECTED;
        _IPAssignmentEntries = new List<AssignmentOption>(2)
        {
            new AssignmentOption(IpAssignmentMode.Runtime, StringDecoder.GetString(1375972209)),
            new AssignmentOption(IpAssignmentMode.User, StringDecoder.GetString(1375972099))
        };
        // Loads the saved mode, address and mask into the backing fields directly, so construction
        // neither raises notifications nor writes the store back.
        LoadTapIpAddressMode();
    }

    public abstract int ConnectionProgress { get; set; }

    public abstract OwnedName VpnDisconnection { get; }

    public abstract void AddStatusListener(StatusListener listener);

    public abstract void RemoveStatusListener(StatusListener listener);

    public abstract ErrorCodeKind ErrorCode { get; }

    public abstract string GetAdapterId();

    public abstract void SetEnabled(bool enabled);

    public abstract void Disconnect();

    public abstract bool TryHandleEvent(ChannelEvent channelEvent, object data);

    public void AddStateChanged(ObjectHandler handler)
    {
        StateChanged += handler;
    }

    public void RemoveStateChanged(ObjectHandler handler)
    {
        StateChanged -= handler;
    }

    protected void RaiseStateChanged()
    {
        // Passes this instance as the argument and does nothing when no handler is attached.
        StateChanged?.Invoke(this);
    }

    /// <summary>
    /// Indicates whether no instance of VpnConnectionBase is actively in a
    /// connected or connecting state.
    /// </summary>
    public static bool HasNoActiveInstance() { return activeInstance == null; }

    public VpnStatus vpnStatus
    {
        get { return _vpnStatus; }
        // No equality check: every assignment raises all five notifications, even when the status
        // is unchanged. For example, A set connecting makes A active, then B set connected makes B
        // active, and A set disconnected afterwards leaves B active.
        set
        {
            if (value == VpnStatus.VPN_CONNECTING || value == VpnStatus.VPN_CONNECTED)
            {
                activeInstance = this;
            }
            if (value == VpnStatus.VPN_DISCONNECTED && activeInstance == this)
            {
                activeInstance = null;
            }
            _vpnStatus = value;
            OnPropertyChanged(StringDecoder.GetString(1375946472));
            OnPropertyChanged(StringDecoder.GetString(1375946388));
            OnPropertyChanged(StringDecoder.GetString(1375946298));
            OnPropertyChanged(StringDecoder.GetString(1375972121));
            OnPropertyChanged(StringDecoder.GetString(1375972146));
        }
    }

    public bool IsVPNConnected { get { return vpnStatus == VpnStatus.VPN_CONNECTED; } }

    // Check if we are connecting or connected.
    public bool IsVPNConnectingOrConnected
    {
        get { return (vpnStatus == VpnStatus.VPN_CONNECTING || vpnStatus == VpnStatus.VPN_CONNECTED); }
    }

    public bool TapIsManual { get { return IPAssignmentMode == IpAssignmentMode.User; } }

    /// <summary>
    /// The tap address manually entered by the user.
    /// </summary>
    public string UserTapIP
    {
        get { return _UserTapIP; }
        set
        {
            // Only a real change is persisted, so rebinding the same text does not rewrite the
            // store.
            if (value != _UserTapIP)
            {
                _UserTapIP = value;
                OnPropertyChanged("UserTapIP");
                EvaluateStaticTapIpAddressOverride();
            }
        }
    }

    private void EvaluateStaticTapIpAddressOverride()
    {
        // Stores mode, address and mask together whenever any one changes. LoadTapIpAddressMode
        // reads them back as Item1, Item2 and Item3, so this argument order must match.
        settingsStore.Encrypt(deviceContext.DeviceID, (int)IPAssignmentMode, UserTapIP, UserTapMask);
    }

    void LoadTapIpAddressMode()
    {
        var tapMode = settingsStore.Decrypt(deviceContext.DeviceID);
        // The stored integer is cast back to the enum without a range check.
        _IPAssignmentMode = (IpAssignmentMode)tapMode.Item1;
        _UserTapIP = tapMode.Item2;
        _UserTapMask = tapMode.Item3;
    }

    public string UserTapMask
    {
        get => _UserTapMask;
        set
        {
            if (value != _UserTapMask)
            {
                _UserTapMask = value;
                OnPropertyChanged("UserTapMask");
                EvaluateStaticTapIpAddressOverride();
            }
        }
    }

    protected bool GetFlag()
    {
        return _flag;
    }

    protected void SetFlag(bool value)
    {
        _flag = value;
    }

    /// <summary>
    /// The IP that the tap driver has actually been assigned.
    /// </summary>
    public string CurrentTapIP
    {
        get
        {
            return _TapIP;
        }

        set
        {
            // Always notifies, including for the two display properties below, because they are
            // computed from this value.
            _TapIP = value;
            OnPropertyChanged("CurrentTapIP");
            OnPropertyChanged("CurrentTapIPDisplay");
            OnPropertyChanged("CurrentTapIPDisplayAsNewLineSeparatedList");
        }
    }

    public string CurrentTapIPDisplay
    {
        get
        {

            if (CurrentTapIP != null)
            {
                // Replaces every occurrence of the separator text with a comma and space. A null
                // address yields an empty string, not null.
                return CurrentTapIP.Replace(StringDecoder.GetString(1375936272), ", ");
            }
            return String.Empty;
        }
    }


    public string CurrentTapIPDisplayAsNewLineSeparatedList
    {
        get
        {

            if (CurrentTapIP != null)
            {
                // Same separator as CurrentTapIPDisplay, but each address goes on its own line.
                return CurrentTapIP.Replace(StringDecoder.GetString(1375936272), Environment.NewLine);
            }
            return String.Empty;
        }
    }

    /// <summary>
    /// The subnet mask that the tap driver has actually been assigned. 
    /// </summary>
    public string CurrentTapMask
    {
        get
        {
            return _TapMask;
        }

        set
        {
            // Unlike CurrentTapIP, this setter raises no change notification.
            _TapMask = value;
        }
    }

    public TransportKind2 TransportType
    {

        get
        {
            return transportType;
        }

        set
        {
            transportType = value;
            OnPropertyChanged("TransportType");
        }
    }

    public bool IsDirect { get { return TransportType == TransportKind2.Direct; } }
    /// <summary>
    /// This property determines whether the tap driver obtains the IP addresses automatically
    /// from the server or is assigned from UserTapIP
    /// </summary>
    public IpAssignmentMode IPAssignmentMode
    {
        get
        {
            return _IPAssignmentMode;
        }

        set
        {
            // Assignments that do not change the mode neither notify nor persist. TapIsManual
            // derives from this value.
            if (value != _IPAssignmentMode)
            {
                _IPAssignmentMode = value;
                OnPropertyChanged("IsTapIpModeUser");
                OnPropertyChanged("IPAssignmentMode");
                EvaluateStaticTapIpAddressOverride();
            }
        }
    }

    /// <summary>
    /// This property indicates whether the gateway is internal or external to
    /// our network.
    /// </summary>
    public bool IsSameNetwork
    {
        get { return _IsSameNetwork; }
        set { _IsSameNetwork = value; }
    }

    public bool IsConnectAction
    {
        get
        {
            // The inverse of IsVPNConnectingOrConnected: true for any status other than connecting
            // or connected.
            return vpnStatus != VpnStatus.VPN_CONNECTING && vpnStatus != VpnStatus.VPN_CONNECTED;
        }
    }


    public IList<AssignmentOption> IPAssignmentEntries
    {
        get
        {
            return _IPAssignmentEntries;


        }
    }

    /// <summary>
    /// This method takes the configured routes, adds them to the routing rule list and applies them.
    /// </summary>
    protected void LoadRoutingRules(List<RoutingRuleInfo> routeList)
    {
        // A null list leaves the existing rules and the applied flag untouched. An empty list
        // clears the rules, and ApplyRoutingRules then sets the flag to false.
        if (routeList == null)
        {
            return;
        }

        _RoutingRuleList.Clear();

        foreach (RoutingRuleInfo route in routeList)
        {
            // A route is kept only when destination, netmask and gateway are all non-empty. Others
            // are skipped without logging.
            if (string.IsNullOrEmpty(route.destination))
            {
                continue;
            }

            if (!string.IsNullOrEmpty(route.netmask) && !string.IsNullOrEmpty(route.gateway))
            {
                AddRoutingRule(route.destination, route.netmask, route.gateway);
            }
        }

        ApplyRoutingRules();
    }

    public ObservableCollection<Tuple<string, string>> AddedRoutingRulesList
    {
        get
        {

            // Builds a new collection on every read, so bindings see changes only when the
            // AddedRoutingRulesList notification is raised from RoutingRulesApplied.
            ObservableCollection<Tuple<string, string>> items = new ObservableCollection<Tuple<string, string>>();
            foreach (TextTriplet item in _RoutingRuleList)
            {
                // The first tuple item joins destination and netmask with the separator text; the
                // second is the gateway.
                items.Add(new Tuple<string, string>(item.FirstValue() + StringDecoder.GetString(1375971934) + item.SecondValue(), item.ThirdValue()));
            }
            return items;
        }
    }

    protected void AddRoutingRule(string destination, string netmask, string gateway)
    {
        _RoutingRuleList.Add(new TextTriplet(destination, netmask, gateway));
    }

    /// <summary>
    /// Applies the routing rules in the current routing tables.
    /// </summary>
    protected void ApplyRoutingRules()
    {
        // The && short-circuits, so an empty list never reaches SendToDevices and yields false.
        RoutingRulesApplied = _RoutingRuleList.Count != 0 && DeviceService.Instance().SendToDevices(GetAdapterId(), _RoutingRuleList);
        if (RoutingRulesApplied)
        {
            foreach (TextTriplet item in _RoutingRuleList)
            {
                Log.Logger.Information("Applied routing rule - Destination:" + item.FirstValue() + " Netmask:" + item.SecondValue() + " Gateway:" + item.ThirdValue());
            }
        }
    }


    public bool RoutingRulesApplied
    {
        get { return _RoutingRulesApplied; }

        set
        {
            // Notifies only on a real change, so the rule list and HasRoutingRules refresh only
            // when this flag flips.
            if (_RoutingRulesApplied == value)
                return;
            _RoutingRulesApplied = value;
            OnPropertyChanged("RoutingRulesApplied");
            OnPropertyChanged("AddedRoutingRulesList");
            OnPropertyChanged("HasRoutingRules");
        }
    }

    public bool HasRoutingRules
    {
        // Counts the stored rules whether or not they were applied.
        get { return AddedRoutingRulesList.Count > 0; }
    }


    /// <summary>
    /// Removes the routing rules if any.
    /// </summary>
    protected void RemoveRoutingRules()
    {

            // The rule list itself is not cleared here, so a later ApplyRoutingRules would send
            // the same rules again. The flag is reset even when the list is empty.
            if (_RoutingRuleList.Count > 0)
            {
                DeviceService.Instance().SendToDevicesConverted(GetAdapterId(), _RoutingRuleList);
            }
            RoutingRulesApplied = false;
    }

    public bool IsVPNReady
    {
        get { return _IsVPNReady; }
        set
        {
            if (_IsVPNReady == value)
                return;
            _IsVPNReady = value;
            OnPropertyChanged(StringDecoder.GetString(1375972092));
        }
    }

    public bool UseVPNPromiscuousMode
    {
        get { return _UseVPNPromiscuousMode; }
        set { _UseVPNPromiscuousMode = value; }
    }

    protected AttachTarget StartVpnConnection(string ipAddress, bool isDirect, string networkAdapterName, string networkAdapterAddress)
    {
        try
        {
            // Only a SetPort failure stops the attempt and returns FAILED.
            if (!DeviceService.Instance().SetPort(ipAddress, isDirect, networkAdapterName, networkAdapterAddress))
                return AttachTarget.FAILED; // something fishy is going on and we won't proceed!

            // Enable and Disable failures are only logged, and the method still returns SUCCESS.
            if (!DeviceService.Instance().Enable(ipAddress))
            {
                Log.Logger.Warning("Could not obtain the default gateway information.");
            }

            if (!DeviceService.Instance().Disable(ipAddress))
            {
                Log.Logger.Warning("Could not set the interface metrics.");
            }

            return AttachTarget.SUCCESS;
        }
        catch
        {
            // Any exception from the DeviceService calls turns into ERROR instead of propagating.
            return AttachTarget.ERROR;
        }
    }

    private void DisableConnection()
    {
        SetEnabled(false);
    }

    public void Dispose()
    {
        // SetEnabled(false) runs through DisableConnection on the first call only, because
        // _disposed is then set.
        Dispose5(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose5(bool disposing)
    {
        if (!_disposed)
        {
            // With disposing false, nothing is disabled; only the flag is set.
            if (disposing)
            {
                DisableConnection();
            }
        }
        _disposed = true;
    }

    /// <summary>
    /// Notifies bindings; it is a no-op while no handler is attached, as during construction.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>
/// Enum value converter. Converts an enum value to Visibility: Visible when it matches the
/// conversion parameter, otherwise Collapsed.
/// </summary>
[ValueConversion(typeof(int), typeof(Visibility))]
public sealed class EnumEqualsVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {

        // Either argument being null, or a value that is not an enum, yields Collapsed.
        if (value != null && parameter != null)
        {
            // The value is not null and a conversion parameter is provided.
            // Determine if the value is enum type. If so then convert its value to string
            // for comparison.
            if (value is Enum)
            {
                // Compares text, so the parameter must spell the enum name. For example,
                // IpAssignmentMode.User with parameter "User" gives Visible, while "user" gives
                // Collapsed.
                return value.ToString() == parameter.ToString() ? Visibility.Visible : Visibility.Collapsed;
            }         
        }
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // One-way only: binding back from Visibility throws.
        throw new NotSupportedException();
    }
}
