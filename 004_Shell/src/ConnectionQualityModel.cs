using System.Windows.Media;

/// <summary>A session's connection quality as the VPN view shows it.</summary>
internal sealed class ConnectionQualityModel
{
    private readonly RemoteDeviceSession session;

    public ConnectionQualityModel(RemoteDeviceSession session) => this.session = session;

    public Brush ConnectionQualityColor => session.OverallConnectionQuality switch
    {
        NetworkStatistics.QualityLevel.Good => Brushes.Green,
        NetworkStatistics.QualityLevel.Fair => Brushes.Orange,
        NetworkStatistics.QualityLevel.Poor => Brushes.Red,
        _ => Brushes.Gray,
    };

    public string OverallConnectionQualityDisplay => session.OverallConnectionQuality.ToString();

    public bool IsLocalConnection => session.PlatformContext.GetCommandHandler().IsLocalConnection;

    public NetworkStatistics LocalQualityUI => session.LocalQuality;

    public NetworkStatistics RemoteQualityUI => session.RemoteQuality;
}
