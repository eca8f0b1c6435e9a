using System.IO;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// The start-up steps Program and AppBuilderExtensions call: folders, the Unix socket Kestrel
/// listens on, gRPC, and the handlers the gRPC service hands its requests to.
/// </summary>
internal static class StartupExtensions
{
    internal const string SocketFileName = "service.sock";

    /// <summary>Creates the service folder that holds the socket.</summary>
    public static void CreateServiceFolder(string folder)
    {
        Directory.CreateDirectory(folder);
    }

    /// <summary>
    /// Kestrel listens only on the socket file in the folder, over HTTP/2 (gRPC); a socket file
    /// left by an earlier run is removed first, as binding fails on it.
    /// </summary>
    public static void ConfigureUnixSocket(WebApplicationBuilder builder, string folder)
    {
        string socketPath = Path.Combine(folder, SocketFileName);
        File.Delete(socketPath);
        builder.WebHost.ConfigureKestrel(options => options.ListenUnixSocket(socketPath, listen => listen.Protocols = HttpProtocols.Http2));
    }

    public static void AddGrpcServices(WebApplicationBuilder builder)
    {
        builder.Services.AddGrpc();
    }

    public static void AddApplicationServices(WebApplicationBuilder builder)
    {
        builder.Services.AddSingleton(services => new HostList(services.GetRequiredService<IDataPathProvider>().GetDataFolder()));
        builder.Services.AddSingleton<PingHandler2>();
        builder.Services.AddSingleton<RepeatedFieldValidator>();
        builder.Services.AddSingleton<ProcessRunner>();
    }

    public static void AddSingletonServices(WebApplicationBuilder builder)
    {
        builder.Services.AddSingleton<LogSinkBase, LogSinkRegistry>();
    }

    /// <summary>Runs once the host has started: records where the service listens.</summary>
    public static void LogServiceStarted(string folder)
    {
        Serilog.Log.Logger.Information("Service started, listening on {SocketPath}", Path.Combine(folder, SocketFileName));
    }
}

/// <summary>Registers the handlers that drive Windows services.</summary>
internal static class ServiceRegistration
{
    public static void LoadServiceModules(WebApplicationBuilder builder)
    {
        builder.Services.AddSingleton<ServiceStarter>();
    }
}

/// <summary>The service's data folder (TargetSetup\…): its log file and the XML settings files.</summary>
public interface IDataPathProvider
{
    string GetLogDestFile();

    string GetDataFolder();
}

internal sealed class DataPathProvider : IDataPathProvider
{
    private readonly string folder;

    public DataPathProvider(string folder)
    {
        this.folder = folder;
    }

    public string GetLogDestFile() => Path.Combine(folder, "Logs", "Service.log");

    public string GetDataFolder() => folder;
}

/// <summary>The service folder (Service\Services.Tools) that holds the socket file.</summary>
public interface ILogStorage
{
    string GetServiceFolder();
}

internal sealed class LogStorage : ILogStorage
{
    private readonly string folder;

    public LogStorage(string folder)
    {
        this.folder = folder;
    }

    public string GetServiceFolder() => folder;
}
