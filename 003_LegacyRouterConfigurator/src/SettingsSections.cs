using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

/// <summary>
/// One section of a router's settings. A change made through a property marks the section's
/// Apply flag on the configuration; Reset restores the defaults and clears the flag.
/// </summary>
internal abstract class SettingsSection : INotifyPropertyChanged
{
    protected readonly RouterConfigurationViewModel configuration;

    protected SettingsSection(RouterConfigurationViewModel configuration) => this.configuration = configuration;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return;
        field = value;
        MarkChanged(true);
        OnPropertyChanged(name);
    }

    protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    /// <summary>Sets or clears the Apply flag this section drives.</summary>
    protected abstract void MarkChanged(bool value);

    public abstract void Reset();
}

internal sealed class SystemSettingsSection : SettingsSection
{
    private string hostname;
    public SystemSettingsSection(RouterConfigurationViewModel configuration) : base(configuration) { }
    public string Hostname { get => hostname; set => Set(ref hostname, value); }
    protected override void MarkChanged(bool value) => configuration.ApplyOptions = value;
    public override void Reset() { Hostname = string.Empty; MarkChanged(false); }
}

internal sealed class WebServerSettingsSection : SettingsSection
{
    private bool boundToWiFi, boundToWan, boundToLan;
    public WebServerSettingsSection(RouterConfigurationViewModel configuration) : base(configuration) { }
    public bool BoundToWiFi { get => boundToWiFi; set => Set(ref boundToWiFi, value); }
    public bool BoundToWAN { get => boundToWan; set => Set(ref boundToWan, value); }
    public bool BoundToLAN { get => boundToLan; set => Set(ref boundToLan, value); }
    protected override void MarkChanged(bool value) => configuration.ApplyOptions = value;
    public override void Reset() { BoundToWiFi = false; BoundToWAN = false; BoundToLAN = true; MarkChanged(false); }
}

internal sealed class WanSettingsSection : SettingsSection
{
    private string macAddress, gateway, dns1, dns2, ipAddress, subnetMask;
    private bool enableDhcp;
    public WanSettingsSection(RouterConfigurationViewModel configuration) : base(configuration) { }
    public string MacAddress { get => macAddress; set { macAddress = value; OnPropertyChanged(nameof(MacAddress)); } }
    public bool EnableDHCP { get => enableDhcp; set => Set(ref enableDhcp, value); }
    public string Gateway { get => gateway; set => Set(ref gateway, value); }
    public string Dns1 { get => dns1; set => Set(ref dns1, value); }
    public string Dns2 { get => dns2; set => Set(ref dns2, value); }
    public string IpAddress { get => ipAddress; set => Set(ref ipAddress, value); }
    public string SubnetMask { get => subnetMask; set => Set(ref subnetMask, value); }
    protected override void MarkChanged(bool value) => configuration.ApplyWan = value;
    public override void Reset()
    {
        MacAddress = string.Empty; EnableDHCP = true;
        Gateway = string.Empty; Dns1 = string.Empty; Dns2 = string.Empty; IpAddress = string.Empty; SubnetMask = string.Empty;
        MarkChanged(false);
    }
}

/// <summary>One row of the LAN addresses; an edit is reported to the LAN section.</summary>
internal sealed class LanAddressEntry : INotifyPropertyChanged
{
    private string ipAddress, subnetMask;
    public event PropertyChangedEventHandler PropertyChanged;
    public string IpAddress { get => ipAddress; set => Set(ref ipAddress, value); }
    public string SubnetMask { get => subnetMask; set => Set(ref subnetMask, value); }

