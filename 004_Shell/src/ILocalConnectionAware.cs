/// <summary>Knows whether the session runs over a local (LAN) connection and may take connection events.</summary>
internal interface ILocalConnectionAware
{
    bool IsLocalConnection { get; set; }

    bool OnConnectionEvent(ChannelEvent channelEvent, object state);
}
