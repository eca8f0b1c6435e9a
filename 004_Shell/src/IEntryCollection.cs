/// <summary>Keeps the device's clipboard in step with this one (a session's clipboard synchronizer).</summary>
internal interface IEntryCollection
{
}
