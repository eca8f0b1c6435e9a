using System;

/// <summary>Flags sent to the peer with the adapter settings (Frame4.Width) and given to the filter.</summary>
[Flags]
internal enum RuleFlags
{
    None = 0,
    IsPro = 1,
    PromiscuousMode = 2,
}
