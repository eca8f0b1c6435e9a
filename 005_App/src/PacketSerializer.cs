using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Codec between BinaryRecord headers plus a tagged-value tree body and the byte packets sent to
/// devices. All multi-byte fields use BitConverter, so byte order follows the host platform.
/// </summary>
internal sealed class PacketSerializer : IPacketCodec
{
    /// <summary>
    /// The body is written first at an offset equal to the header size. If the packet fits, the
    /// header is then written over bytes 0 onward of that same buffer.
    /// </summary>
    public IReadOnlyList<byte[]> Encode(BinaryRecord record, CacheKey.TaggedKey key)
    {
        var envelope = ToEnvelope(key);

        // Starts empty; the writers grow it as needed.
        var bytes = new byte[0];
        var payloadLength = WriteEnvelope(envelope, ref bytes, record.GetHeaderSize(), bytes.Length);

        // check if bytes exceed the maximum payload size
        if (record.GetHeaderSize() + payloadLength > record.GetMaxPayloadSize())
        {
            return SplitPacket(record, bytes, record.GetHeaderSize() + payloadLength);
        }

        // For a single packet, Kind records the body length so the receiver can check it in
        // BuildFrame.
        record.Kind = (ushort)payloadLength;
        WriteFields(record, ref bytes, 0);
        return new byte[][] { bytes };
    }

    protected internal EmptyStateChecker ToEnvelope(CacheKey.TaggedKey key)
    {
        return new EmptyStateChecker(ModelMapper.ToNode(key));
    }

    private IReadOnlyList<byte[]> SplitPacket(BinaryRecord record, byte[] buffer, int totalBytes)
    {
        var packets = new List<byte[]>();
        // Fragment count is the body size divided by the body room per fragment, rounded up. With
        // a total of 1000, a max payload of 300 and a header of 60, the body is 940, the room is
        // 240 and the count is ceil(940 / 240) = 4.
        record.Multiplier = (uint)Math.Ceiling((double)(totalBytes - record.GetHeaderSize()) / (record.GetMaxPayloadSize() - record.GetHeaderSize()));
        var fragmentIndex = 0u;
        var fragmentOffset = record.GetHeaderSize();
        // The first four payload bytes are taken as the starting fragment ID, and each fragment
        // gets the next value. So Payload must hold at least four bytes here.
        var fragmentID = BitConverter.ToUInt32(record.Payload);
        // Reading starts at the header size because the encoded body begins after room reserved
        // for a header, so the loop copies only body bytes.
        while (fragmentOffset < totalBytes)
        {
            record.Payload = BitConverter.GetBytes(fragmentID++);
            // Kind carries this fragment's body length. It is the smaller of the remaining bytes
            // and the room per fragment, so only the last fragment can be short.
            record.Kind = (ushort)Math.Min(totalBytes - fragmentOffset, record.GetMaxPayloadSize() - record.GetHeaderSize());
            record.Start = fragmentIndex;

            // Each fragment is sized exactly as header plus body, so the header write fills the
            // front and Array.Copy fills the rest.
            var bytes = new byte[record.GetHeaderSize() + record.Kind];
            WriteFields(record, ref bytes, 0);

            Array.Copy(buffer, fragmentOffset, bytes, record.GetHeaderSize(), record.Kind);

            fragmentIndex++;
            fragmentOffset += record.Kind;
            packets.Add(bytes);
        }
        return packets.ToArray();
    }

    /// <summary>
    /// Writes the header fields in fixed order and returns the byte count, or 0 if any write
    /// throws. DecodeInto must read the fields in this same order. The size argument is not used.
    /// </summary>
    internal int WriteFields(BinaryRecord record, ref byte[] buffer, int offset, int size)
    {
        try
        {
            var cumulative = offset;
            offset += Write(record.MajorVersion, ref buffer, offset);
            offset += Write(record.MinorVersion, ref buffer, offset);
            offset += Write(record.TypeId, ref buffer, offset);
            offset += Write(record.InstanceId, ref buffer, offset);
            // Payload is written at its own length, but the decoder always reads 4 bytes back, so
            // the header only round-trips when Payload is 4 bytes long.
            offset += Write(record.Payload, ref buffer, offset);
            offset += Write(record.Flags, ref buffer, offset);
            offset += Write(record.Kind, ref buffer, offset);
            offset += Write(record.Length, ref buffer, offset);
            offset += Write(record.Start, ref buffer, offset);
            offset += Write(record.Multiplier, ref buffer, offset);
            return offset - cumulative;
        }
        catch
        {
            return 0;
        }
    }

