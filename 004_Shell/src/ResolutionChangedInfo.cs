/// <summary>The resolution of the shown display changed.</summary>
[MessageRecord]
internal struct ResolutionChangedInfo
{
    [Length(0)]
    public int Width;
    [Length(1)]
    public int Height;
    [Length(2)]
    public int SelectedDisplay;
    [Length(3)]
    public int MonitorIndex;
    [Length(4)]
    public int SubDisplayIndex;
}
