using Google.Protobuf.Collections;

/// <summary>
/// The names the XML settings handler reads the request under (see ProductKey).
/// </summary>
public sealed partial class StringListMessage
{
    public RepeatedField<string> SettingValues => Names;

    public RepeatedField<string> SettingsTypes => Labels;

    public string SettingsFilename => Value;
}
