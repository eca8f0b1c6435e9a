using System;
using System.ComponentModel;
using System.Threading;

/// <summary>
/// A VPN connection that never connects: it reports a disconnected, error-free state
/// and ignores connect and disconnect requests.
/// </summary>
internal sealed partial class VpnConnection : Item3, IDisposable, INotifyPropertyChanged
{
    /// <summary>
    /// <i>Holds the value of <see cref="ConnectionProgress"/>.</i>
    /// </summary>
    private int connectionProgress;
    /// <summary>
    /// <i>Holds the value of <see cref="CurrentTapIP"/>.</i>
    /// </summary>
    private string currentTapIP;
    /// <summary>
    /// <i>Holds the value of <see cref="CurrentTapMask"/>.</i>
    /// </summary>
    private string currentTapMask;
    /// <summary>
    /// <i>Holds the value of <see cref="UserTapIP"/>.</i>
    /// </summary>
    private string userTapIP;
    /// <summary>
    /// <i>Holds the value of <see cref="UserTapMask"/>.</i>
    /// </summary>
    private string userTapMask;
    /// <summary>
    /// <i>Holds the value of <see cref="IPAssignmentMode"/>.</i>
    /// </summary>
    private IpAssignmentMode ipAssignmentMode;
    /// <summary>
    /// <i>Holds the value of <see cref="IsVPNReady"/>.</i>
    /// </summary>
    private bool isVpnReady;
    /// <summary>
    /// <i>Holds the value of <see cref="UseVPNPromiscuousMode"/>.</i>
    /// </summary>
    private bool useVpnPromiscuousMode;
    /// <summary>
    /// <i>Handlers registered through <see cref="AddStatusChangedHandler"/>.</i>
    /// </summary>
    private ObjectHandler statusChanged;
    /// <summary>
    /// <i>Handlers registered through <see cref="AddVpnStateChangedHandler"/>.</i>
    /// </summary>
    private StatusListener vpnStateChanged;

    /// <summary>
    /// Gets the current status (state) of this VPN; always the default status.
    /// </summary>
    public VpnStatus vpnStatus
    {
        // The default value stands for every status, since this connection never changes state.
        get { return default; }
    }
    /// <summary>
    /// Indicates whether there is any VPN connection established; always false.
    /// </summary>
    public bool IsVPNConnected
    {
        // Constant false, so callers that wait for a connection must not rely on it ever turning
        // true.
        get { return false; }
    }

    /// <summary>
    /// Indicates whether this machine is connected to this VPN or connecting right now; always false.
    /// </summary>
    public bool IsVPNConnectingOrConnected
    {
        get { return false; }
    }

    /// <summary>
    /// Gets or sets the progress of the connection procedure.
    /// </summary>
    public int ConnectionProgress
    {
        // Stored only; no code shown here raises PropertyChanged when this value changes.
        get
        {
            return connectionProgress;
        }
        set
        {
            connectionProgress = value;
        }
    }

    /// <summary>
    /// Gets the error of the connection; always the default error code.
    /// </summary>
    public ErrorCodeKind ErrorCode
    {
        // Always the default error code, so callers see no error even after a failed request.
        get { return default; }
    }

    /// <summary>
    /// Information about why this machine got disconnected from the VPN.
    /// </summary>
    public OwnedName VpnDisconnection
    {
        get
        {
            // A fresh instance on every read, built from the default reason and an empty text;
            // callers should compare contents, not references.
            return new OwnedName(default(DisconnectReason), string.Empty);
        }
    }

    /// <summary>
    /// The IP address of virtual TAP network adapter of this machine.
    /// </summary>
    public string CurrentTapIP
    {
        get
        {
            return currentTapIP;
        }
        // The TAP address and mask fields are plain storage with no validation; any string,
        // including null, is accepted.
        set
        {
            currentTapIP = value;
        }
    }

    /// <summary>
    /// The network mask of virtual TAP network adapter of this machine.
    /// </summary>
    public string CurrentTapMask
    {
        get
        {
            return currentTapMask;
        }
        set
        {
            currentTapMask = value;
        }
    }

    /// <summary>
    /// The IP address of virtual TAP network adapter an application should use to connect to this machine.
    /// </summary>
    public string UserTapIP
    {
        get
        {
            return userTapIP;
        }
        set
        {
            userTapIP = value;
        }
    }
    /// <summary>
    /// The network mask of virtual TAP network adapter an application should use to connect to this machine.
    /// </summary>
    public string UserTapMask
    {
        get
        {
            return userTapMask;
        }
        set
        {
            userTapMask = value;
        }
    }

