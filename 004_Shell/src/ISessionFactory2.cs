using System;

/// <summary>Fetches a device's parameters from the management web API (RecordClient).</summary>
internal interface ISessionFactory2
{
    /// <summary>The device's part of the parameters' address, after the API's path ({0}: the device id).</summary>
    const string BaseAddress = "/{0}/parameters";

    DeviceInfo2? OpenSession(Guid deviceId, string accessToken, string webApiURL, ConnectionSettings? proxy);
}
