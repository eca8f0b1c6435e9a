using System.Security.Cryptography.X509Certificates;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

/// <summary>
/// The certificate prompt (ContextWindow): the device's certificate that TLS could not verify,
/// whether another one is pinned for the address, and the user's answer. Closing the window
/// without an answer rejects the certificate.
/// </summary>
internal sealed partial class CertificateTrustViewModel : ObservableObject
{
    public CertificateTrustViewModel(X509Certificate2 certificate, StatusSnapshot validation)
    {
        Subject = certificate.Subject;
        Issuer = certificate.Issuer;
        Thumbprint = certificate.GetCertHashString();
        ValidUntil = certificate.NotAfter.ToString("d");
        IsChanged = validation.Kind() == StatusSnapshot.PresenceState.Changed;
    }

    public string Subject { get; }
    public string Issuer { get; }
    public string Thumbprint { get; }
    public string ValidUntil { get; }

    /// <summary>Another certificate was trusted for this address before.</summary>
    public bool IsChanged { get; }

    public AuthenticationResult Result { get; private set; } = AuthenticationResult.Rejected;

    [RelayCommand]
    private void Reject(object? window) => Answer(AuthenticationResult.Rejected, window);

    [RelayCommand]
    private void TrustOnce(object? window) => Answer(AuthenticationResult.TrustedOnce, window);

    [RelayCommand]
    private void TrustPermanently(object? window) => Answer(AuthenticationResult.TrustedPermanently, window);

    private void Answer(AuthenticationResult result, object? window)
    {
        Result = result;
        (window as Window)?.Close();
    }
}
