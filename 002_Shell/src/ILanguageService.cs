/*
 * Converts in both directions between AppLanguage values and two-letter ISO language codes, as
 * static helpers for implementers of the get and set methods. Unknown input falls back to English
 * either way, so an unmapped code such as "xx" becomes English and then "en".
 */
#region

using App.Shell;

#endregion

internal partial interface ILanguageService
{
    public AppLanguage GetCurrentLanguage();

    public void SetCurrentLanguage(AppLanguage language);
    public void SetCurrentLanguage(string      language);

    public static string LanguageToLanguageCode(AppLanguage language)
    {
        return language switch
        {
            AppLanguage.English => "en",
            AppLanguage.French => "fr",
            AppLanguage.German => "de",
            AppLanguage.Italian => "it",
            AppLanguage.Spanish => "es",
            AppLanguage.Chinese => "zh",
            AppLanguage.Japanese => "ja",
            AppLanguage.Korean => "ko",
            AppLanguage.Portuguese => "pt",
            _ => "en"
        };
    }

    public static AppLanguage LanguageCodeToLanguage(string languageCode)
    {
        // Lowercasing lets "FR" match "fr". A null code throws here before the switch is reached.
        var code = languageCode.ToLower();

        return code switch
        {
            "en" => AppLanguage.English,
            "fr" => AppLanguage.French,
            "de" => AppLanguage.German,
            "it" => AppLanguage.Italian,
            "es" => AppLanguage.Spanish,
            "zh" => AppLanguage.Chinese,
            "ja" => AppLanguage.Japanese,
            "ko" => AppLanguage.Korean,
            "pt" => AppLanguage.Portuguese,
            _ => AppLanguage.English
        };
    }
}