    /// <summary>
    /// Indicates IP assignment mode. Can it be auto or some static IP/NET.
    /// </summary>
    public IpAssignmentMode IPAssignmentMode
    {
        get
        {
            return ipAssignmentMode;
        }
        // The assignment mode is stored as given and has no effect on the constant connection
        // state above.
        set
        {
            ipAssignmentMode = value;
        }
    }
    /// <summary>
    /// Gets the transport protocol of this connection; always the default transport.
    /// </summary>
    public TransportKind2 TransportType
    {
        // The default transport is reported no matter how the connection was configured.
        get { return default; }
    }

    /// <summary>
    /// Indicates whether the connection is direct; always false.
    /// </summary>
    public bool IsDirect
    {
        get { return false; }
    }

    /// <summary>
    /// Indicates whether the remote host is in the same network; always false.
    /// </summary>
    public bool IsSameNetwork
    {
        get { return false; }
    }

    /// <summary>
    /// Indicates whether routing rules have been applied; always false.
    /// </summary>
    public bool RoutingRulesApplied
    {
        get { return false; }
    }

    /// <summary>
    /// Whether this VPN has routing rules; always false.
    /// </summary>
    public bool HasRoutingRules
    {
        get { return false; }
    }

    /// <summary>
    /// Indicates whether this VPN is used for a connect action; always true.
    /// </summary>
    public bool IsConnectAction
    {
        // The only flag here that is constantly true, unlike the connection flags around it.
        get { return true; }
    }
    /// <summary>
    /// Indicates whether this VPN is ready to be used.
    /// </summary>
    public bool IsVPNReady
    {
        get
        {
            return isVpnReady;
        }
        // Setting this does not change IsVPNConnected or vpnStatus, which stay constant.
        set
        {
            isVpnReady = value;
        }
    }
    /// <summary>
    /// Indicates whether the VPN should be started in promiscuous mode.
    /// </summary>
    public bool UseVPNPromiscuousMode
    {
        get
        {
            return useVpnPromiscuousMode;
        }
        set
        {
            useVpnPromiscuousMode = value;
        }
    }

    /// <summary>
    /// Returns the status text of this VPN; always <see cref="string.Empty"/>.
    /// </summary>
    public string GetStatusText()
    {
        // An empty string, never null, so callers can display or concatenate it directly.
        return string.Empty;
    }

    /// <summary>
    /// Handles a disconnect request; does nothing.
    /// </summary>
    public void Disconnect()
    {
    }

    /// <summary>
    /// Handles a change of the connection's active state; does nothing.
    /// </summary>
    /// <param name="active">The requested state.</param>
    public void SetConnectionActive(bool active)
    {
    }

    /// <summary>
    /// Handles a routing request; never applies it.
    /// </summary>
    /// <returns>Always <see langword="false"/>.</returns>
    public bool TryApplyRoute(ChannelEvent channelEvent, object state)
    {
        // Returns false without reading either argument, so a null event or state is accepted.
        return false;
    }

    /// <summary>
    /// Nothing to release; registered handlers stay attached after disposal.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Lock-free add: the combined delegate is published only if the field still holds the value it
    /// was built from; otherwise the loop retries with the newer value, so concurrent adds and
    /// removes are never lost.
    /// </summary>
    public void AddStatusChangedHandler(ObjectHandler handler)
    {
        ObjectHandler current = statusChanged;
        ObjectHandler previous;
        do
        {
            previous = current;
            ObjectHandler combined = (ObjectHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref statusChanged, combined, previous);
        }
        while ((object)current != previous);
    }

    /// <summary>
    /// Same compare-and-swap loop as the add; removing a handler that was never added leaves the
    /// list unchanged, and removing the last one leaves null.
    /// </summary>
    public void RemoveStatusChangedHandler(ObjectHandler handler)
    {
        ObjectHandler current = statusChanged;
        ObjectHandler previous;
        do
        {
            previous = current;
            ObjectHandler remaining = (ObjectHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref statusChanged, remaining, previous);
        }
        while ((object)current != previous);
    }

    /// <summary>
    /// Same lock-free pattern as AddStatusChangedHandler, applied to the state listeners.
    /// </summary>
    public void AddVpnStateChangedHandler(StatusListener handler)
    {
        StatusListener current = vpnStateChanged;
        StatusListener previous;
        do
        {
            previous = current;
            StatusListener combined = (StatusListener)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref vpnStateChanged, combined, previous);
        }
        while ((object)current != previous);
    }

    /// <summary>
    /// Removal retries until no other thread changed the field in between.
    /// </summary>
    public void RemoveVpnStateChangedHandler(StatusListener handler)
    {
        StatusListener current = vpnStateChanged;
        StatusListener previous;
        do
        {
            previous = current;
            StatusListener remaining = (StatusListener)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref vpnStateChanged, remaining, previous);
        }
        while ((object)current != previous);
    }

    /// <summary>
    /// This event gets raised when the value of a property changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
}
