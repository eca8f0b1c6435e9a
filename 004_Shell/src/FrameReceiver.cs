using System;
using System.IO;
using System.Net;
using Serilog;

/// <summary>
/// Frames to and from the device (001's PacketReceiver format): a message longer than
/// DataMaxSizeBytes goes as numbered fragments that the receiver joins again; a header whose magic
/// is wrong, or whose size is too large, ends the link.
/// </summary>
internal sealed class FrameReceiver : QueuedSender
{
    public const int DataMaxSizeBytes = 8192;

    private readonly byte[] _headerBytes = new byte[DeviceMessage.HeaderLength];
    private int _received;
    private DeviceMessage _current = new();
    private DeviceMessage _unfinished;

    public FrameReceiver(Stream stream, IPEndPoint remoteEndPoint)
        : base(stream, remoteEndPoint)
    {
    }

    public event Callback? FrameReceived;

    public bool Send(byte[] linkId, byte[] machineId, ChannelEvent messageType, object data, SendOptions options = SendOptions.None)
    {
        var body = DeviceMessage.Serialize(data);
        var count = Math.Max(1, (body.Length + DataMaxSizeBytes - 1) / DataMaxSizeBytes);
        using var bytes = new MemoryStream(body.Length + count * DeviceMessage.HeaderLength);
        for (var i = 0; i < count; i++)
        {
            var size = Math.Min(DataMaxSizeBytes, body.Length - i * DataMaxSizeBytes);
            var header = new DeviceMessage.FrameHeader
            {
                LinkId = linkId ?? new byte[16],
                MachineId = machineId ?? new byte[16],
                Event = messageType,
                CurrentPacketNum = i + 1,
                TotalPacketCount = count,
                Size = size,
            };
            bytes.Write(header.ToBytes());
            bytes.Write(body, i * DataMaxSizeBytes, size);
        }

        return Send(bytes.GetBuffer(), 0, (int)bytes.Length);
    }

    protected override void OnBytesReceived(byte[] buffer, int offset, int count)
    {
        var read = 0;
        while (read < count)
        {
            if (_received < DeviceMessage.HeaderLength)
            {
                var part = Math.Min(DeviceMessage.HeaderLength - _received, count - read);
                Buffer.BlockCopy(buffer, offset + read, _headerBytes, _received, part);
                _received += part;
                read += part;
                if (_received < DeviceMessage.HeaderLength)
                {
                    return;
                }

                _current.Header = DeviceMessage.FrameHeader.Parse(_headerBytes);
                if (_current.Header.Sign != DeviceMessage.Magic || _current.Header.Size < 0 || _current.Header.Size > DataMaxSizeBytes)
                {
                    Log.Logger.Error("Corrupted frame received (sign={0}, size={1}); the link is closed.", _current.Header.Sign, _current.Header.Size);
                    Disconnect();
                    return;
                }

                _current.Body = new byte[_current.Header.Size];
            }

            var bodyReceived = _received - DeviceMessage.HeaderLength;
            var rest = Math.Min(_current.Header.Size - bodyReceived, count - read);
            if (rest > 0)
            {
                Buffer.BlockCopy(buffer, offset + read, _current.Body, bodyReceived, rest);
                _received += rest;
                read += rest;
            }

            if (_received == _current.Header.Size + DeviceMessage.HeaderLength)
            {
                OnFrame(_current);
                _current = new DeviceMessage();
                _received = 0;
            }
        }
    }

    protected override void DispatchPacket(object packet)
    {
        FrameReceived?.Invoke(this, new DataEventArgs((DeviceMessage)packet));
    }

    private void OnFrame(DeviceMessage frame)
    {
        if (frame.Header.TotalPacketCount <= 1)
        {
            EnqueuePacket(frame);
            return;
        }

        if (frame.Header.CurrentPacketNum == 1)
        {
            _unfinished = frame;
            return;
        }

        if (_unfinished == null)
        {
            return;
        }

        var joined = new byte[_unfinished.Body.Length + frame.Body.Length];
        Buffer.BlockCopy(_unfinished.Body, 0, joined, 0, _unfinished.Body.Length);
        Buffer.BlockCopy(frame.Body, 0, joined, _unfinished.Body.Length, frame.Body.Length);
        _unfinished.Body = joined;
        if (frame.Header.CurrentPacketNum == frame.Header.TotalPacketCount)
        {
            _unfinished.Header.CurrentPacketNum = 1;
            _unfinished.Header.TotalPacketCount = 1;
            _unfinished.Header.Size = joined.Length;
            EnqueuePacket(_unfinished);
            _unfinished = null;
        }
    }
}
