// Runs the remote device stand-in (RemoteDevice.cs) on 127.0.0.1 until Ctrl+C or SIGTERM:
//   dotnet run --project stubs/RemoteDeviceStandIn -- <password> <folder> [port]
// The port defaults to the setting REMOTE_DEVICE_PORT, else 5936. Connect the client to
// 127.0.0.1 with that port and password, and trust the certificate it presents.
using System;
using System.Threading;

namespace RemoteDeviceStandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        var port = args.Length > 2
            ? int.Parse(args[2])
            : int.TryParse(Environment.GetEnvironmentVariable("REMOTE_DEVICE_PORT"), out var setting) ? setting : RemoteDevice.DefaultPort;
        using var device = new RemoteDevice(args[0], args.Length > 1 ? args[1] : Environment.CurrentDirectory, port).Start();
        device.LogText = $"{DateTime.UtcNow:u} stand-in device on 127.0.0.1:{device.Port}, serving {device.Folder}{Environment.NewLine}";
        Console.Write(device.LogText);
        Thread.Sleep(Timeout.Infinite);
    }
}
