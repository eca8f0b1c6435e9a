using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Serilog;

/// <summary>
/// The cloud side of ConnectionManager: the TLS link to the relay named by the start ("host:port"),
/// the window's callbacks, and the sessions of the devices reached through the relay (by login id).
/// The relay hears the target id first ([int32 length][UTF-8], answered by an int32 status, 0 = known),
/// then frames follow; its answer to a login request is a RelayLoginAnswer.
/// </summary>
internal sealed partial class ConnectionManager
{
    private readonly ConcurrentDictionary<Guid, RemoteDeviceSession> devices = new();
    private readonly ConcurrentDictionary<Guid, Callback> deviceHandlers = new();
    private IFileTransferService callbacks;
    private string relayAddress;
    private string targetId;
    private TcpClient relayClient;

    public bool IsLastConnectionInteractive { get; private set; }

    internal void Configure(IFileTransferService callbacks, string relayAddress)
    {
        this.callbacks = callbacks;
        this.relayAddress = relayAddress;
    }

    /// <summary>A device session's receive handler, for the frames the relay brings from that device.</summary>
    internal void AddDeviceHandler(byte[] deviceId, Callback handler)
    {
        deviceHandlers[new Guid(deviceId)] = handler;
    }

    public void Connect(string targetId, bool interactive)
    {
        this.targetId = targetId;
        IsLastConnectionInteractive = interactive;
        _ = Task.Run(ConnectToRelayAsync);
    }

    public void Disconnect(bool interactive)
    {
        _relay?.Disconnect();
        relayClient?.Dispose();
    }

    public void RemoveAllDevices()
    {
        foreach (var device in devices.Values)
        {
            callbacks.RemoveTransfer(device);
            device.Dispose();
        }

        devices.Clear();
        deviceHandlers.Clear();
        Disconnect(IsLastConnectionInteractive);
    }

    /// <summary>The end-of-session comment, to the device's session through the relay.</summary>
    public void SendPairingRequest(byte[] deviceId, int connectionId, string comment)
    {
        SendMessage(deviceId, ChannelEvent.SessionReset, comment, SendOptions.None);
    }

    private async Task ConnectToRelayAsync()
    {
        try
        {
            while (true)
            {
                var separator = relayAddress.LastIndexOf(':');
                string host = relayAddress[..separator];
                var error = ConnectionError.None;
                relayClient = new TcpClient();
                await relayClient.ConnectAsync(host, int.Parse(relayAddress[(separator + 1)..]));
                var stream = new SslStream(relayClient.GetStream(), false, (_, _, _, errors) =>
                {
                    error = errors == SslPolicyErrors.None ? ConnectionError.None
                        : errors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors) ? ConnectionError.VerifyCertificateChainFailed
                        : ConnectionError.InvalidCertificate;
                    return true;
                });
                await stream.AuthenticateAsClientAsync(host);
                switch (callbacks.CreateTransfer(error))
                {
                    case HandlerResult.RejectCertificate:
                        Disconnect(IsLastConnectionInteractive);
                        return;
                    case HandlerResult.AcceptCertificate:
                        // The window dropped the link before it asked; connect again.
                        continue;
                }

                byte[] name = Encoding.UTF8.GetBytes(targetId);
                await stream.WriteAsync(BitConverter.GetBytes(name.Length));
                await stream.WriteAsync(name);
                await stream.FlushAsync();
                var status = new byte[4];
                await stream.ReadExactlyAsync(status);
                if (BitConverter.ToInt32(status, 0) != 0)
                {
                    Disconnect(IsLastConnectionInteractive);
                    callbacks.ValidateTransfer(new DeviceRecord { Result = ActivationResult.DeviceNotFound });
                    return;
                }

                var relay = new FrameReceiver(stream, (IPEndPoint)relayClient.Client.RemoteEndPoint);
                relay.FrameReceived += OnRelayFrame;
                SetRelay(relay);
                relay.Start();
                callbacks.PauseTransfer();
                return;
            }
        }
        catch (Exception exception)
        {
            Log.Logger.Error(exception, "Relay connection to " + relayAddress + " failed");
            Disconnect(IsLastConnectionInteractive);
            callbacks.ValidateTransfer(new DeviceRecord { Result = ActivationResult.TemporaryError });
        }
    }

    private void OnRelayFrame(object sender, DataEventArgs e)
    {
        var id = new Guid(e.Message.Header.MachineId);
        if (deviceHandlers.TryGetValue(id, out var handler))
        {
            handler(sender, e);
            return;
        }

        if (e.Message.Header.Event != ChannelEvent.ConnectionCommand)
            return;

        var answer = e.Message.Read<RelayLoginAnswer>();
        callbacks.RetryTransfer(answer.Code, answer.Attempts);
        if (answer.Code != LoginResponseCode.Accepted && answer.Code != LoginResponseCode.AcceptedAnonymous)
            return;

        if (answer.Device.Result != ActivationResult.Ok)
        {
            callbacks.ValidateTransfer(answer.Device);
            return;
        }

        RemoteDeviceSession resolved = callbacks.ResolveTransfer(answer.Device);
        if (resolved == null)
            return;

        // The relay's link is the session's link; with it the session is connected.
        devices[id] = resolved;
        resolved.SetLink((FrameReceiver)sender);
        resolved.DeviceConnectionStatus = Shell.ConnectionStatus.Connected;
    }
}
