/// <summary>
/// Keeps the VPN's IP assignment per device: the mode, the user's TAP addresses and their masks
/// (each a ';'-separated list).
/// </summary>
internal partial interface ICryptoService
{
    void Encrypt(byte[] deviceId, int mode, string addresses, string masks);

    (int, string, string) Decrypt(byte[] deviceId);
}
