/// <summary>The two remote endpoint names EndpointComparer tells USB records apart by.</summary>
[WireFormat]
internal struct UsbEndpoint
{
    [Length(0)]
    public string Remote1;
    [Length(1)]
    public string Remote2;
}
