/// <summary>Why the relay link's TLS did not verify (None when it did).</summary>
internal enum ConnectionError
{
    None,
    ExpiredCertificate,
    VerifyCertificateChainFailed,
    InvalidCertificate,
    InvalidCertificate_NoTrustedStore,
    SslInitializationFailure,
}
