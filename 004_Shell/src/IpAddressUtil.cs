using System;
using System.Collections.Generic;
using System.Net;

/// <summary>IPv4 text helpers the device info and session use.</summary>
internal static class IpAddressUtil
{
    /// <summary>The address as a number, first octet highest (Shell.IpAddressHelper.IPv4ToUInt32).</summary>
    public static uint ToUInt32(string address) => Shell.IpAddressHelper.IPv4ToUInt32(address);

    /// <summary>The addresses of "address|mask" entries with their masks left out, separators kept.</summary>
    public static string ExtractHosts(string text) => System.Text.RegularExpressions.Regex.Replace(text ?? string.Empty, @"\|[0-9.]*", string.Empty);

    /// <summary>
    /// Reads "address|mask" entries split by the list separator; entries that are not two valid
    /// addresses are left out.
    /// </summary>
    public static List<IpAddressPair> TryParsePairList(string text, char listSeparator, char pairSeparator)
    {
        var pairs = new List<IpAddressPair>();
        foreach (var entry in (text ?? string.Empty).Split(listSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = entry.Split(pairSeparator);
            if (parts.Length == 2 && IPAddress.TryParse(parts[0], out var address) && IPAddress.TryParse(parts[1], out var mask))
            {
                pairs.Add(new IpAddressPair(address, mask));
            }
        }

        return pairs;
    }
}
