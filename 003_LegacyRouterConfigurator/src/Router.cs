using System;
using System.Collections.Generic;

/// <summary>What a router reports of itself; a bit per optional feature.</summary>
[Flags]
internal enum CapabilityFlags : uint
{
    None = 0,
    WiFi = 1,
    Modem = 2,
    Hostname = 4,
    WebServerBinding = 8,
    TimeSynchronizationModes = 16,
    ApnAutomaticConfiguration = 32,
    VpnServer = 64,
    InternetSharing = 128,
    Its = 256,
}

internal enum RouterModel : byte
{
    Basic = 0,
    Extended = 1,
}

/// <summary>0 means the router reported no family.</summary>
internal enum DeviceSystemFamily : ushort
{
    Unknown = 0,
    BasicRouter = 1,
    ExtendedRouter = 2,
}

/// <summary>One router found on the LAN, as its discovery response describes it.</summary>
internal sealed class Router
{
    private uint firmwareVersion;
    private uint systemVersion;
    private uint platformVersion;
    private byte hardwareId;
    private CapabilityFlags capabilities;
    private RouterModel model;
    private DeviceSystemFamily systemFamily;
    private Guid routerGuid;

    /// <summary>The protocol version the router speaks (RouterPacket.Version).</summary>
    public ushort RouterFirmwareVersion { get; set; }
    public ushort FirmwareBuild => RouterFirmwareVersion;
    public string RouterName { get; set; }
    public bool DataExchangeCompleted { get; set; }
    public string Description { get; set; }
    public string VersionOfHmi { get; set; }
    public string SystemVersionText { get; set; }
    public string PlatformVersionText { get; set; }
    public string AdditionalInfo { get; set; }
    public List<byte[]> SecurityCertList { get; } = new List<byte[]>();

    public bool SupportsIts => (capabilities & CapabilityFlags.Its) == CapabilityFlags.Its;
    public bool HasVpnServerConfiguration => (capabilities & CapabilityFlags.VpnServer) == CapabilityFlags.VpnServer;
    public bool HasInternetSharingConfiguration() => (capabilities & CapabilityFlags.InternetSharing) == CapabilityFlags.InternetSharing;
    public bool SupportsApnAutomaticConfiguration() => (capabilities & CapabilityFlags.ApnAutomaticConfiguration) == CapabilityFlags.ApnAutomaticConfiguration;

    public uint GetFirmwareVersion() => firmwareVersion;
    public void SetFirmwareVersion(uint value) => firmwareVersion = value;
    /// <summary>The application (firmware) version the feature limits are compared with.</summary>
    public uint GetApplicationVersion() => firmwareVersion;
    public uint GetSystemVersion() => systemVersion;
    public void SetSystemVersion(uint value) => systemVersion = value;
    public uint GetPlatformVersion() => platformVersion;
    public void SetPlatformVersion(uint value) => platformVersion = value;
    public byte GetHardwareId() => hardwareId;
    public void SetHardwareId(byte value) => hardwareId = value;
    public CapabilityFlags GetCapabilities() => capabilities;
    public void SetCapabilities(CapabilityFlags value) => capabilities = value;
    public RouterModel GetModel() => model;
    public void SetModel(RouterModel value) => model = value;
    public DeviceSystemFamily GetSystemFamily() => systemFamily;
    public void SetSystemFamily(DeviceSystemFamily value) => systemFamily = value;
    public Guid GetRouterGuid() => routerGuid;
    public void SetRouterGuid(Guid value) => routerGuid = value;

    public override string ToString() => RouterName;
}
