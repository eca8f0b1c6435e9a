using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

/// <summary>
/// One link to a device: TCP, then TLS (the device's certificate is kept to be checked by the
/// caller), then a 40-byte session header (ConnectionHeaderSerializer: protocol version, login or
/// reconnect, the session key, the MD4 digest of the password) answered by a 4-byte status. After a
/// login the device sends its acknowledgement (JSON, length-prefixed) and frames follow, in
/// AES-256-GCM chunks keyed by SHA-256(session key | password digest).
/// </summary>
internal sealed class ServerConnector
{
    public const int ProtocolVersion = 1015;
    public const int StatusAccepted = 0;
    public const int StatusLoginFailed = 1;
    public const int StatusVersionMismatch = 2;
    public const int StatusTooManyAttempts = 3;

    private TcpClient _tcp;
    private SslStream _stream;
    private FrameReceiver _receiver;

    public async Task<ConnectResult> ConnectAsync(string host, IPAddress address, int port)
    {
        X509Certificate2 certificate = null;
        var errors = SslPolicyErrors.None;
        try
        {
            _tcp = new TcpClient(address.AddressFamily);
            await _tcp.ConnectAsync(address, port);
            _stream = new SslStream(_tcp.GetStream(), false, (_, cert, _, policyErrors) =>
            {
                certificate = cert == null ? null : new X509Certificate2(cert);
                errors = policyErrors;
                return true;
            });
            await _stream.AuthenticateAsClientAsync(host);
        }
        catch (Exception exception)
        {
            Log.Logger.Error(exception, "Connect to " + address + ":" + port + " failed");
            Disconnect();
            return new ConnectResult.HostUnreachable();
        }

        return new ConnectResult.SecureConnectResult(errors == SslPolicyErrors.None, certificate);
    }

    public async Task<AuthResult> AuthenticateAsync(byte[] sessionKey, string password, CancellationToken cancellationToken)
    {
        try
        {
            switch (await SendHeaderAsync(PacketType.Login, sessionKey, password, null, cancellationToken))
            {
                case StatusLoginFailed:
                    return new AuthResult.LoginFailed();
                case StatusVersionMismatch:
                    return new AuthResult.VersionMismatch();
                case StatusTooManyAttempts:
                    return new AuthResult.TooManyAttempts();
            }

            var length = new byte[4];
            await _stream.ReadExactlyAsync(length, cancellationToken);
            var json = new byte[BitConverter.ToInt32(length, 0)];
            await _stream.ReadExactlyAsync(json, cancellationToken);
            var reply = JsonSerializer.Deserialize<LoginReply>(json, new JsonSerializerOptions { IncludeFields = true });

            _receiver = new FrameReceiver(_stream, (IPEndPoint)_tcp.Client.RemoteEndPoint);
            _receiver.SetCipher(new AesGcmCipher(DeriveKey(sessionKey, password)));
            _receiver.Start();
            return new AuthResult.AuthSuccessResult(
                new DeviceConnector.ClientEndpoint(reply.Ack, _receiver, reply.KeepAliveTime, reply.ResponseTimeout),
                reply.ChatParticipants ?? new List<string>());
        }
        catch (OperationCanceledException)
        {
            Disconnect();
            return new AuthResult.TimedOut();
        }
        catch (Exception exception) when (exception is IOException or ObjectDisposedException or JsonException or EndOfStreamException)
        {
            Disconnect();
            return new AuthResult.ConnectionDropped();
        }
    }

    /// <summary>A second link to the device's service on the given port, for the same session.</summary>
    public async Task<AttemptOutcome> ReconnectAsync(int port, byte[] sessionKey, string password, CancellationToken cancellationToken)
    {
        try
        {
            if (await SendHeaderAsync(PacketType.Reconnect, sessionKey, password, port, cancellationToken) != StatusAccepted)
            {
                Disconnect();
                return new AttemptOutcome.AuthRejected();
            }

            return new AttemptOutcome.ConnectedOutcome(_stream);
        }
        catch (OperationCanceledException)
        {
            Disconnect();
            return new AttemptOutcome.AuthTimedOut();
        }
        catch (Exception exception) when (exception is IOException or ObjectDisposedException or EndOfStreamException)
        {
            Disconnect();
            return new AttemptOutcome.AuthAborted();
        }
    }

    public void Disconnect()
    {
        _receiver?.Disconnect();
        _stream?.Dispose();
        _tcp?.Dispose();
    }

    public static byte[] DeriveKey(byte[] sessionKey, string password)
    {
        var digest = new DigestComputer().ComputeHashOfString(password ?? string.Empty);
        var material = new byte[sessionKey.Length + digest.Length];
        sessionKey.CopyTo(material, 0);
        digest.CopyTo(material, sessionKey.Length);
        return SHA256.HashData(material);
    }

    private async Task<int> SendHeaderAsync(PacketType mode, byte[] sessionKey, string password, int? port, CancellationToken cancellationToken)
    {
        var header = ConnectionHeaderSerializer.Serialize(new ConnectionHeaderSerializer.SessionHeader
        {
            version = ProtocolVersion,
            mode = mode,
            firstBlock = sessionKey,
            secondBlock = new DigestComputer().ComputeHashOfString(password ?? string.Empty),
        });
        await _stream.WriteAsync(header, cancellationToken);
        if (port.HasValue)
        {
            await _stream.WriteAsync(BitConverter.GetBytes(port.Value), cancellationToken);
        }

        await _stream.FlushAsync(cancellationToken);
        var status = new byte[4];
        await _stream.ReadExactlyAsync(status, cancellationToken);
        return BitConverter.ToInt32(status, 0);
    }

    /// <summary>The device's answer to an accepted login.</summary>
    internal sealed class LoginReply
    {
        public Metadata2 Ack;
        public int KeepAliveTime;
        public int ResponseTimeout;
        public List<string> ChatParticipants;
    }

    internal abstract record ConnectResult
    {
        internal sealed record HostUnreachable : ConnectResult;

        internal sealed record SecureConnectResult(bool IsSecure, X509Certificate2 Certificate) : ConnectResult
        {
            public bool GetIsSecure() => IsSecure;

            public X509Certificate2 GetCertificate() => Certificate;
        }
    }

    internal abstract record AuthResult
    {
        internal sealed record ConnectionDropped : AuthResult;

        internal sealed record TimedOut : AuthResult;

        internal sealed record LoginFailed : AuthResult;

        internal sealed record VersionMismatch : AuthResult;

        internal sealed record TooManyAttempts : AuthResult;

        internal sealed record AuthSuccessResult(DeviceConnector.ClientEndpoint Session, IReadOnlyCollection<string> ChatParticipants) : AuthResult
        {
            public DeviceConnector.ClientEndpoint GetSession() => Session;
        }
    }

    internal abstract record AttemptOutcome
    {
        internal sealed record AuthRejected : AttemptOutcome;

        internal sealed record AuthTimedOut : AttemptOutcome;

        internal sealed record AuthAborted : AttemptOutcome;

        internal sealed record ConnectedOutcome(Stream Client) : AttemptOutcome
        {
            public Stream GetClient() => Client;
        }
    }
}
