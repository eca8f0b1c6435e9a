using System;

// The fields Tools.DeviceInfo reads from the relay's device, model and session records and from a
// desktop session entry, which the records in Records.cs do not hold; they follow those records'
// last slots.

internal partial struct DeviceRecord
{
    [Length(19)] public byte[] GuidBytes;
    [Length(20)] public string DeviceName;
    [Length(21)] public string PrivateIP;
    [Length(22)] public string PrivateBridgeIP;
    [Length(23)] public string PrivateWANIP;
    [Length(24)] public string PublicIP;
    [Length(25)] public int TAP;
    [Length(26)] public bool IsDeviceOwner;
    [Length(27)] public uint Flags;
    [Length(28)] public long ClientVersion;
    [Length(29)] public uint ProtocolVersion;
    [Length(30)] public Endpoint2 PermissionMask;
    [Length(31)] public Devices.LicenseType LicenseType;
}

internal partial struct ModelRecord
{
    [Length(14)] public int ID;
    [Length(15)] public byte[] GuidBytes;
    [Length(16)] public uint ProtocolVersion;
    [Length(17)] public uint Flags;
    [Length(18)] public long ClientVersion;
    [Length(19)] public string PublicIP;
    [Length(20)] public string PrivateIP;
    [Length(21)] public string PrivateBridgeIP;
    [Length(22)] public string PrivateWANIP;
    [Length(23)] public bool IsPeerToPeerConnected;
    [Length(24)] public DateTimeOffset? LastLoginTime;
}

internal partial struct SessionRecord
{
    [Length(53)] public int DeviceID;
    [Length(54)] public string DeviceName;
    [Length(55)] public string PublicIP;
    [Length(56)] public string PrivateIP;
    [Length(57)] public string BridgeIP;
    [Length(58)] public string WANIP;
    [Length(59)] public int ProtocolVersion;
    [Length(60)] public long ClientVersion;
    [Length(61)] public int OSPlatformID;
    [Length(62)] public int OSMajor;
    [Length(63)] public int OSMinor;
    [Length(64)] public int OSBuild;
    [Length(65)] public int OSServicePack;
    [Length(66)] public int OSSystemFamily;
    [Length(67)] public DateTimeOffset? LastLoginTime;
    [Length(68)] public byte[] OriginGuidBytes;
    [Length(69)] public bool IsPeerToPeerConnected;
}
