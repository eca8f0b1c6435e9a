using System;

// Types that the wire records (Records.cs, Records.Messages.cs) and their callers name but that are not in
// the repo. Only the members callers use; partial so a later caller's members go in a file beside.

namespace Shell
{
    internal enum ConnectionStatus
    {
        Disconnected,
        Waiting,
        Connected,
        Success,
        Unauthorized,
    }

    internal enum PlatformKind { }

    internal enum ProfileKind { }
}

[Flags]
internal enum Endpoint2 : uint
{
    ReadUsers = 1u << 0,
    WriteUsers = 1u << 1,
    ManageFolders = 1u << 2,
    ViewStatistics = 1u << 3,
    ManageDevices = 1u << 4,
    AdministratorPermissions = ReadUsers | WriteUsers | ManageFolders | ViewStatistics | ManageDevices,
    NetworkSecurityPermissions = 1u << 5,
    Install = 1u << 6,
    AccessDesktopRead = 1u << 7,
    AccessDesktopWrite = 1u << 8,
    AccessVpn = 1u << 9,
    AccessSerial = 1u << 10,
    AccessFileRead = 1u << 11,
    AccessFileWrite = 1u << 12,
    AccessChat = 1u << 13,
    AccessSystem = 1u << 14,
    AccessPermissions = AccessDesktopRead | AccessDesktopWrite | AccessVpn | AccessSerial | AccessFileRead
        | AccessFileWrite | AccessChat | AccessSystem,
}

internal enum ServicePolicy { AllowAll }

internal enum ConnectionKind { VirtualAdapter, Relay }

internal enum CommandKind { EnableTap, SetIpAddress, SetBandwidth, SetFlags, SetAddressList, Disconnect }

internal enum ConfigOperation { Request, Update }

internal enum SessionState { Connected }

internal enum AccountKind { }
internal enum AccountState { }
internal enum AnnotationTarget { }
internal enum ApplyResult { }
internal enum AuthResult2 { }
internal enum ChunkKind { }
internal enum ConfigMode { }
internal enum DocumentSource { }
internal enum DocumentStyle { }
internal enum EntryKind { }
internal enum EnvelopeOwner { }
internal enum FileKind { }
internal enum HttpVerb { }
internal enum ItemOwner { }
internal enum ItemHolder2 { }
internal enum LinkSource { }
internal enum OwnerRef { }
internal enum PayloadKind { }
internal enum ProfileOwner { }
internal enum RetryPolicy { }
internal enum SelectionChoice { }
internal enum SettingsKind { }
internal enum StampKind { }
internal enum SubscriptionFilter { }
internal enum SubscriptionSource { }
internal enum SubscriptionTarget { }
internal enum SurfaceState { }
internal enum TextInputAlignment { }
internal enum TextInputStyle { }
internal enum TimedKind { }
internal enum TransferKind { }
internal enum TransferOptions { }
internal enum TransferTarget { }

[WireFormat] internal partial struct BindingInfo { }
[WireFormat] internal partial struct BindingItem { }
[WireFormat] internal partial struct CatalogEntry { }
[WireFormat] internal partial struct CatalogInfo { }
[WireFormat] internal partial struct Cell { }
[WireFormat] internal partial struct ContactInfo { }
[WireFormat] internal partial struct ContentInfo { }
[WireFormat] internal partial struct Credential { }
[WireFormat]
internal partial struct DeviceSeed
{
    [Length(0)]
    public Devices.LicenseType Kind;
    [Length(1)]
    public string Name;
    [Length(2)]
    public int Slot;
}
[WireFormat] internal partial struct FileRecord { }
[WireFormat] internal partial struct FrameData { }
[WireFormat] internal partial struct Group { }
[WireFormat] internal partial struct GroupMember { }
[WireFormat] internal partial struct HolderValue { }
[WireFormat] internal partial struct IndexedPayload { }
[WireFormat] internal partial struct Job { }
[WireFormat] internal partial struct KeyEntry { }
[WireFormat]
internal partial struct KeyValueEntry
{
    [Length(0)]
    public string Remote1;
    [Length(1)]
    public string Remote2;
}
[WireFormat] internal partial struct LayoutNode { }
[WireFormat] internal partial struct Notice { }
[WireFormat] internal partial struct PackageInner { }
[WireFormat] internal partial struct PolicyEntry { }
[WireFormat] internal partial struct Region { }
[WireFormat] internal partial struct RoutingRuleInfo { }
[WireFormat] internal partial struct RowInfo { }
[WireFormat] internal partial struct ScanInfo { }
[WireFormat] internal partial struct ScanItem { }
[WireFormat] internal partial struct ServerConfig { }
[WireFormat] internal partial struct SessionHandle { }
[WireFormat] internal partial struct SettingsInfo { }
