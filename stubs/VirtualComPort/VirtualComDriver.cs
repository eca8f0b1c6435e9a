// Stand-in for the virtual COM port driver (a com0com/hub4com-style pair: a local COM port whose
// data goes over TCP to the device's serial bridge), which is not in the repo and cannot be
// installed here. Installing a port connects to the bridge and keeps the link under the port's
// name; releasing it closes the link. The port is not registered with the system (SerialPort
// .GetPortNames() does not list it), which is what the client sees when the driver cannot publish
// a port.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

public static class VirtualComDriver
{
    private static readonly object Gate = new();
    private static readonly Dictionary<string, TcpClient> Links = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Creates the port and connects it to address:port; throws when the bridge refuses.</summary>
    public static void Install(string portName, string address, int port, string lineSettings)
    {
        var link = new TcpClient();
        link.Connect(address, port);
        var settings = System.Text.Encoding.ASCII.GetBytes(lineSettings + "\n");
        link.GetStream().Write(settings, 0, settings.Length);
        lock (Gate)
        {
            if (Links.Remove(portName, out var old))
            {
                old.Dispose();
            }

            Links[portName] = link;
        }
    }

    /// <summary>Removes the port and closes its link; false when there was none.</summary>
    public static bool Remove(string portName)
    {
        lock (Gate)
        {
            if (!Links.Remove(portName, out var link))
            {
                return false;
            }

            link.Dispose();
            return true;
        }
    }

    public static bool IsInstalled(string portName)
    {
        lock (Gate)
        {
            return Links.ContainsKey(portName);
        }
    }
}
