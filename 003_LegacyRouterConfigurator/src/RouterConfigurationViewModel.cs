/*
 * Backs a router configuration screen that works in two modes: over the LAN through RouterClient
 * packets, or in USB mode by collecting settings into an ApplyRequest that is saved to a file. On
 * the LAN path a discovery broadcast fills the router list, RequestConfiguration resets state and
 * sends Get requests, and HandlePacket copies each response into the section objects with
 * isLoading set, so loaded values are not marked as edited. Edits raise Apply* flags;
 * ApplyLanConfiguration sends Set requests, success responses clear those flags, and a background
 * thread waits for all flags to clear before reporting. Device registration goes through the
 * session API client in both modes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Configurator;
using LegacyRouterConfigurator.APIClient;

internal sealed partial class RouterConfigurationViewModel : INotifyPropertyChanged, IDataErrorInfo {
    /// <summary>
    /// Session API client taken once in the constructor; RegisterLanDevice, RegisterUsbDevice and
    /// the folder request all build their clients on it.
    /// </summary>
    private IApiClient apiClient;
    private RouterClient routerClient;
    private Dispatcher dispatcher;
    /// <summary>
    /// Background thread started at the end of each LAN apply to wait for Set responses;
    /// StopApplyThread ends it before router state is reloaded.
    /// </summary>
    private Thread applyThread;
    /// <summary>
    /// Set to null at the start of each LAN apply; ShowApplyOutcome shows it only when no section
    /// was sent and it is not empty.
    /// </summary>
    private string lastError;
    /// <summary>
    /// Created lazily by AllRoutersShortDescriptions, so code should read the list through that
    /// property rather than this field.
    /// </summary>
    private ObservableCollection<Router> routers;
    private string routerConfigFile;
    private bool isUsb;
    private Router selectedRouter;
    private System.Guid guid;
    private bool rebooted;
    /// <summary>
    /// Starts as the same lookup string that IsAdmin compares against, so a new instance reports
    /// IsAdmin as true until Username is changed.
    /// </summary>
    private string userName = StringLookup.Get(452218922);
    private string password;
    private string usernameToUpdate = StringLookup.Get(452218922);
    private string newPassword;
    private string confirmPassword;
    /// <summary>
    /// Set from a successful registration response, sent to the router together with the access
    /// server addresses, and cleared by ResetSettings.
    /// </summary>
    private byte[] authBlob;
    /// <summary>
    /// Kept in a field because, on a private server with a certificate, the addresses are sent only
    /// later, when the SetServerCertificateResponse arrives with status 0.
    /// </summary>
    private IReadOnlyList<string> accessServerAddresses;
    /// <summary>
    /// The first entry is the same lookup string as the default userName, so the user picker starts
    /// with the admin entry available.
    /// </summary>
    private List<string> users = new List<string>(){StringLookup.Get(452218922), StringLookup.Get(452218918)};
    /// <summary>
    /// Read once at construction: a stored setting of 1 gives true; any other value, including the
    /// default 0, gives false.
    /// </summary>
    private bool noEncryptionSupport = Notifier.GetInstance().GetSetting(StringLookup.Get(452218941), 0) == 1;
    /// <summary>
    /// Each applyX flag marks one section as edited and waiting to be sent; all their setters
    /// except ApplyPassword ignore writes while isLoading is true.
    /// </summary>
    private bool applyPassword;
    private bool applyLan;
    private bool applyVpn;
    private bool applyExportConnectionLog;
    private bool applyInternetSharing;
    private bool applyWan;
    private bool applyWiFi;
    private bool applyOptions;
    private bool applySerialPort;
    private bool applyRoutingMode;
    private bool applyDomain;
    private bool applyModem;
    private bool applyDnat;
    private bool applyDateTime;
    private RelayCommand lanLoginCommand;
    private RelayCommand applyLanConfigurationCommand;
    private RelayCommand applyUsbConfigurationCommand;
    private RelayCommand selectRegistrationInitialFolderCommand;
    public SystemSettingsSection systemSettingsSource;
    public WebServerSettingsSection webServerSource;
    public WanSettingsSection wanSource;
    public LanSettingsSection lanSource;
    public WiFiSettings wifiSource;
    public VpnSettingsSection vpnSource;
    public SharingViewModel internetSharingSource;
    public ConnectionLogSettingsSection connectionLogSource;
    public RoutingViewModel routingSource;
    public DnatSettingsSection dnatSource;
    public ModemSettingsSection modemSource;
    public ModemStatusSection modemStatusSource;
    private ForcePortModel forcePortModel;
    private DateTimeSettings dateTimeSettings;
    private int connectionMode;
    private Dictionary<int, string> connectionModeOptions;
    /// <summary>
    /// Starts at 1, the same value ResetSettings restores, so a fresh instance and a reset one
    /// agree.
    /// </summary>
    private int connectivityMode = 1;
    private Dictionary<int, string> connectivityModeOptions;
    private int serialPortMode;
    private int mpiAddress;
    private int maxFdl;
    private int comboProxyType;
    private string proxyAddress;
    private string proxyPort;
    private string proxyUsername;
    private string proxyPassword;
    private bool lanGenerateIdentity;
    private string registrationInitialName;
    private DirectoryFolder registrationInitialFolder;
    private bool isDirectoryFoldersRequesting;
    /// <summary>
    /// True only while HandlePacket copies a Get response into the view model. Setters such as
    /// ConnectionMode raise ApplyOptions as a side effect; with this set, those writes are dropped,
    /// so loaded values are not treated as edits.
    /// </summary>
    private bool isLoading;
    private RelayCommand requestConfigurationCommand;
    private RelayCommand rebootCommand;
    /// <summary>
    /// Built anew by each ApplyUsbConfiguration; RegisterUsbDevice adds registration data to it and
    /// WriteConfigurationFile saves it.
    /// </summary>
    private ApplyRequest applyRequest;
    /// <summary>
    /// Each section is given this view model as owner. The RouterClient is created last, with the
    /// persisted encryption choice and an empty GUID, and one handler receives every packet it
    /// gets.
    /// </summary>
    internal RouterConfigurationViewModel() {
        systemSettingsSource = new SystemSettingsSection(this);
        webServerSource = new WebServerSettingsSection(this);
        wanSource = new WanSettingsSection(this);
        lanSource = new LanSettingsSection(this);
        wifiSource = new WiFiSettings(this);
        // Forwards one named change of the WiFi section as a change of a property of this view
        // model; ApplyWiFi and IsUSB raise that same name.
        wifiSource.PropertyChanged += new PropertyChangedEventHandler((object sender, PropertyChangedEventArgs e) => {
            if (e.PropertyName == StringLookup.Get(452212057)) {
                RaisePropertyChanged(StringLookup.Get(452218973));
            }
        } );
        vpnSource = new VpnSettingsSection(this);
        internetSharingSource = new SharingViewModel(this);
        connectionLogSource = new ConnectionLogSettingsSection(this);
        routingSource = new RoutingViewModel(this);
        dnatSource = new DnatSettingsSection(this);
        modemSource = new ModemSettingsSection(this);
        modemStatusSource = new ModemStatusSection(this);
        forcePortModel = new ForcePortModel(this);
        dateTimeSettings = new DateTimeSettings(this);
        routerClient = new RouterClient(NoEncryptionSupport, default(System.Guid));
        routerClient.AddPacketHandler(new PacketReceivedHandler(OnPacketReceived));
        apiClient = Configurator.AppContext.Session.GetApiClient();
    }
    /// <summary>
    /// Puts every section and local field back to its initial value; LoadRouterState calls it after
    /// the mode options are rebuilt.
    /// </summary>
    private void ResetSettings() {
        SystemSettings.Reset();
        WebServerSettings.Reset();
        WANConfiguration.Reset();
        LANConfiguration.Reset();
        WiFiConfiguration.Reset();
        RoutingModeConfiguration.ResetRouting();
        ModemConfiguration.Reset();
        ModemStatus.Reset();
        ForcePortViewModel.Reset();
        VPNConfiguration.Reset();
        DNATConfiguration.Reset();
        DateTimeConfiguration.Reset();
        InternetSharingConfiguration.ResetSharing();
        // These setters raise ApplyOptions, ApplySerialPort, ApplyPassword and ApplyDomain as side
        // effects, so each group is followed by an explicit false for its flag. If a flag reset
        // were moved above its group's setters, the flag would stay set after the reset.
        ConnectionMode = 0;
        ConnectivityMode = 1;
        ComboProxyType = 0;
        ProxyAddress = string.Empty;
        ProxyPort = string.Empty;
        ProxyUsername = string.Empty;
        ProxyPassword = string.Empty;
        ApplyOptions = false;
        SerialPortMode = 0;
        MPIAddress = 0;
        MaxFDL = 0;
        ApplySerialPort = false;
        // The account whose password will be changed defaults back to the current login name.
        UsernameToUpdate = Username;
        NewPassword = string.Empty;
        ConfirmPassword = string.Empty;
        ApplyPassword = false;
        LANGenerateIdentity = false;
        RegistrationInitialName = string.Empty;
        RegistrationInitialFolder = null;
        ApplyDomain = false;
        // Dropping the registration blob means a new registration is needed before access server
        // addresses can be sent again.
        authBlob = null;
        ExportConnectionLogConfiguration.Reset();
    }
    /// <summary>
    /// Never returns null: the collection is created on first read and the same instance is kept
    /// after that, so bindings and HandlePacket share it.
    /// </summary>
    public ObservableCollection<Router> AllRoutersShortDescriptions {
        get {
            if (routers == null) {
                routers = new ObservableCollection<Router>();
            }
            return routers;
        }
    }
    public string RalberaRouterConfigFile {
        get {
            return routerConfigFile;
        }
        set {
            routerConfigFile = value;
        }
    }
    public bool IsUSB {
        get {
            return isUsb;
        }
        set {
            isUsb = value;
            // Every name that depends on the mode is raised, so visibility and availability
            // bindings re-evaluate when switching between USB and LAN.
            RaisePropertyChanged(new string[]{StringLookup.Get(452210717), StringLookup.Get(452219001), StringLookup.Get(452219794), StringLookup.Get(452219830), StringLookup.Get(452219863), StringLookup.Get(452219888), StringLookup.Get(452219667), StringLookup.Get(452219699), StringLookup.Get(452219731), StringLookup.Get(452219528), StringLookup.Get(452219561), StringLookup.Get(452219587), StringLookup.Get(452219645), StringLookup.Get(452219438), StringLookup.Get(452219462), StringLookup.Get(452219513), StringLookup.Get(452220289), StringLookup.Get(452220360), StringLookup.Get(452218973), StringLookup.Get(452220384)});
        }
    }
    /// <summary>
    /// True in USB mode while the WiFi section is not being applied, or in any mode while WiFi is
    /// in access point mode. For example, LAN mode with WiFi not in access point mode gives false.
    /// </summary>
    public bool IsWiFiAvailableForICS {
        get {
            return (IsUSB && !ApplyWiFi) || WiFiConfiguration.IsModeAccessPoint;
        }
    }
    public bool IsDataRoamingAvailable {
        get {
            if (IsUSB) {
                return true;
            }
            if (SelectedRouter != null) {
                // RouterFirmwareVersion holds the packet version copied at discovery; at 1009 or
                // above, the numeric firmware version from the discovery values is not consulted.
                // With no router selected, the option is shown.
                return (SelectedRouter.RouterFirmwareVersion >= 1009 ? true : SelectedRouter.GetFirmwareVersion() >= FirmwareLimits.MinimumDataRoaming);
            }
            else {
                return true;
            }
        }
    }
    public bool IsServiceCenterAvailable {
        get {
            if (IsUSB) {
                return true;
            }
            if (SelectedRouter != null) {
                // Needs a discovery packet version of 1006 or above; USB mode and the no-router
                // case both allow it.
                return SelectedRouter.RouterFirmwareVersion >= 1006;
            }
            else {
                return true;
            }
        }
    }
    public Router SelectedRouter {
        get {
            return selectedRouter;
        }
        set {
            selectedRouter = value;
            // Selecting a router changes what most capability and version checks return, so all of
            // those names are raised together.
            RaisePropertyChanged(new string[]{StringLookup.Get(452210729), StringLookup.Get(452219863), StringLookup.Get(452219888), StringLookup.Get(452219001), StringLookup.Get(452219794), StringLookup.Get(452219830), StringLookup.Get(452219667), StringLookup.Get(452219699), StringLookup.Get(452219731), StringLookup.Get(452219528), StringLookup.Get(452219561), StringLookup.Get(452219587), StringLookup.Get(452219645), StringLookup.Get(452219438), StringLookup.Get(452219462), StringLookup.Get(452219513), StringLookup.Get(452220289), StringLookup.Get(452220360), StringLookup.Get(452220384), StringLookup.Get(452220185)});
        }
    }
    public System.Guid Guid {
        get {
            return guid;
        }
        set {
            guid = value;
            RaisePropertyChanged(StringLookup.Get(452220225));
        }
    }
    public bool Rebooted {
        get {
            return rebooted;
        }
        set {
            rebooted = value;
            // Set only by the RebootResponse case in HandlePacket; the shown code never sets it
            // back to false.
            RaisePropertyChanged(StringLookup.Get(452203423));
        }
    }
    public string Username {
        get {
            return userName;
        }
        set {
            userName = value;
            // The login name decides IsAdmin, so every admin-dependent visibility name is raised
            // with it.
            RaisePropertyChanged(new string[]{StringLookup.Get(452221848), StringLookup.Get(452220252), StringLookup.Get(452219001), StringLookup.Get(452219667), StringLookup.Get(452219699), StringLookup.Get(452219731), StringLookup.Get(452219528), StringLookup.Get(452219561), StringLookup.Get(452219587), StringLookup.Get(452219645), StringLookup.Get(452219438), StringLookup.Get(452219462), StringLookup.Get(452219513), StringLookup.Get(452220289), StringLookup.Get(452220360), StringLookup.Get(452220185)});
        }
    }
    public bool IsAdmin {
        get {
            // Compares against the same lookup string used as the initial user name and by
            // RequestConfiguration to choose admin-only requests.
            return Username == StringLookup.Get(452218922);
        }
    }
    public string Password {
        get {
            return password;
        }
        set {
            password = value;
            // Raised together with PasswordNonEmpty, which is derived from this value.
            RaisePropertyChanged(StringLookup.Get(452221867));
            RaisePropertyChanged(StringLookup.Get(452220270));
        }
    }
    public bool PasswordNonEmpty {
        get {
            return !string.IsNullOrEmpty(Password);
        }
    }
    public List<string> Users {
        get {
            return users;
        }
    }
    public string UsernameToUpdate {
        get {
            return usernameToUpdate;
        }
        set {
            usernameToUpdate = value;
            RaisePropertyChanged(StringLookup.Get(452220273));
        }
    }
    public string NewPassword {
        get {
            return newPassword;
        }
        set {
            newPassword = value;
            // Any edit of the new password, including clearing it, marks the password for apply;
            // ApplyPassword has no isLoading guard, so this happens even while a response is
            // loading.
            ApplyPassword = true;
            RaisePropertyChanged(StringLookup.Get(452220056));
            RaisePropertyChanged(StringLookup.Get(452220078));
            RaisePropertyChanged(StringLookup.Get(452220080));
            RaisePropertyChanged(StringLookup.Get(452220101));
            RaisePropertyChanged(StringLookup.Get(452220140));
            RaisePropertyChanged(StringLookup.Get(452219914));
            RaisePropertyChanged(StringLookup.Get(452219943));
        }
    }
    public string ConfirmPassword {
        get {
            return confirmPassword;
        }
        set {
            confirmPassword = value;
            RaisePropertyChanged(StringLookup.Get(452219969));
            RaisePropertyChanged(StringLookup.Get(452220078));
            RaisePropertyChanged(StringLookup.Get(452220080));
        }
    }
    public bool PasswordsMatch {
        get {
            // Empty on either side counts as a match, so no mismatch shows while only one box is
            // filled. ApplyLanConfiguration compares the two strings directly, so New "abcdefg1"
            // with Confirm "" passes here but is rejected there.
            if (string.IsNullOrEmpty(ConfirmPassword) || string.IsNullOrEmpty(NewPassword)) {
                return true;
            }
            else {
                return ConfirmPassword == NewPassword;
            }
        }
    }
    public bool NewPasswordEmpty {
        get {
            // Returns false while ApplyPassword is off, so no empty-password state is reported
            // before an edit.
            if (!ApplyPassword) {
                return false;
            }
            else {
                return string.IsNullOrEmpty(NewPassword);
            }
        }
    }
    public bool NewPasswordMinChars {
        get {
            if (!ApplyPassword) {
                return false;
            }
            else {
                if (string.IsNullOrEmpty(NewPassword)) {
                    return false;
                }
                else {
                    // Eight characters is the minimum: a 7-character password gives false and an
                    // 8-character one gives true.
                    return NewPassword.Length >= 8;
                }
            }
        }
    }
    public bool NewPasswordCompliantWithStrengthPolicy {
        get {
            // Like the two checks above, this one returns false while ApplyPassword is off; the
            // strength test itself is PasswordPolicy.HasMixedCharacters.
            if (!ApplyPassword) {
                return false;
            }
            else {
                if (string.IsNullOrEmpty(NewPassword)) {
                    return false;
                }
                else {
                    return PasswordPolicy.HasMixedCharacters(NewPassword);
                }
            }
        }
    }
    public string NewPasswordErrorMessage {
        get {
            // Reports only the first failing check, in this order: empty, too short, too weak.
            // With ApplyPassword off, NewPasswordMinChars is false, so the too-short message is
            // returned; ApplyLanConfiguration reads this only with ApplyPassword on.
            if (NewPasswordEmpty) {
                return StringLookup.Get(452220011);
            }
            if (!NewPasswordMinChars) {
                return StringLookup.Get(452220814);
            }
            // Strength is enforced only in USB mode or for routers with packet version 1009 or
            // above, or firmware at MinimumPasswordEncryption; in LAN mode a router must be
            // selected, as SelectedRouter is dereferenced.
            if (!NewPasswordCompliantWithStrengthPolicy && (IsUSB || SelectedRouter.RouterFirmwareVersion >= 1009 || SelectedRouter.GetFirmwareVersion() >= FirmwareLimits.MinimumPasswordEncryption)) {
                return StringLookup.Get(452220848);
            }
            return string.Empty;
        }
    }
    public bool NoEncryptionSupport {
        get {
            return noEncryptionSupport;
        }
        set {
            noEncryptionSupport = value;
            RaisePropertyChanged(StringLookup.Get(452220744));
            // The new choice takes effect on the live client at once and is persisted through
            // Notifier as one of two lookup strings, which the field initializer later reads back.
            routerClient.SetNoEncryptionSupport(value);
            Notifier.GetInstance().SetSetting(StringLookup.Get(452218941), noEncryptionSupport ? StringLookup.Get(452220758) : StringLookup.Get(452211089));
        }
    }
    public bool IsConfigurationVisibleForAdmin {
        get {
            // In LAN mode nothing is shown until a router is selected and reports
            // DataExchangeCompleted; in USB mode only the admin check applies.
            if (!IsUSB) {
                if (SelectedRouter == null) {
                    return false;
                }
                if (!selectedRouter.DataExchangeCompleted) {
                    return false;
                }
            }
            return IsAdmin;
        }
    }
    /// <summary>
    /// Equal to IsRouterInitializedOrAdmin except for the last step: a router that has not finished
    /// data exchange is accepted here only for non-admin users.
    /// </summary>
    public bool IsRouterInitializedOrNotAdmin {
        get {
            if (IsUSB) {
                return true;
            }
            if (SelectedRouter == null) {
                return false;
            }
            if (selectedRouter.DataExchangeCompleted) {
                return true;
            }
            return !IsAdmin;
        }
    }
    public bool IsRouterInitializedOrAdmin {
        get {
            if (IsUSB) {
                return true;
            }
            if (SelectedRouter == null) {
                return false;
            }
            if (selectedRouter.DataExchangeCompleted) {
                return true;
            }
            return IsAdmin;
        }
    }
    public bool IsDateTimeVisibleViaLanDiscovery {
        get {
            if (IsUSB) {
                return false;
            }
            // Non-admin users on a completed router whose HMI version is below
            // MinimumHmiVersionToTimeNew are excluded first; otherwise the router must have
            // completed data exchange and pass either the packet version or the firmware version
            // check.
            if (!IsAdmin && (SelectedRouter != null) && SelectedRouter.DataExchangeCompleted && ZENSATIA.Common.ZENSATIAVersion.Parse(SelectedRouter.VersionOfHmi) < VersionThresholds.MinimumHmiVersionToTimeNew) {
                return false;
            }
            return (SelectedRouter != null) && SelectedRouter.DataExchangeCompleted && (SelectedRouter.RouterFirmwareVersion >= 1009 || SelectedRouter.GetFirmwareVersion() >= FirmwareLimits.MinimumTimeServerInLanDiscovery);
        }
    }
    public bool IsTimeZoneVisible {
        get {
            if (IsUSB) {
                return true;
            }
            // USB mode always shows the time zone; LAN mode follows the discovery-based check.
            return IsDateTimeVisibleViaLanDiscovery;
        }
    }
    public bool IsLocalNTPServerInterfacesVisibleViaLanDiscovery {
        get {
            if (!IsAdmin) {
                return false;
            }
            // Needs admin, a completed data exchange, ITS support and an HMI version at or above
            // MinimumHmiVersionToLocalNTPServerInterfaces; any missing part gives false.
            if (((SelectedRouter != null) && SelectedRouter.DataExchangeCompleted) && SelectedRouter.SupportsIts) {
                return ZENSATIA.Common.ZENSATIAVersion.Parse(SelectedRouter.VersionOfHmi) >= VersionThresholds.MinimumHmiVersionToLocalNTPServerInterfaces;
            }
            return false;
        }
    }
    public bool IsLocalNTPServerInterfacesVisible {
        get {
            if (!IsAdmin) {
                return false;
            }
            if (IsUSB) {
                return true;
            }
            return IsLocalNTPServerInterfacesVisibleViaLanDiscovery;
        }
    }
    public bool CanRouterUserPasswordBeSetByAdmin {
        get {
            if (!IsAdmin) {
                return false;
            }
            if (IsUSB) {
                return true;
            }
            if (SelectedRouter == null) {
                return false;
            }
            // Uses a strict greater-than against MaximumPasswordManagementModification, so a
            // router exactly at that version does not qualify unless its packet version is 1009 or
            // above.
            return SelectedRouter.RouterFirmwareVersion >= 1009 || SelectedRouter.GetFirmwareVersion() > FirmwareLimits.MaximumPasswordManagementModification;
        }
    }
    public bool ApplyPassword {
        get {
            return applyPassword;
        }
        set {
            applyPassword = value;
            RaisePropertyChanged(StringLookup.Get(452220782));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool ApplyLan {
        get {
            return applyLan;
        }
        set {
            // The whole write is dropped while isLoading, including writes of false, so Set
            // responses processed during a load would not clear this flag.
            if (isLoading) {
                return;
            }
            applyLan = value;
            RaisePropertyChanged(StringLookup.Get(452220786));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool IsVpnConfigurationVisible {
        get {
            if (IsConfigurationVisibleForAdmin) {
                if (IsUSB) {
                    return true;
                }
                // Shown only with admin visibility; in LAN mode it further needs the router's VPN
                // server configuration support.
                return SelectedRouter.HasVpnServerConfiguration;
            }
            return false;
        }
    }
    public bool ApplyVPN {
        get {
            return applyVpn;
        }
        set {
            if (isLoading) {
                return;
            }
            applyVpn = value;
            RaisePropertyChanged(StringLookup.Get(452220557));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    /// <summary>
    /// Has no matching send in ApplyLanConfiguration; only ApplyUsbConfiguration reads it, while
    /// HasApplyPending still counts it.
    /// </summary>
    public bool ApplyExportConnectionLog {
        get {
            return applyExportConnectionLog;
        }
        set {
            if (isLoading) {
                return;
            }
            applyExportConnectionLog = value;
            RaisePropertyChanged(StringLookup.Get(452220572));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool IsIcsConfigurationVisible {
        get {
            if (IsConfigurationVisibleForAdmin) {
                if (IsUSB) {
                    return true;
                }
                // ICS, routing rules and DNAT visibility all share this same router check.
                return SelectedRouter.HasInternetSharingConfiguration();
            }
            return false;
        }
    }
    public bool ApplyInternetSharing {
        get {
            return applyInternetSharing;
        }
        set {
            if (isLoading) {
                return;
            }
            applyInternetSharing = value;
            RaisePropertyChanged(StringLookup.Get(452220607));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool ApplyWan {
        get {
            return applyWan;
        }
        set {
            if (isLoading) {
                return;
            }
            applyWan = value;
            RaisePropertyChanged(StringLookup.Get(452220634));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool ApplyWiFi {
        get {
            return applyWiFi;
        }
        set {
            if (isLoading) {
                return;
            }
            applyWiFi = value;
            RaisePropertyChanged(StringLookup.Get(452220629));
            RaisePropertyChanged(StringLookup.Get(452220078));
            RaisePropertyChanged(StringLookup.Get(452218973));
            // When the new state leaves WiFi unavailable for sharing, for example USB mode with
            // WiFi being applied and not in access point mode, the sharing section's WiFi option
            // is switched off.
            if (!IsWiFiAvailableForICS) {
                internetSharingSource.WiFiEnabled = false;
            }
        }
    }
    public bool IsAvailabilityModeConfigurationVisible {
        get {
            if (IsConfigurationVisibleForAdmin) {
                if (IsUSB) {
                    return true;
                }
                // Uses the same VPN server configuration check as IsVpnConfigurationVisible.
                return SelectedRouter.HasVpnServerConfiguration;
            }
            return false;
        }
    }
    public bool ApplyOptionsAndDateTime {
        get {
            // Reads true if either flag is set; writing sets both, but each write is still subject
            // to the isLoading guard in the two setters.
            return ApplyOptions || ApplyDateTime;
        }
        set {
            ApplyOptions = value;
            ApplyDateTime = value;
        }
    }
    public bool ApplyOptions {
        get {
            return applyOptions;
        }
        set {
            if (isLoading) {
                return;
            }
            applyOptions = value;
            RaisePropertyChanged(StringLookup.Get(452220645));
            // This second name is also raised by ApplyDateTime, so a binding on it updates when
            // either flag changes.
            RaisePropertyChanged(StringLookup.Get(452220424));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool ApplySerialPort {
        get {
            return applySerialPort;
        }
        set {
            if (isLoading) {
                return;
            }
            applySerialPort = value;
            RaisePropertyChanged(StringLookup.Get(452220458));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool IsRoutingRulesConfigurationVisible {
        get {
            if (IsConfigurationVisibleForAdmin) {
                if (IsUSB) {
                    return true;
                }
                return SelectedRouter.HasInternetSharingConfiguration();
            }
            return false;
        }
    }
    public bool ApplyRoutingMode {
        get {
            return applyRoutingMode;
        }
        set {
            if (isLoading) {
                return;
            }
            applyRoutingMode = value;
            RaisePropertyChanged(StringLookup.Get(452220476));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool ApplyDomain {
        get {
            return applyDomain;
        }
        set {
            if (isLoading) {
                return;
            }
            applyDomain = value;
            RaisePropertyChanged(StringLookup.Get(452220487));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool ApplyModem {
        get {
            return applyModem;
        }
        set {
            if (isLoading) {
                return;
            }
            applyModem = value;
            RaisePropertyChanged(StringLookup.Get(452220501));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool IsDNatConfigurationVisible {
        get {
            if (IsConfigurationVisibleForAdmin) {
                if (IsUSB) {
                    return true;
                }
                return SelectedRouter.HasInternetSharingConfiguration();
            }
            return false;
        }
    }
    public bool IsHostnameConfigurationsVisible {
        get {
            if (IsConfigurationVisibleForAdmin) {
                if (IsUSB) {
                    return true;
                }
                // Capability checks mask the router's flags and require every bit of the wanted
                // flag to be set.
                return (SelectedRouter.GetCapabilities() & CapabilityFlags.Hostname) == CapabilityFlags.Hostname;
            }
            return false;
        }
    }
    public bool IsWebServerBindingConfigurationsVisible {
        get {
            if (IsConfigurationVisibleForAdmin) {
                if (IsUSB) {
                    return true;
                }
                return (SelectedRouter.GetCapabilities() & CapabilityFlags.WebServerBinding) == CapabilityFlags.WebServerBinding;
            }
            return false;
        }
    }
    public bool IsSupportedTimeSynchronizationModeViaLanDiscovery {
        get {
            // Requires a completed data exchange and the TimeSynchronizationModes capability;
            // non-admin users additionally need an HMI version at or above
            // MinimumHmiVersionToTimeNew.
            if (SelectedRouter == null) {
                return false;
            }
            if (!SelectedRouter.DataExchangeCompleted) {
                return false;
            }
            if (!((SelectedRouter.GetCapabilities() & CapabilityFlags.TimeSynchronizationModes) == CapabilityFlags.TimeSynchronizationModes)) {
                return false;
            }
            if (!IsAdmin) {
                return ZENSATIA.Common.ZENSATIAVersion.Parse(SelectedRouter.VersionOfHmi) >= VersionThresholds.MinimumHmiVersionToTimeNew;
            }
            return true;
        }
    }
    public bool IsAPNAutomaticConfigurationVisible {
        get {
            if (IsUSB) {
                return true;
            }
            if (SelectedRouter == null) {
                return false;
            }
            // Unlike most capability checks here, this one does not require DataExchangeCompleted.
            return (SelectedRouter.GetCapabilities() & CapabilityFlags.ApnAutomaticConfiguration) == CapabilityFlags.ApnAutomaticConfiguration;
        }
    }
    public bool ApplyDNAT {
        get {
            return applyDnat;
        }
        set {
            if (isLoading) {
                return;
            }
            applyDnat = value;
            RaisePropertyChanged(StringLookup.Get(452220538));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool ApplyDateTime {
        get {
            return applyDateTime;
        }
        set {
            if (isLoading) {
                return;
            }
            applyDateTime = value;
            RaisePropertyChanged(StringLookup.Get(452217226));
            RaisePropertyChanged(StringLookup.Get(452220424));
            RaisePropertyChanged(StringLookup.Get(452220078));
        }
    }
    public bool HasApplyPending {
        get {
            // Any non-password section flag makes an apply pending. The background wait in
            // WaitForPendingThenInvoke loops on this value, so each success response that clears a
            // flag brings it closer to false.
            if (ApplyLan || ApplyInternetSharing || ApplyWan || ApplyWiFi || ApplyOptions || ApplySerialPort || ApplyRoutingMode || ApplyDomain || ApplyModem || ApplyVPN || ApplyExportConnectionLog || ApplyDNAT || ApplyDateTime) {
                return true;
            }
            // The password counts only when valid: for example, ApplyPassword on with "abcdefgh"
            // and a differing non-empty confirmation gives false, so a password-only apply stops
            // at the HasApplyPending check. Weak passwords still count for LAN routers below both
            // encryption thresholds.
            return ApplyPassword && PasswordsMatch && !NewPasswordEmpty && NewPasswordMinChars && (NewPasswordCompliantWithStrengthPolicy || !IsUSB && SelectedRouter.RouterFirmwareVersion < 1009 && SelectedRouter.GetFirmwareVersion() < FirmwareLimits.MinimumPasswordEncryption);
        }
    }
    public ICommand LanLoginCommand {
        get {
            if (lanLoginCommand == null) {
                // These commands are created on first read and can always execute; checks happen
                // inside the Execute handlers.
                lanLoginCommand = new RelayCommand(new Action<object>(LanLogin_Execute), (object parameter) => {
                    return true;
                } );
            }
            return lanLoginCommand;
        }
    }
    public ICommand ApplyLANConfigurationCommand {
        get {
            if (applyLanConfigurationCommand == null) {
                applyLanConfigurationCommand = new RelayCommand(new Action<object>(ApplyLanConfiguration_Execute), (object parameter) => {
                    return true;
                } );
            }
            return applyLanConfigurationCommand;
        }
    }
    public ICommand ApplyUSBConfigurationCommand {
        get {
            if (applyUsbConfigurationCommand == null) {
                applyUsbConfigurationCommand = new RelayCommand(new Action<object>(ApplyUsbConfiguration_Execute), (object parameter) => {
                    return true;
                } );
            }
            return applyUsbConfigurationCommand;
        }
    }
    public RelayCommand SelectRegistrationInitialFolderCommand {
        get {
            if (selectRegistrationInitialFolderCommand == null) {
                selectRegistrationInitialFolderCommand = new RelayCommand(new Action<object>(SelectRegistrationInitialFolder_Execute), (object parameter) => {
                    return true;
                } );
            }
            return selectRegistrationInitialFolderCommand;
        }
    }
    public SystemSettingsSection SystemSettings {
        get {
            return systemSettingsSource;
        }
    }
    public WebServerSettingsSection WebServerSettings {
        get {
            return webServerSource;
        }
    }
    public WanSettingsSection WANConfiguration {
        get {
            return wanSource;
        }
    }
    public LanSettingsSection LANConfiguration {
        get {
            return lanSource;
        }
    }
    public WiFiSettings WiFiConfiguration {
        get {
            return wifiSource;
        }
    }
    public VpnSettingsSection VPNConfiguration {
        get {
            return vpnSource;
        }
    }
    public SharingViewModel InternetSharingConfiguration {
        get {
            return internetSharingSource;
        }
    }
    public ConnectionLogSettingsSection ExportConnectionLogConfiguration {
        get {
            return connectionLogSource;
        }
    }
    public RoutingViewModel RoutingModeConfiguration {
        get {
            return routingSource;
        }
    }
    public DnatSettingsSection DNATConfiguration {
        get {
            return dnatSource;
        }
    }
    public ModemSettingsSection ModemConfiguration {
        get {
            return modemSource;
        }
    }
    public ModemStatusSection ModemStatus {
        get {
            return modemStatusSource;
        }
    }
    public ForcePortModel ForcePortViewModel {
        get {
            return forcePortModel;
        }
    }
    public DateTimeSettings DateTimeConfiguration {
        get {
            return dateTimeSettings;
        }
    }
    public int ConnectionMode {
        get {
            return connectionMode;
        }
        set {
            connectionMode = value;
            // Each edit marks the options section for apply; while a response is loading, that
            // flag write is dropped by the ApplyOptions guard.
            ApplyOptions = true;
            RaisePropertyChanged(StringLookup.Get(452217246));
        }
    }
    public Dictionary<int, string> ConnectionModeOptions {
        get {
            return connectionModeOptions;
        }
        set {
            connectionModeOptions = value;
            RaisePropertyChanged(StringLookup.Get(452217251));
        }
    }
    public int ConnectivityMode {
        get {
            return connectivityMode;
        }
        set {
            connectivityMode = value;
            ApplyOptions = true;
            RaisePropertyChanged(StringLookup.Get(452217295));
        }
    }
    public Dictionary<int, string> ConnectivityModeOptions {
        get {
            return connectivityModeOptions;
        }
        set {
            connectivityModeOptions = value;
            RaisePropertyChanged(StringLookup.Get(452217302));
        }
    }
    public int SerialPortMode {
        get {
            return serialPortMode;
        }
        set {
            serialPortMode = value;
            // Mode, MPI address and MaxFDL all belong to the serial section, so any of them marks
            // it for apply.
            ApplySerialPort = true;
            RaisePropertyChanged(StringLookup.Get(452217328));
            RaisePropertyChanged(StringLookup.Get(452217093));
        }
    }
    public int MPIAddress {
        get {
            return mpiAddress;
        }
        set {
            mpiAddress = value;
            ApplySerialPort = true;
            RaisePropertyChanged(StringLookup.Get(452217105));
        }
    }
    public int MaxFDL {
        get {
            return maxFdl;
        }
        set {
            maxFdl = value;
            ApplySerialPort = true;
            RaisePropertyChanged(StringLookup.Get(452217126));
        }
    }
    public bool IsMPI {
        get {
            // True only when the mode value is 3; MPIAddress and MaxFDL are sent with every serial
            // apply whatever the mode.
            return SerialPortMode == 3;
        }
    }
    public int ComboProxyType {
        get {
            return comboProxyType;
        }
        set {
            comboProxyType = value;
            ApplyOptions = true;
            RaisePropertyChanged(StringLookup.Get(452217139));
            RaisePropertyChanged(StringLookup.Get(452217156));
        }
    }
    public bool CanEditProxy {
        get {
            // Proxy type 0 disables editing of the proxy fields; HandlePacket maps any
            // unrecognised proxy string to 0.
            return comboProxyType != 0;
        }
    }
    public string ProxyAddress {
        get {
            return proxyAddress;
        }
        set {
            proxyAddress = value;
            ApplyOptions = true;
            RaisePropertyChanged(StringLookup.Get(452213429));
        }
    }
    public string ProxyPort {
        get {
            return proxyPort;
        }
        set {
            proxyPort = value;
            ApplyOptions = true;
            RaisePropertyChanged(StringLookup.Get(452213464));
        }
    }
    public string ProxyUsername {
        get {
            return proxyUsername;
        }
        set {
            proxyUsername = value;
            ApplyOptions = true;
            RaisePropertyChanged(StringLookup.Get(452217195));
        }
    }
    public string ProxyPassword {
        get {
            return proxyPassword;
        }
        set {
            proxyPassword = value;
            ApplyOptions = true;
            RaisePropertyChanged(StringLookup.Get(452213409));
        }
    }
    public bool LANGenerateIdentity {
        get {
            return lanGenerateIdentity;
        }
        set {
            lanGenerateIdentity = value;
            // Turning identity generation on or off sets the domain registration flag to the same
            // value.
            ApplyDomain = lanGenerateIdentity;
            RaisePropertyChanged(StringLookup.Get(452217215));
        }
    }
    public string RegistrationInitialName {
        get {
            return registrationInitialName;
        }
        set {
            registrationInitialName = value;
            RaisePropertyChanged(StringLookup.Get(452216965));
        }
    }
    public DirectoryFolder RegistrationInitialFolder {
        get {
            return registrationInitialFolder;
        }
        set {
            // A reference check avoids raising change notifications when the same folder object is
            // assigned again.
            if (!ReferenceEquals(value, registrationInitialFolder)) {
                registrationInitialFolder = value;
                RaisePropertyChanged(StringLookup.Get(452216999));
                RaisePropertyChanged(StringLookup.Get(452217031));
            }
        }
    }
    public string RegistrationInitialFolderPathDisplay {
        get {
            if (RegistrationInitialFolder == null) {
                return string.Empty;
            }
            // Shows the session domain alone for a folder with an empty path; otherwise the
            // domain, a separator string and the folder path.
            return Configurator.AppContext.Session.Domain + (string.IsNullOrEmpty(RegistrationInitialFolder.Path) ? string.Empty : StringLookup.Get(452206147) + RegistrationInitialFolder.Path);
        }
    }
    public bool IsDirectoryFoldersRequesting {
        get {
            return isDirectoryFoldersRequesting;
        }
        set {
            // Notifies only on a real change; BeginFolderRequest and EndFolderRequest set this
            // through the main window dispatcher.
            if (isDirectoryFoldersRequesting != value) {
                isDirectoryFoldersRequesting = value;
                RaisePropertyChanged(StringLookup.Get(452217074));
            }
        }
    }
    public string PremiumHMIVersionString {
        get {
            return LocalizationResources.AppResources.PremiumHMIName + StringLookup.Get(452216849);
        }
    }
    private void OnPacketReceived(object sender, RouterPacket packet) {
        // HandlePacket is not called on the receiving thread but passed to OnUiThread, the same
        // route WaitForPendingThenInvoke uses for its outcome.
        OnUiThread(() => HandlePacket(sender, packet));
    }
    /// <summary>
    /// Dispatches on the packet flags. Get responses check the packet shape and a status word of 0
    /// in Values[0] before setting isLoading; every case swallows exceptions, so a bad cast leaves
    /// a section partly filled, and a return inside try still runs finally, resetting isLoading.
    /// </summary>
    private void HandlePacket(object sender, RouterPacket packet) {
        string proxyType;
        switch ((RequestCode)packet.Flags) {
        case RequestCode.GetSystemSettingsResponse:
            try {
                // Expects eight header values (status, connection mode, connectivity mode, force
                // port, hostname, three web server bindings) and a first child holding five proxy
                // values.
                if (packet.Header.Values.Count < 8 || packet.Header.Children.Count < 1) {
                    return;
                }
                if (packet.Header.Children[0].Values.Count < 5) {
                    return;
                }
                if ((ushort)packet.Header.Values[0] != 0) {
                    return;
                }
                isLoading = true;
                ConnectionMode = (byte)packet.Header.Values[1];
                ConnectivityMode = (byte)packet.Header.Values[2];
                ForcePortViewModel.ForcePort = (ushort)packet.Header.Values[3];
                // The first proxy value selects the combo index: one lookup string gives 1,
                // another gives 2, and anything else gives 0.
                proxyType = (string)packet.Header.Children[0].Values[0];
                if (proxyType == StringLookup.Get(452216864)) {
                    ComboProxyType = 1;
                }
                else {
                    if (proxyType == StringLookup.Get(452216888)) {
                        ComboProxyType = 2;
                    }
                    else {
                        ComboProxyType = 0;
                    }
                }
                ProxyAddress = (string)packet.Header.Children[0].Values[1];
                ProxyPort = (string)packet.Header.Children[0].Values[2];
                ProxyUsername = (string)packet.Header.Children[0].Values[3];
                ProxyPassword = (string)packet.Header.Children[0].Values[4];
                SystemSettings.Hostname = (string)packet.Header.Values[4];
                WebServerSettings.BoundToWiFi = (bool)packet.Header.Values[5];
                WebServerSettings.BoundToWAN = (bool)packet.Header.Values[6];
                WebServerSettings.BoundToLAN = (bool)packet.Header.Values[7];
            }
            catch {
            }
            finally {
                isLoading = false;
            }
            break;
        case RequestCode.GetSerialPortResponse:
            try {
                // The serial mode sits at Values[1] of the first grandchild; the repeated children
                // check has no further effect.
                if (packet.Header.Values.Count < 1 || packet.Header.Children.Count < 1) {
                    return;
                }
                if (packet.Header.Children.Count < 1) {
                    return;
                }
                if (packet.Header.Children[0].Children.Count < 1) {
                    return;
                }
                if (packet.Header.Children[0].Children[0].Values.Count < 2) {
                    return;
                }
                if ((ushort)packet.Header.Values[0] != 0) {
                    return;
                }
                isLoading = true;
                SerialPortMode = (byte)packet.Header.Children[0].Children[0].Values[1];
                // MPI address and MaxFDL are read only when that grandchild has a child with
                // values; otherwise the existing values stay.
                if (packet.Header.Children[0].Children[0].Children.Count != 0 && packet.Header.Children[0].Children[0].Children[0].Values.Count != 0) {
                    MPIAddress = (byte)packet.Header.Children[0].Children[0].Children[0].Values[0];
                    MaxFDL = (byte)packet.Header.Children[0].Children[0].Children[0].Values[1];
                }
            }
            catch {
            }
            finally {
                isLoading = false;
            }
            break;
        case RequestCode.GetConnectionModeResponse:
            try {
                if (packet.Header.Values.Count < 2 || packet.Header.Children.Count < 1) {
                    return;
                }
                if (packet.Header.Children[0].Values.Count < 5) {
                    return;
                }
                if ((ushort)packet.Header.Values[0] != 0) {
                    return;
                }
                isLoading = true;
                ConnectionMode = (byte)packet.Header.Values[1];
                // Older routers may send only status and connection mode; connectivity mode and
                // force port are read only when present, and force port only if the model supports
                // it.
                if (packet.Header.Values.Count >= 3) {
                    ConnectivityMode = (byte)packet.Header.Values[2];
                }
                if (ForcePortViewModel.IsSupported && packet.Header.Values.Count >= 4) {
                    ForcePortViewModel.ForcePort = (ushort)packet.Header.Values[3];
                }
                proxyType = (string)packet.Header.Children[0].Values[0];
                if (proxyType == StringLookup.Get(452216864)) {
                    ComboProxyType = 1;
                }
                else {
                    if (proxyType == StringLookup.Get(452216888)) {
                        ComboProxyType = 2;
                    }
                    else {
                        ComboProxyType = 0;
                    }
                }
                ProxyAddress = (string)packet.Header.Children[0].Values[1];
                ProxyPort = (string)packet.Header.Children[0].Values[2];
                ProxyUsername = (string)packet.Header.Children[0].Values[3];
                ProxyPassword = (string)packet.Header.Children[0].Values[4];
            }
            catch {
            }
            finally {
                isLoading = false;
            }
            break;
        case RequestCode.GetEthernetConfigResponse:
            try {
                if (packet.Header.Values.Count < 7 || packet.Header.Children.Count < 1) {
                    return;
                }
                // The child holds address and mask pairs, so an odd count is rejected: 5 values
                // gives 5 / 2 * 2 = 4, which differs from 5, and the packet is ignored.
                if (packet.Header.Children[0].Values.Count / 2 * 2 != packet.Header.Children[0].Values.Count) {
                    return;
                }
                if ((ushort)packet.Header.Values[0] != 0) {
                    return;
                }
                isLoading = true;
                // Values[1] names the interface; one lookup string selects the LAN branch and
                // another the WAN branch, and any other name changes nothing.
                if ((string)packet.Header.Values[1] == StringLookup.Get(452214476)) {
                    LANConfiguration.MacAddress = ToMacString((byte[])packet.Header.Values[2]);
                    LANConfiguration.EnableDHCP = (bool)packet.Header.Values[3];
                    LANConfiguration.Addresses.Clear();
                    // LAN addresses are cleared always but refilled only when DHCP is off; with
                    // DHCP on, the list stays empty.
                    if (!LANConfiguration.EnableDHCP) {
                        for (int index = 0; index < packet.Header.Children[0].Values.Count; index += 2) {
                            LANConfiguration.Addresses.Add(new LanAddressEntry(){IpAddress = (string)packet.Header.Children[0].Values[index], SubnetMask = (string)packet.Header.Children[0].Values[index + 1]});
                        }
                    }
                }
                else {
                    if ((string)packet.Header.Values[1] == StringLookup.Get(452214490)) {
                        WANConfiguration.MacAddress = ToMacString((byte[])packet.Header.Values[2]);
                        WANConfiguration.EnableDHCP = (bool)packet.Header.Values[3];
                        WANConfiguration.Gateway = (string)packet.Header.Values[4];
                        WANConfiguration.Dns1 = (string)packet.Header.Values[5];
                        WANConfiguration.Dns2 = (string)packet.Header.Values[6];
                        // WAN keeps only the first address and mask pair, and only when at least
                        // one pair was sent.
                        if (packet.Header.Children[0].Values.Count >= 2) {
                            WANConfiguration.IpAddress = (string)packet.Header.Children[0].Values[0];
                            WANConfiguration.SubnetMask = (string)packet.Header.Children[0].Values[1];
                        }
                    }
                }
            }
            catch {
            }
            finally {
                isLoading = false;
            }
            break;
        case RequestCode.GetWiFiConfigResponse:
            try {
                if (packet.Header.Values.Count < 9 || packet.Header.Children.Count < 1) {
                    return;
                }
                if (packet.Header.Children[0].Values.Count / 2 * 2 != packet.Header.Children[0].Values.Count) {
                    return;
                }
                if ((ushort)packet.Header.Values[0] != 0) {
                    return;
                }
                isLoading = true;
                // Mode and security mode arrive as bytes and are cast straight to the section's
                // enums.
                WiFiConfiguration.Mode = (WiFiSettings.ModeEnum)(byte)packet.Header.Values[1];
                WiFiConfiguration.SSID = (string)packet.Header.Values[2];
                WiFiConfiguration.EnableDHCP = (bool)packet.Header.Values[3];
                WiFiConfiguration.Gateway = (string)packet.Header.Values[4];
                WiFiConfiguration.Dns1 = (string)packet.Header.Values[5];
                WiFiConfiguration.Dns2 = (string)packet.Header.Values[6];
                if (packet.Header.Children[0].Values.Count >= 2) {
                    WiFiConfiguration.IpAddress = (string)packet.Header.Children[0].Values[0];
                    WiFiConfiguration.SubnetMask = (string)packet.Header.Children[0].Values[1];
                }
                WiFiConfiguration.SecurityMode = (WiFiSettings.SecurityModeEnum)(byte)packet.Header.Values[7];
                WiFiConfiguration.SecurityKey = (string)packet.Header.Values[8];
                WiFiConfiguration.SecurityUsername = (string)packet.Header.Values[9];
                WiFiConfiguration.AccessPointPassword = (string)packet.Header.Values[10];
                // The NAT flag is optional and read only when a twelfth value is present.
                if (packet.Header.Values.Count >= 12) {
                    WiFiConfiguration.IsEnableNATWiFiToLAN = (bool)packet.Header.Values[11];
                }
            }
            catch {
            }
            finally {
                isLoading = false;
            }
            break;
        case RequestCode.GetInternetSharingResponse:
            try {
                if (packet.Header.Values.Count < 2 || packet.Header.Children.Count < 1) {
                    return;
                }
                if ((ushort)packet.Header.Values[0] != 0) {
                    return;
                }
                isLoading = true;
                InternetSharingConfiguration.LanEnabled = (bool)packet.Header.Values[1];
                InternetSharingConfiguration.SharingModeWhiteList = (bool)packet.Header.Values[2];
                // Any-mode is always the inverse of whitelist mode, so the two flags cannot both
                // be set by a load.
                InternetSharingConfiguration.SharingModeAny = !InternetSharingConfiguration.SharingModeWhiteList;
                InternetSharingConfiguration.WhiteList.Clear();
                // Every value of the first child is taken as a whitelist string; a non-string
                // value throws and ends the load at that point.
                foreach (object entry in packet.Header.Children.First().Values) {
                    InternetSharingConfiguration.WhiteList.Add((string)entry);
                }
                // With three or fewer values, the WiFi sharing option is forced off rather than
                // kept.
                if (packet.Header.Values.Count > 3) {
                    InternetSharingConfiguration.WiFiEnabled = (bool)packet.Header.Values[3];
                }
                else {
                    InternetSharingConfiguration.WiFiEnabled = false;
                }
            }
            catch {
            }
            finally {
                isLoading = false;
            }
            break;
        case RequestCode.GetVpnConfigResponse:
            try {
                if (packet.Header.Values.Count < 2 || packet.Header.Children.Count < 1) {
                    return;
                }
                if ((ushort)packet.Header.Values[0] != 0) {
                    return;
                }
                isLoading = true;
                VPNConfiguration.VPNStaticIpPoolEnabled = (bool)packet.Header.Values[1];
                VPNConfiguration.IPPools.Clear();
                ConfigMessage pools = packet.Header.Children.First();
                // Pools arrive as name, minimum, maximum triples. A count that is not a multiple
                // of 3 (for example 7) leaves the pool list empty, as it was cleared above.
                if (pools.Values.Count % 3 == 0) {
                    for (int index = 0; index < pools.Values.Count; index += 3) {
                        VpnIpPool pool = new VpnIpPool((string)pools.Values[index], (string)pools.Values[index + 1], (string)pools.Values[index + 2]);
                        VPNConfiguration.IPPools.Add(pool);
                    }
                }
            }
            catch {
            }
            finally {
                isLoading = false;
            }
            break;
        case RequestCode.DiscoveryResponse:
            // Worked out before the existing entry is removed, so only the first router to fill an
            // empty list is selected automatically.
            bool isFirstRouter = false;
            if (AllRoutersShortDescriptions.Count == 0) {
                isFirstRouter = true;
            }
            try {
                // An earlier entry with the same session GUID is removed first, so a repeated
                // response replaces rather than duplicates; a malformed packet after this point
                // removes the entry without adding a new one.
                Router existing = AllRoutersShortDescriptions.FirstOrDefault((Router router) => {
                    return router.GetRouterGuid() == packet.SessionId;
                } );
                if (existing != null) {
                    AllRoutersShortDescriptions.Remove(existing);
                }
            }
            catch {
            }
            try {
                Router router = new Router();
                // The packet's own version becomes RouterFirmwareVersion, the value the 1004,
                // 1009, 1011 and 1012 checks elsewhere compare against.
                router.RouterFirmwareVersion = packet.Version;
                if (packet.Header.Values == null || packet.Header.Values.Count < 5 || packet.Header.Children.Count < 1) {
                    return;
                }
                if ((ushort)packet.Header.Values[0] != 0) {
                    return;
                }
                router.SetFirmwareVersion((uint)packet.Header.Values[1]);
                router.SetSystemVersion((uint)packet.Header.Values[2]);
                router.RouterName = (string)packet.Header.Values[3];
                router.SetHardwareId((byte)packet.Header.Values[4]);
                // Values past the fifth are optional. Missing values keep defaults: capabilities
                // and platform version stay unset, DataExchangeCompleted is true, and the model is
                // Basic.
                if (packet.Header.Values.Count >= 6) {
                    router.SetCapabilities((CapabilityFlags)packet.Header.Values[5]);
                }
                if (packet.Header.Values.Count >= 7) {
                    router.SetPlatformVersion((uint)packet.Header.Values[6]);
                }
                if (packet.Header.Values.Count >= 8) {
                    router.DataExchangeCompleted = (bool)packet.Header.Values[7];
                }
                else {
                    router.DataExchangeCompleted = true;
                }
                if (packet.Header.Values.Count >= 9) {
                    router.Description = (string)packet.Header.Values[8];
                }
                if (packet.Header.Values.Count >= 10) {
                    router.SetModel((RouterModel)(byte)packet.Header.Values[9]);
                }
                else {
                    router.SetModel(RouterModel.Basic);
                }
                // When the router sends no version texts, they are built with
                // FirmwareLimits.FormatVersion from the numeric versions read above.
                if (packet.Header.Values.Count >= 11) {
                    router.VersionOfHmi = (string)packet.Header.Values[10];
                }
                else {
                    router.VersionOfHmi = FirmwareLimits.FormatVersion(router.GetFirmwareVersion());
                }
                if (packet.Header.Values.Count >= 12) {
                    router.SystemVersionText = (string)packet.Header.Values[11];
                }
                else {
                    router.SystemVersionText = FirmwareLimits.FormatVersion(router.GetSystemVersion());
                }
                if (packet.Header.Values.Count >= 13) {
                    router.PlatformVersionText = (string)packet.Header.Values[12];
                }
                else {
                    router.PlatformVersionText = FirmwareLimits.FormatVersion(router.GetPlatformVersion());
                }
                if (packet.Header.Values.Count >= 14) {
                    router.AdditionalInfo = (string)packet.Header.Values[13];
                }
                if (packet.Header.Values.Count >= 15) {
                    router.SetSystemFamily((DeviceSystemFamily)(ushort)packet.Header.Values[14]);
                }
                // The session GUID from the packet becomes the router's identity, used as the
                // target of every later Send and as the registration key.
                router.SetRouterGuid(packet.SessionId);
                // Only byte array values in the first child are collected; RegisterLanDevice later
                // joins them with ConcatenateMacAddresses.
                foreach (object value in packet.Header.Children[0].Values) {
                    if (value is byte[]) {
                        router.SecurityCertList.Add((byte[])value);
                    }
                }
                AllRoutersShortDescriptions.Add(router);
                if (isFirstRouter) {
                    SelectedRouter = router;
                }
            }
            catch {
            }
            break;
        // Set responses only clear their apply flag when the status word is 0; a non-zero status
        // leaves the flag set, so the apply wait runs until its timeout.
        case RequestCode.SetSystemSettingsResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0) {
                    ApplyOptions = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.SetSerialPortResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0) {
                    ApplySerialPort = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.SetConnectionModeResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0) {
                    ApplyOptions = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.SetUserPasswordResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0) {
                    // After a successful change, the new password becomes the login password, so
                    // later login messages from CreateLoginMessage carry it.
                    Password = NewPassword;
                    ApplyPassword = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.SetAccessServerResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0) {
                    ApplyDomain = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.SetServerCertificateResponse:
            try {
                // Second step of a private server registration: once the certificate is accepted,
                // the access server addresses stored by RegisterLanDevice are sent.
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0 && Configurator.AppContext.Session.IsServerPrivate) {
                    SendAccessServerAddresses(accessServerAddresses);
                }
            }
            catch {
            }
            break;
        case RequestCode.SetEthernetConfigResponse:
            try {
                // The router echoes the interface name, which tells whether the LAN or the WAN
                // flag should be cleared, since both use the same request code.
                if (packet.Header.Values != null && packet.Header.Values.Count >= 2) {
                    ushort status = (ushort)packet.Header.Values[0];
                    string interfaceName = (string)packet.Header.Values[1];
                    if (status == 0) {
                        if (interfaceName == StringLookup.Get(452214490)) {
                            ApplyWan = false;
                        }
                        else {
                            if (interfaceName == StringLookup.Get(452214476)) {
                                ApplyLan = false;
                            }
                        }
                    }
                }
            }
            catch {
            }
            break;
        case RequestCode.SetWiFiConfigResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0) {
                    ApplyWiFi = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.SetInternetSharingResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0) {
                    ApplyInternetSharing = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.SetVpnConfigResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0) {
                    ApplyVPN = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.GetRoutingTableResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 2 && packet.Header.Children.Count == 1) {
                    if ((ushort)packet.Header.Values[0] != 0) {
                        return;
                    }
                    isLoading = true;
                    RoutingModeConfiguration.IsEnabled = (bool)packet.Header.Values[1];
                    RoutingModeConfiguration.RoutingTableEntries.Clear();
                    foreach (ConfigMessage element in packet.Header.Children.First().Children) {
                        if (element.Values.Count == 3) {
                            string interfaceName = ((string)element.Values[0]).ToUpper();
                            IPAddress ip = new IPAddress((byte[])element.Values[1]);
                            IPAddress subnetMask = new IPAddress((byte[])element.Values[2]);
                            // Entries whose upper-cased interface name is not in
                            // NetworkInterfaceStringToIndex are dropped without notice.
                            if (Configurator.RoutingTableEntry.NetworkInterfaceStringToIndex.ContainsKey(interfaceName)) {
                                Configurator.RoutingTableEntry entry = new Configurator.RoutingTableEntry();
                                entry.NetworkInterface = Configurator.RoutingTableEntry.NetworkInterfaceStringToIndex[interfaceName.ToUpper()];
                                entry.IpAddress = ip.ToString();
                                entry.SubnetMask = subnetMask.ToString();
                                RoutingModeConfiguration.RoutingTableEntries.Add(entry);
                            }
                        }
                    }
                }
            }
            catch {
            }
            finally {
                isLoading = false;
            }
            break;
        case RequestCode.SetRoutingTableResponse:
            try {
                // Unlike the other Set responses, this case requires exactly one value.
                if (packet.Header.Values != null && packet.Header.Values.Count == 1 && (ushort)packet.Header.Values[0] == 0) {
                    ApplyRoutingMode = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.GetModemConfigResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 7) {
                    if ((ushort)packet.Header.Values[0] != 0) {
                        return;
                    }
                    isLoading = true;
                    ModemConfiguration.PIN = (string)packet.Header.Values[1];
                    ModemConfiguration.Username = (string)packet.Header.Values[2];
                    ModemConfiguration.Password = (string)packet.Header.Values[3];
                    ModemConfiguration.Domain = (string)packet.Header.Values[4];
                    ModemConfiguration.PhoneNumber = (string)packet.Header.Values[5];
                    ModemConfiguration.APN = (string)packet.Header.Values[6];
                    if (packet.Header.Values.Count >= 8) {
                        // Data roaming is on unless the value equals the lookup string
                        // StringLookup.Get(452211089); the same test is used for the DNAT flags
                        // and DST.
                        ModemConfiguration.DataRoaming = !((string)packet.Header.Values[7] == StringLookup.Get(452211089));
                    }
                    // Service center fields are read only as a pair, when at least ten values are
                    // present.
                    if (packet.Header.Values.Count >= 10) {
                        ModemConfiguration.UseServiceCenter = (bool)packet.Header.Values[8];
                        ModemConfiguration.ServiceCenter = (string)packet.Header.Values[9];
                    }
                    if (packet.Header.Values.Count >= 11) {
                        ModemConfiguration.AutomaticAPNConfiguration = (bool)packet.Header.Values[10];
                    }
                }
            }
            catch {
            }
            finally {
                isLoading = false;
            }
            break;
        case RequestCode.SetModemConfigResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0) {
                    ApplyModem = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.GetModemStatusResponse:
            try {
                // Unlike the configuration responses, this case does not set isLoading and does
                // not reset any flag.
                if (packet.Header.Values != null && packet.Header.Values.Count >= 5) {
                    if ((ushort)packet.Header.Values[0] != 0) {
                        return;
                    }
                    ModemStatus.Status = (ModemStatusSection.StatusEnum)(uint)packet.Header.Values[1];
                    ModemStatus.Error = (ModemStatusSection.ErrorEnum)(uint)packet.Header.Values[2];
                    ModemStatus.CarrierMode = (ModemStatusSection.CarrierModeEnum)(uint)packet.Header.Values[3];
                    ModemStatus.SignalStrength = (ModemStatusSection.SignalStrengthEnum)(byte)packet.Header.Values[4];
                    ModemStatus.Imei = (string)packet.Header.Values[5];
                    // Operator name and roaming status are read only as a pair, when at least
                    // eight values are present.
                    if (packet.Header.Values.Count >= 8) {
                        ModemStatus.OperatorName = (string)packet.Header.Values[6];
                        ModemStatus.RoamingStatus = (ModemStatusSection.RoamingStatusEnum)(byte)packet.Header.Values[7];
                    }
                }
            }
            catch {
            }
            break;
        case RequestCode.GetDnatTableResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && packet.Header.Children.Count == 1) {
                    if ((ushort)packet.Header.Values[0] != 0) {
                        return;
                    }
                    isLoading = true;
                    dnatSource.TableEntries.Clear();
                    foreach (ConfigMessage element in packet.Header.Children.First().Children) {
                        // Each entry carries nine values in this order: name, external adapter,
                        // external port, internal adapter, internal IP, internal port, protocol,
                        // translate-source flag and enable flag.
                        if (element.Values.Count >= 9) {
                            string externalAdapter = Configurator.DnatTableEntry.NormalizeInterfaceName(((string)element.Values[1]).ToUpper());
                            string internalAdapter = Configurator.DnatTableEntry.NormalizeInterfaceName(((string)element.Values[3]).ToUpper());
                            string internalIp = (string)element.Values[4];
                            string protocol = ((string)element.Values[6]).ToUpper();
                            // Entries are added only when both adapters and the protocol map to
                            // known values; others are dropped without notice.
                            if (Configurator.DnatTableEntry.ConvertNetworkInterfaceString.ContainsKey(externalAdapter) && Configurator.DnatTableEntry.ConvertNetworkInterfaceString.ContainsKey(internalAdapter) && Configurator.DnatTableEntry.ProtocolStringToIndex.ContainsKey(protocol)) {
                                Configurator.DnatTableEntry entry = new Configurator.DnatTableEntry();
                                entry.Name = (string)element.Values[0];
                                entry.ExternalAdapter = Configurator.DnatTableEntry.ConvertNetworkInterfaceString[externalAdapter];
                                entry.ExternalPort = (string)element.Values[2];
                                entry.InternalAdapter = Configurator.DnatTableEntry.ConvertNetworkInterfaceString[internalAdapter];
                                entry.InternalIp = internalIp;
                                entry.InternalPort = (string)element.Values[5];
                                entry.Protocol = Configurator.DnatTableEntry.ProtocolStringToIndex[protocol];
                                entry.TranslateSource = !((string)element.Values[7] == StringLookup.Get(452211089));
                                entry.Enable = !((string)element.Values[8] == StringLookup.Get(452211089));
                                dnatSource.AddEntry(entry);
                            }
                        }
                    }
                }
            }
            catch {
            }
            finally {
                isLoading = false;
            }
            break;
        case RequestCode.SetDnatTableResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0) {
                    ApplyDNAT = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.GetTimeConfigResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 9) {
                    if ((ushort)packet.Header.Values[0] != 0) {
                        return;
                    }
                    isLoading = true;
                    // Year arrives as ushort and the other parts as bytes; an out-of-range part
                    // makes the DateTime constructor throw, which the catch swallows.
                    DateTime date = new DateTime((ushort)packet.Header.Values[1], (byte)packet.Header.Values[2], (byte)packet.Header.Values[3], (byte)packet.Header.Values[4], (byte)packet.Header.Values[5], (byte)packet.Header.Values[6]);
                    // The section's timer is stopped while the received time is written and
                    // restarted only after the optional fields.
                    DateTimeConfiguration.Timer.Stop();
                    DateTimeConfiguration.DateTime = date;
                    ushort timeZoneId = (ushort)packet.Header.Values[7];
                    // The time zone is matched by Priority; no match leaves SelectedTimeZone null.
                    DateTimeConfiguration.SelectedTimeZone = DateTimeConfiguration.TimeZones.FirstOrDefault((ItemInfo zone) => zone.Priority == timeZoneId);
                    DateTimeConfiguration.AutoAdjustDst = !((string)packet.Header.Values[8] == StringLookup.Get(452211089));
                    // Sync mode and NTP server need eleven values, and the three local NTP
                    // interface flags need fourteen.
                    if (packet.Header.Values.Count >= 11) {
                        DateTimeConfiguration.Mode = (DateTimeSettings.SynchronizationModeEnum)(int)packet.Header.Values[9];
                        DateTimeConfiguration.NTPServerAddress = (string)packet.Header.Values[10];
                    }
                    if (packet.Header.Values.Count >= 14) {
                        DateTimeConfiguration.LocalNTPServerInterfaceEnabledToWiFi = (bool)packet.Header.Values[11];
                        DateTimeConfiguration.LocalNTPServerInterfaceEnabledToWAN = (bool)packet.Header.Values[12];
                        DateTimeConfiguration.LocalNTPServerInterfaceEnabledToLAN = (bool)packet.Header.Values[13];
                    }
                    DateTimeConfiguration.Timer.Start();
                }
            }
            catch {
            }
            finally {
                isLoading = false;
            }
            break;
        case RequestCode.SetTimeConfigResponse:
            try {
                if (packet.Header.Values != null && packet.Header.Values.Count >= 1 && (ushort)packet.Header.Values[0] == 0) {
                    ApplyDateTime = false;
                }
            }
            catch {
            }
            break;
        case RequestCode.RebootResponse:
            ShowNotification(string.Concat(LocalizationResources.AppResources.RouterDisplayName, StringLookup.Get(452216880)));
            Rebooted = true;
            break;
        default:
            return;
        }
    }
    /// <summary>
    /// The credentials are the user name and the password encrypted by AppPaths.Encrypt.
    /// </summary>
    private ConfigMessage CreateLoginMessage() {
        ConfigMessage message = new ConfigMessage();
        message.Values = new List<object>();
        message.Values.Add(userName);
        message.Values.Add(AppPaths.Encrypt(password));
        return message;
    }
    private ConfigMessage CreateRequestMessage(bool withValues) {
        // Routers with a packet version below 1004 expect credentials in every request, so the
        // login message is returned even when withValues is false. For version 1003, a
        // GetEthernetConfig message then carries user, password and interface name.
        if (routerClient.GetVersion() < 1004) {
            return CreateLoginMessage();
        }
        if (withValues) {
            ConfigMessage message = new ConfigMessage();
            message.Values = new List<object>();
            return message;
        }
        // Newer routers get null for requests without values; callers only add values to messages
        // created with true.
        return null;
    }
    public static string ToMacString(byte[] bytes) {
        // BitConverter gives hyphen-separated upper-case hex pairs, for example {0x00, 0x1A, 0x2B}
        // becomes "00-1A-2B".
        return BitConverter.ToString(bytes);
    }
    private void StopApplyThread() {
        try {
            if (applyThread != null && applyThread.IsAlive) {
                // Interrupt ends the wait at its next sleep (Thread.Abort throws on .NET); a Join of at
                // most 3000 ms follows. A thread that does not end in that time is left running.
                applyThread.Interrupt();
                applyThread.Join(3000);
            }
        }
        catch {
        }
    }
    /// <summary>
    /// Keys 0 and 1 are always offered; keys 2 and 3 for connection mode and key 2 for connectivity
    /// mode need USB mode or a router with the Modem capability.
    /// </summary>
    private void BuildModeOptions() {
        Dictionary<int, string> connectionModes = new Dictionary<int, string>();
        connectionModes.Add(0, StringLookup.Get(452216912));
        connectionModes.Add(1, StringLookup.Get(452216928));
        if (IsUSB || (SelectedRouter.GetCapabilities() & CapabilityFlags.Modem) == CapabilityFlags.Modem) {
            connectionModes.Add(2, StringLookup.Get(452216948));
            connectionModes.Add(3, StringLookup.Get(452217730));
        }
        ConnectionModeOptions = connectionModes;
        Dictionary<int, string> connectivityModes = new Dictionary<int, string>();
        connectivityModes.Add(0, StringLookup.Get(452221408));
        // Connectivity key 1 keeps its number but gets a different label depending on WiFi
        // support.
        if (WiFiConfiguration.IsSupported) {
            connectivityModes.Add(1, StringLookup.Get(452217774));
        }
        else {
            connectivityModes.Add(1, StringLookup.Get(452214490));
        }
        if (IsUSB || (SelectedRouter.GetCapabilities() & CapabilityFlags.Modem) == CapabilityFlags.Modem) {
            connectivityModes.Add(2, StringLookup.Get(452217790));
        }
        ConnectivityModeOptions = connectivityModes;
    }
    /// <summary>
    /// The order matters: if the waiting apply thread were left running, ResetSettings would clear
    /// every flag and the thread would report the apply as finished and offer a reboot.
    /// </summary>
    public void LoadRouterState() {
        StopApplyThread();
        BuildModeOptions();
        ResetSettings();
    }
    public void RequestConfiguration() {
        try {
            // Routers with a packet version above 1012 are not configured; the user is sent back
            // to the start page with a message.
            if (SelectedRouter.RouterFirmwareVersion > 1012) {
                NavigateToStartPage();
                ShowMessage(StringLookup.Get(452217802), false);
                return;
            }
            // The client is reset and given the router's packet version before any message is
            // built, because CreateRequestMessage decides its format from that version.
            routerClient.Reset();
            routerClient.SetVersion(SelectedRouter.RouterFirmwareVersion);
            LoadRouterState();
            // A router that has not completed data exchange gets its state reset but no requests.
            if (!SelectedRouter.DataExchangeCompleted) {
                return;
            }
            ConfigMessage message = CreateRequestMessage(true);
            // Only admin users request LAN, VPN, sharing, serial, routing, DNAT and time data;
            // routing and DNAT also need a minimum system version.
            if (Username == StringLookup.Get(452218922)) {
                message.Values.Add(StringLookup.Get(452214476));
                Send(SelectedRouter.GetRouterGuid(), RequestCode.GetEthernetConfig, message);
                Send(SelectedRouter.GetRouterGuid(), RequestCode.GetVpnConfig, CreateRequestMessage(false));
                Send(SelectedRouter.GetRouterGuid(), RequestCode.GetInternetSharing, CreateRequestMessage(false));
                Send(SelectedRouter.GetRouterGuid(), RequestCode.GetSerialPort, CreateRequestMessage(false));
                if (SelectedRouter.GetSystemVersion() >= FirmwareLimits.MinimumRoutingTable) {
                    Send(SelectedRouter.GetRouterGuid(), RequestCode.GetRoutingTable, CreateRequestMessage(false));
                }
                if (SelectedRouter.GetSystemVersion() >= FirmwareLimits.MinimumDnat) {
                    Send(selectedRouter.GetRouterGuid(), RequestCode.GetDnatTable, CreateRequestMessage(false));
                }
                if (SelectedRouter.RouterFirmwareVersion >= 1009 || SelectedRouter.GetFirmwareVersion() >= FirmwareLimits.MinimumTimeServerInLanDiscovery) {
                    Send(selectedRouter.GetRouterGuid(), RequestCode.GetTimeConfig, CreateRequestMessage(false));
                }
            }
            else {
                // Non-admin users get time data only from routers with a new enough HMI version.
                if (ZENSATIA.Common.ZENSATIAVersion.Parse(SelectedRouter.VersionOfHmi) >= VersionThresholds.MinimumHmiVersionToTimeNew) {
                    Send(selectedRouter.GetRouterGuid(), RequestCode.GetTimeConfig, CreateRequestMessage(false));
                }
            }
            // A second message is needed because the first one already carries the LAN interface
            // name.
            message = CreateRequestMessage(true);
            // Packet version 1011 and above use the combined system settings request; older
            // routers use the connection mode request. HandlePacket has a case for each response.
            if (SelectedRouter.RouterFirmwareVersion >= 1011) {
                Send(selectedRouter.GetRouterGuid(), RequestCode.GetSystemSettings, CreateRequestMessage(false));
            }
            else {
                Send(SelectedRouter.GetRouterGuid(), RequestCode.GetConnectionMode, CreateRequestMessage(false));
            }
            message.Values.Add(StringLookup.Get(452214490));
            Send(SelectedRouter.GetRouterGuid(), RequestCode.GetEthernetConfig, message);
            // Modem and WiFi data are requested for any user, but only when the router reports
            // that capability.
            if ((SelectedRouter.GetCapabilities() & CapabilityFlags.Modem) == CapabilityFlags.Modem) {
                Send(SelectedRouter.GetRouterGuid(), RequestCode.GetModemConfig, CreateRequestMessage(false));
                Send(SelectedRouter.GetRouterGuid(), RequestCode.GetModemStatus, CreateRequestMessage(false));
            }
            if ((SelectedRouter.GetCapabilities() & CapabilityFlags.WiFi) == CapabilityFlags.WiFi) {
                Send(SelectedRouter.GetRouterGuid(), RequestCode.GetWiFiConfig, CreateRequestMessage(false));
            }
        }
        catch {
        }
    }
    public ICommand RequestConfigurationCommand {
        get {
            if (requestConfigurationCommand == null) {
                requestConfigurationCommand = new RelayCommand((object parameter) => {
                    RequestConfiguration();
                }, (object parameter) => {
                    return true;
                } );
            }
            return requestConfigurationCommand;
        }
    }
    /// <summary>
    /// Sends one Set request per flagged section, then starts the wait thread; each flag stays set
    /// until its success response arrives.
    /// </summary>
    private void ApplyLanConfiguration() {
        if (!HasApplyPending) {
            return;
        }
        lastError = null;
        bool hasChanges = false;
        if (ApplyPassword) {
            // A failed password check stops the whole apply and clears only the password flag;
            // later sections are not sent.
            if (!string.IsNullOrEmpty(NewPasswordErrorMessage)) {
                ShowMessage(NewPasswordErrorMessage, false);
                ApplyPassword = false;
                return;
            }
            if (NewPassword != ConfirmPassword) {
                ShowMessage(StringLookup.Get(452203286), false);
                ApplyPassword = false;
                return;
            }
            ConfigMessage passwordMessage = CreateRequestMessage(true);
            passwordMessage.Values.Add(AppPaths.Encrypt(NewPassword));
            passwordMessage.Values.Add(UsernameToUpdate);
            // The new password is encrypted like the login password and followed by the account
            // being updated.
            Send(SelectedRouter.GetRouterGuid(), RequestCode.SetUserPassword, passwordMessage);
            hasChanges = true;
        }
        if (ApplySerialPort) {
            ConfigMessage serialMessage = CreateRequestMessage(true);
            // The serial request nests three levels: a list, one port entry (a lookup name and the
            // mode byte), and a child with MPI address and MaxFDL.
            ConfigMessage serial = new ConfigMessage();
            serial.Values.Add(StringLookup.Get(452217607));
            serial.Values.Add((byte)SerialPortMode);
            ConfigMessage mpiValues = new ConfigMessage();
            mpiValues.Values.Add((byte)MPIAddress);
            mpiValues.Values.Add((byte)MaxFDL);
            serial.Children.Add(mpiValues);
            ConfigMessage serialList = new ConfigMessage();
            serialList.Children.Add(serial);
            serialMessage.Children.Add(serialList);
            Send(SelectedRouter.GetRouterGuid(), RequestCode.SetSerialPort, serialMessage);
            hasChanges = true;
        }
        if (ApplyOptions) {
            // Values are connection mode, connectivity mode, optional force port and, for 1011+
            // routers, hostname and three bindings; the proxy settings travel as a child, mapped
            // back to lookup strings like on load.
            ConfigMessage optionsMessage = CreateRequestMessage(true);
            optionsMessage.Values.Add((byte)ConnectionMode);
            ConfigMessage proxy = new ConfigMessage();
            if (ComboProxyType == 1) {
                proxy.Values.Add(StringLookup.Get(452216864));
            }
            else {
                if (ComboProxyType == 2) {
                    proxy.Values.Add(StringLookup.Get(452216888));
                }
                else {
                    proxy.Values.Add(StringLookup.Get(452220758));
                }
            }
            proxy.Values.Add(ProxyAddress);
            proxy.Values.Add(ProxyPort);
            proxy.Values.Add(ProxyUsername);
            proxy.Values.Add(ProxyPassword);
            optionsMessage.Children.Add(proxy);
            optionsMessage.Values.Add((byte)ConnectivityMode);
            if (ForcePortViewModel.IsSupported) {
                optionsMessage.Values.Add(ForcePortViewModel.ForcePort);
            }
            if (selectedRouter.RouterFirmwareVersion >= 1011) {
                optionsMessage.Values.Add(SystemSettings.Hostname);
                optionsMessage.Values.Add(WebServerSettings.BoundToWiFi);
                optionsMessage.Values.Add(WebServerSettings.BoundToWAN);
                optionsMessage.Values.Add(WebServerSettings.BoundToLAN);
                Send(SelectedRouter.GetRouterGuid(), RequestCode.SetSystemSettings, optionsMessage);
            }
            else {
                Send(SelectedRouter.GetRouterGuid(), RequestCode.SetConnectionMode, optionsMessage);
            }
            hasChanges = true;
        }
        // Empty strings fill the gateway and DNS positions, so the LAN message has the same value
        // layout as the WAN one.
        if (ApplyLan) {
            ConfigMessage lanMessage = CreateRequestMessage(true);
            lanMessage.Values.Add(StringLookup.Get(452214476));
            lanMessage.Values.Add(LANConfiguration.EnableDHCP);
            lanMessage.Values.Add(string.Empty);
            lanMessage.Values.Add(string.Empty);
            lanMessage.Values.Add(string.Empty);
            ConfigMessage addresses = new ConfigMessage();
            foreach (LanAddressEntry address in LANConfiguration.Addresses) {
                addresses.Values.Add(address.IpAddress);
                addresses.Values.Add(address.SubnetMask);
            }
            lanMessage.Children.Add(addresses);
            Send(SelectedRouter.GetRouterGuid(), RequestCode.SetEthernetConfig, lanMessage);
            hasChanges = true;
        }
        if (ApplyWan) {
            ConfigMessage wanMessage = CreateRequestMessage(true);
            wanMessage.Values.Add(StringLookup.Get(452214490));
            wanMessage.Values.Add(WANConfiguration.EnableDHCP);
            wanMessage.Values.Add(WANConfiguration.Gateway);
            wanMessage.Values.Add(WANConfiguration.Dns1);
            wanMessage.Values.Add(WANConfiguration.Dns2);
            ConfigMessage wanAddress = new ConfigMessage();
            wanAddress.Values.Add(WANConfiguration.IpAddress);
            wanAddress.Values.Add(WANConfiguration.SubnetMask);
            wanMessage.Children.Add(wanAddress);
            Send(SelectedRouter.GetRouterGuid(), RequestCode.SetEthernetConfig, wanMessage);
            hasChanges = true;
        }
        if (ApplyWiFi) {
            ConfigMessage wifiMessage = CreateRequestMessage(true);
            wifiMessage.Values.Add((byte)WiFiConfiguration.Mode);
            wifiMessage.Values.Add(WiFiConfiguration.SSID);
            wifiMessage.Values.Add(WiFiConfiguration.EnableDHCP);
            wifiMessage.Values.Add(WiFiConfiguration.Gateway);
            wifiMessage.Values.Add(WiFiConfiguration.Dns1);
            wifiMessage.Values.Add(WiFiConfiguration.Dns2);
            wifiMessage.Values.Add((byte)WiFiConfiguration.SecurityMode);
            wifiMessage.Values.Add(WiFiConfiguration.SecurityKey);
            wifiMessage.Values.Add(WiFiConfiguration.SecurityUsername);
            wifiMessage.Values.Add(WiFiConfiguration.AccessPointPassword);
            ConfigMessage wifiAddress = new ConfigMessage();
            wifiAddress.Values.Add(WiFiConfiguration.IpAddress);
            wifiAddress.Values.Add(WiFiConfiguration.SubnetMask);
            wifiMessage.Children.Add(wifiAddress);
            // The NAT flag is appended after the address child, matching its position as the
            // twelfth value on load.
            wifiMessage.Values.Add(WiFiConfiguration.IsEnableNATWiFiToLAN);
            Send(SelectedRouter.GetRouterGuid(), RequestCode.SetWiFiConfig, wifiMessage);
            hasChanges = true;
        }
        // Entries failing HasValidIPAddress, or whose address or mask does not parse, are left out
        // without notice; the rest are sent as interface name plus address bytes.
        if (ApplyRoutingMode) {
            ConfigMessage entries = new ConfigMessage();
            foreach (Configurator.RoutingTableEntry routingEntry in RoutingModeConfiguration.RoutingTableEntries) {
                if (routingEntry.HasValidIPAddress()) {
                    try {
                        IPAddress ip = IPAddress.Parse(routingEntry.IpAddress);
                        IPAddress subnetMask = IPAddress.Parse(routingEntry.SubnetMask);
                        ConfigMessage entry = new ConfigMessage();
                        entry.Values.Add(Configurator.RoutingTableEntry.NetworkInterfaceIndexToString[routingEntry.NetworkInterface]);
                        entry.Values.Add(ip.GetAddressBytes());
                        entry.Values.Add(subnetMask.GetAddressBytes());
                        entries.Children.Add(entry);
                    }
                    catch {
                    }
                }
            }
            ConfigMessage routingMessage = CreateRequestMessage(true);
            routingMessage.Values.Add(RoutingModeConfiguration.IsEnabled);
            routingMessage.Children.Add(entries);
            Send(SelectedRouter.GetRouterGuid(), RequestCode.SetRoutingTable, routingMessage);
            hasChanges = true;
        }
        if (ApplyModem) {
            ConfigMessage modemMessage = CreateRequestMessage(true);
            modemMessage.Values.Add(ModemConfiguration.PIN);
            modemMessage.Values.Add(ModemConfiguration.Username);
            modemMessage.Values.Add(ModemConfiguration.Password);
            modemMessage.Values.Add(ModemConfiguration.Domain);
            modemMessage.Values.Add(ModemConfiguration.PhoneNumber);
            modemMessage.Values.Add(ModemConfiguration.APN);
            modemMessage.Values.Add(ModemConfiguration.DataRoaming);
            modemMessage.Values.Add(ModemConfiguration.UseServiceCenter);
            modemMessage.Values.Add(ModemConfiguration.ServiceCenter);
            // The automatic APN flag is appended only for routers that support it, so older
            // routers get the nine-value layout.
            if (selectedRouter.SupportsApnAutomaticConfiguration()) {
                modemMessage.Values.Add(ModemConfiguration.AutomaticAPNConfiguration);
            }
            Send(SelectedRouter.GetRouterGuid(), RequestCode.SetModemConfig, modemMessage);
            hasChanges = true;
        }
        if (ApplyInternetSharing) {
            ConfigMessage sharingMessage = CreateRequestMessage(true);
            sharingMessage.Values.Add(InternetSharingConfiguration.LanEnabled);
            sharingMessage.Values.Add(InternetSharingConfiguration.SharingModeWhiteList);
            ConfigMessage whiteList = new ConfigMessage();
            foreach (string address in InternetSharingConfiguration.WhiteList) {
                whiteList.Values.Add(address);
            }
            sharingMessage.Children.Add(whiteList);
            sharingMessage.Values.Add(InternetSharingConfiguration.WiFiEnabled);
            Send(SelectedRouter.GetRouterGuid(), RequestCode.SetInternetSharing, sharingMessage);
            hasChanges = true;
        }
        if (ApplyVPN) {
            ConfigMessage vpnMessage = CreateRequestMessage(true);
            vpnMessage.Values.Add(VPNConfiguration.VPNStaticIpPoolEnabled);
            ConfigMessage pools = new ConfigMessage();
            foreach (VpnIpPool pool in VPNConfiguration.IPPools) {
                pools.Values.Add(pool.Name);
                pools.Values.Add(pool.MinimumAddress);
                pools.Values.Add(pool.MaximumAddress);
            }
            vpnMessage.Children.Add(pools);
            Send(SelectedRouter.GetRouterGuid(), RequestCode.SetVpnConfig, vpnMessage);
            hasChanges = true;
        }
        // Checks sign-in, a name and a folder before registering. A failure here returns after
        // earlier sections were already sent, and no wait thread is started for them.
        if (ApplyDomain) {
            if (!Configurator.AppContext.Session.SignedIn) {
                ShowMessage(StringLookup.Get(452217618), false);
                ApplyDomain = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(RegistrationInitialName)) {
                ShowMessage(StringLookup.Get(452217723), false);
                ApplyDomain = false;
                return;
            }
            if (RegistrationInitialFolder == null) {
                ShowMessage(StringLookup.Get(452203477), false);
                ApplyDomain = false;
                return;
            }
            string error;
            // On success, ApplyDomain stays set until SetAccessServerResponse clears it.
            if (!RegisterLanDevice(out error)) {
                ShowMessage(error, true);
                ApplyDomain = false;
                return;
            }
        }
        if (ApplyDNAT) {
            ConfigMessage table = new ConfigMessage();
            // An entry that fails to convert, for example with an unknown protocol index, is left
            // out and the rest are still sent.
            foreach (Configurator.DnatTableEntry dnatEntry in DNATConfiguration.TableEntries) {
                try {
                    ConfigMessage entry = new ConfigMessage();
                    entry.Values.Add(dnatEntry.Name);
                    entry.Values.Add(Configurator.DnatTableEntry.InterfaceToString(dnatEntry.ExternalAdapter));
                    entry.Values.Add(dnatEntry.ExternalPort);
                    entry.Values.Add(Configurator.DnatTableEntry.InterfaceToString(dnatEntry.InternalAdapter));
                    entry.Values.Add(dnatEntry.InternalIp);
                    entry.Values.Add(dnatEntry.InternalPort);
                    entry.Values.Add(Configurator.DnatTableEntry.ProtocolIndexToString[dnatEntry.Protocol]);
                    entry.Values.Add(dnatEntry.TranslateSource);
                    entry.Values.Add(dnatEntry.Enable);
                    table.Children.Add(entry);
                }
                catch {
                }
            }
            ConfigMessage dnatMessage = CreateRequestMessage(true);
            dnatMessage.Children.Add(table);
            Send(SelectedRouter.GetRouterGuid(), RequestCode.SetDnatTable, dnatMessage);
            hasChanges = true;
        }
        if (ApplyDateTime) {
            ConfigMessage timeMessage = CreateRequestMessage(true);
            // Date parts, hour, minute and time zone priority are sent as strings; seconds are not
            // sent.
            timeMessage.Values.Add(DateTimeConfiguration.Date.Year.ToString());
            timeMessage.Values.Add(DateTimeConfiguration.Date.Month.ToString());
            timeMessage.Values.Add(DateTimeConfiguration.Date.Day.ToString());
            timeMessage.Values.Add(DateTimeConfiguration.Hour.ToString());
            timeMessage.Values.Add(DateTimeConfiguration.Minute.ToString());
            timeMessage.Values.Add(DateTimeConfiguration.SelectedTimeZone.Priority.ToString());
            timeMessage.Values.Add(DateTimeConfiguration.AutoAdjustDst);
            timeMessage.Values.Add((int)DateTimeConfiguration.Mode);
            timeMessage.Values.Add(DateTimeConfiguration.NTPServerAddress);
            timeMessage.Values.Add(DateTimeConfiguration.LocalNTPServerInterfaceEnabledToWiFi);
            timeMessage.Values.Add(DateTimeConfiguration.LocalNTPServerInterfaceEnabledToWAN);
            timeMessage.Values.Add(DateTimeConfiguration.LocalNTPServerInterfaceEnabledToLAN);
            Send(SelectedRouter.GetRouterGuid(), RequestCode.SetTimeConfig, timeMessage);
            hasChanges = true;
        }
        // The wait runs on a background thread so the UI stays responsive while responses are
        // dispatched. IsBackground stops it from keeping the process alive on exit.
        // StopApplyThread interrupts it when another router state is loaded.
        applyThread = new Thread(new ThreadStart(() => WaitForPendingThenInvoke(hasChanges)));
        applyThread.IsBackground = true;
        applyThread.Start();
    }
    private void WaitForPendingThenInvoke(bool hasChanges) {
        try {
            int start = AppPaths.GetTickCount();
            // Polls every 100 ms and stops once nothing is pending or 40000 ms have passed; for
            // example, with start at 1000 the last check is at tick 41000. An interrupt from
            // StopApplyThread throws out of Sleep, and no outcome is shown.
            while (HasApplyPending && AppPaths.GetTickCount() - start <= 40000) {
                Thread.Sleep(100);
            }
            OnUiThread(() => ShowApplyOutcome(hasChanges));
        }
        catch {
        }
    }
    private void ShowApplyOutcome(bool hasChanges) {
        // Flags still set after the wait mean at least one response did not arrive or did not
        // report success; the error is logged and shown.
        if (HasApplyPending) {
            Log.Error(string.Concat(StringLookup.Get(452219146), LocalizationResources.AppResources.RouterDisplayName, StringLookup.Get(452219159)));
            ShowMessage(string.Concat(StringLookup.Get(452219146), LocalizationResources.AppResources.RouterDisplayName, StringLookup.Get(452204713)), false);
            return;
        }
        // After a complete apply with changes, the user is asked whether to reboot the router.
        if (hasChanges) {
            if (Ask(StringLookup.Get(452219204), string.Concat(StringLookup.Get(452219222), LocalizationResources.AppResources.RouterDisplayName, StringLookup.Get(452219032)))) {
                Log.Info(string.Concat(StringLookup.Get(452219045), LocalizationResources.AppResources.RouterDisplayName));
                Reboot();
                return;
            }
        }
        else {
            if (!string.IsNullOrEmpty(lastError)) {
                ShowMessage(lastError, false);
                return;
            }
            Log.Info(StringLookup.Get(452219087));
            ShowMessage(StringLookup.Get(452219132), false);
        }
    }
    /// <summary>
    /// Registers the selected router with the API, then starts sending the result to the router;
    /// returns false with a message when the API gives no response.
    /// </summary>
    private bool RegisterLanDevice(out string error) {
        error = string.Empty;
        // A system family of 0 is filled from the router model before registering.
        if (SelectedRouter.GetSystemFamily() == 0) {
            if (SelectedRouter.GetModel() == RouterModel.Extended) {
                SelectedRouter.SetSystemFamily(DeviceSystemFamily.ExtendedRouter);
            }
            else {
                SelectedRouter.SetSystemFamily(DeviceSystemFamily.BasicRouter);
            }
        }
        RegistrationClient registrationClient = new RegistrationClient(apiClient);
        // The request carries the name, the folder ID, the router GUID bytes encrypted by
        // AppPaths.Encrypt and the joined certificate list.
        LanRegistrationDeviceRequest request = new LanRegistrationDeviceRequest(RegistrationInitialName, new System.Guid?(RegistrationInitialFolder.Id), AppPaths.Encrypt(SelectedRouter.GetRouterGuid().ToByteArray()), ConcatenateMacAddresses(SelectedRouter.SecurityCertList), SelectedRouter.GetSystemFamily());
        ResponseStatus status;
        LanRegisteredDeviceResponse response = registrationClient.RegisterDevice(request, out status);
        if (response == null) {
            // A NoContent status gets its own message; any other failure uses the general one.
            error = status == ResponseStatus.NoContent ? StringLookup.Get(452217345) : StringLookup.Get(452217493);
            return false;
        }
        authBlob = response.GetAuthBlob();
        accessServerAddresses = response.AccessServerAddresses ?? new List<string>();
        // A private server with a certificate file sends the certificate first; addresses then
        // follow from the SetServerCertificateResponse case. Otherwise addresses are sent at once.
        if (Configurator.AppContext.Session.IsServerPrivate && HasPrivateServerCertificate()) {
            SendPrivateServerCertificate();
        }
        else {
            SendAccessServerAddresses(accessServerAddresses);
        }
        return true;
    }
    public ICommand RebootCommand {
        get {
            if (rebootCommand == null) {
                rebootCommand = new RelayCommand(new Action<object>(Reboot_Execute), (object parameter) => {
                    return true;
                } );
            }
            return rebootCommand;
        }
    }
    private void Reboot() {
        // Does nothing without a selected router; the RebootResponse case reports the result.
        if (SelectedRouter != null) {
            Send(SelectedRouter.GetRouterGuid(), RequestCode.Reboot, CreateRequestMessage(false));
        }
    }
    /// <summary>
    /// Copies each flagged section into a fresh ApplyRequest and clears the flag at once, since no
    /// router response is awaited in USB mode; the file is written at the end.
    /// </summary>
    private void ApplyUsbConfiguration() {
        applyRequest = new ApplyRequest(Username, Password);
        if (ApplyOptionsAndDateTime) {
            // Connection, time, hostname and bindings are copied together because options and
            // date-time share one flag check; hostname and bindings only for admins.
            applyRequest.SetConnection(ConnectionMode, ForcePortViewModel.ForcePort.ToString(), ComboProxyType, ProxyAddress, ProxyPort, ProxyUsername, ProxyPassword, ConnectivityMode);
            applyRequest.SetTime(DateTimeConfiguration.UseRemoteNTPServer, DateTimeConfiguration.NTPServerAddress, DateTimeConfiguration.SelectedTimeZone, DateTimeConfiguration.UseLocalNTPServer, DateTimeConfiguration.LocalNTPServerInterfaceEnabledToWiFi, DateTimeConfiguration.LocalNTPServerInterfaceEnabledToWAN, DateTimeConfiguration.LocalNTPServerInterfaceEnabledToLAN);
            if (IsAdmin) {
                applyRequest.SetHostname(SystemSettings.Hostname);
                applyRequest.SetWebServerBinding(WebServerSettings.BoundToWiFi, WebServerSettings.BoundToWAN, WebServerSettings.BoundToLAN);
            }
            ApplyOptions = false;
            ApplyDateTime = false;
        }
        if (ApplyLan) {
            applyRequest.SetLan(LANConfiguration.EnableDHCP, LANConfiguration.Addresses.ToList());
            ApplyLan = false;
        }
        if (ApplyWan) {
            applyRequest.SetWan(WANConfiguration.EnableDHCP, WANConfiguration.Gateway, WANConfiguration.Dns1, WANConfiguration.Dns2, WANConfiguration.IpAddress, WANConfiguration.SubnetMask);
            ApplyWan = false;
        }
        if (ApplyWiFi) {
            applyRequest.SetWiFi((ApplyRequest.WiFiMode)WiFiConfiguration.Mode, WiFiConfiguration.SSID, (ApplyRequest.WiFiSecurityMode)WiFiConfiguration.SecurityMode, WiFiConfiguration.SecurityKey, WiFiConfiguration.SecurityUsername, WiFiConfiguration.AccessPointPassword, WiFiConfiguration.EnableDHCP, WiFiConfiguration.Gateway, WiFiConfiguration.Dns1, WiFiConfiguration.Dns2, WiFiConfiguration.IpAddress, WiFiConfiguration.SubnetMask, WiFiConfiguration.IsEnableNATWiFiToLAN);
            ApplyWiFi = false;
        }
        if (ApplyExportConnectionLog) {
            applyRequest.SetConnectionLogExport(connectionLogSource.DateFrom, connectionLogSource.DateTo);
            ApplyExportConnectionLog = false;
        }
        if (ApplyVPN) {
            applyRequest.SetVpn(VPNConfiguration.VPNStaticIpPoolEnabled, VPNConfiguration.IPPools.ToList());
            ApplyVPN = false;
        }
        if (ApplyInternetSharing) {
            applyRequest.SetInternetSharing(InternetSharingConfiguration.LanEnabled, InternetSharingConfiguration.WiFiEnabled, InternetSharingConfiguration.SharingModeWhiteList, InternetSharingConfiguration.WhiteList.ToList());
            ApplyInternetSharing = false;
        }
        if (ApplyRoutingMode) {
            applyRequest.SetRouting(routingSource.IsEnabled, routingSource.RoutingTableEntries.ToList());
            ApplyRoutingMode = false;
        }
        if (ApplyDNAT) {
            applyRequest.SetDnat(dnatSource.TableEntries.ToList());
            ApplyDNAT = false;
        }
        if (ApplyModem) {
            applyRequest.SetModem(ModemConfiguration.PIN, ModemConfiguration.AutomaticAPNConfiguration, ModemConfiguration.Username, ModemConfiguration.Password, ModemConfiguration.Domain, ModemConfiguration.PhoneNumber, ModemConfiguration.APN, ModemConfiguration.DataRoaming, ModemConfiguration.UseServiceCenter, ModemConfiguration.ServiceCenter);
            ApplyModem = false;
        }
        if (ApplySerialPort) {
            applyRequest.SetSerialPort(SerialPortMode, MPIAddress.ToString(), MaxFDL.ToString());
            ApplySerialPort = false;
        }
        if (ApplyPassword) {
            // An empty new password is not written, but the flag is still cleared.
            if (!string.IsNullOrEmpty(NewPassword)) {
                applyRequest.SetPassword(UsernameToUpdate, NewPassword);
            }
            ApplyPassword = false;
        }
        // On any failed check or failed registration, the domain flag stays set.
        if (ApplyDomain) {
            if (!Configurator.AppContext.Session.SignedIn) {
                Configurator.AppContext.MainWindow.ShowMessage(StringLookup.Get(452217618), MessageBoxImage.Asterisk);
            }
            else {
                if (string.IsNullOrWhiteSpace(RegistrationInitialName)) {
                    Configurator.AppContext.MainWindow.ShowMessage(StringLookup.Get(452217723), MessageBoxImage.Asterisk);
                }
                else {
                    if (RegistrationInitialFolder == null) {
                        Configurator.AppContext.MainWindow.ShowMessage(StringLookup.Get(452203477), MessageBoxImage.Asterisk);
                    }
                    else {
                        string error;
                        if (!RegisterUsbDevice(out error)) {
                            Configurator.AppContext.MainWindow.ShowMessage(error, MessageBoxImage.Hand);
                        }
                        else {
                            ApplyDomain = false;
                        }
                    }
                }
            }
        }
        // With the domain flag still set, no file is written, so a failed registration blocks
        // saving all other sections.
        if (!ApplyDomain) {
            SaveUsbConfiguration();
        }
    }
    /// <summary>
    /// Registers with the folder ID alone and stores the result in applyRequest instead of sending
    /// it to a router.
    /// </summary>
    private bool RegisterUsbDevice(out string error) {
        error = string.Empty;
        RegistrationClient registrationClient = new RegistrationClient(apiClient);
        UsbRegistrationDeviceRequest request = new UsbRegistrationDeviceRequest(new System.Guid?(RegistrationInitialFolder.Id));
        ResponseStatus status;
        UsbRegisteredDeviceResponse response = registrationClient.RegisterDevice(request, out status);
        if (response == null) {
            error = StringLookup.Get(452217493);
            return false;
        }
        authBlob = response.GetAuthBlob();
        accessServerAddresses = response.AccessServerAddresses ?? new List<string>();
        // A single address is used as both primary and secondary; for example ["a"] gives "a" and
        // "a", and an empty list gives two empty strings.
        string primaryAddress = accessServerAddresses.ElementAtOrDefault(0) ?? string.Empty;
        string secondaryAddress = accessServerAddresses.ElementAtOrDefault(1) ?? primaryAddress;
        applyRequest.SetRegistration(authBlob, RegistrationInitialName, primaryAddress, secondaryAddress, Configurator.AppContext.Session.IsServerPrivate);
        return true;
    }
    private void SaveUsbConfiguration() {
        // Invoke waits until the file write has finished on the main window's dispatcher.
        Configurator.AppContext.MainWindow.Dispatcher.Invoke(new Action(WriteConfigurationFile));
    }
    /// <summary>
    /// Runs from Task.Run, so the directory request does not block the UI. UI state is changed only
    /// through the main window dispatcher.
    /// </summary>
    private void SelectRegistrationInitialFolder() {
        if (!Configurator.AppContext.Session.SignedIn) {
            if (!Configurator.AppContext.MainWindow.Ask(StringLookup.Get(452218352), StringLookup.Get(452218138), MessageBoxImage.Question)) {
                return;
            }
            // Sign-in is given this method as its callback, so the folder selection restarts after
            // signing in.
            Configurator.AppContext.Account.SignIn(new Action(SelectRegistrationInitialFolder));
            return;
        }
        BeginFolderRequest();
        DirectoryClient directoryClient = new DirectoryClient(apiClient);
        DirectoryFolderResponse directory = directoryClient.GetDirectory();
        if (directory == null) {
            EndFolderRequest();
            return;
        }
        DirectoryFolder root = new DirectoryFolder(directory, Configurator.AppContext.Session.Domain);
        // ToDictionary throws on duplicate folder IDs, and the Add below throws if the root ID is
        // already present.
        Dictionary<System.Guid, DirectoryFolder> foldersById = directory.Folders.Select((DirectoryFolderResponse folder) => {
            return new DirectoryFolder(folder, null);
        } ).ToDictionary((DirectoryFolder folder) => {
            return folder.Id;
        } );
        foldersById.Add(root.Id, root);
        Configurator.AppContext.Session.DirectoryViewModel = new ObservableCollection<DirectoryFolder>();
        ObservableCollection<DirectoryFolder> folders = Configurator.AppContext.Session.DirectoryViewModel;
        folders.Add(root);
        // Only folders whose parent is found are linked and added; folders without a parent ID, or
        // with an unknown one, are left out of the list.
        foreach (DirectoryFolderResponse folderResponse in directory.Folders) {
            DirectoryFolder item;
            if (folderResponse.ParentFolderID.HasValue && foldersById.TryGetValue(folderResponse.Id, out item)) {
                DirectoryFolder parent;
                if (foldersById.TryGetValue(folderResponse.ParentFolderID.Value, out parent)) {
                    item.SetParent(parent);
                    folders.Add(item);
                }
            }
        }
        EndFolderRequest();
        // The picker runs asynchronously on the UI thread. Its selection is looked up again from
        // the root in the session's folder list, so RegistrationInitialFolder always holds an item
        // of that tree.
        Configurator.AppContext.MainWindow.Dispatcher.BeginInvoke(new Action(() => {
            FolderPickerWindow picker = new FolderPickerWindow();
            picker.ShowDialog();
            if (!picker.FinalResult.GetValueOrDefault() || picker.GetSelectedFolder() == null) {
                return;
            }
            DirectoryFolder rootFolder = Configurator.AppContext.Session.DirectoryViewModel.ElementAtOrDefault(0);
            if (rootFolder == null) {
                return;
            }
            DirectoryFolder selected = rootFolder.Find(picker.GetSelectedFolder().ID);
            if (selected == null) {
                return;
            }
            RegistrationInitialFolder = selected;
        } ));
    }
    private void BeginFolderRequest() {
        Configurator.AppContext.MainWindow.Dispatcher.BeginInvoke(new Action(() => {
            IsDirectoryFoldersRequesting = true;
        } ));
    }
    private void EndFolderRequest() {
        Configurator.AppContext.MainWindow.Dispatcher.BeginInvoke(new Action(() => {
            IsDirectoryFoldersRequesting = false;
        } ));
    }
    /// <summary>
    /// The registration blob comes first, then a child holding one value per address;
    /// SetAccessServerResponse clears ApplyDomain on success.
    /// </summary>
    private void SendAccessServerAddresses(IReadOnlyList<string> addresses) {
        ConfigMessage message = CreateRequestMessage(true);
        message.Values.Add(authBlob);
        ConfigMessage addressList = new ConfigMessage();
        foreach (string address in addresses) {
            addressList.Values.Add(address);
        }
        message.Children.Add(addressList);
        Send(SelectedRouter.GetRouterGuid(), RequestCode.SetAccessServer, message);
    }
    private bool HasPrivateServerCertificate() {
        return File.Exists(Path.Combine(Configurator.AppContext.Session.CertificateDir, StringLookup.Get(452214183)));
    }
    /// <summary>
    /// The message nests the certificate list as a child holding one entry: the file name and the
    /// file bytes.
    /// </summary>
    private void SendPrivateServerCertificate() {
        if (!HasPrivateServerCertificate()) {
            return;
        }
        string path = Path.Combine(Configurator.AppContext.Session.CertificateDir, StringLookup.Get(452214183));
        byte[] certificate = File.ReadAllBytes(path);
        ConfigMessage message = CreateRequestMessage(true);
        ConfigMessage certificates = new ConfigMessage();
        message.Children.Add(certificates);
        ConfigMessage certificateEntry = new ConfigMessage();
        certificates.Children.Add(certificateEntry);
        certificateEntry.Values.Add(Path.GetFileName(path));
        certificateEntry.Values.Add(certificate);
        Send(SelectedRouter.GetRouterGuid(), RequestCode.SetServerCertificate, message);
    }
    /// <summary>
    /// Each entry contributes its first 6 bytes: two entries give a 12-byte array, bytes 0–5 and
    /// 6–11. An entry shorter than 6 bytes makes Buffer.BlockCopy throw.
    /// </summary>
    private byte[] ConcatenateMacAddresses(List<byte[]> macAddresses) {
        byte[] result = new byte[macAddresses.Count * 6];
        int index = 0;
        while (index < macAddresses.Count) {
            Buffer.BlockCopy(macAddresses[index], 0, result, index * 6, 6);
            index++;
        }
        return result;
    }
    private void Send(System.Guid routerGuid, RequestCode code, ConfigMessage message) {
        routerClient.Send(routerGuid, code, message);
    }
    public event PropertyChangedEventHandler PropertyChanged;
    protected void RaisePropertyChanged(string[] propertyNames) {
        foreach (string propertyName in propertyNames) {
            RaisePropertyChanged(propertyName);
        }
    }
    protected void RaisePropertyChanged(string propertyName) {
        // The handler is copied to a local first, so an unsubscribe between the null check and the
        // call cannot cause a null call.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler == null) {
            return;
        }
        handler(this, new PropertyChangedEventArgs(propertyName));
    }
    /// <summary>
    /// Only the user name column is validated: an empty name gives an error message; every other
    /// column gives an empty string.
    /// </summary>
    public string this[string columnName] {
        get {
            string error = string.Empty;
            if (columnName == StringLookup.Get(452221848)) {
                if (Username.Length == 0) {
                    error = StringLookup.Get(452218211);
                }
            }
            // Asks WPF to re-query command CanExecute states on each validation pass.
            CommandManager.InvalidateRequerySuggested();
            return error;
        }
    }
    /// <summary>
    /// Starts a new discovery: the client is reset, the list is cleared and a broadcast carries the
    /// login. Because the list is empty, the first DiscoveryResponse becomes the selected router.
    /// </summary>
    private void LanLogin_Execute(object parameter) {
        try {
            routerClient.Reset();
            AllRoutersShortDescriptions.Clear();
            Send(RouterClient.BroadcastGuid(), RequestCode.Discovery, CreateLoginMessage());
        }
        catch {
        }
    }
    private void ApplyLanConfiguration_Execute(object parameter) {
        ApplyLanConfiguration();
    }
    private void ApplyUsbConfiguration_Execute(object parameter) {
        ApplyUsbConfiguration();
    }
    private void SelectRegistrationInitialFolder_Execute(object parameter) {
        Task.Run(new Action(SelectRegistrationInitialFolder));
    }
    private void Reboot_Execute(object parameter) {
        Reboot();
    }
    /// <summary>
    /// Saves to the path in the config file property; a failure is logged and shown with the
    /// exception message.
    /// </summary>
    private void WriteConfigurationFile() {
        try {
            applyRequest.Save(RalberaRouterConfigFile);
            Log.Info(StringLookup.Get(452217984));
        }
        catch (Exception ex) {
            Log.Error(StringLookup.Get(452218038) + ex.Message);
            ShowMessage(StringLookup.Get(452218038) + ex.Message, true);
        }
    }
}
