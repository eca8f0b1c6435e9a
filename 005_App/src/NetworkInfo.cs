/*
 * Turns one optional network adapter into display strings: its MAC address, and the first route's
 * address with the mask's prefix length, falling back to the localized NA text.
 */
using LocalizationResources;
using System;
using System.Linq;
using System.Net;

public sealed class NetworkInfo
{
    private readonly string _macAddress;
    private readonly IPAddress? _address;
    private readonly string? _prefix;

    public NetworkInfo(NetworkAdapter? adapter)
    {
        _macAddress = adapter?.MacAddress ?? LocalizationResources_Global.NA;
        _address = adapter?.GetRoutes().FirstOrDefault()?.GetAddress();
        _prefix = CountMaskBits(adapter?.GetRoutes().FirstOrDefault()?.Mask)?.ToString();
    }

    /// <summary>
    /// Counts mask bits from the most significant end and stops at the first zero, so bytes 255,
    /// 255, 240, 0 give 20; null input yields null.
    /// </summary>
    internal static String? CountMaskBits(IPAddress? address)
    {
        if (address == null)
        {
            return null;
        }
        var octets = address.GetAddressBytes();
        UInt32 bits = 0;

        foreach (byte octet in octets)
        {
            for (int i = 7; i >= 0; i--)
            {
                if ((octet & (1 << i)) != 0)
                {
                    bits++;
                }
                else
                {
                    return bits.ToString();
                }
            }
        }
        return bits.ToString();
    }

    public string MacAddress => _macAddress;

    /// <summary>
    /// Falls back to NA when the adapter was null, had no route, or its first route had no mask.
    /// </summary>
    public string ReadableNetworkIPAddress
        => _address != null && _prefix != null
        ? $"{_address}/{_prefix}"
        : LocalizationResources_Global.NA;
}
