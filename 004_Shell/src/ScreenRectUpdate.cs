/// <summary>One updated rectangle of the remote screen, sent on its own.</summary>
[MessageRecord]
internal sealed partial class ScreenRectUpdate
{
    [Length(0)]
    public int X;
    [Length(1)]
    public int Y;
    [Length(2)]
    public int Width;
    [Length(3)]
    public int Height;
    [Length(4)]
    public byte[] Data;
}
