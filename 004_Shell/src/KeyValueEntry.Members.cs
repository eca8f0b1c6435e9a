/// <summary>The key of a USB device on the remote hub: its hardware id and the bus (parent device
/// object) it hangs on.</summary>
internal partial struct KeyValueEntry
{
    [Length(0)]
    public string DeviceId;
    [Length(1)]
    public string BusNumber;
}
