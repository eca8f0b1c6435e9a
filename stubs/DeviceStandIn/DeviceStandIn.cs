// Stand-in for the maker's LAN devices (panels and routers) that 005_App's discovery tool finds and
// configures over UDP. It listens on 127.0.0.1 and answers as each of its devices does, in the
// tool's wire format (56-byte header, tagged-value tree body, fragments over 1450 bytes):
// discovery 2001 → one 2002 per device with its identity and adapters; set IP 2003 → the address
// and mask are applied to the named adapter, then 2004; reboot 2005 → the device restarts, 2006.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    public sealed class StandInAdapter
    {
        public string Name = "LAN";
        public byte[] Mac = new byte[6];
        public IPAddress Address = IPAddress.Any;
        public IPAddress Mask = IPAddress.Any;
        public IPAddress Gateway = IPAddress.Any;
        public IPAddress Dns = IPAddress.Any;
        public bool Connected = true;
        /// <summary>Further routes the adapter reports after its own address.</summary>
        public List<(IPAddress Address, IPAddress Mask)> ExtraRoutes = new();
    }

    public sealed class StandInDevice
    {
        public Guid Id = Guid.NewGuid();
        public string SerialNumber = "";
        public ushort ProductModel;
        public byte Vendor;
        public string Manufacturer = "";
        public string Model = "";
        public bool Configurable = true;
        public bool RestartPending;
        public int Restarts;
        public List<StandInAdapter> Adapters = new();
    }

    public sealed class DeviceSegment : IDisposable
    {
        private const int HeaderSize = 56, MaxPacket = 1450;
        private readonly UdpClient socket;
        private readonly CancellationTokenSource stop = new();
        private readonly Task loop;
        private uint messageNumber;

        public IReadOnlyList<StandInDevice> Devices { get; }
        public int Port => ((IPEndPoint)socket.Client.LocalEndPoint!).Port;

        public DeviceSegment(IEnumerable<StandInDevice> devices, int port = 0)
        {
            Devices = devices.ToList();
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            loop = Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (!stop.IsCancellationRequested)
            {
                UdpReceiveResult request;
                try { request = await socket.ReceiveAsync(stop.Token); }
                catch (OperationCanceledException) { return; }
                catch (SocketException) { continue; }
                try { await AnswerAsync(request.Buffer, request.RemoteEndPoint); }
                catch (Exception ex) when (ex is ArgumentException or EndOfStreamException or InvalidCastException) { }
            }
        }

        private async Task AnswerAsync(byte[] packet, IPEndPoint sender)
        {
            var reader = new BinaryReader(new MemoryStream(packet));
            reader.ReadBytes(4);
            var deviceId = new Guid(reader.ReadBytes(16));
            var instanceId = new Guid(reader.ReadBytes(16));
            reader.ReadBytes(4);
            ushort flags = reader.ReadUInt16();
            ushort kind = reader.ReadUInt16();
            reader.ReadBytes(12);
            var body = ReadNode(new BinaryReader(new MemoryStream(packet, HeaderSize, kind)));
            StandInDevice? device = Devices.FirstOrDefault(d => d.Id == deviceId);
            switch (flags)
            {
                case 2001:
                    foreach (StandInDevice each in Devices)
                        await SendAsync(sender, 2002, each.Id, instanceId, Describe(each));
                    break;
                case 2003 when device is not null:
                    await SendAsync(sender, 2004, device.Id, instanceId, new Node(new object[] { SetAddress(device, body) }));
                    break;
                case 2005 when device is not null:
                    device.Restarts++;
                    device.RestartPending = false;
                    await SendAsync(sender, 2006, device.Id, instanceId, new Node(new object[] { (byte)0 }));
                    break;
            }
        }

        /// <summary>Reply code: 1 applied (restart required), 2 refused.</summary>
        private static byte SetAddress(StandInDevice device, Node request)
        {
            StandInAdapter? adapter = device.Adapters.FirstOrDefault(a => a.Name == (string)request.Arguments[0]);
            if (adapter is null || request.Children.Count == 0)
                return 2;
            var mask = new IPAddress((byte[])request.Children[0].Arguments[1]);
            uint bits = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(mask.GetAddressBytes()));
            if ((bits | (bits - 1)) != uint.MaxValue && bits != 0)
                return 2;
            adapter.Address = new IPAddress((byte[])request.Arguments[2]);
            adapter.Mask = mask;
            device.RestartPending = true;
            return 1;
        }

        private static Node Describe(StandInDevice d) => new(
            new object[] { d.Configurable, d.RestartPending, d.ProductModel, d.Vendor, d.SerialNumber, d.Manufacturer, d.Model },
            d.Adapters.Select(a => new Node(
                new object[] { a.Name, a.Mac, true, a.Address.GetAddressBytes(), a.Gateway.GetAddressBytes(), a.Dns.GetAddressBytes(), a.Connected },
                new[] { (a.Address, a.Mask) }.Concat(a.ExtraRoutes)
                    .Select(r => new Node(new object[] { r.Item1.GetAddressBytes(), r.Item2.GetAddressBytes() })).ToList())).ToList());

        /// <summary>Sends one reply, split into fragments of at most 1450 bytes.</summary>
        private async Task SendAsync(IPEndPoint to, ushort flags, Guid deviceId, Guid instanceId, Node body)
        {
            var stream = new MemoryStream();
            WriteNode(new BinaryWriter(stream), body);
            byte[] bytes = stream.ToArray();
            int room = MaxPacket - HeaderSize;
            int count = Math.Max(1, (bytes.Length + room - 1) / room);
            uint number = messageNumber++;
            for (int i = 0; i < count; i++)
            {
                int length = Math.Min(room, bytes.Length - i * room);
                var packet = new MemoryStream();
                var w = new BinaryWriter(packet);
                w.Write((ushort)1); w.Write((ushort)0);
                w.Write(deviceId.ToByteArray()); w.Write(instanceId.ToByteArray());
                w.Write((uint)i); w.Write(flags); w.Write((ushort)length);
                w.Write(number); w.Write((uint)i); w.Write((uint)count);
                w.Write(bytes, i * room, length);
                await socket.SendAsync(packet.ToArray(), (int)packet.Length, to);
            }
        }

        public sealed record Node(IReadOnlyList<object> Arguments, IReadOnlyList<Node>? ChildNodes = null)
        {
            public IReadOnlyList<Node> Children => ChildNodes ?? Array.Empty<Node>();
        }

        private static Node ReadNode(BinaryReader r)
        {
            if (r.BaseStream.Length == 0)
                return new Node(Array.Empty<object>());
            int children = r.ReadUInt16(), count = r.ReadUInt16();
            var arguments = new object[count];
            for (int i = 0; i < count; i++)
            {
                arguments[i] = r.ReadByte() switch
                {
                    1 => r.ReadBoolean(), 2 => r.ReadSByte(), 3 => r.ReadInt16(), 4 => r.ReadInt32(),
                    5 => r.ReadByte(), 6 => r.ReadUInt16(), 7 => r.ReadUInt32(),
                    8 => Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadInt32())),
                    9 => r.ReadBytes(r.ReadInt32()),
                    _ => throw new ArgumentException("unknown tag"),
                };
            }
            var nodes = new List<Node>();
            for (int i = 0; i < children; i++)
                nodes.Add(ReadNode(r));
            return new Node(arguments, nodes);
        }

        private static void WriteNode(BinaryWriter w, Node node)
        {
            w.Write((ushort)node.Children.Count);
            w.Write((ushort)node.Arguments.Count);
            foreach (object value in node.Arguments)
            {
                switch (value)
                {
                    case bool v: w.Write((byte)1); w.Write(v); break;
                    case byte v: w.Write((byte)5); w.Write(v); break;
                    case ushort v: w.Write((byte)6); w.Write(v); break;
                    case string v: w.Write((byte)8); w.Write(v.Length); w.Write(Encoding.Unicode.GetBytes(v)); break;
                    case byte[] v: w.Write((byte)9); w.Write(v.Length); w.Write(v); break;
                    default: throw new ArgumentException("no tag for " + value.GetType());
                }
            }
            foreach (Node child in node.Children)
                WriteNode(w, child);
        }

        public void Dispose()
        {
            stop.Cancel();
            socket.Dispose();
            try { loop.Wait(1000); } catch (AggregateException) { }
        }
    }
}
