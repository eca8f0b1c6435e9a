// Runs the management API stand-in by hand until Ctrl+C or SIGTERM: dotnet run --project stubs/ManagementApiStandIn -- [port]
using System;
using System.Threading.Tasks;

internal static class Program
{
    private static async Task Main(string[] args)
    {
        await using var server = await ManagementApiStandIn.ManagementApiStandIn.StartAsync(args.Length > 0 ? int.Parse(args[0]) : 0);
        Console.WriteLine($"{server.Url} (domain {server.Domain}, user {server.Username} / {server.Email}, password {server.Password})");
        await server.WaitForShutdownAsync();
    }
}
