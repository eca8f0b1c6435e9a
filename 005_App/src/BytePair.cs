/// <summary>
/// Pairs a key byte array with a value byte array, storing both references unchanged.
/// </summary>
internal sealed class BytePair
{
    public readonly byte[] Key;
    public readonly byte[] Value;

    public BytePair(byte[] key, byte[] value)
    {
        Key = key;
        Value = value;
    }
}
