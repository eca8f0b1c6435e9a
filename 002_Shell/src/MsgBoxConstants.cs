internal static class MsgBoxConstants
{
    /// <summary>
    /// The program name heading each pattern of ArgumentParser's usage text: one word, as docopt
    /// takes the first word of a pattern for it.
    /// </summary>
    public const string REGULAR_APP_NAME = "SettingsApplet";
}