    private void Set(ref string field, string value, [CallerMemberName] string name = null)
    {
        if (field == value) return;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

internal sealed class LanSettingsSection : SettingsSection
{
    private string macAddress;
    private bool enableDhcp;
    public LanSettingsSection(RouterConfigurationViewModel configuration) : base(configuration)
    {
        Addresses.CollectionChanged += (s, e) =>
        {
            foreach (LanAddressEntry added in e.NewItems ?? Array.Empty<LanAddressEntry>()) added.PropertyChanged += (o, a) => MarkChanged(true);
            MarkChanged(true);
        };
    }
    public string MacAddress { get => macAddress; set { macAddress = value; OnPropertyChanged(nameof(MacAddress)); } }
    public bool EnableDHCP { get => enableDhcp; set => Set(ref enableDhcp, value); }
    public ObservableCollection<LanAddressEntry> Addresses { get; } = new ObservableCollection<LanAddressEntry>();
    protected override void MarkChanged(bool value) => configuration.ApplyLan = value;
    public override void Reset() { MacAddress = string.Empty; EnableDHCP = false; Addresses.Clear(); MarkChanged(false); }
}

internal sealed class WiFiSettings : SettingsSection
{
    public enum ModeEnum : byte { Disabled = 0, Client = 1, AccessPoint = 2 }
    public enum SecurityModeEnum : byte { None = 0, Wep = 1, WpaPersonal = 2, WpaEnterprise = 3 }

    private ModeEnum mode;
    private SecurityModeEnum securityMode;
    private string ssid, gateway, dns1, dns2, ipAddress, subnetMask, securityKey, securityUsername, accessPointPassword;
    private bool enableDhcp, natWiFiToLan;
    public WiFiSettings(RouterConfigurationViewModel configuration) : base(configuration) { }
    public ModeEnum Mode { get => mode; set { Set(ref mode, value); OnPropertyChanged(nameof(IsModeAccessPoint)); } }
    public bool IsModeAccessPoint => Mode == ModeEnum.AccessPoint;
    public bool IsSupported => configuration.IsUSB || (configuration.SelectedRouter != null && (configuration.SelectedRouter.GetCapabilities() & CapabilityFlags.WiFi) == CapabilityFlags.WiFi);
    public string SSID { get => ssid; set => Set(ref ssid, value); }
    public bool EnableDHCP { get => enableDhcp; set => Set(ref enableDhcp, value); }
    public string Gateway { get => gateway; set => Set(ref gateway, value); }
    public string Dns1 { get => dns1; set => Set(ref dns1, value); }
    public string Dns2 { get => dns2; set => Set(ref dns2, value); }
    public string IpAddress { get => ipAddress; set => Set(ref ipAddress, value); }
    public string SubnetMask { get => subnetMask; set => Set(ref subnetMask, value); }
    public SecurityModeEnum SecurityMode { get => securityMode; set => Set(ref securityMode, value); }
    public string SecurityKey { get => securityKey; set => Set(ref securityKey, value); }
    public string SecurityUsername { get => securityUsername; set => Set(ref securityUsername, value); }
    public string AccessPointPassword { get => accessPointPassword; set => Set(ref accessPointPassword, value); }
    public bool IsEnableNATWiFiToLAN { get => natWiFiToLan; set => Set(ref natWiFiToLan, value); }
    protected override void MarkChanged(bool value) => configuration.ApplyWiFi = value;
    public override void Reset()
    {
        Mode = ModeEnum.Disabled; SecurityMode = SecurityModeEnum.None; EnableDHCP = true; IsEnableNATWiFiToLAN = false;
        SSID = string.Empty; Gateway = string.Empty; Dns1 = string.Empty; Dns2 = string.Empty; IpAddress = string.Empty;
        SubnetMask = string.Empty; SecurityKey = string.Empty; SecurityUsername = string.Empty; AccessPointPassword = string.Empty;
        MarkChanged(false);
    }
}

internal sealed class VpnIpPool
{
    public VpnIpPool(string name, string minimumAddress, string maximumAddress)
    {
        Name = name;
        MinimumAddress = minimumAddress;
        MaximumAddress = maximumAddress;
    }
    public string Name { get; set; }
    public string MinimumAddress { get; set; }
    public string MaximumAddress { get; set; }
}

internal sealed class VpnSettingsSection : SettingsSection
{
    private bool staticPoolEnabled;
    public VpnSettingsSection(RouterConfigurationViewModel configuration) : base(configuration)
    {
        IPPools.CollectionChanged += (s, e) => MarkChanged(true);
    }
    public bool VPNStaticIpPoolEnabled { get => staticPoolEnabled; set => Set(ref staticPoolEnabled, value); }
    public ObservableCollection<VpnIpPool> IPPools { get; } = new ObservableCollection<VpnIpPool>();
    protected override void MarkChanged(bool value) => configuration.ApplyVPN = value;
    public override void Reset() { VPNStaticIpPoolEnabled = false; IPPools.Clear(); MarkChanged(false); }
}

internal sealed class ConnectionLogSettingsSection : SettingsSection
{
    private DateTime dateFrom, dateTo;
    public ConnectionLogSettingsSection(RouterConfigurationViewModel configuration) : base(configuration) { }
    public DateTime DateFrom { get => dateFrom; set => Set(ref dateFrom, value); }
    public DateTime DateTo { get => dateTo; set => Set(ref dateTo, value); }
    protected override void MarkChanged(bool value) => configuration.ApplyExportConnectionLog = value;
    public override void Reset() { DateFrom = DateTime.Today.AddDays(-7); DateTo = DateTime.Today; MarkChanged(false); }
}

internal sealed class DnatSettingsSection : SettingsSection
{
    public DnatSettingsSection(RouterConfigurationViewModel configuration) : base(configuration)
    {
        TableEntries.CollectionChanged += (s, e) => MarkChanged(true);
    }
    public ObservableCollection<Configurator.DnatTableEntry> TableEntries { get; } = new ObservableCollection<Configurator.DnatTableEntry>();
    public void AddEntry(Configurator.DnatTableEntry entry) => TableEntries.Add(entry);
    protected override void MarkChanged(bool value) => configuration.ApplyDNAT = value;
    public override void Reset() { TableEntries.Clear(); MarkChanged(false); }
}

internal sealed class ModemSettingsSection : SettingsSection
{
    private string pin, username, password, domain, phoneNumber, apn, serviceCenter;
    private bool dataRoaming, useServiceCenter, automaticApn;
    public ModemSettingsSection(RouterConfigurationViewModel configuration) : base(configuration) { }
    public string PIN { get => pin; set => Set(ref pin, value); }
    public string Username { get => username; set => Set(ref username, value); }
    public string Password { get => password; set => Set(ref password, value); }
    public string Domain { get => domain; set => Set(ref domain, value); }
    public string PhoneNumber { get => phoneNumber; set => Set(ref phoneNumber, value); }
    public string APN { get => apn; set => Set(ref apn, value); }
    public bool DataRoaming { get => dataRoaming; set => Set(ref dataRoaming, value); }
    public bool UseServiceCenter { get => useServiceCenter; set => Set(ref useServiceCenter, value); }
    public string ServiceCenter { get => serviceCenter; set => Set(ref serviceCenter, value); }
    public bool AutomaticAPNConfiguration { get => automaticApn; set => Set(ref automaticApn, value); }
    protected override void MarkChanged(bool value) => configuration.ApplyModem = value;
    public override void Reset()
    {
        PIN = string.Empty; Username = string.Empty; Password = string.Empty; Domain = string.Empty; PhoneNumber = string.Empty;
        APN = string.Empty; ServiceCenter = string.Empty; DataRoaming = false; UseServiceCenter = false; AutomaticAPNConfiguration = false;
        MarkChanged(false);
    }
}

/// <summary>The modem state the router reports (read only).</summary>
internal sealed class ModemStatusSection : SettingsSection
{
    public enum StatusEnum : uint { Unknown = 0 }
    public enum ErrorEnum : uint { None = 0 }
    public enum CarrierModeEnum : uint { Unknown = 0 }
    public enum SignalStrengthEnum : byte { None = 0 }
    public enum RoamingStatusEnum : byte { Unknown = 0 }

    private StatusEnum status;
    private ErrorEnum error;
    private CarrierModeEnum carrierMode;
    private SignalStrengthEnum signalStrength;
    private RoamingStatusEnum roamingStatus;
    private string imei, operatorName;
    public ModemStatusSection(RouterConfigurationViewModel configuration) : base(configuration) { }
    public StatusEnum Status { get => status; set => Set(ref status, value); }
    public ErrorEnum Error { get => error; set => Set(ref error, value); }
    public CarrierModeEnum CarrierMode { get => carrierMode; set => Set(ref carrierMode, value); }
    public SignalStrengthEnum SignalStrength { get => signalStrength; set => Set(ref signalStrength, value); }
    public RoamingStatusEnum RoamingStatus { get => roamingStatus; set => Set(ref roamingStatus, value); }
    public string Imei { get => imei; set => Set(ref imei, value); }
    public string OperatorName { get => operatorName; set => Set(ref operatorName, value); }
    protected override void MarkChanged(bool value) { }
    public override void Reset()
    {
        Status = default; Error = default; CarrierMode = default; SignalStrength = default; RoamingStatus = default;
        Imei = string.Empty; OperatorName = string.Empty;
    }
}

/// <summary>The port the router is forced to use for its server connection (0: none).</summary>
internal sealed class ForcePortModel : SettingsSection
{
    private ushort forcePort;
    public ForcePortModel(RouterConfigurationViewModel configuration) : base(configuration) { }
    public ushort ForcePort { get => forcePort; set => Set(ref forcePort, value); }
    public bool IsSupported => configuration.IsUSB || (configuration.SelectedRouter != null && configuration.SelectedRouter.RouterFirmwareVersion >= 1010);
    protected override void MarkChanged(bool value) => configuration.ApplyOptions = value;
    public override void Reset() { ForcePort = 0; MarkChanged(false); }
}

/// <summary>A time zone offered to the router, identified by Priority.</summary>
internal sealed class ItemInfo
{
    public int Priority { get; set; }
    public string Name { get; set; }
    public override string ToString() => Name;
}

internal sealed class DateTimeSettings : SettingsSection
{
    public enum SynchronizationModeEnum { Manual = 0, NTPServer = 1 }

    private DateTime dateTime;
    private ItemInfo selectedTimeZone;
    private bool autoAdjustDst, localToWiFi, localToWan, localToLan;
    private SynchronizationModeEnum mode;
    private string ntpServerAddress;

    public DateTimeSettings(RouterConfigurationViewModel configuration) : base(configuration)
    {
        TimeZones = TimeZoneInfo.GetSystemTimeZones().Select((zone, index) => new ItemInfo { Priority = index, Name = zone.DisplayName }).ToList();
        // The clock keeps counting from the last time set, a second per tick.
        Timer.Elapsed += (s, e) => { dateTime = dateTime.AddSeconds(1); OnPropertyChanged(nameof(DateTime)); };
    }

    public System.Timers.Timer Timer { get; } = new System.Timers.Timer(1000);
    public List<ItemInfo> TimeZones { get; }
    public DateTime DateTime { get => dateTime; set => Set(ref dateTime, value); }
    public DateTime Date { get => DateTime.Date; set => DateTime = value.Date + DateTime.TimeOfDay; }
    public int Hour { get => DateTime.Hour; set => DateTime = DateTime.Date.AddHours(value).AddMinutes(DateTime.Minute); }
    public int Minute { get => DateTime.Minute; set => DateTime = DateTime.Date.AddHours(DateTime.Hour).AddMinutes(value); }
    public ItemInfo SelectedTimeZone { get => selectedTimeZone; set => Set(ref selectedTimeZone, value); }
    public bool AutoAdjustDst { get => autoAdjustDst; set => Set(ref autoAdjustDst, value); }
    public SynchronizationModeEnum Mode { get => mode; set => Set(ref mode, value); }
    public string NTPServerAddress { get => ntpServerAddress; set => Set(ref ntpServerAddress, value); }
    public bool LocalNTPServerInterfaceEnabledToWiFi { get => localToWiFi; set => Set(ref localToWiFi, value); }
    public bool LocalNTPServerInterfaceEnabledToWAN { get => localToWan; set => Set(ref localToWan, value); }
    public bool LocalNTPServerInterfaceEnabledToLAN { get => localToLan; set => Set(ref localToLan, value); }
    public bool UseRemoteNTPServer => Mode == SynchronizationModeEnum.NTPServer;
    public bool UseLocalNTPServer => LocalNTPServerInterfaceEnabledToWiFi || LocalNTPServerInterfaceEnabledToWAN || LocalNTPServerInterfaceEnabledToLAN;
    protected override void MarkChanged(bool value) => configuration.ApplyDateTime = value;
    public override void Reset()
    {
        Timer.Stop();
        DateTime = DateTime.Now; SelectedTimeZone = TimeZones.FirstOrDefault(); AutoAdjustDst = true; Mode = SynchronizationModeEnum.Manual;
        NTPServerAddress = string.Empty; LocalNTPServerInterfaceEnabledToWiFi = false; LocalNTPServerInterfaceEnabledToWAN = false; LocalNTPServerInterfaceEnabledToLAN = false;
        MarkChanged(false);
    }
}
