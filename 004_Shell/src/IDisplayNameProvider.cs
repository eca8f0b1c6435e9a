/// <summary>Supplies the label shown for an item.</summary>
internal interface IDisplayNameProvider
{
    string GetDisplayName();
}
