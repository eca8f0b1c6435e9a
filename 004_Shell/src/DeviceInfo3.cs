using System;
using System.Collections.Generic;

/// <summary>A sub-device as the management API describes it, with its services.</summary>
internal sealed class DeviceInfo3
{
    public int ID { get; set; }
    public Guid DeviceID { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public IEnumerable<DeviceEntry> Services { get; set; }
}
