using System;
using System.ComponentModel;

/// <summary>
/// A session's VPN initiator (RemoteDeviceSession.VpnInitiator): VpnClient, the full one, or
/// VpnConnection, which never connects.
/// </summary>
internal partial interface Item3 : INotifyPropertyChanged, IDisposable
{
    VpnStatus vpnStatus { get; }

    ErrorCodeKind ErrorCode { get; }

    string UserTapIP { get; set; }

    string UserTapMask { get; set; }

    bool IsConnectAction { get; }

    /// <summary>The VPN's traffic rates.</summary>
    TrafficMonitor qualityData { get; }

    /// <summary>Starts connecting (a VPN-only device connects this way).</summary>
    void Start();

    void ToggleVPN();

    /// <summary>Stops the VPN; userDetected: the link is known to be gone, the peer is not told.</summary>
    void Disconnect(bool userDetected);

    /// <summary>A VPN message from the peer; true when the VPN took it.</summary>
    bool TryHandleEvent(ChannelEvent channelEvent, object data);

    void AddConnectionStateHandler(ObjectHandler handler);

    void RemoveConnectionStateHandler(ObjectHandler handler);
}
