/// <summary>
/// Holds a server address, user name and password unchanged; HasUserName rejects null or empty
/// names.
/// </summary>
public sealed class Credentials3(string serverAddress, string userName, string password) {
    public string GetServerAddress() => serverAddress;
    public string Username => userName;
    public string Password => password;
    public bool HasUserName() => !string.IsNullOrEmpty(Username);
}
