/// <summary>One firewall rule as sent to the peer in a FirewallRuleSet.</summary>
[WireFormat]
internal struct RuleEntry
{
}
