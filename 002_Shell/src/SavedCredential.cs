/// <summary>
/// A saved sign-in of AppSettings: serial, label and secret (the secret is kept DPAPI-protected in
/// the file).
/// </summary>
internal sealed class SavedCredential
{
    private readonly string serial;
    private readonly string label;
    private readonly string secret;

    public SavedCredential(string serial, string label, string secret)
    {
        this.serial = serial;
        this.label = label;
        this.secret = secret;
    }

    public string GetSerial() => serial;

    public string GetLabel() => label;

    public string GetSecret() => secret;
}
