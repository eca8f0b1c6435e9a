using System;

/// <summary>A path and the times to set on it (ChannelEvent.SetFileTimes).</summary>
internal sealed class TimestampedLabel
{
    public string Title;
    public DateTime Expires;
    public DateTime Created;
    public DateTime Modified;
}
