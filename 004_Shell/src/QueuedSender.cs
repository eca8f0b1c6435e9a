using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using Serilog;

/// <summary>
/// The byte link under the frame layer: sends under one lock (a message's bytes stay together),
/// reads on its own thread and hands each finished packet to a dispatch thread, in order, so a
/// slow handler never stalls the reading. With a cipher, bytes travel in chunks
/// [uint16 length][12-byte nonce | ciphertext | 16-byte tag] (AesGcmCipher).
/// </summary>
internal abstract class QueuedSender : IDisposable
{
    public const int MaxChunkSize = 16384;

    private readonly Stream _stream;
    private readonly IPEndPoint _remoteEndPoint;
    private readonly object _sendLock = new();
    private readonly BlockingCollection<object> _queue = new();
    private readonly byte[] _chunk = new byte[2 + ushort.MaxValue];
    private int _chunkReceived;
    private ushort _chunkSize;
    private IKeyTransform _cipher;
    private EventHandler _disconnected;
    private int _closed;

    protected QueuedSender(Stream stream, IPEndPoint remoteEndPoint)
    {
        _stream = stream;
        _remoteEndPoint = remoteEndPoint;
    }

    protected IKeyTransform Cipher => _cipher;

    public bool HasCipher() => _cipher != null;

    public void SetCipher(IKeyTransform cipher) => _cipher = cipher;

    public IPEndPoint GetRemoteEndPoint() => _remoteEndPoint;

    public bool IsConnected() => Volatile.Read(ref _closed) == 0;

    public void AddDisconnectedHandler(EventHandler handler) => _disconnected += handler;

    public void RemoveDisconnectedHandler(EventHandler handler) => _disconnected -= handler;

    /// <summary>Starts the read and dispatch threads.</summary>
    public void Start()
    {
        new Thread(ReadLoop) { IsBackground = true, Name = GetType().Name + " read" }.Start();
        new Thread(DispatchLoop) { IsBackground = true, Name = GetType().Name + " dispatch" }.Start();
    }

    public virtual bool Send(byte[] byteArray, int offset = 0, int? count = null)
    {
        var length = count ?? byteArray.Length - offset;
        if (!IsConnected())
        {
            return false;
        }

        try
        {
            lock (_sendLock)
            {
                if (_cipher == null)
                {
                    _stream.Write(byteArray, offset, length);
                }
                else
                {
                    for (var sent = 0; sent < length; sent += MaxChunkSize)
                    {
                        var encrypted = _cipher.Transform(byteArray, offset + sent, Math.Min(MaxChunkSize, length - sent));
                        _stream.Write(BitConverter.GetBytes((ushort)encrypted.Length));
                        _stream.Write(encrypted);
                    }
                }

                _stream.Flush();
            }

            return true;
        }
        catch (Exception exception)
        {
            Log.Logger.Error(exception, "Send failed: " + _remoteEndPoint);
            Disconnect();
            return false;
        }
    }

    public void Disconnect()
    {
        if (Interlocked.Exchange(ref _closed, 1) != 0)
        {
            return;
        }

        try
        {
            _stream.Dispose();
        }
        catch (Exception)
        {
        }

        _queue.CompleteAdding();
        _disconnected?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose() => Disconnect();

    protected virtual void OnBufferReceived(byte[] buffer, int offset, int count)
    {
        if (_cipher == null)
        {
            OnBytesReceived(buffer, offset, count);
            return;
        }

        var read = 0;
        while (read < count)
        {
            if (_chunkReceived < 2)
            {
                var part = Math.Min(2 - _chunkReceived, count - read);
                Buffer.BlockCopy(buffer, offset + read, _chunk, _chunkReceived, part);
                _chunkReceived += part;
                read += part;
                if (_chunkReceived == 2)
                {
                    _chunkSize = BitConverter.ToUInt16(_chunk, 0);
                }
            }

            if (_chunkReceived >= 2 && _chunkReceived < _chunkSize + 2)
            {
                var part = Math.Min(_chunkSize + 2 - _chunkReceived, count - read);
                Buffer.BlockCopy(buffer, offset + read, _chunk, _chunkReceived, part);
                _chunkReceived += part;
                read += part;
            }

            if (_chunkReceived >= 2 && _chunkReceived == _chunkSize + 2)
            {
                var plain = _cipher.InverseTransform(_chunk, 2, _chunkSize);
                _chunkReceived = 0;
                OnBytesReceived(plain, 0, plain.Length);
            }
        }
    }

    /// <summary>Plain bytes, in the order they were sent.</summary>
    protected abstract void OnBytesReceived(byte[] buffer, int offset, int count);

    protected void EnqueuePacket(object packet)
    {
        try
        {
            _queue.Add(packet);
        }
        catch (InvalidOperationException)
        {
        }
    }

    protected abstract void DispatchPacket(object packet);

    private void ReadLoop()
    {
        var buffer = new byte[65536];
        try
        {
            int count;
            while (IsConnected() && (count = _stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                OnBufferReceived(buffer, 0, count);
            }
        }
        catch (Exception exception)
        {
            if (IsConnected())
            {
                Log.Logger.Error(exception, "Receive failed: " + _remoteEndPoint);
            }
        }

        Disconnect();
    }

    private void DispatchLoop()
    {
        foreach (var packet in _queue.GetConsumingEnumerable())
        {
            try
            {
                DispatchPacket(packet);
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, exception.Message);
            }
        }
    }
}
