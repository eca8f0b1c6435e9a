/*
 * Holds a USB device's Base64 identification blob and access server addresses; GetAuthBlob returns
 * the decoded bytes, or null when the blob is null or empty.
 */
namespace LegacyRouterConfigurator.APIClient;

using System;
using System.Collections.Generic;

internal class UsbRegisteredDeviceResponse
{
    public string IdentificationBlob { get; set; }

    public IReadOnlyList<string> AccessServerAddresses { get; set; }

    public byte[] GetAuthBlob()
    {
        if (string.IsNullOrEmpty(this.IdentificationBlob))
        {
            return null;
        }

        return Convert.FromBase64String(this.IdentificationBlob);
    }
}
