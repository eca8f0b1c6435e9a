using System.Net;
using System.Security.Cryptography.X509Certificates;

/// <summary>Checks a device certificate that TLS could not verify against the ones trusted per address.</summary>
internal interface ICertificateValidator
{
    StatusSnapshot Validate(IPAddress address, X509Certificate2 certificate);

    void TrustOnce(IPAddress address, X509Certificate2 certificate);

    void TrustPermanently(IPAddress address, X509Certificate2 certificate);

    void Save();
}
