using System;
using Microsoft.Extensions.Logging;

internal sealed partial class LanguageService
{
    /// <summary>
    /// The language saved earlier (by an explicit choice or the settings screen), if supported.
    /// </summary>
    private bool TrySetFromPreferences()
    {
        try
        {
            var language = application_.GetValue(NativeMethods.LanguageTag);
            if (!IsLanguageSupported(language))
            {
                return false;
            }

            SetCultureInfo(language);
            return true;
        } catch (Exception ex)
        {
            logger_.LogError("Error reading language from preferences: {Error}", ex.Message);
            return false;
        }
    }
}
