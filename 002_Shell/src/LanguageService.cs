/*
 * Sets the UI culture by trying sources in a fixed order and stopping at the first that succeeds:
 * the requested code, then a preference-based attempt, then an integer culture identifier under a
 * machine policy registry key, and finally English. Only the requested-code path writes the
 * culture name to the PreferenceStore and refreshes translations. A code is usable when it names a
 * known culture and the global localization resources yield a resource set for it. Reading the
 * language back maps the current UI culture's two-letter name to an AppLanguage.
 */
#region

using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using App.Shell;
using BrandingResources;
using LocalizationResources;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using AppResources = BrandingResources.AppResources;

#endregion

internal sealed partial class LanguageService : ILanguageService
{
    private readonly PreferenceStore          application_;
    private readonly ILogger<LanguageService> logger_;

    public LanguageService(PreferenceStore application, ILogger<LanguageService> logger)
    {
        logger_      = logger;
        application_ = application;

        application_.ClearCultureCache();
    }

    public AppLanguage GetCurrentLanguage()
    {
        return ILanguageService.LanguageCodeToLanguage(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
    }

    public void SetCurrentLanguage(AppLanguage language)
    {
        SetCurrentLanguage(ILanguageService.LanguageToLanguageCode(language));
    }

    /// <summary>
    /// If "fr" is supported, the first step succeeds and the rest are skipped. An empty or unknown
    /// code falls through to the next source.
    /// </summary>
    public void SetCurrentLanguage(string language)
    {
        // Try to set from configuration first
        if (TrySetFromConfiguration(language))
        {
            return;
        }

        if (TrySetFromPreferences())
        {
            return;
        }

        // Try to set from Windows registry
        if (TrySetFromWindowsRegistry())
        {
            return;
        }

        // Default to English if nothing else works
        SetDefaultLanguage();
    }

    private bool TrySetFromConfiguration(string language)
    {
        try
        {
            if (!IsLanguageSupported(language))
            {
                return false;
            }

            // The value stored is the culture's Name rather than the raw argument. Translations
            // are refreshed only after the culture has switched.
            var culture = SetCultureInfo(language);
            application_.SetValue(NativeMethods.LanguageTag, culture.Name);

            application_.RefreshAllTranslations();
            return true;
        } catch (Exception ex)
        {
            logger_.LogError("Error setting language from configuration: {Error}", ex.Message);
            return false;
        }
    }

    [SupportedOSPlatform("windows6.1")]
    private bool TrySetFromWindowsRegistry()
    {
        var registryPath =
            $@"Software\Policies\{AppResources.CompanyName}\{AppResources.ProductName}";

        try
        {
            using var locationRegistryKey = Registry.LocalMachine.OpenSubKey(registryPath);

            if (locationRegistryKey == null)
            {
                logger_.LogError("Failed to open registry key: {RegistryPath}", registryPath);
                return false;
            }

            // The value must be a DWORD. A missing value gives null, which fails in
            // TryGetLanguage. A value of another type fails the cast and lands in the catch below.
            var languageCode = (int?)locationRegistryKey.GetValue(NativeMethods.LanguageTag);
            if (!TryGetLanguage(languageCode, out var language) || !IsLanguageSupported(language))
            {
                logger_.LogError("Language {LanguageCode} not found in registry", languageCode);
                return false;
            }

            // Unlike the configuration path, this neither stores the language nor refreshes
            // translations.
            SetCultureInfo(language);
            return true;
        } catch (Exception ex)
        {
            logger_.LogError("Error reading language from registry: {Error}", ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Turns a culture identifier into its two-letter name, so 1036 gives "fr". Null leaves the
    /// empty string, and an unknown identifier throws inside; both cases yield false.
    /// </summary>
    private static bool TryGetLanguage(int? languageCode, out string language)
    {
        language = string.Empty;
        try
        {
            if (languageCode != null)
            {
                language = CultureInfo.GetCultureInfo(languageCode.Value).TwoLetterISOLanguageName;
            }
        } catch
        {
            return false;
        }

        return !string.IsNullOrEmpty(language);
    }

    private static void SetDefaultLanguage()
    {
        SetCultureInfo("en");
    }

    private static CultureInfo SetCultureInfo(string cultureName)
    {
        var culture = new CultureInfo(cultureName);

        CultureInfo.CurrentUICulture = culture;
        return culture;
    }

    /// <summary>
    /// The checks short-circuit, so HasLocalizationSupport builds a CultureInfo only for a name
    /// already found among all cultures.
    /// </summary>
    private static bool IsLanguageSupported(string? language)
    {
        return !string.IsNullOrEmpty(language) && IsValidCultureName(language) && HasLocalizationSupport(language);
    }

    private static bool IsValidCultureName(string cultureName)
    {
        // The comparison ignores case, so "FR" matches the "fr" culture.
        return CultureInfo.GetCultures(CultureTypes.AllCultures)
                          .Any(culture => string.Equals(culture.Name, cultureName, StringComparison.CurrentCultureIgnoreCase));
    }

    private static bool HasLocalizationSupport(string language)
    {
        var resourceManager = LocalizationResources_Global.ResourceManager;

        // Passing true for tryParents lets resources of a parent culture count as support.
        return resourceManager.GetResourceSet(new CultureInfo(language), true, true) != null;
    }
}
