internal partial struct DeviceRecord
{
    /// <summary>The relay's connection to the device is the record's channel.</summary>
    public int ConnectionId => Channel;
}
