/// <summary>
/// The device switched desktop or display: the display shown, its size, depth and the screen
/// sharing mode (low 4 bits colour format, high 16 bits pixel layout).
/// </summary>
[MessageRecord]
internal struct DisplayChangeInfo
{
    [Length(0)]
    public int SelectedDisplay;
    [Length(1)]
    public int MonitorIndex;
    [Length(2)]
    public int SubDisplayIndex;
    [Length(3)]
    public int Width;
    [Length(4)]
    public int Height;
    [Length(5)]
    public int DepthBytes;
    [Length(6)]
    public uint ScreenSharingMode;
}
