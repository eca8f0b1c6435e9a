// Stands in for the remote device that 004_Shell's client connects to over the LAN (TCP, port
// 5936 by default): it listens on 127.0.0.1 only, presents a self-signed TLS certificate, checks
// the session header's password digest, answers the login with its rights and the features it
// serves, and then speaks the client's own frames (FrameReceiver, AesGcmCipher) and records. It
// does the work from its own state: it lists and serves the files of the folder it is given and
// stores uploads there, reports its own processes and memory, kills a process by id, and echoes
// chat.
//
// Other parts of the client add their device-side answers in their own files: a partial
// RemoteDevice implementing one of the hooks below, registering handlers with On(type, handler)
// (and, for the local VPN's second link, setting SecondLinkHandler).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using ZENSATIA.Common;

namespace RemoteDeviceStandIn;

internal delegate void MessageHandler(DeviceLink link, DeviceMessage message);

internal sealed partial class RemoteDevice : IDisposable
{
    public const int DefaultPort = 5936;
    public const int MaxFailedLogins = 5;

    private readonly string _password;
    private readonly TcpListener _listener;
    private readonly Dictionary<ChannelEvent, MessageHandler> _handlers = new();
    private readonly ConcurrentDictionary<string, bool> _sessionKeys = new();
    private readonly List<DeviceLink> _links = new();
    private int _failedLogins;

    public RemoteDevice(string password, string folder, int port = DefaultPort)
    {
        _password = password;
        Folder = Path.GetFullPath(folder);
        _listener = new TcpListener(IPAddress.Loopback, port);
        using (var key = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=RemoteDeviceStandIn", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            Certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }

        AddSessionHandlers();
        AddFileHandlers();
        AddProcessHandlers();
        AddScreenHandlers();
        AddUsbHandlers();
        AddSerialHandlers();
        AddVpnHandlers();
    }

    /// <summary>The folder the device serves; its root is the listing of the empty path.</summary>
    public string Folder { get; }

    public X509Certificate2 Certificate { get; }

    public string Name { get; set; } = "RemoteDeviceStandIn";

    /// <summary>The device software's version (ZENSATIAVersion number 15.0.0.0), sent in the login answer.</summary>
    public long SoftwareVersion { get; set; } = new ZENSATIAVersion(15, 0, 0, 0).ToNumber();

    public byte[] MachineId { get; } = Guid.NewGuid().ToByteArray();

    /// <summary>The device's protocol version, sent in the login answer (the newest the client knows).</summary>
    public uint ProtocolVersion { get; } = 1031;

    /// <summary>The platform the device reports (PlatformID; 4 = Unix, which the client treats as Linux).</summary>
    public PlatformID Platform { get; set; } = Environment.OSVersion.Platform;

    /// <summary>The rights the device grants the logged-in client: every access right (not administration).</summary>
    public Endpoint2 Rights { get; } = Endpoint2.AccessPermissions;

    /// <summary>The features the device serves: files, processes, chat, VPN, USB and serial sharing, screen updates.</summary>
    public ProtocolFlagSet Features { get; } = ProtocolFlagSet.FileTransfer | ProtocolFlagSet.ProcessExecution | ProtocolFlagSet.Chatable
        | ProtocolFlagSet.VPN | ProtocolFlagSet.USBSharing | ProtocolFlagSet.SerialPortSharing | ProtocolFlagSet.DesktopUpdate;

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>
    /// Serves an accepted second link (DeviceConnector.ConnectAsync(port)) for the given port; by
    /// default it forwards the link to 127.0.0.1:port.
    /// </summary>
    public Func<Stream, int, Task> SecondLinkHandler { get; set; } = ForwardAsync;

    public void On(ChannelEvent type, MessageHandler handler)
    {
        _handlers[type] = handler;
    }

    public RemoteDevice Start()
    {
        _listener.Start();
        _ = AcceptLoopAsync();
        return this;
    }

    public void Dispose()
    {
        _listener.Stop();
        DeviceLink[] links;
        lock (_links)
        {
            links = _links.ToArray();
        }

        foreach (var link in links)
        {
            link.Receiver.Disconnect();
        }
    }

    // Hooks for other parts' device-side answers, each implemented in its own file.
    partial void AddScreenHandlers();

    partial void AddUsbHandlers();

    partial void AddSerialHandlers();

    partial void AddVpnHandlers();

    private async Task AcceptLoopAsync()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }

