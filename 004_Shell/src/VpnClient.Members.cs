using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// VpnClient's other half: it is made with the session's adapter, device channel and address
/// store, starts its connection loop, and takes the peer's VPN messages (routing rules, firewall
/// metrics, the adapter address it assigns, the flags acknowledgement that starts the transport,
/// and the peer's disconnect).
/// </summary>
internal sealed partial class VpnClient
{
    /// <summary>Sent on the packet link every 5 s; a frame to the null MAC address, which no adapter sends.</summary>
    private static readonly byte[] KeepAlive = new byte[6];

    public VpnClient(RemoteDeviceSession session, IDocumentHost settings, IStreamHost adapter, IDeviceChannel channel, ICryptoService store)
        : base(session, settings, adapter, store)
    {
        this.channel = channel;
        keepAlivePacket = KeepAlive;
        vpnDisconnection = new OwnedName(DisconnectReason.None, string.Empty);
        routingRules = new List<RoutingRuleInfo>();
        statistics = new TrafficMonitor(new ActionRunner());
        connectionStep = ConnectionState.CS0_Stopped;
        channel.AddConnectionHandler(onConnectionEstablished);
        channel.AddConnectionHandler(onPacketLinkEstablished);
        channel.AddErrorHandler(onChannelError);
        connectionThread = new Thread(connectionLoop) { IsBackground = true, Name = nameof(VpnClient) };
        connectionThread.Start();
    }

    public override TrafficMonitor qualityData => statistics;

    /// <summary>The step of the connection procedure (CS4_Connected once packets flow).</summary>
    public ConnectionState Step => CurrentStep;

    public override void Disconnect()
    {
        vpnDisconnection.Reason = DisconnectReason.User;
        SetEnabled(false);
    }

    /// <summary>The packet link closing ends the VPN.</summary>
    private void onPacketLinkEstablished(object sender, ConnectionEventArgs args)
    {
        if (args.Request() is FramedStream framedStream)
        {
            framedStream.AddDisconnectedHandler(onConnectionClosed);
        }
    }

    private void onChannelError(object sender, ItemEventArgs e)
    {
        Serilog.Log.Logger.Error(e.GetStatus() + " " + e.GetMessage());
        errorCode = ErrorCodeKind.ERROR_CONNECTION_FAILED;
        vpnDisconnection.Reason = DisconnectReason.Error;
        vpnDisconnection.Text = e.GetMessage();
        SetEnabled(false);
        CurrentStep = ConnectionState.CS_Failed;
    }

    /// <summary>Frames the session receives while the VPN is being set up.</summary>
    private void OnSessionStatusChanged(object sender, DataEventArgs e)
    {
        TryHandleEvent(e.Message.Header.Event, e.Message);
    }

    public override bool TryHandleEvent(ChannelEvent channelEvent, object data)
    {
        switch (channelEvent)
        {
            case ChannelEvent.RoutingRules:
                routingRules = Read<List<RoutingRuleInfo>>(data) ?? new List<RoutingRuleInfo>();
                routingRulesReceived = true;
                return true;
            case ChannelEvent.FirewallMetrics:
                firewallMetricsReceived = true;
                return true;
            case ChannelEvent.ConfigureAdapter:
                Frame4 reply = Read<Frame4>(data);
                if (reply.Kind != ConnectionKind.VirtualAdapter || reply.Id != port)
                {
                    return false;
                }
                if (reply.Owner == CommandKind.SetIpAddress && string.IsNullOrEmpty(CurrentTapIP))
                {
                    // The peer's address for this adapter; none means the adapter takes one by DHCP.
                    if (string.IsNullOrEmpty(reply.Name))
                    {
                        SetFlag(true);
                    }
                    else
                    {
                        CurrentTapMask = reply.Path;
                        CurrentTapIP = reply.Name;
                    }
                }
                else if (reply.Owner == CommandKind.SetFlags && CurrentStep == ConnectionState.CS33_StartingUp)
                {
                    startTransport();
                    CurrentStep = ConnectionState.CS4_Connected;
                }
                return true;
            case ChannelEvent.ConnectionCommand:
                Frame4 command = Read<Frame4>(data);
                if (command.Owner != CommandKind.Disconnect || command.Kind != ConnectionKind.VirtualAdapter || command.Id != port)
                {
                    return false;
                }
                vpnDisconnection.Reason = DisconnectReason.Peer;
                SetEnabled(true);
                return true;
        }
        return false;
    }

    private static T Read<T>(object data) => data is DeviceMessage message ? message.Read<T>() : (T)data;
}
