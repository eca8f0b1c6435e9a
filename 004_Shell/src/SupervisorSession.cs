/*
 * Device channel that reaches a remote device through a supervisor relay. Open builds a
 * RelayConnector and re-raises its connection and status events, with this session as sender, to
 * handlers registered through the Add/Remove methods. IsEnabled reports whether the device shares
 * the supervisor's public IP and has a private bridge subnet that is also present on a local IPv4
 * adapter. SetMode tears the relay down and can tell the remote side to disconnect, while Reset
 * asks the supervisor to reset this device's session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

internal abstract class SupervisorSession : IDeviceChannel
{
    private event EventHandler<ConnectionEventArgs> connectionEstablished;
    private event EventHandler<ItemEventArgs> errorRaised;
    protected readonly RemoteDeviceSession transport;
    protected readonly ConnectionManager supervisor;
    protected readonly string hostName;
    private RelayConnector relay;

    protected SupervisorSession(RemoteDeviceSession transport, ConnectionManager supervisor, string hostName)
    {
        this.transport = transport;
        this.supervisor = supervisor;
        this.hostName = hostName;
    }

    public abstract bool IsConnected();

    public abstract void Close();

    public byte[] ReadData()
    {
        return supervisor.SupervisorID;
    }

    public bool IsBusy()
    {
        // Always reports busy, whatever the relay state.
        return true;
    }

    public string GetStatus()
    {
        return hostName;
    }

    public bool IsEnabled()
    {
        // The supervisor null check must run first because the comparison reads
        // supervisor.PublicIP. A device behind a different public IP is never enabled.
        if (supervisor == null || !transport.PublicIP.Equals(supervisor.PublicIP))
        {
            return false;
        }
        if (!string.IsNullOrEmpty(transport.PrivateBridgeIP))
        {
            return MatchesBridge(transport.PrivateBridgeIP);
        }
        return false;
    }

    private static bool MatchesBridge(string bridges)
    {
        if (string.IsNullOrEmpty(bridges))
        {
            return false;
        }
        List<AdapterScanner.IPv4Entry> localAddresses = AdapterScanner.GetIPv4Addresses(false, false);
        foreach (string entry in bridges.Split(';', StringSplitOptions.None))
        {
            string[] parts = entry.Split('|', StringSplitOptions.None);
            string addressText = parts[0];
            string maskText = parts.Length > 1 ? parts[1] : StringDecoder.GetString(1375975405);
            int address = BitConverter.ToInt32(IPAddress.Parse(addressText).GetAddressBytes(), 0);
            int mask = BitConverter.ToInt32(IPAddress.Parse(maskText).GetAddressBytes(), 0);
            if (localAddresses.Any(local => (address & mask) == (local.Address & local.Mask)))
            {
                return true;
            }
        }
        return false;
    }

    public void AddConnectionHandler(EventHandler<ConnectionEventArgs> handler)
    {
        connectionEstablished += handler;
    }

    public void RemoveConnectionHandler(EventHandler<ConnectionEventArgs> handler)
    {
        connectionEstablished -= handler;
    }

    public void AddErrorHandler(EventHandler<ItemEventArgs> handler)
    {
        errorRaised += handler;
    }

    public void RemoveErrorHandler(EventHandler<ItemEventArgs> handler)
    {
        errorRaised -= handler;
    }

    /// <summary>
    /// SetMode disposes the connector created here and clears the field.
    /// </summary>
    public void Open()
    {
        relay = new RelayConnector(transport, ConnectionKind.Relay, supervisor);
        relay.ConnectionEstablished += OnConnectionEstablished;
        relay.StatusChanged += OnStatusChanged;
        relay.RequestStart();
    }

    private void OnConnectionEstablished(object sender, RelayConnector.ConnectionEventArgs e)
    {
        IConnection connection = e.Connection;
        connectionEstablished?.Invoke(this, new ConnectionEventArgs(TransportKind2.Relay, connection, e.SessionId, null));
    }

    private void OnStatusChanged(object sender, RelayConnector.StatusChangedEventArgs e)
    {
        errorRaised?.Invoke(this, new ItemEventArgs(e.GetStatus(), e.GetMessage()));
    }

    /// <summary>
    /// Goes through the supervisor rather than the transport, and identifies the session by the
    /// device's ID.
    /// </summary>
    public void Reset()
    {
        ByteHolder holder = default(ByteHolder);
        holder.Bytes = transport.DeviceID;
        supervisor.SendMessage(null, ChannelEvent.SessionReset, holder, SendOptions.None);
    }

    public void SendCommand(ChannelEvent channelEvent, object data)
    {
        transport.Send(channelEvent, data, PacketFlags.None, SendOptions.None);
    }

    /// <summary>
    /// Local teardown happens first. When keepRelay is false, a Disconnect frame for relay
    /// connection id is then sent over the transport.
    /// </summary>
    public void SetMode(bool keepRelay, int id)
    {
        relay?.Dispose();
        relay = null;
        if (!keepRelay)
        {
            Frame4 frame = default(Frame4);
            frame.Id = id;
            frame.Kind = ConnectionKind.Relay;
            frame.Owner = CommandKind.Disconnect;
            SendCommand(ChannelEvent.ConnectionCommand, frame);
        }
    }
}
