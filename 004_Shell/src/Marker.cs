/// <summary>
/// Three empty marker kinds; instances of the same kind compare equal.
/// </summary>
public abstract record Marker
{
    public sealed record FirstMarker : Marker;

    public sealed record SecondMarker : Marker;

    public sealed record ThirdMarker : Marker;
}
