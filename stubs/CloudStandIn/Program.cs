// Runs the cloud stand-in (ManagementApi.cs) on 127.0.0.1 until Enter:
//   dotnet run --project stubs/CloudStandIn -- [api port] [client id] [user id] [user name]
// The client's start takes the API address (http://127.0.0.1:<port>/) and the client id.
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
            Console.WriteLine($"Management API on {api.Url}");
            Console.ReadLine();
        }
    }
}
