// Stand-in for the maker's routers that 003_LegacyRouterConfigurator finds and configures over the
// LAN. It listens on 127.0.0.1 and answers as one router does, in the discovery tool's wire format
// (56-byte header, tagged-value tree body, fragments over 1450 bytes, both ways): discovery 2001 checks the
// user name and password hash and answers 2002 with the router's identity; each Get request is
// answered (code + 1) from the router's own configuration, each Set request is applied to it and
// acknowledged (status 0); reboot 2005 restarts it (sessions end), 2006. A client that has not
// logged in (or, below protocol version 1004, sends wrong credentials with a request) gets status 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RouterStandIn
{
    public sealed class Node
    {
        public List<object> Values;
        public List<Node> Children;

        public Node(IEnumerable<object> values, params Node[] children)
        {
            Values = values.ToList();
            Children = children.ToList();
        }
    }

    public sealed class EthernetInterface
    {
        public byte[] Mac = new byte[6];
        public bool Dhcp;
        public string Gateway = "", Dns1 = "", Dns2 = "";
        /// <summary>Address and mask pairs, as dotted text.</summary>
        public List<string> Addresses = new();
    }

    public sealed class StandInRouter : IDisposable
    {
        private const int HeaderSize = 56, MaxPacket = 1450;
        private const ushort Discovery = 2001, Reboot = 2005, GetEthernet = 2019, SetEthernet = 2021, GetRouting = 2035,
            SetModem = 2041, SetDnat = 2047, GetTime = 2049, SetTime = 2051, SetPassword_ = 2053, SetAccessServer = 2055, SetCertificate = 2057;
        /// <summary>The Get requests of the sections and the Set requests (each its Get code + 2).</summary>
        private static readonly ushort[] Gets = { 2007, 2011, 2015, 2019, 2023, 2027, 2031, 2035, 2039, 2043, 2045, 2049 };
        private static readonly ushort[] Sets = { 2009, 2013, 2017, 2021, 2025, 2029, 2033, 2037, 2041, 2047, 2051 };
        private readonly UdpClient socket;
        private readonly CancellationTokenSource stop = new();
        private readonly Task loop;
        private readonly HashSet<Guid> sessions = new();
        private readonly HashSet<(Guid, uint, ushort)> seen = new();
        private readonly Dictionary<(Guid, uint), byte[][]> fragments = new();
        private readonly Dictionary<string, string> users = new();
        private TimeSpan clockOffset;
        private uint messageNumber;

        public Guid Id = Guid.NewGuid();
        /// <summary>The protocol version the router speaks (the header's version; 1004 and up keep a session).</summary>
        public ushort ProtocolVersion = 1011;
        public uint FirmwareVersion = Pack(1, 6, 0), SystemVersion = Pack(1, 6, 0), PlatformVersion = Pack(1, 0, 0);
        public string Name = "Router-1", Description = "Stand-in router", HmiVersion = "2.1.0.0", AdditionalInfo = "";
        public byte HardwareId = 1, Model;
        /// <summary>Optional features (CapabilityFlags): VPN server and Internet sharing.</summary>
        public uint Capabilities = 64 | 128;
        public ushort SystemFamily;
        public List<byte[]> Macs = new() { new byte[] { 2, 0, 0, 0, 0, 1 } };
        public Dictionary<string, EthernetInterface> Interfaces = new();
        /// <summary>Every other section: its Get code → the reply's values after the status, and its children.</summary>
        public Dictionary<ushort, Node> Sections = new()
        {
            [2007] = new Node(new object[] { (byte)0, (byte)1, (ushort)0, "router-1", false, false, true }, Proxy()),
            [2015] = new Node(new object[] { (byte)0, (byte)1, (ushort)0 }, Proxy()),
            [2011] = new Node(new object[0], new Node(new object[0], new Node(new object[] { "X1", (byte)0 }, new Node(new object[] { (byte)2, (byte)126 })))),
            [2027] = new Node(new object[] { true, false, false }, new Node(new object[0])),
            [2031] = new Node(new object[] { false }, new Node(new object[0])),
            // The LAN as the configurator names it (a hidden string: its stand-in "s" + key).
            [GetRouting] = new Node(new object[] { true }, new Node(new object[0], Route("s452214476", "10.10.0.0", "255.255.0.0"))),
            [2045] = new Node(new object[0], new Node(new object[0])),
            [GetTime] = new Node(new object[] { (ushort)0, "1", 0, "", false, false, false }),
        };
        public int RefusedLogins, Reboots;
        public List<ushort> Received = new();
        public byte[] AccessBlob, ServerCertificate;
        public List<string> AccessServers = new();

        public int Port => ((IPEndPoint)socket.Client.LocalEndPoint!).Port;

        public StandInRouter(int port = 0)
        {
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            loop = Task.Run(ServeAsync);
        }

        public static uint Pack(uint major, uint minor, uint build) => major << 24 | minor << 16 | build;

        private static Node Proxy() => new Node(new object[] { "none", "", "", "", "" });

        public static Node Route(string adapter, string address, string mask) =>
            new Node(new object[] { adapter, IPAddress.Parse(address).GetAddressBytes(), IPAddress.Parse(mask).GetAddressBytes() });

        /// <summary>The static routes: interface, address, mask.</summary>
        public IEnumerable<(string, string, string)> Routes => Sections[GetRouting].Children[0].Children
            .Select(r => ((string)r.Values[0], new IPAddress((byte[])r.Values[1]).ToString(), new IPAddress((byte[])r.Values[2]).ToString()));

        /// <summary>The router keeps a user's password as its SHA-256 (lower-case hex), as clients send it.</summary>
        public void SetPassword(string user, string password) =>
            users[user] = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password))).ToLowerInvariant();

        public EthernetInterface AddInterface(string name, byte[] mac, bool dhcp, params string[] addresses)
        {
            var adapter = new EthernetInterface { Mac = mac, Dhcp = dhcp, Addresses = addresses.ToList() };
            lock (sessions) Interfaces[name] = adapter;
            return adapter;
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
                catch (Exception ex) when (ex is ArgumentException or EndOfStreamException or InvalidCastException or IndexOutOfRangeException or FormatException) { }
            }
        }

        private async Task AnswerAsync(byte[] packet, IPEndPoint sender)
        {
            var reader = new BinaryReader(new MemoryStream(packet));
            reader.ReadBytes(4);
            var target = new Guid(reader.ReadBytes(16));
            var client = new Guid(reader.ReadBytes(16));
            uint frame = reader.ReadUInt32();
            ushort code = reader.ReadUInt16();
            ushort kind = reader.ReadUInt16();
            uint number = reader.ReadUInt32(), index = reader.ReadUInt32(), count = reader.ReadUInt32();
            byte[] part = packet.AsSpan(HeaderSize, kind).ToArray();
            Node reply;
            lock (sessions)
            {
                // The client sends each request through every interface it has: one copy is answered.
                if (!seen.Add((client, frame, code)) || (code != Discovery && target != Id))
                    return;
                if (count > 1)
                {
                    // A long request comes in fragments (message number, index, count): it is answered once all are in.
                    byte[][] parts = fragments.TryGetValue((client, number), out byte[][]? kept) ? kept : fragments[(client, number)] = new byte[count][];
                    parts[index] = part;
                    if (parts.Any(p => p == null))
                        return;
                    fragments.Remove((client, number));
                    part = parts.SelectMany(p => p).ToArray();
                }
                var body = part.Length == 0 ? new Node(new object[0]) : ReadNode(new BinaryReader(new MemoryStream(part)));
                Received.Add(code);
                reply = Handle(code, client, body);
            }
            await SendAsync(sender, (ushort)(code + 1), client, reply);
        }

        private bool LoggedIn(List<object> values) =>
            values.Count >= 2 && values[0] is string user && users.TryGetValue(user, out string? hash) && hash == values[1] as string;

        private Node Handle(ushort code, Guid client, Node body)
        {
            if (code == Discovery)
            {
                if (!LoggedIn(body.Values))
                {
                    RefusedLogins++;
                    return new Node(new object[] { (ushort)1 });
                }
                sessions.Add(client);
                return new Node(new object[] { (ushort)0, FirmwareVersion, SystemVersion, Name, HardwareId, Capabilities, PlatformVersion, true, Description, Model, HmiVersion,
                    $"{SystemVersion >> 24}.{(SystemVersion >> 16) & 0xFF}.{SystemVersion & 0xFFFF}", $"{PlatformVersion >> 24}.{(PlatformVersion >> 16) & 0xFF}.{PlatformVersion & 0xFFFF}", AdditionalInfo, SystemFamily },
                    new Node(Macs.Cast<object>()));
            }
            // Below 1004 every request starts with the credentials; from 1004 on the login opened a session.
            if (ProtocolVersion < 1004 ? !LoggedIn(body.Values) : !sessions.Contains(client))
                return new Node(new object[] { (ushort)1 });
            if (ProtocolVersion < 1004)
                body.Values.RemoveRange(0, 2);
            List<object> v = body.Values;
            switch (code)
            {
                case Reboot:
                    Reboots++;
                    sessions.Clear();
                    return Status(0);
                case GetEthernet or SetEthernet when !Interfaces.ContainsKey((string)v[0]):
                    return Status(2);
                case GetEthernet:
                    EthernetInterface a = Interfaces[(string)v[0]];
                    return new Node(new object[] { (ushort)0, v[0], a.Mac, a.Dhcp, a.Gateway, a.Dns1, a.Dns2 }, new Node(a.Addresses));
                case SetEthernet:
                    a = Interfaces[(string)v[0]];
                    (a.Dhcp, a.Gateway, a.Dns1, a.Dns2) = ((bool)v[1], (string)v[2], (string)v[3], (string)v[4]);
                    a.Addresses = body.Children[0].Values.Cast<string>().ToList();
                    return new Node(new object[] { (ushort)0, v[0] });
                case GetTime:
                    DateTime now = DateTime.Now + clockOffset;
                    return new Node(new object[] { (ushort)0, (ushort)now.Year, (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second }
                        .Concat(Sections[GetTime].Values));
                case SetTime:
                    // Date and time come as text, seconds not at all.
                    clockOffset = new DateTime(int.Parse((string)v[0]), int.Parse((string)v[1]), int.Parse((string)v[2]), int.Parse((string)v[3]), int.Parse((string)v[4]), 0) - DateTime.Now;
                    Sections[GetTime] = new Node(new object[] { ushort.Parse((string)v[5]), Text((bool)v[6]) }.Concat(v.Skip(7)));
                    return Status(0);
                case SetPassword_:
                    users[(string)v[1]] = (string)v[0];
                    return Status(0);
                case SetAccessServer:
                    AccessBlob = (byte[])v[0];
                    AccessServers = body.Children[0].Values.Cast<string>().ToList();
                    return Status(0);
                case SetCertificate:
                    ServerCertificate = (byte[])body.Children[0].Children[0].Values[1];
                    return Status(0);
                case SetModem:
                    v[6] = Text((bool)v[6]);
                    break;
                case SetDnat:
                    foreach (Node rule in body.Children[0].Children)
                        (rule.Values[7], rule.Values[8]) = (Text((bool)rule.Values[7]), Text((bool)rule.Values[8]));
                    break;
            }
            if (Gets.Contains(code))
                return Sections.TryGetValue(code, out Node? section) ? new Node(new object[] { (ushort)0 }.Concat(section.Values), section.Children.ToArray()) : Status(2);
            if (Sets.Contains(code))
            {
                // A Set request holds the section as its Get reply shows it, without the status.
                Sections[(ushort)(code - 2)] = body;
                return Status(0);
            }
            return Status(2);
        }

        /// <summary>Switches the router keeps as text: "1" on, "0" off.</summary>
        private static string Text(bool on) => on ? "1" : "0";

        private static Node Status(ushort status) => new Node(new object[] { status });

        /// <summary>Sends one reply, split into fragments of at most 1450 bytes.</summary>
        private async Task SendAsync(IPEndPoint to, ushort code, Guid client, Node body)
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
                w.Write(ProtocolVersion); w.Write((ushort)0);
                w.Write(Id.ToByteArray()); w.Write(client.ToByteArray());
                w.Write((uint)i); w.Write(code); w.Write((ushort)length);
                w.Write(number); w.Write((uint)i); w.Write((uint)count);
                w.Write(bytes, i * room, length);
                await socket.SendAsync(packet.ToArray(), (int)packet.Length, to);
            }
        }

        private static Node ReadNode(BinaryReader r)
        {
            int children = r.ReadUInt16(), count = r.ReadUInt16();
            var values = new object[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = r.ReadByte() switch
                {
                    1 => r.ReadBoolean(), 2 => r.ReadSByte(), 3 => r.ReadInt16(), 4 => r.ReadInt32(),
                    5 => r.ReadByte(), 6 => r.ReadUInt16(), 7 => r.ReadUInt32(),
                    8 => Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadInt32())),
                    9 => r.ReadBytes(r.ReadInt32()),
                    _ => throw new ArgumentException("unknown tag"),
                };
            }
            var nodes = new Node[children];
            for (int i = 0; i < children; i++)
                nodes[i] = ReadNode(r);
            return new Node(values, nodes);
        }

        private static void WriteNode(BinaryWriter w, Node node)
        {
            w.Write((ushort)node.Children.Count);
            w.Write((ushort)node.Values.Count);
            foreach (object value in node.Values)
            {
                switch (value)
                {
                    case bool x: w.Write((byte)1); w.Write(x); break;
                    case sbyte x: w.Write((byte)2); w.Write(x); break;
                    case short x: w.Write((byte)3); w.Write(x); break;
                    case int x: w.Write((byte)4); w.Write(x); break;
                    case byte x: w.Write((byte)5); w.Write(x); break;
                    case ushort x: w.Write((byte)6); w.Write(x); break;
                    case uint x: w.Write((byte)7); w.Write(x); break;
                    case string x: w.Write((byte)8); w.Write(x.Length); w.Write(Encoding.Unicode.GetBytes(x)); break;
                    case byte[] x: w.Write((byte)9); w.Write(x.Length); w.Write(x); break;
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
