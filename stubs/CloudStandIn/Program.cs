// Runs the cloud stand-in (ManagementApi.cs) on 127.0.0.1 until Enter:
//   dotnet run --project stubs/CloudStandIn -- [api port] [client id] [user id] [user name] [device id VNC host VNC port]
// The client's start takes the API address (http://127.0.0.1:<port>/api: the device parameters'
// address needs a path before its own part) and the client id. With a device id, that device is
// registered with one sub-device whose VNC service is at the given host and port.
using System;

namespace CloudStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var api = new ManagementApi(args.Length > 0 ? int.Parse(args[0]) : 0);
            api.Clients[args.Length > 1 ? args[1] : "client"] = true;
            api.Users[args.Length > 2 ? args[2] : "user"] = new StandInUser { Username = args.Length > 3 ? args[3] : "operator" };
            if (args.Length > 6)
                api.Devices[Guid.Parse(args[4])] = new StandInDevice { Name = "device", VncHost = args[5], VncPort = int.Parse(args[6]) };
            Console.WriteLine($"Management API on {api.Url}");
            Console.ReadLine();
        }
    }
}
