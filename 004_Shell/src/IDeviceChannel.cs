/*
 * Contract for a device channel that is read as bytes, queried for connection, busy and enabled
 * state, and driven by Open, Close, Reset, SendCommand and SetMode; handlers are added and removed
 * in pairs.
 */
using System;

internal interface IDeviceChannel
{
    byte[] ReadData();
    bool IsConnected();
    bool IsBusy();
    bool IsEnabled();
    string GetStatus();
    void AddConnectionHandler(EventHandler<ConnectionEventArgs> handler);
    void RemoveConnectionHandler(EventHandler<ConnectionEventArgs> handler);
    void AddErrorHandler(EventHandler<ItemEventArgs> handler);
    void RemoveErrorHandler(EventHandler<ItemEventArgs> handler);
    void Open();
    void Close();
    void Reset();
    void SendCommand(ChannelEvent channelEvent, object argument);
    void SetMode(bool enabled, int value);
}
