using System;
using System.Threading;

/// <summary>
/// What one client process is and what its sessions are given: the instance kind (from the start's
/// options value), the local connection (a LAN link, set by the connection flow), the network
/// activity monitor, the clipboard, and the factories for the session's parts.
/// </summary>
internal sealed partial class ClientOptions2
{
    public const string ServiceOption = "service";
    public const string SerialOption = "serial";

    private readonly NetworkMonitor _networkMonitor = new();
    private readonly ClipboardService _clipboard = new();
    private string _options = string.Empty;
    private LocalConnection _localConnection = new(null, null);
    private UiDispatcher _dispatcher = new(null);

    /// <summary>Reads the instance kind from the start's options value (a list of words).</summary>
    public void Initialize(string optionsValue)
    {
        _options = optionsValue ?? string.Empty;
        _dispatcher = new UiDispatcher(SynchronizationContext.Current);
    }

    public bool IsServiceInstance() => _options.Contains(ServiceOption, StringComparison.OrdinalIgnoreCase);

    public bool IsServerApplicationInstance() => IsServiceInstance();

    public bool IsUiInstance() => !IsServiceInstance();

    public bool IsSerialClientInstance() => _options.Contains(SerialOption, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A session with a remote device, through the cloud or over a LAN link (RemoteUsbViewModel
    /// takes the device's USB answers on both): the device's USB and serial sides are offered.
    /// </summary>
    public bool IsRemoteConnection() => true;

    public void SetLocalConnection(LocalConnection localConnection) => _localConnection = localConnection;

    public LocalConnection GetCommandHandler() => _localConnection;

    public Capability GetDeviceConnectionCapability() => new(_localConnection.IsLocalConnection);

    public NetworkMonitor GetNetworkMonitor() => _networkMonitor;

    public UiDispatcher GetDispatcher() => _dispatcher;

    public ClipboardService GetClipboardService() => _clipboard;

    public IEntryCollection GetClipboardSynchronizer() => null;

    public ILicenseService GetPreferences() => Preferences;

    public ILicenseService Preferences { get; set; }

    public string GetLocalDeviceId() => Environment.MachineName;

    public DeviceUiFeatures CreateUiFeatures(RemoteDeviceSession session) => new();

    public IEditorHost CreateRemoteFeatures(RemoteDeviceSession session) => new AppSceneViewModelStub(session) { RemoteAudioCall = CreateAudioCall(session) };

    public IFileSession CreateFileSession(RemoteDeviceSession session) => new LocalFileSession();

    /// <summary>The VPN's parts are made by the platform factory; without one a session has no VPN.</summary>
    public IPlatformLogicFactory PlatformLogicFactory { get; set; }

    public IPlatformLogicFactory GetPlatformLogicFactory() => PlatformLogicFactory ?? NoVpn.Instance;

    public NoVpn GetSettingsManager() => NoVpn.Instance;

    public NoVpn GetVpnSettingsFactory() => NoVpn.Instance;

    public object CreateApplicationSettings() => null;

    /// <summary>Whether the session runs over a LAN link.</summary>
    internal sealed class Capability
    {
        private readonly bool _local;

        public Capability(bool local) => _local = local;

        public bool IsLocalConnection() => _local;
    }

    /// <summary>Makes a session's VPN initiator.</summary>
    internal interface IPlatformLogicFactory
    {
        Item3 CreateVpnInitiatorLogic(RemoteDeviceSession session, IDocumentHost host, object remoteAccessSettings, object vpnSettings, object applicationSettings);
    }

    /// <summary>The settings of a session without a VPN part.</summary>
    internal sealed class NoVpn : IPlatformLogicFactory
    {
        public static readonly NoVpn Instance = new();

        public Item3 CreateVpnInitiatorLogic(RemoteDeviceSession session, IDocumentHost host, object remoteAccessSettings, object vpnSettings, object applicationSettings) => new VpnConnection();

        public object CreateRemoteAccessSettingsManager(string localDeviceId) => null;

        public object CreateVpnSettingsManager(RemoteDeviceSession session, ConnectionManager manager, string localDeviceId) => null;

        public object CreateLocalVpnSettingsManager(RemoteDeviceSession session, ClientInfo clientInfo, string localDeviceId) => null;
    }

    /// <summary>Notes network activity of sessions (transfers) and whether LAN links are allowed.</summary>
    internal sealed class NetworkMonitor
    {
        private long _lastActivityTicks;

        public bool LocalConnectionEnabled { get; set; } = true;

        public bool IsLocalConnectionEnabled() => LocalConnectionEnabled;

        public void NotifyActivity() => Interlocked.Exchange(ref _lastActivityTicks, DateTime.UtcNow.Ticks);

        public DateTime GetLastActivity() => new(Interlocked.Read(ref _lastActivityTicks), DateTimeKind.Utc);
    }

    /// <summary>Runs an action on the UI thread of the start (its synchronization context), else at once.</summary>
    internal sealed class UiDispatcher
    {
        private readonly SynchronizationContext _context;

        public UiDispatcher(SynchronizationContext context) => _context = context;

        public void BeginInvoke(Action action)
        {
            if (_context == null)
            {
                action();
                return;
            }

            _context.Post(_ => action(), null);
        }
    }

    /// <summary>The local side of a session's file browser: the local folder files are moved to and from.</summary>
    internal sealed class LocalFileSession : IFileSession
    {
        public bool IsTransferingFiles { get; set; }

        public string FullPath { get; set; } = string.Empty;

        public object GetHandle() => null;

        public void OpenFile(string path)
        {
        }

        public void Dispose()
        {
        }
    }
}
