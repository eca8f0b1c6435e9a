using System;
using System.Text.RegularExpressions;

internal sealed class UsbPortManager
{
    private nint hHandle;

    public static void EnsureInitialized()
    {
        // This runs before every hub operation; when the driver is not installed, the device
        // service is stopped, but the operation still goes on.
        if (!IsDriverReady())
            StopDeviceService();
    }

    private static bool IsDriverReady()
    {
        return UecInstaller.IsInstalled();
    }

    private static void StopDeviceService()
    {
        DeviceService.Instance().Stop();
    }

    public bool OpenPort(string devPath)
    {
        EnsureInitialized();
        // hHandle is filled here and used by every later port call, so OpenPort must succeed
        // first.
        if (!UecInstaller.OpenHub(devPath, out hHandle))
        {
            Serilog.Log.Logger.Error("missing lib name: " + devPath);
            return false;
        }

        return true;
    }

    public void ConfigurePort(int port)
    {
        EnsureInitialized();
        UecInstaller.ConfigurePort(hHandle, port);
    }

    public bool PowerOnPort(int port)
    {
        EnsureInitialized();
        return UecInstaller.PowerOnPort(hHandle, port, true, string.Empty);
    }

    private bool PowerOffPort(int port)
    {
        EnsureInitialized();
        return UecInstaller.PowerOffPort(hHandle, port);
    }

    private void DetachPort(int port)
    {
        EnsureInitialized();
        UecInstaller.DetachPort(hHandle, port);
    }

    public bool ReleaseDevice(UsbPortItem item)
    {
        int port = FindPortIndex(item);
        if (port == -1)
            return false;

        // The port is detached before power is removed.
        DetachPort(port);
        return PowerOffPort(port);
    }

    public bool OpenDevice(UsbPortItem item)
    {
        int port = FindPortIndex(item);
        if (port == -1)
            return false;

        ConfigurePort(port);
        bool powered = PowerOnPort(port);
        if (!powered)
            ReleaseDevice(item);
        return powered;
    }

    private int FindPortIndex(UsbPortItem item)
    {
        int port = 0;
        string secondaryId = string.Empty;
        string primaryId = string.Empty;
        object primaryValue, secondaryValue;
        do
        {
            // The scan stops at the first port whose properties cannot be read or are null.
            if (!UecInstaller.GetPortProperty(hHandle, port, "PortPrimaryId", out primaryValue)
                || !UecInstaller.GetPortProperty(hHandle, port, "PortSecondaryId", out secondaryValue)
                || primaryValue == null || secondaryValue == null)
                break;

            primaryId = ExtractPrimaryId(primaryValue.ToString());
            secondaryId = ExtractSecondaryId(secondaryValue.ToString());
            // A port matches only when both its primary and secondary ids equal the item's.
            if (primaryId == item.USBPortInfo.GetPrefix() && secondaryId == item.USBPortInfo.GetSuffix())
                return port;

            port++;
        } while (!string.IsNullOrWhiteSpace(primaryId) || !string.IsNullOrWhiteSpace(secondaryId));

        Serilog.Log.Logger.Error($"No matching port found for {item}");
        return -1;
    }

    private string ExtractSecondaryId(string value)
    {
        Regex regex = new Regex("(.+)");
        Match match = regex.Match(value);
        if (!match.Success)
            return null;
        return match.Groups[1].Value;
    }

    private string ExtractPrimaryId(string value)
    {
        Regex fallback = new Regex("(.+)");
        Regex preferred = new Regex("(.+)");
        Match match = preferred.Match(value);
        // An empty value fails both patterns and yields null.
        if (!match.Success)
            match = fallback.Match(value);
        if (!match.Success)
            return null;
        return match.Groups[1].Value;
    }
}
