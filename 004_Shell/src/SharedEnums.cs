using System;

// Enums the 004 files name but that are not in the repo: one type each, with the union of the
// members their callers use.

/// <summary>The message type of a frame sent to or received from the device.</summary>
internal enum ChannelEvent
{
    KeepAlive,
    Disconnect,
    SessionReset,
    PingFromDevice,
    RequestCapabilities,
    ConnectionCommand,
    ChatMessage,
    MultiSessionUpdate,
    ListDirectory,
    RequestRemoteFolderRefresh,
    RequestFiles,
    FileAccess,
    FileChunk,
    FileChunkLegacy,
    FileTransferAnswer,
    SetFileTimes,
    CopyFiles,
    RenameFile,
    RequestRename,
    OpenFile,
    ExecuteFile,
    ExportDeviceLogs,
    TransferDeviceLogs,
    CloseDeviceLogs,
    RequestMemoryInfo,
    RemoteProgramMode,
    ScreenSharingRequest,
    RequestScreenQualityMetric,
    RelaySpeedQualityScreenResolution,
    UsbEnumerateRequest,
    UsbEnumerateResponse,
    UsbMountRequest,
    UsbMountResponse,
    UsbUnmountRequest,
    UsbUnmountResponse,
    SerialPortConfig,
    ConfigureAdapter,
    FirewallRules,
    FirewallMetrics,
    RoutingRules,
    ScreenUpdate,
    ScreenRectUpdate,
    ScreenDisplayChanged,
    ScreenResolutionChanged,
    SessionListResponse,
    ProcessList,
    KillProcess,
    AudioCallOffer,
    AudioCallAnswer,
    AudioCallCandidate,
    AudioCallHangup,
    AudioCallToggle,
}

/// <summary>How a frame is sent: at once, or queued behind the frames before it.</summary>
[Flags]
internal enum SendOptions
{
    None = 0,
    Queued = 1,
}

[Flags]
internal enum PacketFlags
{
    None = 0,
}

/// <summary>The VPN's status: one value under each of the names its callers use.</summary>
internal enum VpnStatus
{
    Stopped,
    Disconnected = Stopped,
    VPN_DISCONNECTED = Stopped,
    Pending,
    InProgress = Pending,
    VpnConnecting = Pending,
    VPN_CONNECTING = Pending,
    Started,
    VpnNetworkReady = Started,
    Connected = Started,
    VPN_CONNECTED = Started,
    Error,
}

internal enum TrafficDirection
{
    Inbound,
    Incoming = Inbound,
    Outbound,
    Send = Outbound,
}

internal enum IpAssignmentMode
{
    Runtime,
    User,
}

namespace Devices
{
    /// <summary>The licence a device holds (DeviceEntry2.Type, RemoteDeviceSession.LicenseType).</summary>
    public enum LicenseType
    {
        Undefined,
        Free,
        Basic,
        BasicDemo,
        Pro,
        ProDemo,
        ProR,
        Pro20,
        UniQloudRuntime,
        UniQloudRuntimeDemo,
        Expired,
        WrongOEM,
    }
}

/// <summary>Where a folder event came from.</summary>
internal enum Sender
{
    FolderRefreshed,
}

public enum ModeKind
{
    Stopped,
    Paused,
    Running,
}

/// <summary>The packet type in a connection header (an int on the wire).</summary>
internal enum PacketType
{
    Login = 1,
    Reconnect = 2,
}
