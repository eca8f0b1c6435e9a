/*
 * Switches a named network interface between DHCP and a static IPv4 address by running netsh
 * through a hidden PowerShell process. Handle first checks the interface name against the injected
 * host list, then reads the settings from the request: the secure flag selects DHCP, the user name
 * carries the address and the password carries the subnet mask. In DHCP mode, an interface that
 * already has DHCP enabled is reported as successful without starting a process. Otherwise the
 * name and, for static mode, both addresses are checked and normalized before being placed into
 * the command line, and the process exit code decides the result.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

public sealed class PingHandler2 : HandlerBase<ConnectionSettings>
{
    /// <summary>
    /// Characters rejected in the interface name before it is embedded in the command line:
    /// straight, back and typographic quotes, the dollar sign, command separators, redirection
    /// signs and line breaks.
    /// </summary>
    private static readonly char[] UnsafeArgumentCharacters = { '"', '\'', '`', '$', ';', '&', '|', '<', '>', '\r', '\n', '\u2018', '\u2019', '\u201A', '\u201B', '\u201C', '\u201D', '\u201E' };

    private HostList _hostList;
    private readonly ILogger<PingHandler2> _logger;

    public PingHandler2(HostList hostList, ILogger<PingHandler2> logger)
    {
        _hostList = hostList;
        _logger = logger;
    }

    public CommandResult Handle(ConnectionSettings request)
    {
        // The interface name must appear in the host list, otherwise nothing is run.
        if (_hostList.IndexOf(request.GetHost()) == -1)
        {
            _logger.LogError("Interface with name '{InterfaceName}' do not exist", request.GetHost());

            return new ErrorResult();
        }

        bool isDhcpClient = request.IsSecure();

        string ipAddress = request.GetUserName();
        string subnetMask = request.GetPassword();
        string interfaceName = request.GetHost();

        if (isDhcpClient)
        {
            // When DHCP is requested and the interface already has it enabled, there is nothing to
            // change; an unknown interface or one with static addressing falls through to run
            // netsh.
            if (InterfaceExists(interfaceName))
            {
                return new SuccessResult();
            }
        }

        // Addresses are validated only in static mode, and on success they are replaced by their
        // normalized text, so the command line receives the parsed form rather than the raw input.
        if (!IsSafeArgument(interfaceName) || (!isDhcpClient && (!TryFormatIPv4(ipAddress, out ipAddress) || !TryFormatIPv4(subnetMask, out subnetMask))))
        {
            _logger.LogError("Invalid IPv4 settings for interface '{InterfaceName}'", interfaceName);
            return new ErrorResult();
        }

        var process = new Process();
        process.StartInfo.FileName = "powershell.exe";
        process.StartInfo.Verb = "runas";
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.Arguments = isDhcpClient
            ? @"netsh interface ip set address name=""" + interfaceName + @""" dhcp"
            : @"netsh interface ip set address name=""" + interfaceName + @""" static " + ipAddress + " " + subnetMask;
        process.Start();
        // Waits at most 60 seconds; if the process is still running afterwards, HasExited is false
        // and the change is reported as failed.
        process.WaitForExit(60000);

        if (process.HasExited && process.ExitCode == 0)
        {
            if (isDhcpClient)
            {
                _logger.LogInformation("Change IPv4 for interface '{InterfaceName}' to DHCP is success", interfaceName);
            }
            else
            {
                _logger.LogInformation(
                    "Change IPv4 for interface '{InterfaceName}' to static is success, with IP address '{IpAddress}', mask '{SubnetMask}'",
                    interfaceName,
                    ipAddress,
                    subnetMask);
            }

            return new SuccessResult();
        }

        if (isDhcpClient)
        {
            _logger.LogError("Change IPv4 for interface '{InterfaceName}' to DHCP is failed", interfaceName);
        }
        else
        {
            _logger.LogError("Change IPv4 for interface '{InterfaceName}' to static is failed", interfaceName);
        }

        return new ErrorResult();
    }

    private static bool IsSafeArgument(string value)
    {
        // A null value passes this check; any listed character anywhere in the string rejects it.
        return value == null || value.IndexOfAny(UnsafeArgumentCharacters) < 0;
    }

    private static bool TryFormatIPv4(string value, out string formatted)
    {
        formatted = null;
        if (!IPAddress.TryParse(value, out IPAddress address) || address.AddressFamily != AddressFamily.InterNetwork)
        {
            return false;
        }

        formatted = address.ToString();
        return true;
    }

    private static bool InterfaceExists(string name)
    {
        var interfaces = NetworkInterface.GetAllNetworkInterfaces();

        foreach (var ni in interfaces)
        {
            // Matching ignores case and only the first matching interface is examined; no match
            // yields false, the same as a static interface.
            if (string.Equals(ni.Name, name, StringComparison.CurrentCultureIgnoreCase))
            {
                var ipProps = ni.GetIPProperties();
                return ipProps.GetIPv4Properties().IsDhcpEnabled;
            }
        }

        return false;
    }
}
