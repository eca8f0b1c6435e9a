/// <summary>One row of NetworkUsageMonitor's top-talkers list.</summary>
internal sealed class NetworkStatistics2
{
    public string IPAddress { get; set; }
    public string MACAddress { get; set; }
    public int TotalBytesPerSecond { get; set; }
    public int SendBytesPerSecond { get; set; }
    public float SendPercentage { get; set; }
    public int ReceiveBytesPerSecond { get; set; }
    public float ReceivePercentage { get; set; }
}
