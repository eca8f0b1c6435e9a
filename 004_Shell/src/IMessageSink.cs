/// <summary>
/// Callback contract that receives two device-info records together in a single call.
/// </summary>
internal interface IMessageSink
{
    void Receive(Tools.DeviceInfo details, DeviceInfo2 info);
}