    internal int WriteFields(BinaryRecord record, ref byte[] buffer, ushort value)
    {
        if (buffer == null)
            buffer = Array.Empty<byte>();

        return WriteFields(record, ref buffer, value, buffer.Length);
    }

    private static int Write(uint value, ref byte[] buffer, int offset)
    {
        var cumulative = offset;
        var bytes = BitConverter.GetBytes(value);
        var length = bytes.Length;
        // Grows the buffer just enough for this value. Callers must keep using the ref'd array
        // because Array.Resize replaces it.
        if (buffer.Length < offset || (buffer.Length - offset) < length)
            Array.Resize(ref buffer, offset + length);
        Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset += bytes.Length;
        return offset - cumulative;
    }

    private static int Write(ushort value, ref byte[] buffer, int offset)
    {
        var cumulative = offset;
        var bytes = BitConverter.GetBytes(value);
        var length = bytes.Length;
        if (buffer.Length < offset || (buffer.Length - offset) < length)
            Array.Resize(ref buffer, offset + length);
        Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset += bytes.Length;
        return offset - cumulative;
    }

    private static int Write(byte[] value, ref byte[] buffer, int offset)
    {
        var cumulative = offset;
        if (value == null)
            throw new ArgumentNullException();
        var length = value.Length;
        if (buffer.Length < offset || (buffer.Length - offset) < length)
            Array.Resize(ref buffer, offset + length);
        Buffer.BlockCopy(value, 0, buffer, offset, value.Length);
        offset += value.Length;
        return offset - cumulative;
    }

    private static int Write(Guid value, ref byte[] buffer, int offset)
    {
        var cumulative = offset;
        var bytes = value.ToByteArray();
        var length = bytes.Length;

        if (buffer.Length < offset || (buffer.Length - offset) < length)
            Array.Resize(ref buffer, offset + length);
        Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset += bytes.Length;
        return offset - cumulative;
    }

    /// <summary>
    /// A packet is accepted only if decoding consumes exactly the header size. If decoding fails, 0
    /// is returned, which also fails this check.
    /// </summary>
    public BinaryRecord Decode(byte[] packet)
    {
        var bytes = packet;
        var read = DecodeInto(out var record, bytes, 0);
        if (read != record.GetHeaderSize())
            throw new ChunkException();

        return record;
    }

    public int DecodeInto(out BinaryRecord record, byte[] buffer, int offset, int size)
    {
        record = new BinaryRecord();
        try
        {
            var cumulative = offset;
            ReadStruct(out ushort majorVersion, buffer, ref offset, ref size);
            ReadStruct(out ushort minorVersion, buffer, ref offset, ref size);
            ReadStruct(out Guid typeId, buffer, ref offset, ref size);
            ReadStruct(out Guid instanceId, buffer, ref offset, ref size);
            // The payload field is a fixed 4-byte block in the wire format.
            ReadStruct(out byte[] payload, buffer, ref offset, ref size);
            ReadStruct(out ushort flags, buffer, ref offset, ref size);
            ReadStruct(out ushort kind, buffer, ref offset, ref size);
            ReadStruct(out uint length, buffer, ref offset, ref size);
            ReadStruct(out uint start, buffer, ref offset, ref size);
            ReadStruct(out uint multiplier, buffer, ref offset, ref size);

            // Kind and Length are passed in a different order than they are read, and this follows
            // the constructor's parameter order.
            record = new BinaryRecord(majorVersion, minorVersion, typeId, instanceId, payload, flags, length, kind, start, multiplier);

            return offset - cumulative;
        }
        catch
        {
            return 0;
        }
    }

