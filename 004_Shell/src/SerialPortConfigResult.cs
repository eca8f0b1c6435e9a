/// <summary>
/// The device's answer to a SerialPortConfig request or update: which operation it answers and
/// whether its serial bridge took it.
/// </summary>
[MessageRecord]
internal struct SerialPortConfigResult
{
    [Length(0)]
    public ConfigOperation Operation;
    [Length(1)]
    public ErrorCode Error;
}
