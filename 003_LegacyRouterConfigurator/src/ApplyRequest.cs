using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// An offline router configuration: the sections chosen for apply, written as one XML file that
/// the router reads from a USB stick. Only the sections set are written.
/// </summary>
internal sealed class ApplyRequest
{
    public enum WiFiMode : byte { Disabled = 0, Client = 1, AccessPoint = 2 }
    public enum WiFiSecurityMode : byte { None = 0, Wep = 1, WpaPersonal = 2, WpaEnterprise = 3 }

    private readonly XElement root;

    /// <summary>The router account that may apply the file (its password one-way encoded).</summary>
    public ApplyRequest(string username, string password)
    {
        root = new XElement("RouterConfiguration", new XElement("Login", Value("Username", username), Value("Password", AppPaths.Encrypt(password))));
    }

    private static XElement Value(string name, object value) => new XElement(name, value switch
    {
        null => string.Empty,
        bool b => b ? "true" : "false",
        DateTime d => d.ToString("yyyy-MM-dd"),
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => value.ToString(),
    });

    private void Section(string name, params object[] content) => root.Add(new XElement(name, content));

    public void SetConnection(int connectionMode, string forcePort, int proxyType, string proxyAddress, string proxyPort, string proxyUsername, string proxyPassword, int connectivityMode) =>
        Section("Connection", Value("Mode", connectionMode), Value("ForcePort", forcePort), Value("ConnectivityMode", connectivityMode),
            new XElement("Proxy", Value("Type", proxyType), Value("Address", proxyAddress), Value("Port", proxyPort), Value("Username", proxyUsername), Value("Password", proxyPassword)));

    public void SetTime(bool useRemoteNtpServer, string ntpServerAddress, ItemInfo timeZone, bool useLocalNtpServer, bool localToWiFi, bool localToWan, bool localToLan) =>
        Section("Time", Value("UseRemoteNTPServer", useRemoteNtpServer), Value("NTPServerAddress", ntpServerAddress), Value("TimeZone", timeZone?.Priority),
            Value("UseLocalNTPServer", useLocalNtpServer), Value("LocalNTPServerOnWiFi", localToWiFi), Value("LocalNTPServerOnWAN", localToWan), Value("LocalNTPServerOnLAN", localToLan));

    public void SetHostname(string hostname) => Section("Hostname", hostname ?? string.Empty);

    public void SetWebServerBinding(bool wifi, bool wan, bool lan) => Section("WebServer", Value("WiFi", wifi), Value("WAN", wan), Value("LAN", lan));

    public void SetLan(bool dhcp, List<LanAddressEntry> addresses) =>
        Section("LAN", Value("DHCP", dhcp), addresses.Select(a => new XElement("Address", Value("IpAddress", a.IpAddress), Value("SubnetMask", a.SubnetMask))));

    public void SetWan(bool dhcp, string gateway, string dns1, string dns2, string ipAddress, string subnetMask) =>
        Section("WAN", Value("DHCP", dhcp), Value("Gateway", gateway), Value("Dns1", dns1), Value("Dns2", dns2), Value("IpAddress", ipAddress), Value("SubnetMask", subnetMask));

    public void SetWiFi(WiFiMode mode, string ssid, WiFiSecurityMode securityMode, string securityKey, string securityUsername, string accessPointPassword, bool dhcp, string gateway, string dns1, string dns2, string ipAddress, string subnetMask, bool natWiFiToLan) =>
        Section("WiFi", Value("Mode", mode), Value("SSID", ssid), Value("SecurityMode", securityMode), Value("SecurityKey", securityKey), Value("SecurityUsername", securityUsername),
            Value("AccessPointPassword", accessPointPassword), Value("DHCP", dhcp), Value("Gateway", gateway), Value("Dns1", dns1), Value("Dns2", dns2),
            Value("IpAddress", ipAddress), Value("SubnetMask", subnetMask), Value("NATWiFiToLAN", natWiFiToLan));

    public void SetConnectionLogExport(DateTime from, DateTime to) => Section("ConnectionLogExport", Value("From", from), Value("To", to));

    public void SetVpn(bool staticIpPoolEnabled, List<VpnIpPool> pools) =>
        Section("VPN", Value("StaticIpPoolEnabled", staticIpPoolEnabled), pools.Select(p => new XElement("Pool", Value("Name", p.Name), Value("Minimum", p.MinimumAddress), Value("Maximum", p.MaximumAddress))));

    public void SetInternetSharing(bool lan, bool wifi, bool whiteListMode, List<string> whiteList) =>
        Section("InternetSharing", Value("LAN", lan), Value("WiFi", wifi), Value("WhiteListMode", whiteListMode), whiteList.Select(m => Value("MacAddress", m)));

    public void SetRouting(bool enabled, List<Configurator.RoutingTableEntry> entries) =>
        Section("Routing", Value("Enabled", enabled), entries.Select(e => new XElement("Route",
            Value("Interface", Configurator.RoutingTableEntry.NetworkInterfaceIndexToString[e.NetworkInterface]), Value("IpAddress", e.IpAddress), Value("SubnetMask", e.SubnetMask))));

    public void SetDnat(List<Configurator.DnatTableEntry> entries) =>
        Section("DNAT", entries.Select(e => new XElement("Rule", Value("Name", e.Name),
            Value("ExternalAdapter", Configurator.DnatTableEntry.InterfaceToString(e.ExternalAdapter)), Value("ExternalPort", e.ExternalPort),
            Value("InternalAdapter", Configurator.DnatTableEntry.InterfaceToString(e.InternalAdapter)), Value("InternalIp", e.InternalIp), Value("InternalPort", e.InternalPort),
            Value("Protocol", Configurator.DnatTableEntry.ProtocolIndexToString[e.Protocol]), Value("TranslateSource", e.TranslateSource), Value("Enable", e.Enable))));

    public void SetModem(string pin, bool automaticApn, string username, string password, string domain, string phoneNumber, string apn, bool dataRoaming, bool useServiceCenter, string serviceCenter) =>
        Section("Modem", Value("PIN", pin), Value("AutomaticAPN", automaticApn), Value("Username", username), Value("Password", password), Value("Domain", domain),
            Value("PhoneNumber", phoneNumber), Value("APN", apn), Value("DataRoaming", dataRoaming), Value("UseServiceCenter", useServiceCenter), Value("ServiceCenter", serviceCenter));

    public void SetSerialPort(int mode, string mpiAddress, string maxFdl) => Section("SerialPort", Value("Mode", mode), Value("MPIAddress", mpiAddress), Value("MaxFDL", maxFdl));

    public void SetPassword(string username, string newPassword) => Section("Password", Value("Username", username), Value("Password", AppPaths.Encrypt(newPassword)));

    public void SetRegistration(byte[] identification, string name, string primaryAddress, string secondaryAddress, bool isServerPrivate) =>
        Section("Registration", Value("Identification", identification == null ? string.Empty : Convert.ToBase64String(identification)), Value("Name", name),
            Value("PrimaryAccessServer", primaryAddress), Value("SecondaryAccessServer", secondaryAddress), Value("PrivateServer", isServerPrivate));

    public void Save(string path) => new XDocument(root).Save(path);
}
