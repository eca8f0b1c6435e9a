namespace App.Dialogs;

/// <summary>
/// Same pattern as ServiceLocator for four further converters. Each static accessor hands out a
/// single instance created at type initialization, so repeated lookups never allocate.
/// </summary>
internal static class ViewModelLocator {
    private static readonly AnyTrueConverter anyTrueConverter = new();
    private static readonly AllTrueConverter allTrueConverter = new();
    private static readonly fi thirdService = new();
    private static readonly DifferenceConverter differenceConverter = new();
    public static AnyTrueConverter GetFirstService() => anyTrueConverter;

    public static AllTrueConverter GetSecondService() => allTrueConverter;

    public static fi GetThirdService() => thirdService;

    public static DifferenceConverter FourthService => differenceConverter;
}
