/*
 * Chooses and applies the process UI culture used for localized resources. SetLanguage tries, in
 * order, the requested code, then TrySetCurrentLanguageFromSettings, then a culture id read from
 * the machine registry, and finally a fixed default; the first step that succeeds wins. A code is
 * accepted only if it names a known culture and a resource set for it can be obtained. A
 * successful explicit request is saved to the settings store, which the constructor starts and
 * that save stops.
 */
using System;
using System.Linq;
using Microsoft.Win32;

internal sealed partial class LanguageService : ILanguageCodeMap
{
    private readonly ISettingsStore localResourcesManager;

    private readonly Microsoft.Extensions.Logging.ILogger<LanguageService> logger;

    public LanguageService(ISettingsStore localResourcesManager, Microsoft.Extensions.Logging.ILogger<LanguageService> logger)
    {
        this.logger = logger;
        this.localResourcesManager = localResourcesManager;
        this.localResourcesManager.Start();
    }

    public Language GetLanguage()
    {
        return ILanguageCodeMap.LanguageCodeToLanguage(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
    }

    public void SetLanguage(Language language)
    {
        SetLanguage(ILanguageCodeMap.LanguageToLanguageCode(language));
    }

    /// <summary>
    /// Each Try step returns true only after it has set the UI culture, so later steps run only
    /// when the earlier ones failed.
    /// </summary>
    public void SetLanguage(string languageCode)
    {
        if (TrySetCurrentLanguage(languageCode))
            return;
        if (TrySetCurrentLanguageFromSettings())
            return;
        if (TrySetCurrentLanguageFromRegistry())
            return;
        HandleCannotDetectCurrentLanguageSetting();
    }

    private bool TrySetCurrentLanguage(string languageCode)
    {
        try {
            if (IsValidLanguageCode(languageCode)) {
                System.Globalization.CultureInfo newCulture = SetCurrentUiCulture(languageCode);
                // The culture's Name is stored under a fixed key and the store is then stopped; if
                // either call throws, the error is logged and false is returned even though the UI
                // culture has already changed.
                this.localResourcesManager.SetSetting(StringDecoder.GetString(1375961686), newCulture.Name);
                this.localResourcesManager.Stop();
                return true;
            }
        } catch (Exception ex) {
            Microsoft.Extensions.Logging.LoggerExtensions.LogError((Microsoft.Extensions.Logging.ILogger)this.logger, StringDecoder.GetString(1375961689) + ex.Message);
        }
        return false;
    }

    private bool TrySetCurrentLanguageFromRegistry()
    {
        // The subkey path wraps the branding company and product names in fixed segments and is
        // opened under HKEY_LOCAL_MACHINE; a missing key is logged and returns false.
        string subKeyPath = $"{StringDecoder.GetString(1375961651)}{BrandingResources.AppResources.CompanyName}{StringDecoder.GetString(1375941733)}{BrandingResources.AppResources.ProductName}{StringDecoder.GetString(1375961795)}";
        string name = StringDecoder.GetString(1375961686);
        try {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKeyPath)) {
                if (key == null) {
                    Microsoft.Extensions.Logging.LoggerExtensions.LogError((Microsoft.Extensions.Logging.ILogger)this.logger, StringDecoder.GetString(1375961812) + subKeyPath + StringDecoder.GetString(1375947743));
                    return false;
                }
                // A missing value yields null, which TryGetCultureInfo rejects; a value that is
                // not an int throws on this cast and is caught and logged below.
                int? localeId = (int?)key.GetValue(name);
                // The locale id is turned into a two-letter name, for example 1033 gives en, and
                // that name must still pass IsValidLanguageCode.
                if (!TryGetCultureInfo(localeId, out string cultureName) || !IsValidLanguageCode(cultureName)) {
                    Microsoft.Extensions.Logging.LoggerExtensions.LogError((Microsoft.Extensions.Logging.ILogger)this.logger, $"{StringDecoder.GetString(1375961733)}{localeId}{StringDecoder.GetString(1375947743)}");
                    return false;
                }
                SetCurrentUiCulture(cultureName);
                return true;
            }
        } catch (Exception ex) {
            Microsoft.Extensions.Logging.LoggerExtensions.LogError((Microsoft.Extensions.Logging.ILogger)this.logger, StringDecoder.GetString(1375961410) + ex.Message);
        }
        return false;
    }

    private static bool TryGetCultureInfo(int? localeId, out string cultureName)
    {
        // Starts empty, so a null id leaves nothing usable; an id that GetCultureInfo does not
        // know throws and gives false.
        cultureName = string.Empty;
        try {
            if (localeId != null) {
                cultureName = System.Globalization.CultureInfo.GetCultureInfo(localeId.Value).TwoLetterISOLanguageName;
            }
        } catch {
            return false;
        }
        return !string.IsNullOrEmpty(cultureName);
    }

    private static void HandleCannotDetectCurrentLanguageSetting()
    {
        // As the last resort, a fixed culture is applied without validation and is not saved.
        SetCurrentUiCulture(StringDecoder.GetString(1375961869));
    }

    private static System.Globalization.CultureInfo SetCurrentUiCulture(string languageCode)
    {
        System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo(languageCode);
        System.Globalization.CultureInfo.CurrentUICulture = cultureInfo;
        return cultureInfo;
    }

    private static bool IsValidLanguageCode(string languageCode)
    {
        if (string.IsNullOrEmpty(languageCode))
            return false;
        // The supported-culture check must run first, because the resource check constructs a
        // CultureInfo, which would throw for an unknown name.
        if (!IsSupportedCulture(languageCode))
            return false;
        if (!IsLocalizationResourceSetExists(languageCode))
            return false;
        return true;
    }

    private static bool IsSupportedCulture(string languageCode)
    {
        return System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures).Any(ci => string.Equals(ci.Name, languageCode, System.StringComparison.CurrentCultureIgnoreCase));
    }

    private static bool IsLocalizationResourceSetExists(string languageCode)
    {
        var resourceManager = LocalizationResources.LocalizationResources_Global.ResourceManager;
        // Because tryParents is set, a parent culture's resources also satisfy the check.
        return resourceManager.GetResourceSet(new System.Globalization.CultureInfo(languageCode), createIfNotExists: true, tryParents: true) != null;
    }
}
