using System;

/// <summary>
/// A cloud session's device parameters (ServiceHost named these two SecondarySessions and Metrics):
/// when the client knows the management API, RecordClient fetches them with the client's id and
/// proxy, and DeviceInfoMapper puts them, sub-devices included, into the session's DeviceInfo.
/// A failed fetch is logged by RecordClient and maps nothing; the session goes on.
/// </summary>
internal sealed partial class ClientOptions2
{
    public ISessionFactory2 SecondarySessions { get; } = new RecordClient();

    public IMessageSink Metrics { get; } = new DeviceInfoMapper();

    public void ReceiveDeviceParameters(Tools.DeviceInfo info)
    {
        if (ManagementApi is HttpToolClient api)
            Metrics.Receive(info, api.OpenSession(SecondarySessions, new Guid(info.GUID)));
    }
}
