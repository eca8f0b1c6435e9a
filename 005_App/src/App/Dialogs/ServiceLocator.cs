/*
 * Holds one shared instance of each of seven value converters, created when the type is first
 * initialized. Each accessor, whether a method or a property, returns that same instance on every
 * call. Every binding that uses an accessor therefore shares one converter object, and any state
 * it holds is shared too.
 */
namespace App.Dialogs;

internal static class ServiceLocator {
    /// <summary>
    /// Static readonly fields are created once per process and never replaced.
    /// </summary>
    private static readonly IsNullConverter isNullConverter = new();
    private static readonly NotNullToBoolConverter notNullToBoolConverter = new();
    private static readonly BooleanNegationConverter booleanNegationConverter = new();
    private static readonly ValueConverter valueConverter = new();
    private static readonly CenteringConverter centeringConverter = new();
    private static readonly TextJoinConverter textJoinConverter = new();
    private static readonly ResourceLookupConverter resourceLookupConverter = new();
    public static IsNullConverter GetPrimaryService() => isNullConverter;

    public static NotNullToBoolConverter SecondaryService => notNullToBoolConverter;

    public static BooleanNegationConverter GetTertiaryService() => booleanNegationConverter;

    public static ValueConverter GetQuaternaryService() => valueConverter;

    public static CenteringConverter QuinaryService => centeringConverter;

    public static TextJoinConverter SenaryService => textJoinConverter;

    public static ResourceLookupConverter GetSeptenaryService() => resourceLookupConverter;
}
