using System;
using System.Text;
using System.Text.Json;

/// <summary>
/// A frame to or from the device: a 52-byte header (magic 636490665, link id, machine id, message
/// type, fragment number and count, body size) and the body. Bodies are a byte array as given, or
/// the JSON form of a record (its public fields).
/// </summary>
internal sealed class DeviceMessage
{
    public const int Magic = 636490665;
    public const int HeaderLength = 52;

    private static readonly JsonSerializerOptions JsonOptions = new() { IncludeFields = true };

    public FrameHeader Header { get; set; } = new FrameHeader();

    public byte[] Body { get; set; } = Array.Empty<byte>();

    public T Read<T>()
    {
        return Read<T>(Body);
    }

    public static T Read<T>(byte[] body)
    {
        return JsonSerializer.Deserialize<T>(body, JsonOptions);
    }

    public static byte[] Serialize(object payload)
    {
        return payload switch
        {
            null => Array.Empty<byte>(),
            byte[] bytes => bytes,
            _ => JsonSerializer.SerializeToUtf8Bytes(payload, payload.GetType(), JsonOptions),
        };
    }

    public override string ToString()
    {
        return Header.Event + " " + Encoding.UTF8.GetString(Body);
    }

    internal sealed class FrameHeader
    {
        public int Sign = Magic;
        public byte[] LinkId = new byte[16];
        public byte[] MachineId = new byte[16];
        public ChannelEvent Event;
        public int CurrentPacketNum = 1;
        public int TotalPacketCount = 1;
        public int Size;

        public byte[] ToBytes()
        {
            var bytes = new byte[HeaderLength];
            BitConverter.GetBytes(Sign).CopyTo(bytes, 0);
            Buffer.BlockCopy(LinkId ?? new byte[16], 0, bytes, 4, Math.Min(16, LinkId?.Length ?? 0));
            Buffer.BlockCopy(MachineId ?? new byte[16], 0, bytes, 20, Math.Min(16, MachineId?.Length ?? 0));
            BitConverter.GetBytes((int)Event).CopyTo(bytes, 36);
            BitConverter.GetBytes(CurrentPacketNum).CopyTo(bytes, 40);
            BitConverter.GetBytes(TotalPacketCount).CopyTo(bytes, 44);
            BitConverter.GetBytes(Size).CopyTo(bytes, 48);
            return bytes;
        }

        public static FrameHeader Parse(byte[] bytes)
        {
            return new FrameHeader
            {
                Sign = BitConverter.ToInt32(bytes, 0),
                LinkId = bytes[4..20],
                MachineId = bytes[20..36],
                Event = (ChannelEvent)BitConverter.ToInt32(bytes, 36),
                CurrentPacketNum = BitConverter.ToInt32(bytes, 40),
                TotalPacketCount = BitConverter.ToInt32(bytes, 44),
                Size = BitConverter.ToInt32(bytes, 48),
            };
        }
    }
}
