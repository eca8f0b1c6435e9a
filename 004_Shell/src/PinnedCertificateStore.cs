using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Certificates trusted per IP address: trusted once (for this instance only) or pinned
/// permanently (the certificate's SHA-256 digest kept in the ConfigStore, written by Save).
/// </summary>
internal sealed class PinnedCertificateStore : ICertificateValidator
{
    private const string KeyPrefix = "PinnedCertificate.";

    private readonly ConfigStore _store;
    private readonly Dictionary<string, byte[]> _trustedOnce = new();

    public PinnedCertificateStore()
        : this(ConfigStore.GetInstance())
    {
    }

    public PinnedCertificateStore(ConfigStore store)
    {
        _store = store;
    }

    public StatusSnapshot Validate(IPAddress address, X509Certificate2 certificate)
    {
        var digest = Digest(certificate);
        var pinned = _store.GetBytes(KeyPrefix + address);
        if (pinned.SequenceEqual(digest) ||
            (_trustedOnce.TryGetValue(address.ToString(), out var once) && once.SequenceEqual(digest)))
        {
            return new StatusSnapshot(StatusSnapshot.PresenceState.Primary, false);
        }

        return pinned.Length == 0
            ? new StatusSnapshot(StatusSnapshot.PresenceState.Unknown, false)
            : new StatusSnapshot(StatusSnapshot.PresenceState.Changed, true);
    }

    public void TrustOnce(IPAddress address, X509Certificate2 certificate)
    {
        _trustedOnce[address.ToString()] = Digest(certificate);
    }

    public void TrustPermanently(IPAddress address, X509Certificate2 certificate)
    {
        _store.SetBytes(KeyPrefix + address, Digest(certificate));
    }

    public void Save()
    {
        _store.Save();
    }

    private static byte[] Digest(X509Certificate2 certificate)
    {
        return certificate == null ? System.Array.Empty<byte>() : SHA256.HashData(certificate.RawData);
    }
}
