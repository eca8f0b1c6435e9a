// Stand-in for the relay (cloud) server that 004_Shell's ConnectionManager connects through: TCP on
// 127.0.0.1 with a self-signed TLS certificate; the client names its target ([int32 length][UTF-8
// target id], answered by an int32 status: 0 known, 1 unknown), then frames follow (the client's
// own FrameReceiver format). A login request (ChannelEvent.ConnectionCommand) carrying a login id
// this relay issued for that target makes the relay log in to the target device (the client's own
// ServerConnector, with the device password it holds) and answer with the login code and the
// device's record (what the device answered at that login); after that, frames pass both ways
// between the client and the device.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CloudStandIn
{
    /// <summary>A device the relay reaches, the password it logs in with, and the licence the cloud holds for it.</summary>
    public sealed record RelayTarget(string Host, int Port, string Password, Devices.LicenseType License = Devices.LicenseType.Undefined);

    public sealed class Relay : IDisposable
    {
        private readonly TcpListener listener = new(IPAddress.Loopback, 0);

        public Relay()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=CloudStandIn", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            Certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
            listener.Start();
            _ = Task.Run(AcceptLoopAsync);
        }

        public X509Certificate2 Certificate { get; }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>The devices by target id.</summary>
        public ConcurrentDictionary<string, RelayTarget> Targets { get; } = new();

        /// <summary>The login ids issued, with the target each one is for.</summary>
        public ConcurrentDictionary<Guid, string> Logins { get; } = new();

        /// <summary>Login requests the relay has answered, and with what.</summary>
        internal ConcurrentQueue<(Guid Login, LoginResponseCode Code)> Answered { get; } = new();

        public void Dispose() => listener.Stop();

        private async Task AcceptLoopAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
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
                var length = new byte[4];
                await stream.ReadExactlyAsync(length);
                var name = new byte[BitConverter.ToInt32(length, 0)];
                await stream.ReadExactlyAsync(name);
                string targetId = Encoding.UTF8.GetString(name);
                bool known = Targets.ContainsKey(targetId);
                await stream.WriteAsync(BitConverter.GetBytes(known ? 0 : 1));
                await stream.FlushAsync();
                if (!known)
                {
                    stream.Dispose();
                    return;
                }

                var link = new FrameReceiver(stream, (IPEndPoint)client.Client.RemoteEndPoint!);
                FrameReceiver? device = null;
                int attempts = 0;
                link.FrameReceived += (_, e) =>
                {
                    DeviceMessage message = e.Message;
                    if (device != null)
                    {
                        device.Send(message.Header.LinkId, message.Header.MachineId, message.Header.Event, message.Body);
                        return;
                    }

                    if (message.Header.Event == ChannelEvent.ConnectionCommand)
                        device = Login(link, targetId, new Guid(message.Header.MachineId), ++attempts);
                };
                link.AddDisconnectedHandler((_, _) => device?.Disconnect());
                link.Start();
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("relay stand-in: " + exception.Message);
                stream.Dispose();
            }
        }

        /// <summary>Logs in to the target device for a client's login request; null when refused.</summary>
        private FrameReceiver? Login(FrameReceiver link, string targetId, Guid login, int attempts)
        {
            var answer = new RelayLoginAnswer { Attempts = attempts, Code = LoginResponseCode.RefusedInvalidLogin };
            FrameReceiver? device = null;
            if (Logins.TryGetValue(login, out var issuedFor) && issuedFor == targetId && Targets.TryGetValue(targetId, out var target))
            {
                var connector = new ServerConnector();
                var address = Dns.GetHostAddresses(target.Host)[0];
                var connected = connector.ConnectAsync(target.Host, address, target.Port).GetAwaiter().GetResult();
                var result = connected is ServerConnector.ConnectResult.SecureConnectResult
                    ? connector.AuthenticateAsync(RandomNumberGenerator.GetBytes(16), target.Password, new CancellationTokenSource(10000).Token).GetAwaiter().GetResult()
                    : null;
                if (result is ServerConnector.AuthResult.AuthSuccessResult success)
                {
                    DeviceConnector.ClientEndpoint endpoint = success.GetSession();
                    device = endpoint.GetChannel();
                    // The device's frames go to the client as they come, addressed by the login id.
                    device.FrameReceived += (_, e) => link.Send(e.Message.Header.LinkId, login.ToByteArray(), e.Message.Header.Event, e.Message.Body);
                    device.AddDisconnectedHandler((_, _) => link.Disconnect());
                    answer.Code = LoginResponseCode.Accepted;
                    // The record holds what the device answered at its login (the fields the
                    // client reads from it) and the address the relay reached it at.
                    Metadata2 ack = endpoint.GetName();
                    answer.Device = new DeviceRecord
                    {
                        Result = ActivationResult.Ok,
                        GuidBytes = login.ToByteArray(),
                        DeviceName = success.ChatParticipants.FirstOrDefault(),
                        PrivateIP = ack.Title,
                        PrivateBridgeIP = ack.Description,
                        PrivateWANIP = ack.Author,
                        PublicIP = address.ToString(),
                        TAP = ack.Version,
                        Flags = ack.Mask,
                        ClientVersion = ack.Size,
                        PermissionMask = ack.Owner,
                        ProtocolVersion = ack.ChunkSize,
                        Host = target.Host,
                        Port = target.Port,
                        LicenseType = target.License,
                        IsOnline = true,
                    };
                }
                else
                {
                    connector.Disconnect();
                    answer.Code = LoginResponseCode.RefusedAuthenticationError;
                    answer.Device = new DeviceRecord { Result = ActivationResult.DeviceNotFound, GuidBytes = login.ToByteArray() };
                }
            }

            Answered.Enqueue((login, answer.Code));
            link.Send(new byte[16], login.ToByteArray(), ChannelEvent.ConnectionCommand, answer);
            return device;
        }
    }
}
