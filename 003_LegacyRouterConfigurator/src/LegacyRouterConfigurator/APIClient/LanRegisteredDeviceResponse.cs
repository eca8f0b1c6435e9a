/*
 * Holds a registered LAN device's id, Base64 identification blob and access server addresses.
 */
namespace LegacyRouterConfigurator.APIClient;

using System;
using System.Collections.Generic;

internal class LanRegisteredDeviceResponse
{
    public Guid Id { get; set; }

    public string IdentificationBlob { get; set; }

    public IReadOnlyList<string> AccessServerAddresses { get; set; }

    /// <summary>
    /// Returns null for a null or empty blob; text that is not Base64 makes
    /// Convert.FromBase64String throw.
    /// </summary>
    public byte[]? GetAuthBlob()
    {
        if (string.IsNullOrEmpty(IdentificationBlob))
        {
            return null;
        }

        return Convert.FromBase64String(IdentificationBlob);
    }
}
