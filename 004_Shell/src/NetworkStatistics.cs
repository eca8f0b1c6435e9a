/// <summary>Link quality measured at one end of the session.</summary>
internal sealed class NetworkStatistics
{
    public QualityLevel Quality { get; set; } = QualityLevel.Unknown;

    internal enum QualityLevel
    {
        Unknown,
        Poor,
        Fair,
        Good,
    }
}
