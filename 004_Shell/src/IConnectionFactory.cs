using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

/// <summary>The prompts DeviceConnector asks of the connection window.</summary>
internal interface IConnectionFactory
{
    /// <summary>Opens the prompting session; disposing it closes the prompts.</summary>
    IDisposable OpenSession();

    /// <summary>The next request: an endpoint (address, password, port), a stop or an abort.</summary>
    Task<RecordBase> ReadHeaderAsync();

    /// <summary>Asks whether to trust a certificate the device presented.</summary>
    Task<AuthenticationResult> AuthenticateAsync(X509Certificate2 certificate, StatusSnapshot validation);

    Task SendAsync(string message, string title, Shell.MessageKind kind);
}
