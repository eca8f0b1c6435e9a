// Stand-in for the management web API that 004_Shell's HttpToolClient calls (through the native
// Tools0.dll, whose stand-in is stubs/Tools0): an HTTP server on 127.0.0.1 that answers from its
// own state, under any path the client's API address has. GET api/users/{id} answers the user
// with that id as JSON when the Authorization header carries a registered client id (401
// otherwise, 404 for an unknown user); GET api/ice-servers answers the STUN / TURN servers it
// holds for the audio call; GET {device id}/parameters (RecordClient, authorization "Bearer
// <client id>") answers a registered device's parameters (DeviceInfo2) from its record: its name
// and one sub-device offering a VNC service at the address the record holds (a setting: a host
// and port on this machine).
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Tools.APIClient.Models;

namespace CloudStandIn
{
    public sealed class StandInUser
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Username { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Firstname { get; set; } = string.Empty;
        public string Lastname { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
    }

    public sealed class StandInIceServer
    {
        public string Url { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string Credential { get; set; } = string.Empty;
    }

    /// <summary>A registered device: its name and its sub-device's VNC service (id, address, port).</summary>
    public sealed class StandInDevice
    {
        public string Name { get; set; } = string.Empty;
        public Guid VncServiceId { get; set; } = Guid.NewGuid();
        public string VncHost { get; set; } = string.Empty;
        public int VncPort { get; set; }
    }

    public sealed class ManagementApi : IDisposable
    {
        private readonly HttpListener listener = new();

        public ManagementApi(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public string Url { get; }

        /// <summary>Users by the id the client asks for.</summary>
        public ConcurrentDictionary<string, StandInUser> Users { get; } = new();

        /// <summary>The ICE servers handed to audio calls.</summary>
        public ConcurrentQueue<StandInIceServer> IceServers { get; } = new();

        /// <summary>Registered devices by device id.</summary>
        public ConcurrentDictionary<Guid, StandInDevice> Devices { get; } = new();

        /// <summary>Client ids allowed to call the API.</summary>
        public ConcurrentDictionary<string, bool> Clients { get; } = new();

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                string path = context.Request.Url!.AbsolutePath.Trim('/');
                string? client = context.Request.Headers["Authorization"]?.Replace("Bearer ", string.Empty);
                string[] segments = path.Split('/');
                int status;
                string body = string.Empty;
                if (client == null || !Clients.ContainsKey(client))
                    status = 401;
                else if (context.Request.HttpMethod == "GET" && path.Contains("api/users/") && Users.TryGetValue(path[(path.IndexOf("api/users/") + "api/users/".Length)..], out var user))
                    (status, body) = (200, JsonSerializer.Serialize(user));
                else if (context.Request.HttpMethod == "GET" && path.EndsWith("api/ice-servers"))
                    (status, body) = (200, JsonSerializer.Serialize(IceServers.ToArray()));
                else if (context.Request.HttpMethod == "GET" && segments.Length > 1 && segments[^1] == "parameters"
                    && Guid.TryParse(segments[^2], out Guid id) && Devices.TryGetValue(id, out var device))
                    (status, body) = (200, JsonSerializer.Serialize(Parameters(id, device)));
                else
                    status = 404;

                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        /// <summary>The device's parameters as the client reads them, with its one sub-device.</summary>
        private static DeviceInfo2 Parameters(Guid id, StandInDevice device) => new()
        {
            Name = device.Name,
            Subdevices = new[]
            {
                new DeviceInfo3
                {
                    ID = 1,
                    DeviceID = id,
                    Name = device.Name + " VNC",
                    Address = device.VncHost,
                    Services = new[] { new DeviceEntry { ID = device.VncServiceId, Name = "VNC", Type = (int)ServiceType.VNC, Port = device.VncPort } },
                },
            },
        };

        public void Dispose() => listener.Close();
    }
}
