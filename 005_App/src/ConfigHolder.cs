/// <summary>
/// Holds one ReplyCode, passed in through the primary constructor, in a public read-only field.
/// </summary>
sealed class ConfigHolder(ReplyCode manager) {
    public readonly ReplyCode config = manager;
}
