/// <summary>
/// The UI languages ILanguageService maps to and from language codes.
/// </summary>
internal enum Language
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
}
