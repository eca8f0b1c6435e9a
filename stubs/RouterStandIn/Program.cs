// Runs one stand-in router (StandInRouter.cs) on 127.0.0.1 until Enter:
//   dotnet run --project stubs/RouterStandIn -- [port, default 9033] [user] [password] [LAN name] [WAN name]
// Point the configurator at it with the settings DiscoveryAddress=127.0.0.1 and DiscoveryPort. The
// configurator names the admin user and the interfaces by hidden strings, whose stand-ins are the
// defaults here ("s" + key).
using System;

namespace RouterStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9033;
            using var router = new StandInRouter(port);
            router.SetPassword(args.Length > 1 ? args[1] : "s452218922", args.Length > 2 ? args[2] : "Router-1");
            router.AddInterface(args.Length > 3 ? args[3] : "s452214476", new byte[] { 2, 0, 0, 0, 0, 1 }, false, "192.168.1.1", "255.255.255.0");
            router.AddInterface(args.Length > 4 ? args[4] : "s452214490", new byte[] { 2, 0, 0, 0, 0, 2 }, true);
            Console.WriteLine($"Stand-in router {router.Name} ({router.Id}) on 127.0.0.1:{router.Port}");
            Console.ReadLine();
        }
    }
}
