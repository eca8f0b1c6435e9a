using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Serilog;
using Shell;
using Devices;

internal sealed partial class RemoteDeviceSession : IRemoteSession, IDisposable, INotifyPropertyChanged, IFileBrowserNode
{
    private readonly ClientOptions2 context;
    private readonly DeviceUiFeatures uiFeatures;
    private readonly IEditorHost remoteFeatures;
    private readonly IFileSession localSystemBehaviour;
    private readonly ClipboardService clipboardProvider;
    private readonly IEntryCollection clipboardSynchronizer;
    private readonly Stopwatch roundTripTimeWatch;
    private readonly DeviceRequestChannel processManager;
    private readonly ConnectionManager connectionManager;
    private readonly IDocumentHost documentHost;
    private readonly MessageBus messageRouter = new();
    private readonly AliasMap folderAliases = new();

    private event Action? Connected;
    private event Action? Disconnected;
    private event Callback? StatusChanged;
    private event ShutdownHandler? ConnectionStarted;
    private event ShutdownHandler? ConnectionStopped;
    private event RefreshHandler? FileTransferChanged;

    private string selectedRelayServerAddress;
    private DateTime selectedRelayAddressExpiry = DateTime.MinValue;
    private Lock sessionLock = new Lock();
    private P2PSession p2pSession;
    private Item3 vpnInitiator;
    private string systemTemporaryDirectory;
    private bool enableMemoryPolling;
    private bool isP2PConnected;
    private NetworkStatistics localQuality = new NetworkStatistics();
    private NetworkStatistics remoteQuality = new NetworkStatistics();
    private NetworkStatistics.QualityLevel overallConnectionQuality = NetworkStatistics.QualityLevel.Unknown;
    private uint protocolFlags;
    private long clientVersion;
    private uint protocolVersion;
    private bool isDisposed;
    public bool useCompression;
    public Guid sessionGuid = Guid.Empty;
    private ObservableCollection<string> chatParticipants;
    private string chatLogArchive;
    private bool isChatLogVisible;
    public static uint defaultEncoding = 2;
    public uint remoteDesktopEncoding = defaultEncoding;
    private byte[] deviceID;
    private int connectionID;
    private bool connectionEndCommentEnabled;
    private int id;
    private LicenseType feq;
    private string anonymousID;
    private string anonymousPassword;
    private uint availableMemoryMB;
    private uint totalMemoryMB;
    private uint availableDiskMB;
    private uint totalDiskMB;
    private string cpuName;
    private string osInfo;
    private string computerName;
    private string publicIP;
    private string privateIP;
    public uint[] vpnIPLongs;
    private string privateBridgeIP;
    private int tap;
    private uint[] tapUniqueIPAddresses = new uint[1];
    private string tapIP;
    private string tapMask;
    private string privateWANIP;
    public string reachableIP;
    private string nonReachableIP;
    private bool isOwn;
    private string deviceName;
    private ConnectionStatus deviceConnectionStatus;
    private Thread pollingThread;
    private int lastMemoryPollTick;
    private bool isPolling;
    private long roundTripTime;
    public int lastResponseTick;
    private int lastSentKeepAliveMessageTime;
    private Tools.DeviceInfo deviceInfo;
    private ObservableCollection<string> recentPaths;
    private string fileExchangeLog;
    private string fullPath;
    private FileItem selectedFile;
    private ObservableCollection<FileItem> folderItems = new ObservableCollection<FileItem>();
    private List<FileItem> selectedFiles;
    private bool isNavigating;
    private AutoResetEvent transferSignal = new AutoResetEvent(false);
    private IFileBrowserNode partnerControl;
    private string logicalPath;
    private int acknowledgedPackets;
    private int sentPackets;
    private InsertPosition lastTransferResult;
    private long resumeOffset;
    private TransferAnswer transferAnswer;
    private BinaryWriter receiveWriter;
    private List<FileTransferEntry> filesToTransfer;
    private bool isTransferingFiles;
    private bool isTransferingDeviceLogs;
    private bool isExportingDeviceLogs;
    private string transferFilesDestination;
    private int currentFileTransferProgress;
    private string currentTransferPath;
    private string currentFileTransferName;
    internal CompletionSource<bool> exportDeviceLogsSource = new CompletionSource<bool>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
    internal CompletionSource<StatusResult> deviceLogsSource = new CompletionSource<StatusResult>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);

    public RemoteDeviceSession(Tools.DeviceInfo di, ConnectionManager sp, IDocumentHost host, int connectionID, ClientOptions2 ctx)
        : this(di, host, ctx)
	{
        ConnectionID = connectionID;
        ConnectionEndCommentEnabled = false;
        remoteDesktopEncoding = sp.RemoteDesktopEncoding;
		connectionManager = sp;
		sp.AddDeviceHandler(deviceID, Receiver_FrameReceived);
		if (ctx.GetNetworkMonitor().IsLocalConnectionEnabled())
			if (!ctx.IsServerApplicationInstance())
				remoteFeatures.OpenWith(this, sp);
		VpnInitiator = ctx.GetPlatformLogicFactory().CreateVpnInitiatorLogic(this, host,
			ctx.GetSettingsManager().CreateRemoteAccessSettingsManager(ctx.GetLocalDeviceId()),
			ctx.GetVpnSettingsFactory().CreateVpnSettingsManager(this, sp, ctx.GetLocalDeviceId()),
			ctx.CreateApplicationSettings());
		p2pSession = new P2PSession(this, sp);
		ctx.ReceiveDeviceParameters(di);
		host.Open(this);
	}

	public RemoteDeviceSession(Tools.DeviceInfo di, IEnumerable<string> partnerIDs, FrameReceiver receiver, IDocumentHost host, ClientInfo clientInfo, ClientOptions2 ctx)
		: this(di, host, ctx)
    {
		var chatParticipants = new ObservableCollection<string>();
		foreach (var p in partnerIDs)
			chatParticipants.Add(p);
		ChatParticipants = chatParticipants;
        receiver.FrameReceived += new Callback(Receiver_FrameReceived);
        VpnInitiator = ctx.GetPlatformLogicFactory().CreateVpnInitiatorLogic(this, host,
            ctx.GetSettingsManager().CreateRemoteAccessSettingsManager(ctx.GetLocalDeviceId()),
            ctx.GetVpnSettingsFactory().CreateLocalVpnSettingsManager(this, clientInfo, ctx.GetLocalDeviceId()),
            ctx.CreateApplicationSettings());
        host.Open(this);
    }

    private RemoteDeviceSession(Tools.DeviceInfo di, IDocumentHost host, ClientOptions2 ctx)
    {
        context = ctx;
        clipboardProvider = ctx.GetClipboardService();
        clipboardSynchronizer = ctx.GetClipboardSynchronizer();
        uiFeatures = ctx.CreateUiFeatures(this);
        remoteFeatures = ctx.CreateRemoteFeatures(this);
        processManager = new DeviceRequestChannel(this);
        deviceInfo = di;
        lastResponseTick = PlatformHelper.GetTickCount();
        lastSentKeepAliveMessageTime = PlatformHelper.GetTickCountMinusDay();
        lastMemoryPollTick = PlatformHelper.GetTickCountMinusDay();
        remoteFeatures.Initialize();
        IsOwn = di.IsOwn;
        deviceID = di.GUID;
        ID = di.ID;
        DeviceName = di.Name;
        PublicIP = di.PublicIP;
        PrivateIP = di.PrivateIP;
        PrivateBridgeIP = di.PrivateBridgeIP;
        PrivateWANIP = di.PrivateWANIP;
        ReachableIP = di.ReachableIP;
        NonReachableIP = di.NonReachableIP;
        TAP = di.TAP;
        AnonymousID = di.AnonymousID;
        AnonymousPassword = di.AnonymousPassword;
        ClientVersion = di.ClientVersion;
        ProtocolVersion = di.ProtocolVersion;
        ProtocolFlags = di.ProtocolFlags;
        LicenseType = GetLicenseType(di);
        documentHost = host;
        localSystemBehaviour = ctx.CreateFileSession(this);
        if (ctx.IsUiInstance())
        {
            di.PropertyChanged += new PropertyChangedEventHandler(DeviceInfo_PropertyChanged);
            remoteFeatures.Save(this);
            remoteFeatures.Open(this);
        }
        pollingThread = new Thread(new ThreadStart(PollLoop)) { IsBackground = true };
        isPolling = true;
        pollingThread.Start();
        roundTripTimeWatch = new Stopwatch();
    }

    public IItemProvider ProcessManager => processManager;

    public ClientOptions2 PlatformContext => context;

    public IEditorHost RemoteFeatures => remoteFeatures;

    public IFileSession LocalSystemBehaviour => localSystemBehaviour;

    public DeviceUiFeatures UIFeatures => uiFeatures;

    public ClipboardService ClipboardProvider => clipboardProvider;

    public IEntryCollection ClipboardSyncronizer => clipboardSynchronizer;

    public EventHubBase MessageRouter => messageRouter;

    bool IRemoteSession.IsConnected()
    {
        return IsDeviceConnected;
    }

    public void OnConnected(Action handler)
    {
        Connected += handler;
    }

    public void OnDisconnected(Action handler)
    {
        Connected -= handler;
    }

    public void OnError(Action handler)
    {
        Disconnected += handler;
    }

    public void RemoveErrorHandler(Action handler)
    {
        Disconnected -= handler;
    }

    private void Receiver_FrameReceived(object? sender, DataEventArgs e)
    {
        SetPartnerNotification(e.JsonMessage);
    }

    private void DeviceInfo_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
        switch (e.PropertyName)
        {
            case nameof(ClientVersion):
                ClientVersion = DeviceInfo.ClientVersion;
                break;
            case nameof(ProtocolFlags):
                ProtocolFlags = DeviceInfo.ProtocolFlags;
                break;
            case "GUID":
                deviceID = DeviceInfo.GUID;
                break;
            case "Name":
                DeviceName = DeviceInfo.Name;
                break;
            case nameof(PublicIP):
                PublicIP = DeviceInfo.PublicIP;
                break;
            case nameof(PrivateIP):
                PrivateIP = DeviceInfo.PrivateIP;
                break;
            case nameof(PrivateBridgeIP):
                PrivateBridgeIP = DeviceInfo.PrivateBridgeIP;
                break;
            case nameof(PrivateWANIP):
                PrivateWANIP = DeviceInfo.PrivateWANIP;
                break;
            case nameof(ReachableIP):
                ReachableIP = DeviceInfo.ReachableIP;
                break;
            case nameof(NonReachableIP):
                NonReachableIP = DeviceInfo.NonReachableIP;
                break;
            case nameof(TAP):
                TAP = DeviceInfo.TAP;
                break;
        }
	}

	public ConnectionManager ServerProtocol { get { return connectionManager; } }

    public string SelectedRelayServerAddress
    {
        get => selectedRelayServerAddress;
        set
        {
            selectedRelayServerAddress = value; selectedRelayAddressExpiry = value == null ? DateTime.MinValue : (DateTime.UtcNow + TimeSpan.FromMinutes(5));
        }
    }

    public bool IsSelectedRelayAddressFresh()
    {
        if (SelectedRelayServerAddress != null)
        {
            return selectedRelayAddressExpiry > DateTime.UtcNow;
        }
        return false;
    }

    public Item3 VpnInitiator
    {
		get => vpnInitiator;
        set
        {
            vpnInitiator = value;
            RaisePropertyChanged(nameof(VpnInitiator));
        }
	}

    /// <summary>
    /// Indicates whether the device can send files
    /// </summary>
    public bool CanSend => DeviceInfo.IsRemoteAccessFileWrite;

    /// <summary>
    /// Indicates whether the device can receive files
    /// </summary>
    public bool CanReceive => DeviceInfo.IsRemoteAccessFileRead;

    public bool CanWrite => DeviceInfo.IsRemoteAccessFileWrite;
    public bool CanRead => DeviceInfo.IsRemoteAccessFileRead;

    public bool IsExecuteRemoteProgramButtonVisible
    {
        get
        {
            if (context.GetDeviceConnectionCapability().IsLocalConnection())
            {
                return DeviceInfo.IsRemoteAccessSystem && !DeviceInfo.IsLinux;
            }
            else
            {
                if (!DeviceInfo.IsLinux)
                {
                    return DeviceInfo.IsRemoteAccessSystem;
                }
                return DeviceInfo.IsRemoteAccessSystem && !DeviceInfo.IsFirmwareZero;
            }
        }
    }
    public bool IsExecuteRemoteProgramButtonEnabled
    {
        get
        {
            return !IsFileTransferLimitedBySecurityRestriction();
        }
    }
    private bool IsFileTransferLimitedBySecurityRestriction()
    {
        var info = DeviceInfo;
        if (info is null)
        {
            return false;
        }
        return info.IsFileTransferLimitedBySecurityRestriction;
    }

	public void AddStatusChangedHandler(Callback handler)
	{
		StatusChanged += handler;
	}

	public void RemoveStatusChangedHandler(Callback handler)
	{
		StatusChanged -= handler;
	}

	public void AddConnectionStartedHandler(ShutdownHandler handler)
	{
		ConnectionStarted += handler;
	}

	public void RemoveConnectionStartedHandler(ShutdownHandler handler)
	{
		ConnectionStarted -= handler;
	}

	public void AddConnectionStoppedHandler(ShutdownHandler handler)
	{
		ConnectionStopped += handler;
	}

	public void RemoveConnectionStoppedHandler(ShutdownHandler handler)
	{
		ConnectionStopped -= handler;
	}

	public void AddFileTransferChangedHandler(RefreshHandler handler)
	{
		FileTransferChanged += handler;
	}

	public void RemoveFileTransferChangedHandler(RefreshHandler handler)
	{
		FileTransferChanged -= handler;
	}

	public string SystemTemporaryDirectory
	{
		get => systemTemporaryDirectory;
        private set
        {
            systemTemporaryDirectory = value;
        }
    }

	public bool EnableMemoryPolling
	{
		get => enableMemoryPolling;
        set => enableMemoryPolling = value;
	}

	public bool IsP2PConnected
	{
		get => isP2PConnected;
        set
        {
            if (isP2PConnected == value)
            {
                return;
            }
            isP2PConnected = value;
            RaisePropertyChanged(nameof(IsP2PConnected));
        }
    }

	public NetworkStatistics LocalQuality => localQuality;
	public NetworkStatistics RemoteQuality => remoteQuality;
	public NetworkStatistics.QualityLevel OverallConnectionQuality
	{
		get => overallConnectionQuality;
        set
        {
            if (overallConnectionQuality != value)
            {
                overallConnectionQuality = value;
                RaisePropertyChanged(nameof(OverallConnectionQuality));
            }
        }
    }

	public bool CanVPN
	{
		get => deviceInfo?.CanVPN ?? false;
	}

	public bool CanVirtualSerial
    {
        get => context.IsRemoteConnection() && deviceInfo?.SupportsSerial == true && context.IsSerialClientInstance();
    }

	public bool SupportsRemoteUSB
    {
		get => context.IsRemoteConnection() && deviceInfo?.SupportsUSB == true;
	}

	public bool IsDeviceOperatingSystemSupportingUSB
    {
		get => context.IsRemoteConnection() && deviceInfo?.IsDeviceOperatingSystemSupportingUSB == true;
	}

	public FamilyKind SystemFamily
	{
		get => deviceInfo.SystemFamily;
	}

	public bool IsRouter
    {
        get => deviceInfo.IsRouter;
    }

	public uint ProtocolFlags
    {
        get => protocolFlags;
        set
        {
			protocolFlags = value;
			RaisePropertyChanged(nameof(ProtocolFlags));
		}
    }

	public long ClientVersion
    {
        get => clientVersion;
        private set
        {
			clientVersion = value;
		}
    }

	public uint ProtocolVersion
    {
        get => protocolVersion;
		private set
		{
			protocolVersion = value;
		}
	}

	public bool ShowChatParticipants => ProtocolVersion >= 1015u;

	public ObservableCollection<string> ChatParticipants
    {
        get => chatParticipants;
		private set
        {
            if (chatParticipants == value)
            {
                return;
            }
			chatParticipants = value;
			RaisePropertyChanged(nameof(ChatParticipants));
		}
	}

	public string ChatLogArchive
    {
        get => chatLogArchive;
		set
		{
			chatLogArchive = value;
		}
	}

	public bool IsChatLogVisible
    {
        get => isChatLogVisible;
		set
		{
			isChatLogVisible = value;
		}
	}

	public void RequestDeviceInfoUpdate()
    {
        OptionFlags request = new()
        {
            HasClientLocalQualityMetricsHistory = true,
            IsClientLocalQualityMetricsHistoryComplete = true,
            SupportedEncodingFlags = remoteDesktopEncoding,
        };
        Send(ChannelEvent.RequestScreenQualityMetric, request);
    }

	public byte[] DeviceID
    {
        get => deviceID;
    }

	public int ConnectionID
	{
		get => connectionID;
        set
        {
            connectionID = value;
        }
	}

	public bool ConnectionEndCommentEnabled
    {
        get => connectionEndCommentEnabled;
        set => connectionEndCommentEnabled = value;
	}

	public int ID
	{
		get => id;
        set
        {
            id = value;
        }
	}

    public bool IsBehindSameLAN
    {
        get
        {
            if (context.IsServiceInstance())
            {
                return connectionManager?.PublicIP == PublicIP;
            }
            if (!PlatformContext.GetCommandHandler().IsLocalConnection)
            {
                return connectionManager?.PublicIP == PublicIP;
            }
            return true;
        }
    }

	public LicenseType LicenseType
	{
		get => feq;
        set
        {
            feq = value;
	        RaisePropertyChanged(nameof(LicenseType));
        }
	}

	public bool IsPro
	{
		get
		{
			if (feq == LicenseType.Pro)
			{
				return true;
			}
			if (feq == LicenseType.ProR)
			{
				return true;
			}
			if (feq == LicenseType.ProDemo)
			{
				return true;
			}
			if (feq == LicenseType.Pro20)
			{
				return true;
			}
			return IsBehindSameLAN;
		}
	}

	public string EditableName
	{
		get => DeviceName;
	}

	internal void ExecuteFile(string value, string parameters)
	{
        ExecuteFileArgs args = new()
        {
            FilePath = value,
            Arguments = parameters
        };
		Send(ChannelEvent.ExecuteFile, args);
	}

	public bool TryOpenFile(string Path, string currentDirectory)
	{
        if (CanExecuteFile(Path))
		{
			PathPair paths = new()
			{
				Source = Path,
				Target = currentDirectory
			};
            Send(ChannelEvent.OpenFile, paths);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Anonymous connection ID
	/// </summary>
	public string AnonymousID
    {
        get => anonymousID;
        set
        {
			anonymousID = value;
		}
    }
	/// <summary>
	/// Anonymous connection password
	/// </summary>
	public string AnonymousPassword
    {
        get => anonymousPassword;
        set
        {
			anonymousPassword = value;
		}
    }

	public uint AvailableMemoryMB
    {
        get => availableMemoryMB;
        set
        {
			availableMemoryMB = value;
			RaisePropertyChanged(nameof(AvailableMemoryMB));
		}
    }

	public uint TotalMemoryMB
    {
        get => totalMemoryMB;
        set
        {
			totalMemoryMB = value;
			RaisePropertyChanged(nameof(TotalMemoryMB));
		}
    }

	public uint AvailableDiskMB
    {
        get => availableDiskMB;
        set
        {
			availableDiskMB = value;
			RaisePropertyChanged(nameof(AvailableDiskMB));
		}
    }

	public uint TotalDiskMB
    {
        get => totalDiskMB;
        set
        {
			totalDiskMB = value;
			RaisePropertyChanged(nameof(TotalDiskMB));
		}
    }

	public string CPUName
	{
		get => cpuName;
        set
        {
            cpuName = value;
			RaisePropertyChanged(nameof(CPUName));
		}
	}

	public string OSInfo
    {
        get => osInfo;
        set
        {
			osInfo = value;
			RaisePropertyChanged(nameof(OSInfo));
		}
    }

	public string ComputerName
	{
		get => computerName;
        set
        {
			computerName = value;
			RaisePropertyChanged(nameof(ComputerName));
		}
	}

	public string PublicIP
    {
        get => publicIP;
        set
        {
			publicIP = value;
			RaisePropertyChanged(nameof(PublicIP));
		}
    }

	public bool ArePublicIPsVisible => !PlatformContext.GetCommandHandler().IsLocalConnection;

	public string PrivateIP
    {
        get => privateIP;
        set
        {
			privateIP = value;
			RaisePropertyChanged(nameof(PrivateIP));
			RaisePropertyChanged(nameof(ReachableIP));
			RaisePropertyChanged(nameof(NonReachableIP));
		}
    }

	public string PrivateBridgeIP
	{
		get => privateBridgeIP;
        set
        {
			privateBridgeIP = value;
			string[] addrs = PrivateBridgeIP.Split(';', StringSplitOptions.None);
			vpnIPLongs = new uint[addrs.Length];
			for (int i = 0; i < addrs.Length; i++)
			{
				string[] addr = addrs[i].Split('|', StringSplitOptions.None);
                vpnIPLongs[i] = IpAddressUtil.ToUInt32(addr[0]);
			}

			RaisePropertyChanged(nameof(PrivateBridgeIP));
			RaisePropertyChanged(nameof(ReachableIP));
			RaisePropertyChanged(nameof(NonReachableIP));
		}
	}

    public uint[] IPLongsForVPN => TAP == 1 ? tapUniqueIPAddresses : vpnIPLongs;

	public int TAP
	{
		get => tap;
		set
		{
			tap = value;
		}
	}

    public string TAPIP
    {
        get => tapIP;
        set
        {
            tapIP = value;
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    tapUniqueIPAddresses = [IpAddressUtil.ToUInt32(tapIP)];
                }
                catch (Exception)
                {
                }
            }
            RaisePropertyChanged(nameof(SupportMultipleUserTapIPs));
		}
    }
	public string TAPMask
    {
        get => tapMask;
        set
        {
			tapMask = value;
		}
    }

    public string PrivateWANIP
	{
		get => privateWANIP;
		set
		{
			privateWANIP = value;
			RaisePropertyChanged(nameof(PrivateWANIP));
			RaisePropertyChanged(nameof(ReachableIP));
			RaisePropertyChanged(nameof(NonReachableIP));
		}
	}

    public string ReachableIP
    {
        get => reachableIP;
        set
        {
			reachableIP = value;
			RaisePropertyChanged(nameof(ReachableIP));
		}
    }

	public string NonReachableIP
    {
        get => nonReachableIP;
        set
        {
			nonReachableIP = value;
			RaisePropertyChanged(nameof(NonReachableIP));
		}
    }

	public bool SupportMultipleUserTapIPs
	{
		get
		{
			if (TAP == 1)
			{
				return false;
			}
            return ClientVersion >= ZensatiaVersions.Version4_0_0_14;
		}
	}

	public bool IsOwn
    {
        get => isOwn;
        set
        {
			isOwn = value;
	        RaisePropertyChanged(nameof(IsOwn));
	        RaisePropertyChanged(nameof(IsUnregistered));
        }
    }

	public bool IsUnregistered => !IsOwn;

	public string DeviceName
	{
		get => deviceName;
        set
        {
			deviceName = value;
			RaisePropertyChanged(nameof(DeviceName));
		}
	}

	public ConnectionStatus DeviceConnectionStatus
    {
        get => deviceConnectionStatus;
        set
        {
            if (deviceConnectionStatus == value)
			{
                return;
			}
            if (deviceConnectionStatus == ConnectionStatus.Disconnected)
            {
                HandleConnecting();
            }
			deviceConnectionStatus = value;
            switch (deviceConnectionStatus)
            {
                case ConnectionStatus.Disconnected:
                    OnDisconnected();
                    if (CanVPN && VpnInitiator.vpnStatus != default)
                    {
                        VpnInitiator.Disconnect(true);
                    }
                    if (CanVirtualSerial)
                    {
                        remoteFeatures.Refresh();
                    }
                    break;
                case ConnectionStatus.Connected:
                    if (!PlatformContext.GetCommandHandler().IsLocalConnection)
                    {
                        lock (sessionLock)
                        {
                            p2pSession?.Connect();
                        }
                    }
                    OnConnected();
					break;
            }
			RaisePropertyChanged(StringDecoder.GetString(1375940154));
			RaisePropertyChanged(nameof(IsDeviceConnected));
			RaisePropertyChanged(nameof(IsDeviceDisconnected));
			RaisePropertyChanged(nameof(IsDeviceWaiting));
		}
	}

	public bool IsDeviceConnected => DeviceConnectionStatus == ConnectionStatus.Connected;

	public bool IsDeviceDisconnected => DeviceConnectionStatus == ConnectionStatus.Disconnected;

	public bool IsDeviceWaiting => DeviceConnectionStatus == ConnectionStatus.Waiting;

	public ICommand ToggleARAppSceneModeCommand { get => remoteFeatures.ToggleARAppSceneModeCommand; }

    public void RequestRename(string name)
    {
        Tag tag = new()
        {
            Value = name
        };
        Send(ChannelEvent.RequestRename, tag, SendOptions.Queued);
    }

    public void EnableRemoteProgramMode()
    {
        Flag2 mode = new()
        {
            Value = true,
        };
        Send(ChannelEvent.RemoteProgramMode, mode);
    }

    public void DisableRemoteProgramMode()
    {
        Flag2 mode = new()
        {
            Value = false,
        };
        Send(ChannelEvent.RemoteProgramMode, mode);
    }

    private void PollLoop()
    {
        while (isPolling)
        {
            Thread.Sleep(100);
            CheckPeerTimeouts();
            int now = PlatformHelper.GetTickCount();
            if (EnableMemoryPolling)
            {
                if (now - lastMemoryPollTick > 10000)
                {
                    lastMemoryPollTick = now;
                    RequestMemoryUpdate();
                }
            }
        }
        pollingThread = null;
    }

    public long RoundTripTime
    {
        get => roundTripTime;
        set
        {
            roundTripTime = value;
            RaisePropertyChanged(StringDecoder.GetString(1375940260));
        }
    }

    public void CheckPeerTimeouts()
	{
        int now = PlatformHelper.GetTickCount();
		if (IsDeviceConnected || IsDeviceWaiting)
		{
            if (now - lastResponseTick > deviceInfo.PeerResponseTimeout)
			{
                Log.Logger.Information("Connection loss noticed from device:" + DeviceName);
				DeviceConnectionStatus = ConnectionStatus.Disconnected;
				IsP2PConnected = false;
			}
            else if (deviceInfo.PeerToPeerKeepAliveTime > 0 && now - lastSentKeepAliveMessageTime > deviceInfo.PeerToPeerKeepAliveTime)
			{
				lastSentKeepAliveMessageTime = PlatformHelper.GetTickCount();
				roundTripTimeWatch.Restart();
                Send(ChannelEvent.PingFromDevice, null);
			}
		}
	}

	private void HandleConnecting()
	{
		lastResponseTick = PlatformHelper.GetTickCount();
	}

    private void ReleaseResources()
	{
		FileTransferChanged?.Invoke();
        if (isDisposed)
		{
            return;
		}
        remoteFeatures.Undo();
        isPolling = false;

		while (pollingThread != null)
		{
			Thread.Sleep(10);
		}
        CancelTransfers();
        receiveWriter?.Close();
        receiveWriter = null;
        transferSignal?.Close();
        transferSignal = null;
        localSystemBehaviour?.Dispose();
        SendDisconnectNotice();
        VpnInitiator.Dispose();
        lock (sessionLock)
        {
            p2pSession?.Dispose();
            p2pSession = null;
        }
        isDisposed = true;
    }

	public void Dispose()
	{
		ReleaseResources();
		GC.SuppressFinalize(this);
	}

	public DeviceConnectionMode vpnMode
	{
		get
		{
			if (IsPro)
			{
				if (TAP == 1)
				{
					return DeviceConnectionMode.TAP;
				}
				if (!string.IsNullOrEmpty(PrivateBridgeIP))
				{
					return DeviceConnectionMode.Bridge;
				}
				if (TAP != 1)
				{
					return DeviceConnectionMode.NTAP;
				}
				return DeviceConnectionMode.TAP;
			}
			if (!string.IsNullOrEmpty(PrivateBridgeIP))
			{
				return DeviceConnectionMode.NTAP;
			}
			if (TAP != 0)
			{
				return DeviceConnectionMode.TAP;
			}
			return DeviceConnectionMode.NTAP;
		}
	}

	public Tools.DeviceInfo DeviceInfo => this.deviceInfo;

	public void CreateRemoteFolder(string folder)
	{
		if (!string.IsNullOrEmpty(FullPath))
        {
            RemoteFileInfo message = new()
            {
                Kind = TransferChunkFlags.Begin,
                IsDirectory = true,
                FullPath = FullPath,
                Name = folder,
            };
            SendFileChunk(message);
            RefreshFolderListing(FullPath);
        }
	}

	public void RequestKeepAlive()
	{
        if (documentHost.IsDirty())
        {
            Send(ChannelEvent.KeepAlive, null);
        }
	}

	public void RefreshDeviceState()
	{
        lastResponseTick = PlatformHelper.GetTickCount();
        connectionManager.SendLoginRequest(DeviceID, AnonymousID, AnonymousPassword, useCompression);
	}

	public void SendDisconnectNotice()
	{
		if (IsDeviceConnected || IsDeviceWaiting)
		{
            if (context.IsServiceInstance())
            {
                Buffer22 deviceId = new() { Bytes = DeviceID };
                Send(ChannelEvent.Disconnect, deviceId, PacketFlags.None, default);
            }
            else
            {
                PlatformContext.GetCommandHandler().TryRelayCommand(ChannelEvent.Disconnect, null);
            }
			DeviceConnectionStatus = ConnectionStatus.Disconnected;
		}
	}

	public void OnDisconnected()
	{
        ConnectionStopped?.Invoke();
		Disconnected?.Invoke();
		CancelTransfers();
		SelectedRelayServerAddress = null;
    }

	public void OnConnected()
	{
        ConnectionStarted?.Invoke();
		Connected?.Invoke();
		Send(ChannelEvent.RelaySpeedQualityScreenResolution, null);
		Send(ChannelEvent.RequestCapabilities, null);
        if (!context.IsServiceInstance())
        {
            NavigateTo(string.Empty);
        }
	}

	public void ResetVpnState()
	{
        documentHost.Detach();
	}

	public void RefreshFolderListing(string folder)
	{
        TextHolder listing = new()
        {
            Text2 = folder
        };
        Send(ChannelEvent.ListDirectory, listing);
	}

	public void Send(ChannelEvent message, object payload, PacketFlags flags, SendOptions options)
	{
        if (flags == PacketFlags.None)
        {
            connectionManager.SendMessage(deviceID, message, payload, options);
            return;
        }
        Send(message, payload, options);
	}

	public void Send(ChannelEvent message, object payload, SendOptions options = default)
	{
        if (PlatformContext.GetCommandHandler().TryRelayCommand(message, payload))
        {
            return;
        }
        SendDirect(message, payload, options);
	}

	public void RequestFolderRefresh()
	{
        Send(ChannelEvent.RequestRemoteFolderRefresh, null);
	}

	public void SendFileAccessFlag(bool enabled)
	{
        FlagHolder flag = new()
        {
            Value = enabled
        };
        Send(ChannelEvent.FileAccess, flag);
	}

	private void SendDirect(ChannelEvent message, object payload, SendOptions options)
	{
        bool sendViaServer = false;
        lock (sessionLock)
        {
            if (p2pSession != null && p2pSession.IsActive())
            {
                p2pSession.TrySendMessage(message, payload, options);
            }
            else
            {
                sendViaServer = true;
            }
        }
        if (sendViaServer)
        {
            connectionManager.SendMessage(deviceID, message, payload, options);
        }
	}

	public void ResetTemporaryDirectory()
	{
        SystemTemporaryDirectory = string.Empty;
        Send(ChannelEvent.RequestRemoteFolderRefresh, null);
	}

	private List<FileItem> RegenerateDynamicFolderPaths(List<StampRecord> list, string opDir)
	{
        if (list == null || null == opDir)
		{
            return new List<FileItem>();
		}
		List<FileItem> newList = [];
		foreach (StampRecord info in list)
		{
			if (string.IsNullOrEmpty(info.Name))
			{
				continue;
			}
            string[] vals = info.Name.Split('|', StringSplitOptions.None);
			(string fileName, string displayName) = vals.Length == 2 ? (vals[1], vals[0]) : (info.Name, info.Name);
			FileItem item = new()
			{
				Name = fileName,
				DisplayName = displayName,
				Size = info.Size,
				IsFolder = info.IsFolder,
				DateModified = info.Modified
			};
			if (item.DateModified == DateTime.MinValue)
			{
				item.DateModified = null;
			}
            newList.Add(item);
        }
        newList.Sort(new FileSystemItemComparer(FileSystemItemComparer.SortKey.Name, 1));
		if (!string.IsNullOrEmpty(FullPath))
		{
            newList.Insert(0, new FileItem()
			{
				Name = StringDecoder.GetString(1375939932),
				DisplayName = StringDecoder.GetString(1375939932),
				Size = 0L,
				IsFolder = true
			});
		}
		return newList;
	}

	private void RefreshFolderContents(List<StampRecord> list, string opDir)
	{
        List<FileItem> newList = RegenerateDynamicFolderPaths(list, opDir);
        if (newList.Count == 0)
		{
			return;
		}
		if (this.FullPath == opDir)
		{
			if (opDir == string.Empty)
			{
                folderAliases.Clear();
				foreach (var di in newList.Where(df => df.DisplayName != df.Name))
				{
					folderAliases.AddAlias(di.DisplayName, di.Name);
				}
			}
            FolderItems.Clear();
            newList.ForEach(AddListFilesToCollection);
        }

        uiFeatures.GetFileManagerEventHandler()?.Invoke(Sender.FolderRefreshed, null);
	}

	public void RequestCloseDeviceLogs()
	{
        Send(ChannelEvent.CloseDeviceLogs, null);
	}

	public void RequestMemoryUpdate()
	{
        Send(ChannelEvent.RequestMemoryInfo, null);
	}

	private static LicenseType GetLicenseType(Tools.DeviceInfo di)
	{
        DeviceEntry2 license = di.LicensesList.FirstOrDefault(l => LicenseUtilities.IsSupportedLicense(l.Type));
        if (license == null)
        {
            return LicenseType.Undefined;
        }
        return license.Type;
	}

	private bool CanExecuteFile(string fileName)
	{
        if (DeviceInfo.IsLinux)
        {
            if (context.GetDeviceConnectionCapability().IsLocalConnection())
            {
                return false;
            }
            return !deviceInfo.IsFirmwareZero;
        }
		return fileName.Contains(StringDecoder.GetString(1375939870), StringComparison.InvariantCultureIgnoreCase) || fileName.Contains(StringDecoder.GetString(1375939877), StringComparison.InvariantCultureIgnoreCase) || fileName.Contains(StringDecoder.GetString(1375939880), StringComparison.InvariantCultureIgnoreCase);
	}

	private static void SetFileSystemFullTimeInfo(TimestampedLabel ft)
	{
        if (Directory.Exists(ft.Title))
        {
            Directory.SetCreationTime(ft.Title, ft.Created);
            Directory.SetLastAccessTime(ft.Title, ft.Expires);
            Directory.SetLastWriteTime(ft.Title, ft.Modified);
        }
        else if (File.Exists(ft.Title))
        {
            File.SetCreationTime(ft.Title, ft.Created);
            File.SetLastAccessTime(ft.Title, ft.Expires);
            File.SetLastWriteTime(ft.Title, ft.Modified);
        }
        else
        {
            Log.Logger.Warning("SetFileSystemFullTimeInfo:No file system object matching {filepath)", ft.Title);
        }
    }

	public void RequestVpnRestart()
	{
        VpnInitiator.Disconnect(true);
	}

	public void RecreateApkSession()
	{
        p2pSession.Dispose();
        p2pSession = new P2PSession(this, connectionManager);
	}

	internal void RaisePropertyChanged(string propertyName)
	{
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	private void RaisePropertiesChanged(string[] propertyNames)
	{
        foreach (string propertyName in propertyNames)
        {
            RaisePropertyChanged(propertyName);
        }
	}

    public event PropertyChangedEventHandler? PropertyChanged;

    public IFileBrowserNode PartnerControl
    {
        get => partnerControl;
        set => partnerControl = value;
    }

    public string FileExchangeLog
    {
        get => fileExchangeLog;
        set
        {
            if (fileExchangeLog != value)
            {
                fileExchangeLog = value;
                RaisePropertyChanged(StringDecoder.GetString(1375939465));
            }
        }
    }

    public ObservableCollection<FileItem> FolderItems
    {
        get => folderItems;
        set
        {
            folderItems = value;
            RaisePropertyChanged(StringDecoder.GetString(1375939491));
        }
    }

    public string FullPath
    {
        get => fullPath;
        set
        {
            if (value != fullPath)
            {
                if (!isNavigating)
                {
                    NavigateTo(value);
                }
                else
                {
                    fullPath = value;
                }
                RaisePropertyChanged(StringDecoder.GetString(1375939505));
            }
        }
    }

    public string LogicalPath
    {
        get => logicalPath;
        set
        {
            if (value != logicalPath)
            {
                logicalPath = value;
                RaisePropertyChanged(StringDecoder.GetString(1375939136));
            }
        }
    }

    public void NavigateTo(string path)
    {
        if (isNavigating)
        {
            return;
        }
        isNavigating = true;
        LogicalPath = MapLogicalPath(path, fullPath, logicalPath);
        FullPath = folderAliases.Resolve(path);
        if (!string.IsNullOrEmpty(LogicalPath))
        {
            if (!RecentPaths.Contains(LogicalPath))
            {
                RecentPaths.Add(LogicalPath);
            }
        }
        if (!context.IsServiceInstance() && FolderItems.Count != 0)
        {
            context.GetDispatcher().BeginInvoke(new Action(FolderItems.Clear));
        }
        RefreshFolderListing(fullPath);
        isNavigating = false;
    }

    private static string MapLogicalPath(string path, string currentFullPath, string currentLogicalPath)
    {
        if (string.IsNullOrEmpty(currentFullPath) || !path.StartsWith(currentFullPath, StringComparison.Ordinal))
        {
            return path;
        }
        return currentLogicalPath + path.Substring(currentFullPath.Length);
    }

    public void NavigateUp()
    {
        NavigateTo(fullPath);
    }

    public void NavigateBack()
    {
        if (!string.IsNullOrEmpty(LogicalPath))
        {
            string parent = GetParentPath(LogicalPath);
            NavigateTo(parent);
        }
    }

    private static string GetParentPath(string path)
    {
        string result = path;
        bool isRooted = false;
        if (result.StartsWith('\\'))
        {
            isRooted = true;
        }
        if (result.Substring(result.Length - 1) == StringDecoder.GetString(1375941733))
        {
            result = result.Substring(0, result.Length - 1);
        }
        if (result.Contains('\\', StringComparison.CurrentCulture))
        {
            result = result.Substring(0, result.LastIndexOf('\\'));
        }
        else
        {
            result = string.Empty;
        }
        if (result.Length == 2)
        {
            result += StringDecoder.GetString(1375941733);
        }
        if (result.Length == 0 & isRooted && path.Length > 1)
        {
            result += StringDecoder.GetString(1375941733);
        }
        return result;
    }

    public ObservableCollection<string> RecentPaths
    {
        get
        {
            if (recentPaths == null)
            {
                recentPaths = new ObservableCollection<string>();
            }
            return recentPaths;
        }
    }

    public List<FileItem> SelectedFiles
    {
        get => selectedFiles;
        set
        {
            selectedFiles = value;
            RaisePropertyChanged(StringDecoder.GetString(1375939166));
        }
    }

    public FileItem SelectedFile
    {
        get => selectedFile;
        set
        {
            if (SelectedFile != value)
            {
                selectedFile = value;
                RaisePropertyChanged(StringDecoder.GetString(1375939176));
            }
        }
    }

    public bool IsRenameEnabled
    {
        get
        {
            if (SelectedFiles == null)
            {
                return true;
            }
            return SelectedFiles.Count <= 1;
        }
    }

    public bool CanExecuteSelectedFile
    {
        get
        {
            if (string.IsNullOrEmpty(FullPath) || SelectedFiles == null || SelectedFiles.Count != 1)
            {
                return false;
            }
            if (!SelectedFiles[0].IsFolder)
            {
                return CanExecuteFile(SelectedFiles[0].Name);
            }
            return false;
        }
    }

    public void SetSelectedFilesFromList(IList items)
    {
        if (context.IsServiceInstance())
        {
            return;
        }
        context.GetDispatcher().BeginInvoke(() =>
        {
            List<FileItem> files = new List<FileItem>();
            foreach (FileItem item in items)
            {
                files.Add(item);
            }
            SelectedFiles = files;
            RaisePropertyChanged(StringDecoder.GetString(1375936614));
            RaisePropertyChanged(StringDecoder.GetString(1375936635));
        });
    }

	public bool TryExecuteSelectedFile(string parms)
    {
        bool b = !IsFileTransferLimitedBySecurityRestriction() && CanExecuteSelectedFile;
        if (b)
		{
			string path = string.Concat(FullPath, StringDecoder.GetString(1375941733), SelectedFiles[0].Name);
            ExecuteFile(path, parms);
		}
		return b;
	}

    public bool IsRemote => true;

    private void AddListFilesToCollection(FileItem file)
    {
        ObservableCollection<FileItem> dynamicCollection = FolderItems;
        FileItem elem = file;
        dynamicCollection.Add(elem);
    }
}
