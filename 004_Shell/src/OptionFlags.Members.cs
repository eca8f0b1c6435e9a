/// <summary>
/// Slot 0 of OptionFlags is the flag that turns the screen stream on or off: RemoteDisplay names it
/// IsActive when it stops the stream.
/// </summary>
internal partial struct OptionFlags
{
    public bool IsActive
    {
        get => HasClientLocalQualityMetricsHistory;
        set => HasClientLocalQualityMetricsHistory = value;
    }

    /// <summary>Slot 2, the encodings the client takes, as the screen code names it.</summary>
    public uint Mask
    {
        get => SupportedEncodingFlags;
        set => SupportedEncodingFlags = value;
    }
}
