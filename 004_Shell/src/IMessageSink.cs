/// <summary>
/// Receive takes the device details and the device info together in one call.
/// </summary>
internal interface IMessageSink
{
    void Receive(DeviceDetails details, DeviceInfo2 info);
}
