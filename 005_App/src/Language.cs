/// <summary>
/// The UI languages ILanguageService (and 004_Shell's ILanguageCodeMap) map to and from language codes.
/// </summary>
public enum Language
{
    English,
    German,
    Danish,
    Spanish,
    French,
    Italian,
    Japanese,
    Korean,
    Polish,
    Chinese,
    Portuguese,
}
