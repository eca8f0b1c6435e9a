using System;

/// <summary>
/// The view model the main window shows (DeviceListViewModel).
/// </summary>
public interface DiscoveryViewModel
{
}

/// <summary>
/// Asks the device list to run discovery again.
/// </summary>
public sealed class DeviceDiscoveredMessage
{
}

/// <summary>
/// Whether a device answered a restart request.
/// </summary>
public enum ProbeOutcome
{
    NotFound,
    Found,
}

/// <summary>
/// Answer code of a set-IP reply (2004), sent as a byte.
/// </summary>
internal enum ReplyCode : byte
{
    Ok = 0,
    RestartRequired = 1,
    Failed = 2,
}

/// <summary>
/// Answer code of a reboot reply (2006), sent as a byte.
/// </summary>
internal enum TagId : byte
{
    Restarting = 0,
    Failed = 1,
}

/// <summary>
/// A packet, a fragment or a body that does not decode.
/// </summary>
internal sealed class ChunkException : Exception
{
}
