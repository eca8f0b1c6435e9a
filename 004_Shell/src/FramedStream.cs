using System;

/// <summary>
/// Adds a 2-byte length prefix in the machine's byte order to each outgoing packet and reassembles
/// incoming packets from that prefix. The prefix is skipped when a cipher is present or the stream
/// is virtual.
/// </summary>
internal sealed partial class FramedStream : QueuedSender, IConnection
{
    private readonly bool _isVirtual;

    private int _dataOffset;

    private ushort _messageSize;

    private StateChangedHandler _receiveCallback;

    private readonly byte[] _receiveMessage = new byte[2 + ushort.MaxValue];

    public FramedStream(
        System.IO.Stream connection,
        System.Net.IPEndPoint remoteEndPoint,
        bool isVirtual = false) : base(connection, remoteEndPoint)
    {
        _isVirtual = isVirtual;
    }

    /// <summary>
    /// A lock-free add loop: it retries until no other thread has changed the delegate between
    /// reading it and swapping it in.
    /// </summary>
    public void AddReceiveHandler(
        StateChangedHandler handler)
    {
        var currentValue =
            _receiveCallback;

        StateChangedHandler comparand;
        do
        {
            comparand = currentValue;
            var newValue =
                (StateChangedHandler)
                Delegate.Combine(comparand, handler);

            currentValue = System.Threading.Interlocked.CompareExchange(
                ref _receiveCallback,
                newValue,
                comparand);
        }
        while (!ReferenceEquals(currentValue, comparand));
    }

    public void RemoveReceiveHandler(
        StateChangedHandler handler)
    {
        var currentValue =
            _receiveCallback;

        StateChangedHandler comparand;
        do
        {
            comparand = currentValue;
            var newValue =
                (StateChangedHandler)
                Delegate.Remove(
                    comparand,
                    handler);

            currentValue = System.Threading.Interlocked.CompareExchange(
                ref _receiveCallback,
                newValue,
                comparand);
        }
        while (!ReferenceEquals(currentValue, comparand));
    }

    public override bool Send(
        byte[] byteArray,
        int offset = 0,
        int? count = null)
    {
        count ??= byteArray.Length;
        if (HasCipher() || _isVirtual)
        {
            return base.Send(
                byteArray,
                offset,
                count);
        }

        // The prefix is cast to short, so a count above 65535 is truncated in the header and the
        // receiver would read a wrong length.
        var replyByteArray =
            new byte[count.Value + 2];

        Buffer.BlockCopy(
            BitConverter.GetBytes((short)count.Value),
            0,
            replyByteArray,
            0,
            sizeof(short));

        Buffer.BlockCopy(
            byteArray,
            offset,
            replyByteArray,
            2,
            count.Value);

        return base.Send(replyByteArray, 0, replyByteArray.Length);
    }

    protected override void OnBufferReceived(
        byte[] buffer,
        int offset,
        int count)
    {
        if (_isVirtual)
        {
            base.OnBufferReceived(
                buffer,
                offset,
                count);

            return;
        }

        var totalByteReadCount = 0;

        // Parsing state lives in fields, so a length prefix or a message body split across several
        // reads resumes where the previous read stopped.
        while (totalByteReadCount < count)
        {
            // Read message size
            if (_dataOffset < 2)
            {
                var totalMessageSize =
                    Math.Min(
                        2 - _dataOffset,
                        count - totalByteReadCount);

                Buffer.BlockCopy(
                    buffer,
                    offset + totalByteReadCount,
                    _receiveMessage,
                    _dataOffset,
                    totalMessageSize);

                _dataOffset += totalMessageSize;
                totalByteReadCount += totalMessageSize;

                if (_dataOffset == 2)
                {
                    _messageSize =
                        BitConverter.ToUInt16(_receiveMessage, 0);
                }
            }

            // Read message body
            if (_dataOffset < _messageSize + 2)
            {
                var messageRemainder =
                    Math.Min(
                        _messageSize - (_dataOffset - 2),
                        count - totalByteReadCount);

                // This is zero when all input is used up, or for a message of length zero.
                if (messageRemainder > 0)
                {
                    Buffer.BlockCopy(
                        buffer,
                        offset + totalByteReadCount,
                        _receiveMessage,
                        _dataOffset,
                        messageRemainder);

                    _dataOffset += messageRemainder;
                    totalByteReadCount += messageRemainder;
                }
            }

            // Complete message
            if (_dataOffset == _messageSize + 2)
            {
                // A decode failure is logged and only that message is discarded. The state reset
                // below still runs, so framing continues with the next prefix.
                try
                {
                    byte[] message;
                    if (HasCipher())
                    {
                        message = Cipher.InverseTransform(
                            _receiveMessage,
                            2,
                            _messageSize);
                    }
                    else
                    {
                        message = new byte[_messageSize];

                        Buffer.BlockCopy(
                            _receiveMessage,
                            2,
                            message,
                            0,
                            _messageSize);
                    }

                    EnqueuePacket(message);
                }
                catch (Exception exception)
                {
                    Serilog.Log.Logger.Error(
                        exception,
                        StringDecoder.GetString(1375944023) + ToString());
                }

                _messageSize = 0;
                _dataOffset = 0;
            }
        }
    }

    protected override void DispatchPacket(
        object packet)
    {
        try
        {
            // The delegate is copied once, so a concurrent add or remove cannot make it null
            // between the check and the call.
            var receiveCallback =
                _receiveCallback;

            if (receiveCallback == null)
            {
                return;
            }

            receiveCallback(
                this,
                new ProgressInfo()
                {
                    Buffer =
                        (byte[])packet,
                    Offset = 0,
                    Length =
                        ((byte[])packet).Length,
                });
        }
        catch (Exception exception)
        {
            Serilog.Log.Logger.Error(
                exception,
                exception.Message);
        }
    }
}
