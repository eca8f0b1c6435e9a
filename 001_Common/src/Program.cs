/*
 * Entry point that builds and runs the gRPC host, also registered to run as a Windows service.
 */
using System;
using System.Security;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Serilog;

public sealed class Program
{
    static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Must come before UseSerilog: the logger callback resolves IDataPathProvider, which
        // AddAppServices registers, to find the log file.
        builder.AddAppServices();

        var builderHost = builder.Host;
        builderHost.UseSerilog((context, services, loggerConfiguration) =>
        {
            var loggingServices = services.GetRequiredService<IDataPathProvider>();
            string logFile = loggingServices.GetLogDestFile();
            LogEventRenderer.SetServiceLoggerInitialization(logFile, loggerConfiguration);
        });
        StartupExtensions.AddGrpcServices(builder);
        StartupExtensions.AddApplicationServices(builder);
        ServiceRegistration.LoadServiceModules(builder);
        StartupExtensions.AddSingletonServices(builder);
        builder.Services.AddWindowsService();
        // Set global exception handler https://stackoverflow.com/questions/20973301/process-terminated-msg-without-the-use-of-jit-for-domainunload
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        // Build the app with the configuration.
        var app = builder.Build();

        // Resolved after Build because ILogStorage lives in the container; it is the settings
        // folder passed to LogStorage in AddAppServices.
        var serviceFolder = app.Services.GetRequiredService<ILogStorage>().GetServiceFolder();
        // Runs only after the host reports it has started, using the service folder resolved just above.
        app.Lifetime.ApplicationStarted.Register(() => StartupExtensions.LogServiceStarted(serviceFolder));
        // Exposes CacheKey as the gRPC service endpoint; the services it needs were registered
        // before Build.
        app.MapGrpcService<CacheKey>();
        app.Run();
    }

    [SecurityCritical]
    internal static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // Logs through the static Serilog logger; the runtime may still end the process after this
        // handler returns.
        Serilog.Log.Logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception");
    }
}
