using System;

/// <summary>One frame received from the device.</summary>
internal sealed class DataEventArgs : EventArgs
{
    public DataEventArgs(DeviceMessage message)
    {
        Message = message;
    }

    public DeviceMessage Message { get; }

    /// <summary>The same frame; its body is the JSON form of the record sent.</summary>
    public DeviceMessage JsonMessage => Message;
}
