/*
 * Holds one instance each of the settings, navigation, dialog and telemetry services, created when
 * the class is first used, and hands out that same instance on every call.
 */
namespace App.Shell;

internal static class ServiceHostBuilder
{
    private static readonly SettingsService SettingsService = new ();
    private static readonly NavigationService NavigationService = new ();
    private static readonly DialogService DialogService = new ();
    private static readonly TelemetryService TelemetryService = new ();

    public static SettingsService GetSettingsService()
    {
        return SettingsService;
    }

    public static NavigationService GetNavigationService()
    {
        return NavigationService;
    }

    public static DialogService GetDialogService()
    {
        return DialogService;
    }

    /// <summary>
    /// Exposed as a property, unlike the other three.
    /// </summary>
    public static TelemetryService Telemetry
    {
        get
        {
            return TelemetryService;
        }
    }
}
