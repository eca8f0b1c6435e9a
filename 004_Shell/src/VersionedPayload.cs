/// <summary>Data sent again and again, every GetVersion() seconds (PeriodicPoller).</summary>
internal sealed class VersionedPayload
{
    private readonly uint version;
    private readonly byte[] data;

    public VersionedPayload(uint version, byte[] data)
    {
        this.version = version;
        this.data = data;
    }

    public uint GetVersion() => version;

    public byte[] GetData() => data;
}
