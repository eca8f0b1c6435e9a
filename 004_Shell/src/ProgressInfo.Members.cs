/// <summary>A packet handed on by a stream: Length bytes of Buffer from Offset.</summary>
internal sealed partial class ProgressInfo
{
    public byte[] Buffer { get; set; }

    public int Offset { get; set; }

    public int Length { get; set; }
}
