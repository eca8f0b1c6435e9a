/// <summary>Turns the screen stream of a device older than 0.93 on or off.</summary>
[MessageRecord]
internal struct SetCaptureRequest
{
    [Length(0)]
    public bool IsSharing;
}
