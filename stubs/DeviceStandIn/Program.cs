// Runs the device stand-in (DeviceStandIn.cs) on 127.0.0.1 until Enter or Ctrl+C:
//   dotnet run --project stubs/DeviceStandIn -- [port, default 9033] [device count, default 2]
// Point the discovery tool at it with the settings DiscoveryAddress=127.0.0.1 and DiscoveryPort.
using System;
using System.Linq;
using System.Net;

namespace DeviceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9033;
            int count = args.Length > 1 ? int.Parse(args[1]) : 2;
            var devices = Enumerable.Range(1, count).Select(i => new StandInDevice
            {
                SerialNumber = $"SN{i:D6}",
                ProductModel = 1039,
                Manufacturer = "Stand-in",
                Model = $"Device {i}",
                Adapters =
                {
                    new StandInAdapter { Name = "WAN", Mac = new byte[] { 2, 0, 0, 0, 1, (byte)i }, Address = IPAddress.Parse($"10.0.0.{10 + i}"), Mask = IPAddress.Parse("255.0.0.0") },
                    new StandInAdapter { Name = "LAN", Mac = new byte[] { 2, 0, 0, 0, 2, (byte)i }, Address = IPAddress.Parse($"192.168.1.{10 + i}"), Mask = IPAddress.Parse("255.255.255.0") },
                },
            }).ToList();
            using var segment = new DeviceSegment(devices, port);
            Console.WriteLine($"{count} stand-in devices on 127.0.0.1:{segment.Port}");
            Console.ReadLine();
        }
    }
}
