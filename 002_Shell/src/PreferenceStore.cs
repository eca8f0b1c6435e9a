using System.Globalization;
using LocalizationResources;
using Microsoft.Extensions.Logging;
using Serilog.Core;

/// <summary>
/// The applet's preferences (the UI language under NativeMethods.LanguageTag), kept in its
/// settings XML through AppSettings.
/// </summary>
internal class PreferenceStore
{
    public string GetValue(string key)
    {
        return AppSettings.GetInstance().GetString(key, string.Empty);
    }

    public void SetValue(string key, string value)
    {
        AppSettings.GetInstance().SetString(key, value);
        AppSettings.GetInstance().Save();
    }

    /// <summary>
    /// Lets the localized texts follow the thread's UI culture again.
    /// </summary>
    public void ClearCultureCache()
    {
        LocalizationResources_Global.Culture = null;
        LocalizationResources_Settings.Culture = null;
    }

    /// <summary>
    /// Puts the localized texts on the UI culture just set, for every thread.
    /// </summary>
    public void RefreshAllTranslations()
    {
        LocalizationResources_Global.Culture = CultureInfo.CurrentUICulture;
        LocalizationResources_Settings.Culture = CultureInfo.CurrentUICulture;
    }
}

/// <summary>
/// The preference store of a running applet: it also applies the log level named in the settings
/// to the shared level switch.
/// </summary>
internal sealed class SessionManager : PreferenceStore
{
    public SessionManager(ILogger<SessionManager> logger, LoggingLevelSwitch levelSwitch)
    {
        levelSwitch.MinimumLevel = LoggingFactory.ParseLevel(AppSettings.GetInstance().GetString(ResourceLookup.ans(-657394829), ResourceLookup.ans(-657394844)));
        logger.LogInformation("Log level {Level}", levelSwitch.MinimumLevel);
    }
}

internal static class NativeMethods
{
    /// <summary>
    /// Name of the UI language value: the key the settings screen saves the language under, and
    /// the policy registry value.
    /// </summary>
    public const string LanguageTag = "dec5.language";
}
