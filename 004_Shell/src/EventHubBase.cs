/// <summary>The base of a session's message router (MessageBus).</summary>
internal abstract class EventHubBase
{
}
