using System;
using System.Collections.Generic;

// Types that Tools.DeviceInfo and its callers name but that are not in the repo; only the members
// callers use.

/// <summary>The operating-system family a device reports (an int on the wire).</summary>
internal enum FamilyKind
{
    Windows,
    Linux_x86,
    Linux_x64,
    Linux_ARMv7,
    MacOS_ARM,
}

/// <summary>Protocol features a device reports as flag bits.</summary>
[Flags]
internal enum ProtocolFlagSet : uint
{
    FileTransfer = 1u << 0,
    ProcessExecution = 1u << 1,
    Chatable = 1u << 2,
    VPN = 1u << 3,
    USBSharing = 1u << 4,
    SerialPortSharing = 1u << 5,
    DesktopUpdate = 1u << 6,
    AugmentedReality = 1u << 7,
    IsMobileRuntime = 1u << 8,
    ContainerRuntime = 1u << 9,
}

internal static partial class WindowsReleaseMapper
{
    internal enum CpuArchitecture
    {
        x86,
        x64,
        ARM32,
        ARM64,
    }

    internal enum UpdateStatus
    {
        UpToDate,
        Available,
        Scheduled,
        Running,
        Failed,
    }
}

/// <summary>A sub-device of a device and the services it offers.</summary>
internal partial interface IServiceNode
{
    int ID { get; }
    string Name { get; }
}
