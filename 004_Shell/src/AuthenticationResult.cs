/// <summary>The user's answer to an untrusted device certificate.</summary>
internal enum AuthenticationResult
{
    Rejected,
    TrustedOnce,
    TrustedPermanently,
}
