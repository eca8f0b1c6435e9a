/*
 * Turns a host name or address string into one IPv4 address. ResolveIPv4 strips a decoded
 * substring, parses the rest directly when it is already IPv4 text, and otherwise asks DNS through
 * ResolveHost for the first InterNetwork entry.
 */
using System;
using System.Net;
using Shell;

internal sealed class NetworkUtil
{
    public static IPHostEntry ResolveHost(string hostName)
    {
        return Dns.GetHostEntry(hostName);
    }

    public static IPAddress? ResolveIPv4(string url)
    {
        IPAddress iPAddress = null;
        try
        {
            url = url.Replace(StringDecoder.GetString(1375936197), string.Empty);
            if (IpAddressHelper.IsValidIPv4(url))
            {
                iPAddress = IPAddress.Parse(url);
            }
            else
            {
                foreach (IPAddress address in ResolveHost(url).AddressList)
                {
                    if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        return address;
                    }
                }
            }
        }
        catch (Exception)
        {
            // Any error, such as a DNS lookup failure or a null url, yields null instead of an
            // exception.
            return null;
        }
        // Also null when DNS lists only non-IPv4 addresses.
        return iPAddress;
    }
}
