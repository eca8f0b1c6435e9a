using System.ComponentModel;

internal sealed partial class RouterConfigurationViewModel
{
    /// <summary>No error for the object as a whole; fields are checked through the indexer.</summary>
    public string Error => string.Empty;
}