    public int DecodeInto(out BinaryRecord record, byte[] buffer, ushort offset)
    {
        record = new BinaryRecord();
        var bytes = buffer;
        if (bytes == null)
            return 0;

        return DecodeInto(out record, buffer, offset, buffer.Length);
    }

    private static int ReadStruct(out ushort value, byte[] buffer, ref int offset, ref int bound)
    {
        var cumulative = offset;
        value = BitConverter.ToUInt16(buffer, offset);
        offset += 2;
        bound -= 2;
        return offset - cumulative;
    }

    private static int ReadStruct(out uint value, byte[] buffer, ref int offset, ref int bound)
    {
        var cumulative = offset;
        value = BitConverter.ToUInt32(buffer, offset);
        offset += 4;
        bound -= 4;
        return offset - cumulative;
    }

    private static int ReadStruct(out Guid value, byte[] buffer, ref int offset, ref int bound)
    {
        var cumulative = offset;
        var bytes = buffer.Skip(offset).Take(16).ToArray();
        value = new Guid(bytes);
        offset += 16;
        bound -= 16;
        return offset - cumulative;
    }

    private static int ReadStruct(out byte[] value, byte[] buffer, ref int offset, ref int bound)
    {
        var cumulative = offset;
        value = new byte[4];
        Buffer.BlockCopy(buffer, offset, value, 0, value.Length);
        offset += value.Length;
        bound -= value.Length;
        return offset - cumulative;
    }

    internal int WriteEnvelope(EmptyStateChecker envelope, ref byte[] buffer, int offset)
    {
        if (envelope.Model == null)
            return 0;

        if (buffer == null)
            buffer = Array.Empty<byte>();

        return WriteEnvelope(envelope, ref buffer, offset, buffer.Length);
    }

