/*
 * Disposable stream contract: callers register receive and closed handlers, check IsReady and
 * IsAvailable, read bytes, lines or ints, where TryReadInt reports failure through its return
 * value, and write buffer ranges, with Flush.
 */
using System;

internal interface IStreamHost : IDisposable
{
    void AddReceiveHandler(StateChangedHandler handler);
    void RemoveReceiveHandler(StateChangedHandler handler);
    void AddClosedHandler(EventHandler handler);
    void RemoveClosedHandler(EventHandler handler);
    string GetDisplayName();
    bool IsReady();
    byte[] ReadAll();
    bool IsAvailable();
    string ReadLine();
    bool TryReadInt(out int value);
    void Start();
    void Stop();
    void Write(byte[] buffer, int offset, int count);
    void Flush();
}
