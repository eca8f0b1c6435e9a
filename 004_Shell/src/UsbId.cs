/// <summary>A USB device's vendor and product id.</summary>
[WireFormat]
internal struct UsbId
{
    [Length(0)]
    public int Vid;
    [Length(1)]
    public int Pid;
}
