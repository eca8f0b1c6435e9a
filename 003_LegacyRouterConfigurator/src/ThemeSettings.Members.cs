/// <summary>The font size labels offered (and compared) by ThemeSettings.</summary>
internal sealed partial class ThemeSettings
{
    private const string SmallString = "small";
    private const string LargeString = "large";
}
