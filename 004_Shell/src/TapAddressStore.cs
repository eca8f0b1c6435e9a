using System;

/// <summary>
/// The user's TAP addresses per device, kept in the settings store (ConfigStore) under a key made
/// from the device id: "mode|addresses|masks".
/// </summary>
internal sealed class TapAddressStore : ICryptoService
{
    private const string KeyPrefix = "VpnTapAddresses.";

    public void Encrypt(byte[] deviceId, int mode, string addresses, string masks)
    {
        ConfigStore store = ConfigStore.GetInstance();
        store.SetString(Key(deviceId), string.Join("|", mode, addresses ?? string.Empty, masks ?? string.Empty));
        store.Save();
    }

    public (int, string, string) Decrypt(byte[] deviceId)
    {
        string[] parts = ConfigStore.GetInstance().GetString(Key(deviceId), string.Empty).Split('|');
        if (parts.Length != 3 || !int.TryParse(parts[0], out int mode))
        {
            return ((int)IpAssignmentMode.Runtime, string.Empty, string.Empty);
        }
        return (mode, parts[1], parts[2]);
    }

    private static string Key(byte[] deviceId) => KeyPrefix + Convert.ToHexString(deviceId ?? Array.Empty<byte>());
}
