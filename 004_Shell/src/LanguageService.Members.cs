using System;

internal sealed partial class LanguageService
{
    /// <summary>
    /// Applies the language saved by an earlier explicit choice, if it is still a valid code; the
    /// store is not written.
    /// </summary>
    private bool TrySetCurrentLanguageFromSettings()
    {
        try
        {
            string languageCode = this.localResourcesManager.GetSetting<string>(StringDecoder.GetString(1375961686), null);
            if (!IsValidLanguageCode(languageCode))
                return false;
            SetCurrentUiCulture(languageCode);
            return true;
        }
        catch (Exception ex)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogError((Microsoft.Extensions.Logging.ILogger)this.logger, StringDecoder.GetString(1375961689) + ex.Message);
        }
        return false;
    }
}
