/// <summary>How a connection receives.</summary>
[System.Flags]
internal enum ConnectionOptions
{
    None = 0,
    ContinuousReceive = 1,
}
