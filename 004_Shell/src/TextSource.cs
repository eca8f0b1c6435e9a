/*
 * Stream host that holds only a serial number, returned as the display name. It never reports
 * readiness or available data, reads return empty values, and writes, flushes, start, stop and
 * handler registrations are discarded.
 */
using System;

internal sealed class TextSource : IStreamHost, IDisposable
{
    private readonly string _serialNumber;

    public TextSource(string serialNumber) => _serialNumber = serialNumber;

    #region IStreamHost

    public void AddReceiveHandler(StateChangedHandler handler) { }

    public void RemoveReceiveHandler(StateChangedHandler handler) { }

    public void AddClosedHandler(EventHandler handler) { }

    public void RemoveClosedHandler(EventHandler handler) { }

    public string GetDisplayName() => _serialNumber;

    public bool IsReady() => false;

    public byte[] ReadAll() => Array.Empty<byte>();

    public bool IsAvailable() => false;

    public string ReadLine() => string.Empty;

    public bool TryReadInt(out int value) { value = 0; return false; }

    public void Start() { }

    public void Stop() { }

    public void Write(byte[] buffer, int offset, int count) { }

    public void Flush() { }
    #endregion

    public void Dispose() { }
}
