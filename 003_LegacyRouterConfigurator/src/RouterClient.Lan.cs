using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The LAN transport of RouterClient, in the discovery tool's (005_App) wire format: a 56-byte
/// header (version, session = router, device = this client, frame number, code, body length,
/// message number, fragment index and count) and a tagged-value tree body, fragments over 1450
/// bytes. Packets go out through UdpBroadcaster on port 9033, or to the settings DiscoveryAddress /
/// DiscoveryPort where they are set; every reply is decoded and handed to the handlers.
/// </summary>
internal sealed partial class RouterClient
{
    private const int RouterPort = 9033;
    private readonly PacketSerializer serializer = new PacketSerializer();
    private readonly TimedCache fragments = new TimedCache();
    private readonly object sendLock = new object();
    private UdpBroadcaster transport;
    private uint nextFrameId;
    private uint nextMessageNumber;

    partial void Transmit(RouterPacket packet)
    {
        lock (sendLock)
        {
            if (transport == null)
            {
                transport = new UdpBroadcaster(RouterPort, new NotifierSettings());
                Task.Run(ReceiveLoopAsync);
            }
            foreach (byte[] frame in Encode(packet))
                transport.WriteAsync(frame, frame.Length).GetAwaiter().GetResult();
        }
    }

    private IReadOnlyList<byte[]> Encode(RouterPacket packet)
    {
        var record = new BinaryRecord(packet.Version, 0, packet.SessionId, packet.DeviceId, new byte[4], packet.Flags, nextMessageNumber++);
        int headerSize = record.GetHeaderSize();
        byte[] body = Array.Empty<byte>();
        int bodyLength = serializer.WriteEnvelope(new EmptyStateChecker(ToNode(packet.Header)), ref body, headerSize);
        int room = record.GetMaxPayloadSize() - headerSize;
        int count = Math.Max(1, (bodyLength + room - 1) / room);
        var frames = new List<byte[]>();
        for (int index = 0; index < count; index++)
        {
            int length = Math.Min(room, bodyLength - index * room);
            record.Payload = BitConverter.GetBytes(nextFrameId++);
            record.Kind = (ushort)length;
            record.Start = (uint)index;
            record.Multiplier = (uint)count;
            byte[] frame = new byte[headerSize + length];
            serializer.WriteFields(record, ref frame, 0);
            if (length > 0) Array.Copy(body, headerSize + index * room, frame, headerSize, length);
            frames.Add(frame);
        }
        return frames;
    }

    private async Task ReceiveLoopAsync()
    {
        while (true)
        {
            try
            {
                await foreach (byte[] frame in transport.ReadFramesAsync(Timeout.Infinite))
                {
                    RouterPacket packet = null;
                    try { packet = Decode(frame); }
                    catch (Exception ex) { Log.Debug("Dropped a router frame that does not decode: " + ex.Message); }
                    if (packet != null) Receive(packet);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Router receive failed: " + ex.Message);
                await Task.Delay(100);
            }
        }
    }

    /// <summary>The whole packet, or null while a fragmented message still misses parts.</summary>
    private RouterPacket Decode(byte[] frame)
    {
        BinaryRecord record = serializer.Decode(frame);
        int headerSize = record.GetHeaderSize();
        if (frame.Length < headerSize + record.Kind) throw new ChunkException();
        byte[] body = frame.AsSpan(headerSize, record.Kind).ToArray();
        if (record.Multiplier > 1)
        {
            fragments.RemoveExpired();
            ChunkAssembler assembler = fragments.GetOrAdd(record.TypeId, record.Length);
            assembler.SetChunkCount(record.Multiplier);
            assembler.StoreChunk(frame, headerSize, record.Kind, record.Start);
            if (!assembler.IsComplete()) return null;
            fragments.Remove(assembler);
            body = assembler.Assemble();
        }
        var envelope = new EmptyStateChecker();
        if (body.Length > 0 && serializer.DecodeEnvelope(out envelope, body, 0) != body.Length) throw new ChunkException();
        return new RouterPacket { Version = record.MajorVersion, SessionId = record.TypeId, DeviceId = record.InstanceId, Payload = record.Payload, Flags = record.Flags, Header = ToMessage(envelope.Model) };
    }

    /// <summary>An unset text goes out as an empty one (the format has no null).</summary>
    private static TreeNode ToNode(ConfigMessage message) => new TreeNode(
        message.Values.Select(value => value ?? string.Empty).ToList(),
        message.Children.Select(ToNode).ToList());

    private static ConfigMessage ToMessage(TreeNode node) => new ConfigMessage
    {
        Values = node.Arguments.ToList(),
        Children = node.Children.Select(ToMessage).ToList(),
    };

    /// <summary>The configurator's settings (Notifier) as the settings store UdpBroadcaster reads.</summary>
    private sealed class NotifierSettings : ISettingsStore
    {
        public T GetSetting<T>(string key, T defaultValue) => Notifier.GetInstance().GetSetting(key, defaultValue);
        public void SetSetting(string key, string value) => Notifier.GetInstance().SetSetting(key, value);
        public string GetName() => AppPaths.GetAppDataDir();
        public void Start() { }
        public void Stop() { }
    }
}
