/// <summary>Names one remote USB device (the unmount request).</summary>
[MessageRecord]
internal struct Wrapper
{
    [Length(0)]
    public ServiceRecord Target;
}
