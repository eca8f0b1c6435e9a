using System;
using System.Collections.Generic;
using App.Shell;

internal partial interface ILanguageService
{
    /// <summary>
    /// The languages the settings screen offers.
    /// </summary>
    public static IReadOnlyCollection<AppLanguage> SupportedLanguages { get; } = Enum.GetValues<AppLanguage>();
}

namespace App.Shell
{
    internal enum AppLanguage
    {
        English,
        French,
        German,
        Italian,
        Spanish,
        Chinese,
        Japanese,
        Korean,
        Portuguese
    }
}
