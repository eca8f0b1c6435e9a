/// <summary>Count2 bytes of Data from Offset2, received on a connection.</summary>
internal sealed class DataEventArgs2 : System.EventArgs
{
    public byte[] Data { get; set; }

    public int Offset2 { get; set; }

    public int Count2 { get; set; }
}
