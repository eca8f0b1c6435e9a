/*
 * Supplies the VPN panel of a remote device session. It shows status, error and connection-quality
 * text, and maps a DeviceInfo3 into a service node. The user's TAP addresses live on the session's
 * VpnInitiator as two semicolon-delimited strings, one for IPs and one for masks, paired by
 * position. UserTapIPs is rebuilt from those strings whenever the initiator reports a UserTapIP or
 * UserTapMask change. The add and remove commands only edit the strings and leave the rebuild to
 * that change handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using LocalizationResources;
using Shell;

internal static class NodeFactory
{
    /// <summary>
    /// Identifier comes from ID in the initializer, and DeviceID is then passed separately through
    /// SetIdentifier.
    /// </summary>
    public static IServiceNode ToDeviceModel(this DeviceInfo3 device)
    {
        ServiceEntry node = new() { Identifier = device.ID, Name = device.Name, Address = device.Address };
        node.SetIdentifier(device.DeviceID);
        // The null-conditional leaves Services null when the device has none; otherwise Select is
        // deferred, so each entry goes through ToPortSettings only when Services is enumerated.
        node.Services = device.Services?.Select<DeviceEntry, IDeviceRecord>(x => MappingExtensions.ToPortSettings(x));
        return node;
    }
}

/// <summary>
/// Quality properties forward to the ConnectionQualityModel, and VPN state properties read through
/// Device.VpnInitiator.
/// </summary>
internal sealed class VpnViewModel : INotifyPropertyChanged
{
    private RemoteDeviceSession configModel;
    private ConnectionQualityModel qualityModel;

    private string currentUserTapIP = string.Empty;
    private string currentUserTapMask = string.Empty;

    /// <summary>
    /// The fixed pair of IP assignment choices; IPAssignmentEntries hands out this same list.
    /// </summary>
    readonly IList<AssignmentOption> ipAssignmentEntries = new List<AssignmentOption> {
        new AssignmentOption(IpAssignmentMode.Runtime               , LocalizationResources_Global.IPAssignedByRuntime                   ),
        new AssignmentOption(IpAssignmentMode.User                  , LocalizationResources_Global.IPAssignedByUser                      ),
    };

    private UserTapIPEntry? selectedUserTapIP;

    private ICommand? connectCommand;
    private ICommand? addUserTapIPCommand;
    private ICommand? removeUserTapIPCommand;

    public event PropertyChangedEventHandler? PropertyChanged;

    public VpnViewModel(RemoteDeviceSession device, ConnectionQualityModel quality)
    {
        configModel = device;
        qualityModel = quality;

        configModel.VpnInitiator.PropertyChanged += VpnInitiator_PropertyChanged;
        configModel.PropertyChanged += configModel_PropertyChanged;

        // Fills the list once at construction, so addresses already set on the initiator show
        // before any change event arrives.
        UpdateUserTapIPs();
    }

    /// <summary>
    /// Translates initiator property names into the view-model properties that depend on them.
    /// </summary>
    private void VpnInitiator_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Device.VpnInitiator.UserTapIP)
         || e.PropertyName == nameof(Device.VpnInitiator.UserTapMask))
        {
            UpdateUserTapIPs();
        }

        if (e.PropertyName == nameof(Device.VpnInitiator.vpnStatus))
        {
            RaisePropertyChanged(nameof(StatusDisplay));
        }

        if (e.PropertyName == nameof(Device.VpnInitiator.qualityData))
        {
            RaisePropertyChanged(nameof(OverallConnectionQualityDisplay));
        }

        if (e.PropertyName == nameof(Device.VpnInitiator.ErrorCode))
        {
            RaisePropertyChanged(nameof(VPNInitiatorErrorDisplay));
        }
    }

    private void UpdateUserTapIPs()
    {
        if (Device.VpnInitiator.UserTapIP == null || Device.VpnInitiator.UserTapMask == null) return;

        string[] ipModels = Device.VpnInitiator.UserTapIP.Split(';');
        string[] maskModels = Device.VpnInitiator.UserTapMask.Split(';');

        if (ipModels.Length != maskModels.Length) return;

        // Clears and notifies before the whitespace check, because an empty string still splits
        // into one empty segment; without the check, that segment would become a blank entry.
        UserTapIPs.Clear();
        RaisePropertyChanged(nameof(UserTapIPs));

        if (string.IsNullOrWhiteSpace(Device.VpnInitiator.UserTapIP) || string.IsNullOrWhiteSpace(Device.VpnInitiator.UserTapMask)) {
            return;
        }

        for (int i = 0; i < ipModels.Length; i++) {
            UserTapIPs.Add(new UserTapIPEntry(ipModels[i], maskModels[i]));
        }

        RaisePropertyChanged(nameof(UserTapIPs));
    }

    /// <summary>
    /// The session names two quality properties, but only OverallConnectionQualityDisplay is raised
    /// for either; ConnectionQualityColor is not re-raised here.
    /// </summary>
    private void configModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName) {
            case nameof(ConnectionQualityColor):
            case nameof(OverallConnectionQualityDisplay):
                RaisePropertyChanged(nameof(OverallConnectionQualityDisplay));
                break;
        }
    }

    public RemoteDeviceSession Device => configModel;

    public string VPNProblemDisplay => ConnectionStatusMessages.GetConnectionStatusMessage(configModel);

    /// <summary>
    /// Any VpnStatus other than these three shows as an empty string.
    /// </summary>
    public string StatusDisplay =>
         Device.VpnInitiator.vpnStatus == VpnStatus.Connected ? LocalizationResources_Global.Connected
       : Device.VpnInitiator.vpnStatus == VpnStatus.Disconnected ? LocalizationResources_Global.Disconnected
       : Device.VpnInitiator.vpnStatus == VpnStatus.InProgress ? LocalizationResources_Global.Connecting_Ellipsis
       : string.Empty;

    public string VPNInitiatorErrorDisplay => Device.VpnInitiator.ErrorCode.GetErrorMessage();

    public ICommand ConnectCommand => connectCommand ??= new RelayCommand2(ActivateVPN, p => true);
    /// <summary>
    /// The same ConnectCommand serves both labels, since ActivateVPN only toggles.
    /// </summary>
    public string ConnectCommandDisplay => Device.VpnInitiator.IsConnectAction
        ? LocalizationResources_Global.Connect
        : LocalizationResources_Global.Disconnect;

    public IList<AssignmentOption> IPAssignmentEntries => ipAssignmentEntries;

    public Brush ConnectionQualityColor => qualityModel.ConnectionQualityColor;
    public string OverallConnectionQualityDisplay => qualityModel.OverallConnectionQualityDisplay;
    public bool IsLocalConnection => qualityModel.IsLocalConnection;
    public NetworkStatistics LocalQualityUI => qualityModel.LocalQualityUI;
    public NetworkStatistics RemoteQualityUI => qualityModel.RemoteQualityUI;

    /// <summary>
    /// Only UpdateUserTapIPs changes this collection; the commands edit the initiator strings
    /// instead.
    /// </summary>
    public ObservableCollection<UserTapIPEntry> UserTapIPs { get; } = new ObservableCollection<UserTapIPEntry>();

    public UserTapIPEntry? SelectedUserTapIP
    {
        get => selectedUserTapIP;
        set
        {
            if (selectedUserTapIP != value) {
                selectedUserTapIP = value;
                RaisePropertyChanged(nameof(SelectedUserTapIP));
            }
        }
    }

    public string CurrentUserTapIP
    {
        get { return currentUserTapIP; }
        set
        {
            if (currentUserTapIP != value) {
                currentUserTapIP = value;
                RaisePropertyChanged(nameof(CurrentUserTapIP));
                RaisePropertyChanged(nameof(IsCurrentUserTapIPMaskPairValid));
            }
        }
    }
    public string CurrentUserTapMask
    {
        get { return currentUserTapMask; }
        set
        {
            if (currentUserTapMask != value) {
                currentUserTapMask = value;
                RaisePropertyChanged(nameof(CurrentUserTapMask));
                RaisePropertyChanged(nameof(IsCurrentUserTapIPMaskPairValid));
            }
        }
    }

    /// <summary>
    /// Both inputs must pass the IPv4 check; each input setter also raises this property so bound
    /// controls re-read it.
    /// </summary>
    public bool IsCurrentUserTapIPMaskPairValid
    {
        get
        {
            if (!IpAddressHelper.IsValidIPv4(CurrentUserTapIP))
                return false;

            if (!IpAddressHelper.IsValidIPv4(CurrentUserTapMask))
                return false;

             return true;
        }
    }

    public bool SupportMultipleUserTapIPs => Device?.SupportMultipleUserTapIPs ?? false;

    public ICommand AddUserTapIPCommand => addUserTapIPCommand ??= new RelayCommand2(AddUserTapIP, p => true);
    /// <summary>
    /// The selection's index in UserTapIPs is used as the segment index in both strings, which
    /// holds because the list is built from them in order. UserTapIPEntry keeps reference equality,
    /// so a selection left over from before a rebuild gives index -1 and nothing is removed.
    /// </summary>
    public ICommand RemoveUserTapIPCommand => removeUserTapIPCommand ??= new RelayCommand2((p) =>
    {
        if (SelectedUserTapIP == null) return;

        int index = UserTapIPs.IndexOf(SelectedUserTapIP);

        if (index < 0) return;

        Device.VpnInitiator.UserTapIP = DelimitedText.RemoveSegment(Device.VpnInitiator.UserTapIP, index);
        Device.VpnInitiator.UserTapMask = DelimitedText.RemoveSegment(Device.VpnInitiator.UserTapMask, index);
    }, p => true);

    protected void RaisePropertyChanged(string propertyName)
     => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    private void ActivateVPN(object p)
    {
        Device.VpnInitiator.ToggleVPN();
    }

    /// <summary>
    /// Checks run in order: an invalid pair does nothing. With TAP equal to 1, or a runtime without
    /// multiple-IP support, a second address is refused with a message.
    /// </summary>
    private void AddUserTapIP(object p)
    {
        if (!IsCurrentUserTapIPMaskPairValid) return;

        if (Device.TAP == 1 && UserTapIPs.Count > 0) {
            MessageBoxHelper.ShowMessageWithButtons(LocalizationResources_DeviceConnection.CannotSetMultipleIPsInVPN, Shell.AppBootstrapper.ErrorCaption, MessageKind.Information, false, string.Empty);
            return;
        }

        if (!SupportMultipleUserTapIPs && UserTapIPs.Count > 0) {
            MessageBoxHelper.ShowMessageWithButtons(LocalizationResources_DeviceConnection.RuntimeDoesntSupportMultipleIPs, Shell.AppBootstrapper.ErrorCaption, MessageKind.Information, false, string.Empty);
            return;
        }

        // The IP and mask strings change one after the other; UpdateUserTapIPs ignores any moment
        // when their segment counts differ, so the list is rebuilt once both agree.
        Device.VpnInitiator.UserTapIP = DelimitedText.AppendSegment(Device.VpnInitiator.UserTapIP, CurrentUserTapIP);
        Device.VpnInitiator.UserTapMask = DelimitedText.AppendSegment(Device.VpnInitiator.UserTapMask, CurrentUserTapMask);
        // Clearing the inputs also makes IsCurrentUserTapIPMaskPairValid false, so a repeated add
        // does nothing until new values are typed.
        CurrentUserTapIP = string.Empty;
        CurrentUserTapMask = string.Empty;
    }

    /// <summary>
    /// One IP and mask pair, set only through the constructor and read through the getters.
    /// </summary>
    public sealed class UserTapIPEntry
    {
        private string ipAddress;
        private string subnetMask;

        public UserTapIPEntry(string ipAddress, string subnetMask)
        {
            SetIPAddress(ipAddress);
            SetSubnetMask(subnetMask);
        }

        public string GetIPAddress() => ipAddress;

        private void SetIPAddress(string value) => ipAddress = value;

        public string GetSubnetMask() => subnetMask;

        private void SetSubnetMask(string value) => subnetMask = value;

        /// <summary>
        /// Passes the IP and then the mask to a format string obtained from StringDecoder.
        /// </summary>
        public string Display => string.Format(StringDecoder.GetString(1375946252), GetIPAddress(), GetSubnetMask());
    }
}

internal static class VpnErrorMessages2
{
    /// <summary>
    /// Maps each listed error code to its localized message; any other code, including one with no
    /// error, gives an empty string.
    /// </summary>
    public static string GetErrorMessage(this ErrorCodeKind @this)
    {
        return
            @this == ErrorCodeKind.InvalidBridgedNetwork ? LocalizationResources_Global.SameBridgedNetwork
          : @this == ErrorCodeKind.IPAddressNotFound ? LocalizationResources_Global.NotFoundAnyIPAssignableToVPN
          : @this == ErrorCodeKind.MultipleIPsFor10NetworkNotSupported ? LocalizationResources_Global.NoValidIPAddress
          : @this == ErrorCodeKind.VPNAdapterNotFound ? LocalizationResources_Global.VPNEthernetAdapterNotFound
          : @this == ErrorCodeKind.VPNAdapterIsBusy ? LocalizationResources_Global.VPNAdapterAlreadyInUse
          : @this == ErrorCodeKind.ERROR_USERMODE_HAPPENED ? LocalizationResources_Global.DeviceNeedsToRestartVPNError
          : @this == ErrorCodeKind.ERROR_CONNECTION_FAILED ? LocalizationResources_Global.RetryToConnectVPNError
                  : string.Empty;
    }
}