    internal int WriteEnvelope(EmptyStateChecker envelope, ref byte[] buffer, int offset, int size)
    {
        try
        {
            // An empty envelope writes no body, so the packet then carries a header with Kind 0.
            if (envelope.IsEmpty())
                return 0;

            if (buffer == null)
                buffer = Array.Empty<byte>();

            return WriteNode(envelope.Model, ref buffer, offset, size);
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Node layout: child count (u16), argument count (u16), each tagged argument, then each child
    /// recursively, depth-first. Counts above 65535 are truncated by the ushort cast.
    /// </summary>
    private int WriteNode(TreeNode node, ref byte[] buffer, int offset, int size)
    {
        var cumulative = offset;
        ushort count;

        count = node.Children == null ? (ushort)0 : (ushort)node.Children.Count;
        offset += WriteCount(count, ref buffer, offset);
        count = node.Arguments == null ? (ushort)0 : (ushort)node.Arguments.Count;
        offset += WriteCount(count, ref buffer, offset);

        if (node.Arguments != null)
        {
            foreach (object argument in node.Arguments)
                offset += WriteValue(argument, ref buffer, offset);
        }

        if (node.Children != null)
        {
            foreach (TreeNode child in node.Children)
                offset += WriteNode(child, ref buffer, offset, size);
        }

        return offset - cumulative;
    }

    private int WriteValue(object value, ref byte[] buffer, int offset)
    {
        var cumulative = offset;
        byte[] bytes;

        if (value is bool)
        {
            offset += WriteTag(ValueTag.Boolean, ref buffer, offset);
            bytes = BitConverter.GetBytes((bool)value);
        }
        else if (value is short)
        {
            offset += WriteTag(ValueTag.Int16, ref buffer, offset);
            bytes = BitConverter.GetBytes((short)value);
        }
        else if (value is int)
        {
            offset += WriteTag(ValueTag.Int32, ref buffer, offset);
            bytes = BitConverter.GetBytes((int)value);
        }
        else if (value is byte)
        {
            offset += WriteTag(ValueTag.Byte, ref buffer, offset);
            bytes = new byte[] { (byte)value };
        }
        else if (value is sbyte)
        {
            offset += WriteTag(ValueTag.SByte, ref buffer, offset);
            bytes = new byte[] { (byte)(sbyte)value };
        }
        else if (value is ushort)
        {
            offset += WriteTag(ValueTag.UInt16, ref buffer, offset);
            bytes = BitConverter.GetBytes((ushort)value);
        }
        else if (value is uint)
        {
            offset += WriteTag(ValueTag.UInt32, ref buffer, offset);
            bytes = BitConverter.GetBytes((uint)value);
        }
        else if (value is string text)
        {
            bytes = Encoding.Unicode.GetBytes(text);
            offset += WriteTag(ValueTag.String, ref buffer, offset);
            // The length prefix is the character count, not the byte count. The UTF-16 bytes are
            // twice that, and ReadValue relies on this.
            offset += WriteLength(text.Length, ref buffer, offset);
        }
        else if (value is byte[])
        {
            offset += WriteTag(ValueTag.Bytes, ref buffer, offset);
            bytes = (byte[])value;
            offset += WriteLength(bytes.Length, ref buffer, offset);
        }
        else
        {
            // Only the tagged primitive types, string and byte[] can be encoded. A null argument
            // also ends up here.
            throw new ArgumentException();
        }

        var length = bytes.Length;
        if (buffer.Length < offset || (buffer.Length - offset) < length)
            Array.Resize(ref buffer, offset + length);
        Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset += bytes.Length;
        return offset - cumulative;
    }

    private int WriteTag(ValueTag tag, ref byte[] buffer, int offset)
    {
        var cumulative = offset;
        var length = 1;
        if (buffer.Length < offset || (buffer.Length - offset) < length)
            Array.Resize(ref buffer, offset + length);
        buffer[offset] = (byte)tag;
        offset++;
        return offset - cumulative;
    }

    private int WriteCount(ushort value, ref byte[] buffer, int offset)
    {
        var cumulative = offset;
        var bytes = BitConverter.GetBytes(value);
        var length = bytes.Length;
        if (buffer.Length < offset || (buffer.Length - offset) < length)
            Array.Resize(ref buffer, offset + length);
        Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset += bytes.Length;
        return offset - cumulative;
    }

    private int WriteLength(int value, ref byte[] buffer, int offset)
    {
        var cumulative = offset;
        var bytes = BitConverter.GetBytes(value);
        var length = bytes.Length;
        if (buffer.Length < offset || (buffer.Length - offset) < length)
            Array.Resize(ref buffer, offset + length);
        Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset += bytes.Length;
        return offset - cumulative;
    }

    public CacheKey.MarkedKey BuildFrame(BinaryRecord record, byte[] payload)
    {
        var bytes = payload;
        // The body must decode fully and its byte count must equal Kind from the header, or the
        // frame is rejected.
        var read = DecodeEnvelope(out var envelope, bytes, 0);
        if (read != record.Kind)
            throw new ChunkException();

        return ToKey(record, envelope);
    }

    private CacheKey.MarkedKey ToKey(BinaryRecord record, EmptyStateChecker envelope)
    {
        CacheKey.MarkedKey key;
        // Flags chooses which reply shape the body is mapped to. Unknown values give an EmptyKey
        // rather than an error.
        switch (record.Flags)
        {
            case 2002:
                key = new CacheKey.GuidPayloadKey(record.TypeId, ModelMapper.ToDescriptor(envelope.Model));
                break;
            case 2004:
                key = new CacheKey.GuidRecordKey(record.TypeId, ModelMapper.ToSlotInfo(envelope.Model));
                break;
            case 2006:
                key = new CacheKey.GuidMetadataKey(record.TypeId, ModelMapper.ToTagInfo(envelope.Model));
                break;
            case 2099:
                key = new CacheKey.GuidOnlyKey(record.TypeId);
                break;
            default:
                key = new CacheKey.EmptyKey();
                break;
        }
        return key;
    }

    internal int DecodeEnvelope(out EmptyStateChecker envelope, byte[] buffer, int offset)
    {
        envelope = new EmptyStateChecker();
        try
        {
            if (buffer == null || buffer.Length == 0)
                return 0;

            var read = ReadNode(out var node, buffer, offset);
            envelope = new EmptyStateChecker(node);
            return read;
        }
        catch
        {
            return 0;
        }
    }

    private int ReadNode(out TreeNode node, byte[] buffer, int offset)
    {
        // Node depth comes from the input, so deep nesting throws here instead of overflowing the
        // stack. DecodeEnvelope then turns that into 0.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        var cumulative = offset;

        ushort childCount = 0;
        ReadCount(ref childCount, buffer, ref offset);
        ushort argumentCount = 0;
        ReadCount(ref argumentCount, buffer, ref offset);

        var arguments = new List<object>();
        for (var i = 0; i < argumentCount; i++)
        {
            var read = ReadValue(out var argument, buffer, offset);
            offset += read;
            arguments.Add(argument);
        }

        var children = new List<TreeNode>();
        for (var i = 0; i < childCount; i++)
        {
            var read = ReadNode(out var child, buffer, offset);
            offset += read;
            children.Add(child);
        }

        node = new TreeNode(arguments, children);
        return offset - cumulative;
    }

    private int ReadValue(out object value, byte[] buffer, int offset)
    {
        var cumulative = offset;
        var tag = ValueTag.None;
        ReadTag(ref tag, buffer, ref offset);

        switch (tag)
        {
            case ValueTag.Boolean:
                value = BitConverter.ToBoolean(buffer, offset);
                offset++;
                break;
            case ValueTag.SByte:
                if (offset >= buffer.Length)
                    throw new ArgumentOutOfRangeException();
                value = (sbyte)buffer[offset];
                offset++;
                break;
            case ValueTag.Byte:
                if (offset >= buffer.Length)
                    throw new ArgumentOutOfRangeException();
                value = buffer[offset];
                offset++;
                break;
            case ValueTag.Int16:
                value = BitConverter.ToInt16(buffer, offset);
                offset += 2;
                break;
            case ValueTag.UInt16:
                value = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                break;
            case ValueTag.Int32:
                value = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                break;
            case ValueTag.UInt32:
                value = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                break;
            case ValueTag.Bytes:
                {
                    var length = 0;
                    ReadLength(ref length, buffer, ref offset);
                    // The length is checked against the bytes left so a bad prefix cannot allocate
                    // a huge array or read past the end.
                    if (length < 0 || length > buffer.Length - offset)
                        throw new ArgumentOutOfRangeException();
                    var bytes = new byte[length];
                    Array.Copy(buffer, offset, bytes, 0, length);
                    value = bytes;
                    offset += length;
                    break;
                }
            case ValueTag.String:
                {
                    var charCount = 0;
                    ReadLength(ref charCount, buffer, ref offset);
                    // Each character is 2 bytes. Dividing the remaining bytes by 2 limits the
                    // count, so with 9 bytes left at most 4 characters are allowed.
                    if (charCount < 0 || charCount > (buffer.Length - offset) / 2)
                        throw new ArgumentOutOfRangeException();
                    value = Encoding.Unicode.GetString(buffer, offset, 2 * charCount);
                    offset += 2 * charCount;
                    break;
                }
            default:
                // An unknown tag stops the decode, because the size of the value that follows
                // cannot be known.
                throw new ChunkException();
        }

        return offset - cumulative;
    }

    private int ReadTag(ref ValueTag tag, byte[] buffer, ref int offset)
    {
        var cumulative = offset;
        if (offset >= buffer.Length)
            throw new ArgumentOutOfRangeException();
        tag = (ValueTag)buffer[offset];
        offset += 1;
        return offset - cumulative;
    }

    private int ReadCount(ref ushort value, byte[] buffer, ref int offset)
    {
        var cumulative = offset;
        value = BitConverter.ToUInt16(buffer, offset);
        offset += 2;
        return offset - cumulative;
    }

    private int ReadLength(ref int value, byte[] buffer, ref int offset)
    {
        var cumulative = offset;
        value = BitConverter.ToInt32(buffer, offset);
        offset += 4;
        return offset - cumulative;
    }

    /// <summary>
    /// The numeric tag values are part of the wire format and must match the peer.
    /// </summary>
    internal enum ValueTag
    {
        None = 0,
        Boolean = 1,
        SByte = 2,
        Int16 = 3,
        Int32 = 4,
        Byte = 5,
        UInt16 = 6,
        UInt32 = 7,
        String = 8,
        Bytes = 9,
    }

    internal static class ModelMapper
    {
        public static TreeNode ToNode(CacheKey.TaggedKey key)
        {
            TreeNode node;
            if (key is CacheKey.TypedTaggedKey)
                node = new TreeNode();
            else if (key is CacheKey.TokenTaggedKey tokenKey)
                node = FromTokenKey(tokenKey);
            else if (key is CacheKey.SimpleTaggedKey)
                node = new TreeNode();
            else if (key is CacheKey.UintPairKey)
                node = new TreeNode();
            else
                throw new ChunkException();

            return node;
        }

        private static TreeNode FromTokenKey(CacheKey.TokenTaggedKey key)
        {
            var record = key.GetToken();
            // Argument positions 0 to 4 make up the token layout, and each item becomes a
            // childless node holding a key and a value.
            var arguments = new object[5];
            var children = new TreeNode[record.Items.Count];
            arguments[0] = record.Title;
            arguments[1] = record.IsActive;
            arguments[2] = record.FirstChunk;
            arguments[3] = record.SecondChunk;
            arguments[4] = record.ThirdChunk;
            for (var i = 0; i < record.Items.Count; i++)
            {
                var child = new TreeNode(new object[] { record.Items[i].Key, record.Items[i].Value }, new TreeNode[0]);
                children[i] = child;
            }
            return new TreeNode(arguments, children);
        }

        /// <summary>
        /// Expects at least seven arguments in exactly these types. Any mismatch throws
        /// InvalidCastException or IndexOutOfRangeException, and nothing here catches it.
        /// </summary>
        public static MessageOptions ToDescriptor(TreeNode node)
        {
            return new MessageOptions(
                (bool)node.Arguments[0],
                (bool)node.Arguments[1],
                (ushort)node.Arguments[2],
                (byte)node.Arguments[3],
                (string)node.Arguments[4],
                (string)node.Arguments[5],
                (string)node.Arguments[6],
                ToItems(node));
        }

        public static ConfigHolder ToSlotInfo(TreeNode node)
        {
            return new ConfigHolder((ReplyCode)node.Arguments[0]);
        }

        public static Metadata ToTagInfo(TreeNode node)
        {
            return new Metadata((TagId)node.Arguments[0]);
        }

        private static IReadOnlyList<DetailedConfigRecord> ToItems(TreeNode node)
        {
            var items = new DetailedConfigRecord[node.Children.Count];
            var i = 0;
            while (i < node.Children.Count)
            {
                items[i] = ToItem(node.Children[i]);
                i++;
            }
            return items;
        }

        public static DetailedConfigRecord ToItem(TreeNode node)
        {
            return new DetailedConfigRecord(
                (string)node.Arguments[0],
                (byte[])node.Arguments[1],
                (bool)node.Arguments[2],
                (byte[])node.Arguments[3],
                (byte[])node.Arguments[4],
                (byte[])node.Arguments[5],
                (bool)node.Arguments[6],
                ToItemParts(node));
        }

        private static IReadOnlyList<BytePair> ToItemParts(TreeNode node)
        {
            var parts = new BytePair[node.Children.Count];
            var i = 0;
            while (i < node.Children.Count)
            {
                parts[i] = ToItemPart(node.Children[i]);
                i++;
            }
            return parts;
        }

        public static BytePair ToItemPart(TreeNode node)
        {
            return new BytePair((byte[])node.Arguments[0], (byte[])node.Arguments[1]);
        }
    }
}
