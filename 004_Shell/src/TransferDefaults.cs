/// <summary>Sizes of a file transfer.</summary>
internal static class TransferDefaults
{
    /// <summary>Raw bytes per file chunk, before compression.</summary>
    public const int ChunkSize = 32768;
}
