public partial class XmlSettingsStore
{
    /// <summary>
    /// Ends a round of changes: what was set is written to the file.
    /// </summary>
    public void Stop()
    {
        Save();
    }
}
