using System;
using System.Net.Sockets;

namespace Shell;

internal static class IpAddressHelper
{
    public static bool IsValidIPv4(string networkfield)
    {
        if (networkfield == "0.0.0.0")
        {
            return false;
        }
        if (String.IsNullOrEmpty(networkfield) == true)
        {
            return false;
        }
        var strArr = networkfield.Split('.');
        if (strArr.Length == 4)
        {
            for (var i = 0; i < 4; i++)
            {
                var value = strArr[i];
                if (value.Length == 0)
                {
                    return false;
                }
                int num;
                if (!int.TryParse(value, out num))
                {
                    return false;
                }
                if (num<0 || num> 255)
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shutdown socket
    /// </summary>
    /// <param name="tempSocket">socket for shutdown</param>
    public static void CloseSocket(ref Socket tempSocket)
    {
        try
        {
            if (tempSocket != null)
            {
                try
                {
                    if (tempSocket.Connected)
                        tempSocket.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                }
                tempSocket.Close();
            }
        }
        catch
        {
        }
        tempSocket = null;
    }

    public static string StripPort(string networkAdressField)
    {
        if (networkAdressField.IndexOf("/") != -1)
        {
            return networkAdressField.Substring(0, networkAdressField.IndexOf("/"));
        }
        return networkAdressField;
    }

    public static uint IPv4ToUInt32(string ipAddress)
    {
        uint retVal = 0;
        if (IsValidIPv4(ipAddress))
        {
            var strArr = ipAddress.Split('.');
            if (strArr.Length == 4)
            {
                // The shift comes after each of the first three octets, so the fourth octet ends
                // up in the low byte.
                for (var i = 0; i < 3; i++)
                {
                    retVal += uint.Parse(strArr[i]);
                    retVal = retVal << 8;
                }
                retVal += uint.Parse(strArr[3]);
            }
        }
        return retVal;
    }
}
