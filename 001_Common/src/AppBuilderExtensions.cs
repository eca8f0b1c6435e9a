using System.IO;

using BrandingResources;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

public static class AppBuilderExtensions
{
    public static WebApplicationBuilder AddAppServices(this WebApplicationBuilder builder)
    {
        // Every folder sits under the machine-wide application data folder, so all users and the
        // service account resolve the same paths; the "ProgramData" setting (on Windows the
        // variable of that name, or --ProgramData=…) can point it elsewhere.
        string subFolder = Path.Combine(builder.Configuration["ProgramData"] ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), AppResources.RelativeApplicationDataPath);
        string appTargetFolder = Path.Combine(subFolder, "TargetSetup", "ZensatiaQuasavikRpaApp" + AppResources.ServiceName.Replace(" @", string.Empty));
        string appSettingsFolder = Path.Combine(subFolder, "Service", "Services.Tools");
        // The settings folder is handled before the Unix socket is configured there, and the same
        // folder is passed to log storage.
        StartupExtensions.CreateServiceFolder(appSettingsFolder);
        StartupExtensions.ConfigureUnixSocket(builder, appSettingsFolder);
        // service DI
        builder.Services.AddSingleton<IDataPathProvider>(new DataPathProvider(appTargetFolder));
        builder.Services.AddSingleton<ILogStorage>(new LogStorage(appSettingsFolder));
        return builder;
    }

}