            _ = Task.Run(() => ServeAsync(client));
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        var stream = new SslStream(client.GetStream(), false);
        try
        {
            await stream.AuthenticateAsServerAsync(Certificate);
            var bytes = new byte[ConnectionHeaderSerializer.Serialize(new ConnectionHeaderSerializer.SessionHeader()).Length];
            await stream.ReadExactlyAsync(bytes);
            var header = ConnectionHeaderSerializer.Parse(bytes);
            var port = 0;
            if (header.mode == PacketType.Reconnect)
            {
                var portBytes = new byte[4];
                await stream.ReadExactlyAsync(portBytes);
                port = BitConverter.ToInt32(portBytes, 0);
            }

            var status = Check(header);
            await stream.WriteAsync(BitConverter.GetBytes(status));
            await stream.FlushAsync();
            if (status != ServerConnector.StatusAccepted)
            {
                stream.Dispose();
                return;
            }

            if (header.mode == PacketType.Reconnect)
            {
                await SecondLinkHandler(stream, port);
                return;
            }

            _sessionKeys[Convert.ToBase64String(header.firstBlock)] = true;
            var reply = JsonSerializer.SerializeToUtf8Bytes(CreateLoginReply(), new JsonSerializerOptions { IncludeFields = true });
            await stream.WriteAsync(BitConverter.GetBytes(reply.Length));
            await stream.WriteAsync(reply);
            await stream.FlushAsync();

            var receiver = new FrameReceiver(stream, (IPEndPoint)client.Client.RemoteEndPoint);
            receiver.SetCipher(new AesGcmCipher(ServerConnector.DeriveKey(header.firstBlock, _password)));
            var link = new DeviceLink(this, receiver);
            receiver.FrameReceived += (_, e) => Dispatch(link, e.Message);
            receiver.AddDisconnectedHandler((_, _) =>
            {
                lock (_links)
                {
                    _links.Remove(link);
                }
            });
            lock (_links)
            {
                _links.Add(link);
            }

            receiver.Start();
        }
        catch (Exception exception)
        {
            Console.Error.WriteLine("stand-in device: " + exception.Message);
            stream.Dispose();
        }
    }

    private int Check(ConnectionHeaderSerializer.SessionHeader header)
    {
        if (header.version != ServerConnector.ProtocolVersion)
        {
            return ServerConnector.StatusVersionMismatch;
        }

        if (Volatile.Read(ref _failedLogins) >= MaxFailedLogins)
        {
            return ServerConnector.StatusTooManyAttempts;
        }

        var passwordOk = header.secondBlock.SequenceEqual(new DigestComputer().ComputeHashOfString(_password));
        if (header.mode == PacketType.Reconnect)
        {
            return passwordOk && _sessionKeys.ContainsKey(Convert.ToBase64String(header.firstBlock))
                ? ServerConnector.StatusAccepted
                : ServerConnector.StatusLoginFailed;
        }

        if (!passwordOk)
        {
            Interlocked.Increment(ref _failedLogins);
            return ServerConnector.StatusLoginFailed;
        }

        Volatile.Write(ref _failedLogins, 0);
        return ServerConnector.StatusAccepted;
    }

    private ServerConnector.LoginReply CreateLoginReply()
    {
        return new ServerConnector.LoginReply
        {
            Ack = new Metadata2
            {
                Owner = Rights,
                ChunkSize = ProtocolVersion,
                Mask = (uint)Features,
                Size = SoftwareVersion,
                Limit = (int)Platform,
                Title = IPAddress.Loopback.ToString(),
                Description = IPAddress.Loopback.ToString(),
                Author = IPAddress.Loopback.ToString(),
            },
            KeepAliveTime = 5000,
            ResponseTimeout = 30000,
            ChatParticipants = new List<string> { Name },
        };
    }

    private void Dispatch(DeviceLink link, DeviceMessage message)
    {
        if (_handlers.TryGetValue(message.Header.Event, out var handler))
        {
            handler(link, message);
        }
        else
        {
            Console.Error.WriteLine("stand-in device: no handler for " + message.Header.Event);
        }
    }

    private static async Task ForwardAsync(Stream link, int port)
    {
        using var target = new TcpClient();
        await target.ConnectAsync(IPAddress.Loopback, port);
        var stream = target.GetStream();
        await Task.WhenAny(link.CopyToAsync(stream), stream.CopyToAsync(link));
        link.Dispose();
    }
}

/// <summary>One logged-in client link.</summary>
internal sealed class DeviceLink
{
    public DeviceLink(RemoteDevice device, FrameReceiver receiver)
    {
        Device = device;
        Receiver = receiver;
    }

    public RemoteDevice Device { get; }

    public FrameReceiver Receiver { get; }

    /// <summary>Per-link state other handlers may keep (open transfers …).</summary>
    public ConcurrentDictionary<string, object> State { get; } = new();

    public void Send(ChannelEvent type, object payload)
    {
        Receiver.Send(new byte[16], Device.MachineId, type, payload, SendOptions.None);
    }
}
