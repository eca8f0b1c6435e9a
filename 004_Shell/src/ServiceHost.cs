/// <summary>
/// Builds one instance of each client service in the constructor and exposes each through a
/// read-only property; Session and CurrentTarget are the only settable state. The capability flags
/// return constants, and the Create methods build a new object on each call. PeerLink is built
/// lazily on top of the shared Timers instance.
/// </summary>
internal sealed class ServiceHost : ClientOptions2
{
    private readonly IWorker worker;
    private readonly IJobRunner log;
    private readonly ChannelFactory channels;
    private readonly ILicenseService modes;
    private readonly ClipboardService timers;
    private readonly IFileEntryProvider bus;
    private readonly IPathResolver router;
    private readonly ISessionFactory sinks;
    private readonly ICryptoService crypto;
    private readonly ISessionFactory2 secondarySessions;
    private readonly IMessageSink metrics;
    private ILocalConnectionAware session;
    private IEntryCollection peerLink;
    private string currentTarget;

    public ServiceHost(IWorker worker, string name)
    {
        // The worker is the only argument checked for null; name is passed to NamedValue2
        // unchecked.
        this.worker = worker ?? throw new System.ArgumentNullException(StringDecoder.GetString(1375974223));
        log = new UpdateWindowController();
        channels = new DefaultPolicy();
        modes = new ModeSelector();
        timers = new DeviceSettingsModel();
        bus = new FileEntryFactory();
        router = new TunnelFactory();
        sinks = new DefaultSessionFactory();
        crypto = new RecordStateCodec();
        secondarySessions = new NamedValue2(name);
        metrics = new DeviceInfoMapper();
        // Session starts as a LocalConnectionFilter and can be replaced later through the Session
        // setter.
        session = new LocalConnectionFilter();
    }

    public IWorker Options => worker;

    public ILocalConnectionAware Session
    {
        get => session;
        set => session = value;
    }

    public IJobRunner Log => log;

    public string CurrentTarget
    {
        get => currentTarget;
        set => currentTarget = value;
    }

    public bool AllowsPlayback => true;

    public bool UsesProxy => false;

    public bool RequiresAuth => false;

    public bool AcceptsUpdates => true;

    public bool CanRetry => true;

    public bool LogsTraffic => true;

    public bool IsDiagnostic => true;

    public ChannelFactory Channels => channels;

    public ILicenseService Modes => modes;

    public ClipboardService Timers => timers;

    public IEntryCollection PeerLink
    {
        get
        {
            // The first read creates a TextSyncHandler over the shared timers instance and keeps
            // it, so later reads return the same object; the check and the assignment take no
            // lock.
            IEntryCollection link = peerLink;
            if (link == null)
            {
                TextSyncHandler handler = new TextSyncHandler(timers);
                peerLink = handler;
                link = handler;
            }
            return link;
        }
    }

    /// <summary>
    /// The session argument is not used here; each call returns a new ClientContext.
    /// </summary>
    public DeviceUiFeatures CreateTransport(RemoteDeviceSession session)
    {
        return new ClientContext();
    }

    /// <summary>
    /// Unlike CreateTransport, this method and CreateReceiver pass the session to the object they
    /// create.
    /// </summary>
    public IEditorHost CreateEditorHost(RemoteDeviceSession session)
    {
        return new ArSceneController(session);
    }

    public IFileSession CreateReceiver(RemoteDeviceSession session)
    {
        return new PartnerHost(session);
    }

    public IFileEntryProvider Bus => bus;

    public IPathResolver Router => router;

    public ISessionFactory Sinks => sinks;

    public ICryptoService Crypto => crypto;

    public ISessionFactory2 SecondarySessions => secondarySessions;

    public IMessageSink Metrics => metrics;
}
