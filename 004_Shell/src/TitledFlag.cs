/// <summary>A named entry and whether it is a folder.</summary>
internal sealed class TitledFlag
{
    public string Title;
    public bool IsDefault;
}
