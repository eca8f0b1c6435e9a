using System;

/// <summary>A sub-device's service as the management API describes it.</summary>
internal sealed class DeviceEntry
{
    public Guid ID { get; set; }
    public string Name { get; set; }
    public int Type { get; set; }
    public int? Port { get; set; }
    public string Program { get; set; }
    public string Arguments { get; set; }
    public string Path { get; set; }
    public Guid SubdeviceID { get; set; }
}
