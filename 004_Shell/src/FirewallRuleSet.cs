using System.Collections.Generic;

/// <summary>The firewall policy the VPN client sends the peer (ChannelEvent.FirewallRules).</summary>
[MessageRecord]
internal struct FirewallRuleSet
{
    [Length(0)]
    public ServicePolicy Policy;
    [Length(1)]
    public List<RuleEntry> InboundRules;
    [Length(2)]
    public List<RuleEntry> OutboundRules;
    [Length(3)]
    public byte[] Payload;
}
