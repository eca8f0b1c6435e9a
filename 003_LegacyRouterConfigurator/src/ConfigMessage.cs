using System.Collections.Generic;

/// <summary>
/// The header tree of a router message: a list of typed values and a list of child messages.
/// </summary>
internal sealed class ConfigMessage
{
    public List<object> Values = new List<object>();
    public List<ConfigMessage> Children = new List<ConfigMessage>();
}
