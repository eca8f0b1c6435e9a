/// <summary>One rule of the VPN's local packet filter (the client builds its filter with none).</summary>
internal sealed class FirewallRule
{
}
