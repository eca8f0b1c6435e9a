using System.Collections.Generic;

/// <summary>A sub-device's address and the services it offers (the service launch reads them).</summary>
internal partial interface IServiceNode
{
    string Address { get; }
    IEnumerable<IDeviceRecord> Services { get; }
}
