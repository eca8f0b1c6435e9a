using System;
using Microsoft.Extensions.Logging;

internal sealed partial class LanguageService
{
    /// <summary>
    /// Applies the language saved by an earlier SetLanguage, if it is still available.
    /// </summary>
    private bool TryGetPersistedLanguagePreference()
    {
        try
        {
            var languageCode = Settings.GetSetting<string>(ResourceStrings.GetString(-1659879829), null);
            if (!CheckAvailability(languageCode))
            {
                return false;
            }

            SetUIThreadCulture(languageCode);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Saved language could not be applied");
        }

        return false;
    }
}
