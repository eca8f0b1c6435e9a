using System;
using System.Collections.Generic;

/// <summary>A sub-device of a device and the services it offers (IServiceNode).</summary>
internal sealed class ServiceEntry : IServiceNode
{
    private Guid deviceId;

    public int Identifier { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public IEnumerable<IDeviceRecord> Services { get; set; }

    int IServiceNode.ID => Identifier;

    public void SetIdentifier(Guid value) => deviceId = value;
}
