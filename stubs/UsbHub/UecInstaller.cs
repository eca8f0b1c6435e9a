// Stand-in for the virtual USB hub driver that remote USB plugs the device's shared USB devices
// into (UecInstaller, its wrapper), and for its installer (InstallerRepairer). Neither is in the
// repo, and a driver cannot be installed here. This hub lives in the process: installing and
// uninstalling set its state, the USB-over-network link plugs a shared device into a port
// (AttachRemoteDevice) or unplugs it, and the client opens the hub, looks ports up by their
// properties (PortPrimaryId = hardware id, PortSecondaryId = parent device object) and powers
// them on and off.
using System;
using System.Collections.Generic;
using System.Linq;

public static class UecInstaller
{
    private const string HubPath = @"\\.\UsbHubStandIn";
    private static readonly object Gate = new();
    private static readonly List<Port> Ports = new();
    private static bool installed;
    private static nint openHandle;

    public static string HubDevicePath => HubPath;

    public static bool IsInstalled()
    {
        lock (Gate)
        {
            return installed;
        }
    }

    /// <summary>The installed driver's version; 0 when none is installed.</summary>
    public static int GetInstalledVersion() => IsInstalled() ? 2 : 0;

    public static bool IsReady() => IsInstalled();

    internal static void SetInstalled(bool value)
    {
        lock (Gate)
        {
            installed = value;
            if (!value)
            {
                Ports.Clear();
                openHandle = 0;
            }
        }
    }

    public static bool OpenHub(string devPath, out nint handle)
    {
        lock (Gate)
        {
            handle = 0;
            if (!installed || devPath != HubPath)
            {
                return false;
            }

            openHandle = openHandle == 0 ? 1 : openHandle;
            handle = openHandle;
            return true;
        }
    }

    /// <summary>The network link plugs a device the remote side shares into a free port.</summary>
    public static void AttachRemoteDevice(string hardwareId, string parentDeviceObject)
    {
        lock (Gate)
        {
            if (!Ports.Any(p => p.PrimaryId == hardwareId && p.SecondaryId == parentDeviceObject))
            {
                Ports.Add(new Port(hardwareId, parentDeviceObject));
            }
        }
    }

    /// <summary>The network link unplugs a device the remote side stopped sharing.</summary>
    public static void DetachRemoteDevice(string hardwareId, string parentDeviceObject)
    {
        lock (Gate)
        {
            Ports.RemoveAll(p => p.PrimaryId == hardwareId && p.SecondaryId == parentDeviceObject);
        }
    }

    public static bool GetPortProperty(nint hub, int port, string name, out object value)
    {
        lock (Gate)
        {
            value = null!;
            if (!IsOpen(hub) || port < 0 || port >= Ports.Count)
            {
                return false;
            }

            value = name switch
            {
                "PortPrimaryId" => Ports[port].PrimaryId,
                "PortSecondaryId" => Ports[port].SecondaryId,
                _ => null!,
            };
            return value != null;
        }
    }

    public static void ConfigurePort(nint hub, int port)
    {
        lock (Gate)
        {
            if (IsOpen(hub) && port >= 0 && port < Ports.Count)
            {
                Ports[port].Configured = true;
            }
        }
    }

    public static bool PowerOnPort(nint hub, int port, bool wait, string reserved)
    {
        lock (Gate)
        {
            if (!IsOpen(hub) || port < 0 || port >= Ports.Count || !Ports[port].Configured)
            {
                return false;
            }

            Ports[port].Powered = true;
            return true;
        }
    }

    public static bool PowerOffPort(nint hub, int port)
    {
        lock (Gate)
        {
            if (!IsOpen(hub) || port < 0 || port >= Ports.Count || !Ports[port].Powered)
            {
                return false;
            }

            Ports[port].Powered = false;
            return true;
        }
    }

    public static void DetachPort(nint hub, int port)
    {
        lock (Gate)
        {
            if (IsOpen(hub) && port >= 0 && port < Ports.Count)
            {
                Ports[port].Configured = false;
            }
        }
    }

    /// <summary>Whether the device in that port is powered (in use on this machine).</summary>
    public static bool IsPortPowered(string hardwareId, string parentDeviceObject)
    {
        lock (Gate)
        {
            return Ports.Any(p => p.PrimaryId == hardwareId && p.SecondaryId == parentDeviceObject && p.Powered);
        }
    }

    private static bool IsOpen(nint hub) => installed && hub != 0 && hub == openHandle;

    private sealed class Port
    {
        public Port(string primaryId, string secondaryId)
        {
            PrimaryId = primaryId;
            SecondaryId = secondaryId;
        }

        public string PrimaryId { get; }
        public string SecondaryId { get; }
        public bool Configured { get; set; }
        public bool Powered { get; set; }
    }
}

/// <summary>The hub driver's installer: installs (primary) or removes (secondary) it.</summary>
public sealed class InstallerRepairer
{
    /// <summary>The system updates the driver needs and this machine lacks.</summary>
    public IEnumerable<string> GetMissingComponents() => Array.Empty<string>();

    public bool RunPrimaryRepair()
    {
        if (UecInstaller.IsInstalled())
        {
            return false;
        }

        UecInstaller.SetInstalled(true);
        return true;
    }

    public bool RunSecondaryRepair()
    {
        if (!UecInstaller.IsInstalled())
        {
            return false;
        }

        UecInstaller.SetInstalled(false);
        return true;
    }
}
