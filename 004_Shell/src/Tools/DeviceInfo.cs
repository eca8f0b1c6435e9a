/*
 * Holds what is known about one remote device so a UI can bind to it: identity, OS, addresses, the
 * permission mask, protocol flags, licenses, desktop sessions and displays. Data comes in through
 * the two constructors and the UpdateFrom overloads, and every notifying setter goes through
 * OnPropertyChanged or OnPropertiesChanged. One stored value often feeds several computed
 * properties, so its setter announces a whole list of names. Capability properties combine
 * permission bits in PositivePermissionMask with ProtocolVersion thresholds and ProtocolFlags
 * bits. A private IpAddressPair struct turns the three private address strings into
 * NonReachableIP, and the nested SessionInfo and Display types fill the read-only collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using ZENSATIA.Common;

namespace Tools;

/// <summary>
/// Raises PropertyChanged synchronously on the thread that runs the setter. The first constructor
/// ties the device to a ConnectionManager; the second builds it from a Metadata2 acknowledgement
/// and leaves that manager null.
/// </summary>
internal sealed class DeviceInfo : INotifyPropertyChanged
{
    /// <summary>
    /// Only the first constructor sets this, and it may be null. When it is null, IsBehindSameLAN
    /// compares PublicIP with null and the peer-to-peer timing properties fall back to the two
    /// fields below.
    /// </summary>
    private readonly ConnectionManager? peerToPeerNode;
    private readonly ILicenseService? licenseService;
    /// <summary>
    /// Only the Metadata2 constructor sets these two fields. They are read only as fallbacks in
    /// PeerToPeerKeepAliveTime and PeerResponseTimeout.
    /// </summary>
    private readonly int peerToPeerKeepAliveTime;
    private readonly int peerResponseTimeout;

    private uint _protocolVersion;
    private int _id;
    private byte[] _GUID;
    private string _name;
    private string _anomymousID;
    private string _anonymousPassword;
    private string _path;
    /// <summary>
    /// Backs PositivePermissionMask. The Is* permission properties read this field directly.
    /// </summary>
    private Endpoint2 _permissionMask;
    private string _notes;
    private int _osPlatform;
    private int _osMajor;
    private int _osMinor;
    private int _OSServicePack;
    private int _osSuiteMask;
    private int _osBuild;
    private FamilyKind _systemFamily;
    private int _OEMID;
    private long _clientVersion;
    private ZENSATIAVersion _firmwareVersion;
    /// <summary>
    /// Backs ProtocolFlags, whose bits SupportsProtocolFlag tests.
    /// </summary>
    private uint _flags;
    private byte[] _macAddress;
    private int _clientBrand;
    private int _tagSoftwareLicense;
    private bool isOnline;
    private int inputFilter;
    private bool _fileTransferLimitedBySecurityRestriction;
    private bool _fileTransferSecurityRestrictionEditable;
    private bool _processesLimitedBySecurityRestriction;
    private bool _processesSecurityRestrictionEditable;
    private string _privateIP;
    private string _privateBridgeIP;
    private string _privateWANIP;
    private string _publicIP;
    private DateTimeOffset? _lastLoginTime;
    private bool _isOwn;
    private int _tap;
    private bool _runtimeRequireUserAuthorization;
    private WindowsReleaseMapper.CpuArchitecture _cpuArch;
    private WindowsReleaseMapper.UpdateStatus _updateStatus;
    private int _selectedDisplay;

    #region Constructors
    /// <summary>
    /// Leaves every other field at its default: strings and arrays null, numbers zero,
    /// FirmwareVersion null. Until an UpdateFrom call fills them, IsFirmwareZero is true and
    /// NonReachableIP cannot parse its null address strings.
    /// </summary>
    public DeviceInfo(ConnectionManager? node, ILicenseService? service)
    {
        peerToPeerNode = node;
        licenseService = service;
    }

    /// <summary>
    /// Copies Metadata2 members onto properties by position, for example ack.ChunkSize becomes
    /// ProtocolVersion and ack.Count is cast to FamilyKind without a range check. The setters fire
    /// PropertyChanged, but nothing can have subscribed yet. PublicIP, AnonymousID and
    /// AnonymousPassword are set to empty strings rather than null, and the device starts online.
    /// </summary>
    public DeviceInfo(Metadata2 ack, int peerToPeerKeepAliveTime, int peerResponseTimeout, string name, ILicenseService? service)
    {
        licenseService = service;
        this.peerToPeerKeepAliveTime = peerToPeerKeepAliveTime;
        this.peerResponseTimeout = peerResponseTimeout;

        PositivePermissionMask = ack.Owner;
        ProtocolVersion = ack.ChunkSize;
        ProtocolFlags = ack.Mask;
        ClientVersion = ack.Size;
        SystemFamily = (FamilyKind)ack.Count;
        OSPlatformID = ack.Limit;
        PrivateIP = ack.Title;
        PrivateBridgeIP = ack.Description;
        PrivateWANIP = ack.Author;
        TAP = ack.Version;
        FirmwareVersion = new ZENSATIAVersion(ack.Timestamp);
        IsOwn = false;
        GUID = [];
        ID = 0;
        Name = name;
        PublicIP = string.Empty;
        AnonymousID = string.Empty;
        AnonymousPassword = string.Empty;
        IsOnline = true;
    }

    #endregion

    #region Reachable IP

    /// <summary>
    /// Not readonly, because ParseReachableIPAddresses replaces the whole list. This
    /// global::IpAddressPair is a different type from the private IpAddressPair struct nested
    /// below. A wrapper returned earlier by ReachableIPAddresses keeps viewing the old list after a
    /// replacement.
    /// </summary>
    private List<global::IpAddressPair> _ipAddresses = [];
    public IReadOnlyList<global::IpAddressPair> ReachableIPAddresses => _ipAddresses.AsReadOnly();

    /// <summary>
    /// Clears first, so afterwards the list holds at most one pair. If IPAddress.Parse throws on
    /// either string, the catch swallows it and the list stays empty. No PropertyChanged is raised.
    /// </summary>
    public void AddReachableIPAddress(string ip, string mask)
    {
        _ipAddresses.Clear();
        try { _ipAddresses.Add(new global::IpAddressPair(System.Net.IPAddress.Parse(ip), System.Net.IPAddress.Parse(mask))); } catch { }
    }

    /// <summary>
    /// Swaps in a new list built by IpAddressUtil.TryParsePairList with ';' and '|' as separators.
    /// Like AddReachableIPAddress, this raises no notification.
    /// </summary>
    public void ParseReachableIPAddresses(string address)
    {
        _ipAddresses = IpAddressUtil.TryParsePairList(address, ';', '|');
    }

    #endregion

    /// <summary>
    /// These lists are changed only through the Add, Clear and Remove methods below, each of which
    /// raises PropertyChanged. Callers get read-only wrappers.
    /// </summary>
    private readonly List<DeviceEntry2> _licenses = [];
    public IReadOnlyList<DeviceEntry2> LicensesList => _licenses.AsReadOnly();

    private readonly List<SessionInfo> _desktopSessions = [];
    public IReadOnlyList<SessionInfo> DesktopSessionsList => _desktopSessions.AsReadOnly();

    private readonly List<Display> _displays = [];
    public IReadOnlyList<Display> DisplaysList => _displays.AsReadOnly();

    private readonly List<IServiceNode> _subdevices = [];

    public IEnumerable<IServiceNode> Subdevices => _subdevices.AsReadOnly();

    /// <summary>
    /// Clears before copying. Passing this object's own Subdevices therefore leaves the list empty,
    /// because that wrapper views the list that was just cleared.
    /// </summary>
    public void SetSubdevices(IEnumerable<IServiceNode> subdevices)
    {
        _subdevices.Clear();
        _subdevices.AddRange(subdevices);
        OnPropertyChanged(StringDecoder.GetString(1375968583));
    }

    #region License Collection

    /// <summary>
    /// Duplicates are accepted. One name is raised per call.
    /// </summary>
    public void AddLicense(DeviceEntry2 license)
    {
        _licenses.Add(license);
        OnPropertyChanged(StringDecoder.GetString(1375966918));
    }

    public void ClearLicenses()
    {
        _licenses.Clear();
        OnPropertyChanged(StringDecoder.GetString(1375966918));
    }

    /// <summary>
    /// List.Remove drops only the first entry equal to the argument. The notification is raised
    /// even when nothing matched.
    /// </summary>
    public void RemoveLicense(DeviceEntry2 license)
    {
        _licenses.Remove(license);
        OnPropertyChanged(StringDecoder.GetString(1375966918));
    }

    #endregion

    #region Desktop Session Collection

    public void AddDesktopSession(SessionInfo session)
    {
        _desktopSessions.Add(session);
        OnPropertyChanged(StringDecoder.GetString(1375955111));
    }

    public void ClearDesktopSessions()
    {
        _desktopSessions.Clear();
        OnPropertyChanged(StringDecoder.GetString(1375955111));
    }

    #endregion

    #region Display Collection
    public void AddDisplay(Display display)
    {
        _displays.Add(display);
        OnPropertyChanged(StringDecoder.GetString(1375968596));
    }

    public void ClearDisplays()
    {
        _displays.Clear();
        OnPropertyChanged(StringDecoder.GetString(1375968596));
    }

    #endregion

    /// <summary>
    /// Copies identity, address, flag, version and permission fields. It does not touch ID, OS data
    /// or IsOnline. The license step only seeds a placeholder entry when the list is empty and the
    /// record carries a type other than default or Expired. For example, a Pro record on an empty
    /// list adds one Pro entry, and a second identical call adds nothing because Count is then 1.
    /// </summary>
    public void UpdateFrom(DeviceRecord rls)
    {
        GUID = rls.GuidBytes;
        Name = rls.DeviceName;
        PrivateIP = rls.PrivateIP;
        PrivateBridgeIP = rls.PrivateBridgeIP;
        PrivateWANIP = rls.PrivateWANIP;
        PublicIP = rls.PublicIP;
        TAP = rls.TAP;
        IsOwn = rls.IsDeviceOwner;
        ProtocolFlags = rls.Flags;
        ClientVersion = rls.ClientVersion;
        ProtocolVersion = rls.ProtocolVersion;
        PositivePermissionMask = rls.PermissionMask;
        if (_licenses.Count == 0 && rls.LicenseType != default && rls.LicenseType != Devices.LicenseType.Expired)
        {
            AddLicense(new DeviceEntry2(rls.LicenseType, string.Empty, 0, 0, 0u, false));
            // AddLicense has already raised the license-list name. This call raises it again
            // together with the two names derived from the licenses.
            NotifyLicensesChanged();
        }
    }

    /// <summary>
    /// Unlike the DeviceRecord overload, this one also sets ID, IsOnline and LastLoginTime. It
    /// leaves the permission mask and OS fields as they were.
    /// </summary>
    public void UpdateFrom(ModelRecord record)
    {
        Name = record.Name;
        ID = record.ID;
        GUID = record.GuidBytes;
        ProtocolVersion = record.ProtocolVersion;
        ProtocolFlags = record.Flags;
        ClientVersion = record.ClientVersion;
        PublicIP = record.PublicIP;
        PrivateIP = record.PrivateIP;
        PrivateBridgeIP = record.PrivateBridgeIP;
        PrivateWANIP = record.PrivateWANIP;
        IsOnline = record.IsPeerToPeerConnected;
        LastLoginTime = record.LastLoginTime;
    }

    public void UpdateFrom(Chunk22 req)
    {
        PositivePermissionMask = req.Owner;
    }

    /// <summary>
    /// The cast to uint runs in the default unchecked context, so a negative ProtocolVersion wraps
    /// to a large value. OSSystemFamily is cast to FamilyKind without validation.
    /// </summary>
    public void UpdateFrom(SessionRecord info)
    {
        ID = info.DeviceID;
        Name = info.DeviceName;
        PublicIP = info.PublicIP;
        PrivateIP = info.PrivateIP;
        PrivateBridgeIP = info.BridgeIP;
        PrivateWANIP = info.WANIP;
        ProtocolVersion = (uint)info.ProtocolVersion;
        ClientVersion = info.ClientVersion;
        OSPlatformID = info.OSPlatformID;
        OSMajor = info.OSMajor;
        OSMinor = info.OSMinor;
        OSBuild = info.OSBuild;
        OSServicePack = info.OSServicePack;
        SystemFamily = (FamilyKind)info.OSSystemFamily;
        LastLoginTime = info.LastLoginTime;
        GUID = info.OriginGuidBytes;
        IsOnline = info.IsPeerToPeerConnected;
    }

    /// <summary>
    /// The equality guard only skips the write. This setter raises no PropertyChanged, so values
    /// derived from the version are refreshed only when some other setter announces them.
    /// </summary>
    public uint ProtocolVersion
    {
        get { return _protocolVersion; }
        set
        {
            if (_protocolVersion == value) return;
            _protocolVersion = value;
        }
    }

    /// <summary>
    /// Also true for a device made by the first constructor before FirmwareVersion is assigned.
    /// </summary>
    public bool IsFirmwareZero => FirmwareVersion is null || FirmwareVersion.ToNumber() == 0;

    /// <summary>
    /// Switches on the raw version. Below 1027 the result is false. From 1027 to 1030 the firmware
    /// number must be nonzero. At exactly 1031 the container-runtime flag must be clear. Anything
    /// above 1031 gives false. For example, version 1029 with firmware number 0 gives false.
    /// </summary>
    public bool SupportsExportDeviceLogs
    {
        get
        {
            switch (_protocolVersion)
            {
                case < 1027: return false;
                case < 1031: return !IsFirmwareZero;
                case 1031: return !IsContainerRuntime;
                default: return false;
            }
        }
    }

    public int ID
    {
        get { return _id; }
        set { _id = value; }
    }

    /// <summary>
    /// The != compares array references, not contents. Assigning a new array holding the same bytes
    /// still raises the event.
    /// </summary>
    public byte[] GUID
    {
        get { return _GUID; }
        set
        {
            if (_GUID != value)
            {
                _GUID = value;
                OnPropertyChanged(StringDecoder.GetString(1375936736));
            }
        }
    }

    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            if (_name != value)
            {
                _name = value;
                OnPropertyChanged(StringDecoder.GetString(1375934341));
            }
        }
    }

    /// <summary>
    /// AnonymousID and AnonymousPassword have no change guard and raise no event.
    /// </summary>
    public string AnonymousID
    {
        get
        {
            return _anomymousID;
        }
        set
        {
            _anomymousID = value;
        }
    }

    public string AnonymousPassword
    {
        get
        {
            return _anonymousPassword;
        }
        set
        {
            _anonymousPassword = value;
        }
    }

    public string Path
    {
        get
        {
            return _path;
        }
        set
        {
            if (_path != value)
            {
                _path = value;
                OnPropertyChanged(StringDecoder.GetString(1375968611));
            }
        }
    }

    /// <summary>
    /// After the change guard, each listed name is raised in list order. Every permission-derived
    /// property bound in the UI depends on this list.
    /// </summary>
    public Endpoint2 PositivePermissionMask
    {
        get { return _permissionMask; }
        set
        {
            if (value == _permissionMask)
                return;

            _permissionMask = value;
            OnPropertiesChanged([StringDecoder.GetString(1375968630), StringDecoder.GetString(1375968523), StringDecoder.GetString(1375968555), StringDecoder.GetString(1375968714), StringDecoder.GetString(1375968745), StringDecoder.GetString(1375968661), StringDecoder.GetString(1375968675), StringDecoder.GetString(1375968701), StringDecoder.GetString(1375968349), StringDecoder.GetString(1375968378), StringDecoder.GetString(1375968287), StringDecoder.GetString(1375968305), StringDecoder.GetString(1375966962), StringDecoder.GetString(1375968457), StringDecoder.GetString(1375968494), StringDecoder.GetString(1375968389), StringDecoder.GetString(1375948105), StringDecoder.GetString(1375968413), StringDecoder.GetString(1375968431), StringDecoder.GetString(1375948158), StringDecoder.GetString(1375968441), StringDecoder.GetString(1375966933), StringDecoder.GetString(1375968074), StringDecoder.GetString(1375968108)]);
        }
    }

    /// <summary>
    /// Builds a label list, then joins it. AdministratorPermissions and AccessPermissions are
    /// tested as whole masks. When all of a mask's bits are set, one combined label is added and
    /// the individual checks in its else branch are skipped. NetworkSecurityPermissions and Install
    /// are always tested on their own. For example, a mask with only Install and AccessChat set
    /// yields the install label, a separator and the chat label. A mask with none of the tested
    /// bits falls through to the final default label.
    /// </summary>
    public static string DescribePermissions(Endpoint2 m)
    {
        string last = default;
        List<string> permissions = [];
        // (m & X) == X requires every bit of X. The Is* properties below that use > 0 need only
        // one bit.
        if ((m & Endpoint2.AdministratorPermissions) == Endpoint2.AdministratorPermissions)
            permissions.Add(StringDecoder.GetString(1375968122));
        else
        {
            if ((m & Endpoint2.ReadUsers) == Endpoint2.ReadUsers)
                permissions.Add(StringDecoder.GetString(1375968023));

            if ((m & Endpoint2.WriteUsers) == Endpoint2.WriteUsers)
                permissions.Add(StringDecoder.GetString(1375968034));

            if ((m & Endpoint2.ManageFolders) == Endpoint2.ManageFolders)
                permissions.Add(StringDecoder.GetString(1375968049));

            if ((m & Endpoint2.ViewStatistics) == Endpoint2.ViewStatistics)
                permissions.Add(StringDecoder.GetString(1375968202));

            if ((m & Endpoint2.ManageDevices) == Endpoint2.ManageDevices)
                permissions.Add(StringDecoder.GetString(1375968238));
        }
        if ((m & Endpoint2.NetworkSecurityPermissions) == Endpoint2.NetworkSecurityPermissions)
            permissions.Add(StringDecoder.GetString(1375968133));

        if ((m & Endpoint2.Install) == Endpoint2.Install)
            permissions.Add(StringDecoder.GetString(1375968156));

        if ((m & Endpoint2.AccessPermissions) == Endpoint2.AccessPermissions)
            permissions.Add(StringDecoder.GetString(1375968183));
        else
        {
            if ((m & Endpoint2.AccessDesktopRead) == Endpoint2.AccessDesktopRead)
                permissions.Add(StringDecoder.GetString(1375967811));

            if ((m & Endpoint2.AccessDesktopWrite) == Endpoint2.AccessDesktopWrite)
                permissions.Add(StringDecoder.GetString(1375967834));

            if ((m & Endpoint2.AccessVpn) == Endpoint2.AccessVpn)
                permissions.Add(StringDecoder.GetString(1375967866));

            if ((m & Endpoint2.AccessSerial) == Endpoint2.AccessSerial)
                permissions.Add(StringDecoder.GetString(1375967761));

            if ((m & Endpoint2.AccessFileRead) == Endpoint2.AccessFileRead)
                permissions.Add(StringDecoder.GetString(1375967793));

            if ((m & Endpoint2.AccessFileWrite) == Endpoint2.AccessFileWrite)
                permissions.Add(StringDecoder.GetString(1375967945));

            if ((m & Endpoint2.AccessChat) == Endpoint2.AccessChat)
                permissions.Add(StringDecoder.GetString(1375967982));

            if ((m & Endpoint2.AccessSystem) == Endpoint2.AccessSystem)
                permissions.Add(StringDecoder.GetString(1375967989));
        }
        string result = string.Empty;
        foreach (string permission in permissions)
        {
            last = permission;
            // The separator is left out for a label whose text equals the first label. Since the
            // comparison is by value, this covers the first label and any later label with the
            // same text.
            string separator = last == permissions.First() ? string.Empty : StringDecoder.GetString(1375967880);
            result = result + separator + last;
        }
        if (!string.IsNullOrWhiteSpace(result))
            return result;
        return StringDecoder.GetString(1375932205);
    }

    /// <summary>
    /// These four administrator checks use the full-match test, the same as DescribePermissions.
    /// </summary>
    public bool IsAdministratorWriteUsers => (_permissionMask & Endpoint2.WriteUsers) == Endpoint2.WriteUsers;

    public bool IsAdministratorReadUsers => (_permissionMask & Endpoint2.ReadUsers) == Endpoint2.ReadUsers;

    public bool IsAdministratorManageFolders => (_permissionMask & Endpoint2.ManageFolders) == Endpoint2.ManageFolders;

    public bool IsAdministratorViewStatistics => (_permissionMask & Endpoint2.ViewStatistics) == Endpoint2.ViewStatistics;

    /// <summary>
    /// Comparing with 0 is true when any bit of the flag is set. For a single-bit flag this equals
    /// the full-match test; for a composite mask like AccessPermissions, one access bit is enough.
    /// </summary>
    public bool IsInstaller => (_permissionMask & Endpoint2.Install) > 0;

    public bool IsRemoteDesktop => (_permissionMask & Endpoint2.AccessPermissions) > 0;

    public bool IsRemoteAccessDesktopRead => (_permissionMask & Endpoint2.AccessDesktopRead) > 0;

    public bool IsRemoteAccessDesktopWrite => (_permissionMask & Endpoint2.AccessDesktopWrite) > 0;

    public bool IsRemoteAccessFileRead => (_permissionMask & Endpoint2.AccessFileRead) > 0;

    public bool IsRemoteAccessFileWrite => (_permissionMask & Endpoint2.AccessFileWrite) > 0;

    public bool IsRemoteAccessVPN => (_permissionMask & Endpoint2.AccessVpn) > 0;

    public bool IsRemoteAccessSerial => (_permissionMask & Endpoint2.AccessSerial) > 0;

    public bool IsRemoteAccessChat => (_permissionMask & Endpoint2.AccessChat) > 0;

    public bool IsRemoteAccessSystem => (_permissionMask & Endpoint2.AccessSystem) > 0;

    public bool IsNetworkSecurity => (_permissionMask & Endpoint2.NetworkSecurityPermissions) > 0;

    /// <summary>
    /// Requires desktop write permission and an OSPlatformID other than 4.
    /// </summary>
    public bool IsCADEnable => IsRemoteAccessDesktopWrite && !IsLinux;

    public string Notes
    {
        get { return _notes; }
        set
        {
            if (_notes != value)
            {
                _notes = value;
                OnPropertyChanged(StringDecoder.GetString(1375967902));
            }
        }
    }

    /// <summary>
    /// IsLinux tests for 4 and IsDeviceOperatingSystemSupportingUSB tests for 3. That is why this
    /// setter announces several derived names besides its own.
    /// </summary>
    public int OSPlatformID
    {
        get { return _osPlatform; }
        set
        {
            if (_osPlatform != value)
            {
                _osPlatform = value;
                OnPropertiesChanged([StringDecoder.GetString(1375967906), StringDecoder.GetString(1375967921), StringDecoder.GetString(1375967555), StringDecoder.GetString(1375968413)]);
            }
        }
    }

    public int OSMajor
    {
        get { return _osMajor; }
        set
        {
            if (_osMajor != value)
            {
                _osMajor = value;
                OnPropertyChanged(StringDecoder.GetString(1375967582));
            }
        }
    }

    public int OSMinor
    {
        get { return _osMinor; }
        set
        {
            if (_osMinor != value)
            {
                _osMinor = value;
                OnPropertyChanged(StringDecoder.GetString(1375967584));
            }
        }
    }

    public int OSServicePack
    {
        get { return _OSServicePack; }
        set
        {
            if (_OSServicePack != value)
            {
                _OSServicePack = value;
                OnPropertyChanged(StringDecoder.GetString(1375967602));
            }
        }
    }

    public int OSSuiteMask
    {
        get { return _osSuiteMask; }
        set
        {
            if (_osSuiteMask != value)
            {
                _osSuiteMask = value;
                OnPropertyChanged(StringDecoder.GetString(1375967502));
            }
        }
    }

    public int OSBuild
    {
        get { return _osBuild; }
        set
        {
            if (_osBuild != value)
            {
                _osBuild = value;
                OnPropertyChanged(StringDecoder.GetString(1375967516));
            }
        }
    }

    /// <summary>
    /// IsRouter is computed from this value, so the setter also announces the names that depend on
    /// it.
    /// </summary>
    public FamilyKind SystemFamily
    {
        get { return _systemFamily; }
        set
        {
            if (_systemFamily != value)
            {
                _systemFamily = value;
                OnPropertiesChanged([StringDecoder.GetString(1375967534), StringDecoder.GetString(1375967549), StringDecoder.GetString(1375968413), StringDecoder.GetString(1375968431), StringDecoder.GetString(1375948158)]);
            }
        }
    }

    public int OEMID
    {
        get { return _OEMID; }
        set
        {
            if (_OEMID != value)
            {
                _OEMID = value;
                OnPropertyChanged(StringDecoder.GetString(1375966792));
            }
        }
    }

    public long ClientVersion
    {
        get { return _clientVersion; }
        set
        {
            if (_clientVersion != value)
            {
                _clientVersion = value;
                OnPropertyChanged(StringDecoder.GetString(1375940460));
            }
        }
    }

    public ZENSATIAVersion FirmwareVersion
    {
        get { return _firmwareVersion; }
        set
        {
            if (_firmwareVersion != value)
            {
                _firmwareVersion = value;
                OnPropertiesChanged([StringDecoder.GetString(1375966812), StringDecoder.GetString(1375967692), StringDecoder.GetString(1375967705)]);
            }
        }
    }

    /// <summary>
    /// Feeds every SupportsProtocolFlag test, so the setter announces each capability name derived
    /// from those bits.
    /// </summary>
    public uint ProtocolFlags
    {
        get { return _flags; }
        set
        {
            if (_flags == value)
                return;

            _flags = value;
            OnPropertiesChanged([StringDecoder.GetString(1375940472), StringDecoder.GetString(1375948105), StringDecoder.GetString(1375967555), StringDecoder.GetString(1375968413), StringDecoder.GetString(1375968431), StringDecoder.GetString(1375948158), StringDecoder.GetString(1375968441), StringDecoder.GetString(1375966720), StringDecoder.GetString(1375967736), StringDecoder.GetString(1375966933), StringDecoder.GetString(1375967633), StringDecoder.GetString(1375968074), StringDecoder.GetString(1375967658), StringDecoder.GetString(1375967672)]);
        }
    }

    /// <summary>
    /// Like GUID, this compares array references.
    /// </summary>
    public byte[] MacAddress
    {
        get { return _macAddress; }
        set
        {
            if (_macAddress != value)
            {
                _macAddress = value;
                OnPropertyChanged(StringDecoder.GetString(1375966746));
            }
        }
    }

    public int ClientBrandID
    {
        get
        {
            return _clientBrand;
        }
        private set
        {
            if (_clientBrand != value)
            {
                _clientBrand = value;
                OnPropertyChanged(StringDecoder.GetString(1375967323));
            }
        }
    }

    public int TagSoftwareLicense
    {
        get
        {
            return _tagSoftwareLicense;
        }
        private set
        {
            if (_tagSoftwareLicense != value)
            {
                _tagSoftwareLicense = value;
                OnPropertyChanged(StringDecoder.GetString(1375967351));
            }
        }
    }

    public bool HasValidRalberaLicense => _licenses.Any(e => LicenseUtilities.IsRalberaLicense(e.Type));

    /// <summary>
    /// Compares the node's PublicIP with this device's PublicIP as strings. With no node, local is
    /// null, so the result is true only while PublicIP is also null. A device built from Metadata2
    /// has an empty PublicIP, so it gives false.
    /// </summary>
    public bool IsBehindSameLAN
    {
        get
        {
            var node = peerToPeerNode;
            var local = node?.PublicIP;
            return local == PublicIP;
        }
    }

    /// <summary>
    /// Returns false for router families or when TagSoftwareLicense is nonzero. Otherwise it is
    /// true when any license entry is Basic or Pro; an empty list gives false.
    /// </summary>
    public bool HasSoftwareLicense
    {
        get
        {
            if (IsRouter || TagSoftwareLicense != 0)
                return false;
            return _licenses.Any(e => e.Type == Devices.LicenseType.Basic || e.Type == Devices.LicenseType.Pro);
        }
    }

    public bool IsOnline
    {
        get
        {
            return isOnline;
        }
        set
        {
            if (isOnline != value)
            {
                isOnline = value;
                OnPropertyChanged(StringDecoder.GetString(1375947796));
            }
        }
    }

    /// <summary>
    /// Zero means input is not filtered. The two Can* properties below split on that value, and
    /// both also require desktop write permission.
    /// </summary>
    public int InputFilter
    {
        get { return inputFilter; }
        set
        {
            if (inputFilter == value)
                return;
            inputFilter = value;
            OnPropertiesChanged([StringDecoder.GetString(1375950927), StringDecoder.GetString(1375967244), StringDecoder.GetString(1375967269)]);
        }
    }

    public bool CanLockInputFilter => IsRemoteAccessDesktopWrite && InputFilter == 0;

    public bool CanUnlockInputFilter => IsRemoteAccessDesktopWrite && InputFilter != 0;

    /// <summary>
    /// Requires every bit of flag to be set. A flag value of 0 always passes.
    /// </summary>
    private bool SupportsProtocolFlag(ProtocolFlagSet flag)
    {
        uint actual = ProtocolFlags;
        return (actual & (uint)flag) == (uint)flag;
    }

    public bool IsMobileRuntime => SupportsProtocolFlag(ProtocolFlagSet.IsMobileRuntime);

    public bool IsContainerRuntime => SupportsProtocolFlag(ProtocolFlagSet.ContainerRuntime);

    public bool SupportsAugmentedReality => SupportsProtocolFlag(ProtocolFlagSet.AugmentedReality);

    /// <summary>
    /// Protocols below 1010 are treated as capable without checking flags. For example, version
    /// 1009 with flags 0 gives true, while 1010 with flags 0 gives false.
    /// </summary>
    private bool SupportsDesktopUpdateFlags()
    {
        if (ProtocolVersion < 1010)
            return true;
        return SupportsProtocolFlag(ProtocolFlagSet.DesktopUpdate);
    }

    public bool CanRemoteDesktop
    {
        get {
            if (IsRemoteAccessDesktopRead || IsRemoteAccessDesktopWrite)
            {
                return SupportsDesktopUpdateFlags();
            }
            return false;
        }
    }

    /// <summary>
    /// Below 1030, chat depends on desktop-update support and on the device being neither Linux
    /// (platform 4) nor a router family. From 1030 on, only the Chatable bit decides. For example,
    /// version 1020 on platform 4 gives false whatever the flags are.
    /// </summary>
    public bool SupportsChat
    {
        get
        {
            if (ProtocolVersion < 1030)
            {
                var isDesktopClient = IsLinux || IsRouter;
                return SupportsDesktopUpdateFlags() && !isDesktopClient;
            }
            return SupportsProtocolFlag(ProtocolFlagSet.Chatable);
        }
    }

    public bool CanChat => IsRemoteAccessChat && SupportsChat;

    /// <summary>
    /// Denied when either the mobile or the container runtime bit is set.
    /// </summary>
    public bool SupportsReboot => !IsMobileRuntime && !IsContainerRuntime;

    public bool CanReboot => IsRemoteAccessSystem && SupportsReboot;

    /// <summary>
    /// The conditional operator binds more loosely than &amp;&amp;. So below 1030 the result is
    /// false when the license service reports Linux peer-to-peer mode and the device is a router,
    /// and otherwise it is the inverse of IsMobileRuntime. From 1030 the FileTransfer bit decides.
    /// </summary>
    private bool CanEnableFileTransfer()
    {
        if (ProtocolVersion < 1030)
            return licenseService.IsLinuxPeerToPeerMode() && IsRouter ? false : !IsMobileRuntime;

        return SupportsProtocolFlag(ProtocolFlagSet.FileTransfer);
    }

    public bool CanFileTransfer
    {
        get
        {
            if (IsRemoteAccessFileRead || IsRemoteAccessFileWrite)
            {
                return CanEnableFileTransfer();
            }
            return false;
        }
    }

    /// <summary>
    /// These restriction flags and the two for processes below are plain storage with no
    /// notification.
    /// </summary>
    public bool IsFileTransferLimitedBySecurityRestriction
    {
        get { return _fileTransferLimitedBySecurityRestriction; }
        set
        {
            _fileTransferLimitedBySecurityRestriction = value;
        }
    }

    public bool IsFileTransferSecurityRestrictionEditable
    {
        get { return _fileTransferSecurityRestrictionEditable; }
        set
        {
            _fileTransferSecurityRestrictionEditable = value;
        }
    }

    /// <summary>
    /// Follows the same version split as CanEnableFileTransfer, but tests the ProcessExecution bit.
    /// </summary>
    private bool CanEnableProcesses()
    {
        if (ProtocolVersion < 1030)
            return licenseService.IsLinuxPeerToPeerMode() && IsRouter ? false : !IsMobileRuntime;
        return SupportsProtocolFlag(ProtocolFlagSet.ProcessExecution);
    }

    /// <summary>
    /// Gated on the system-access permission; there is no separate process permission.
    /// </summary>
    public bool CanProcesses
    {
        get
        {
            if (IsRemoteAccessSystem)
            {
                return CanEnableProcesses();
            }
            return false;
        }
    }

    public bool IsProcessesLimitedBySecurityRestriction
    {
        get { return _processesLimitedBySecurityRestriction; }
        set
        {
            _processesLimitedBySecurityRestriction = value;
        }
    }

    public bool IsProcessesSecurityRestrictionEditable
    {
        get { return _processesSecurityRestrictionEditable; }
        set
        {
            _processesSecurityRestrictionEditable = value;
        }
    }

    /// <summary>
    /// Unlike file transfer and processes, VPN has no protocol-version fallback and depends only on
    /// the VPN bit.
    /// </summary>
    private bool CanEnableVPN()
    {
        return SupportsProtocolFlag(ProtocolFlagSet.VPN);
    }

    public bool CanVPN
    {
        get
        {
            if (IsRemoteAccessVPN)
            {
                return CanEnableVPN();
            }
            return false;
        }
    }

    /// <summary>
    /// Clients older than the version threshold are excluded. Otherwise more than one display is
    /// needed, and DisplayCount changes only through SetDisplays. For example, after SetDisplays(0,
    /// 2, 1) on a new enough client, this is true.
    /// </summary>
    public bool SupportsMultiMonitor
    {
        get
        {
            if (ClientVersion < ZensatiaVersions.Version7_9_0_0A) return false;
            return DisplayCount > 1;
        }
    }

    public bool SupportsSerial => SupportsProtocolFlag(ProtocolFlagSet.SerialPortSharing);

    /// <summary>
    /// Depends only on the serial permission and the runtime bits. The SerialPortSharing flag in
    /// SupportsSerial is not consulted here.
    /// </summary>
    public bool IsAvailableForRemoteSerial
    {
        get
        {
            if (IsRemoteAccessSerial)
            {
                return !(IsMobileRuntime || IsContainerRuntime);
            }
            return false;
        }
    }

    public bool SupportsUSB => SupportsProtocolFlag(ProtocolFlagSet.USBSharing);

    public bool IsAvailableForRemoteUSB
    {
        get
        {
            if (IsRemoteAccessSerial)
            {
                return !(IsMobileRuntime || IsContainerRuntime);
            }
            return false;
        }
    }

    /// <summary>
    /// Platform 3 gives false. On other platforms the result is false only when the license service
    /// reports Linux peer-to-peer mode, the device is a router family and the firmware equals the
    /// version built from 3, 0, 3, 91. The || chain evaluates FirmwareVersion.Equals only when the
    /// first two conditions hold. Platform 4 without peer-to-peer mode gives true.
    /// </summary>
    public bool IsDeviceOperatingSystemSupportingUSB
    {
        get
        {
            if (OSPlatformID != 3)
            {
                if (!licenseService.IsLinuxPeerToPeerMode() || !IsRouter || !FirmwareVersion.Equals(new ZENSATIAVersion(3, 0, 3, 91)))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// True only for the four listed FamilyKind values.
    /// </summary>
    public bool IsRouter
    {
        get
        {
            if (SystemFamily == FamilyKind.MacOS_ARM || SystemFamily == FamilyKind.Linux_ARMv7 ||
                SystemFamily == FamilyKind.Linux_x64 || SystemFamily == FamilyKind.Linux_x86
                )
            {
                return true;
            }
            return false;
        }
    }

    public bool IsLinux => OSPlatformID == 4;

    /// <summary>
    /// Each of the three address setters also raises one shared name, so anything bound to all
    /// three addresses refreshes when any of them changes.
    /// </summary>
    public string PrivateIP
    {
        get { return _privateIP; }
        set
        {
            if (_privateIP != value)
            {
                _privateIP = value;
                OnPropertiesChanged([StringDecoder.GetString(1375936646), StringDecoder.GetString(1375940429)]);
            }
        }
    }

    public string PrivateBridgeIP
    {
        get { return _privateBridgeIP; }
        set
        {
            if (_privateBridgeIP != value)
            {
                _privateBridgeIP = value;
                OnPropertiesChanged([StringDecoder.GetString(1375936662), StringDecoder.GetString(1375936703), StringDecoder.GetString(1375940429)]);
            }
        }
    }

    public string PrivateWANIP
    {
        get { return _privateWANIP; }
        set
        {
            if (_privateWANIP != value)
            {
                _privateWANIP = value;
                OnPropertiesChanged([StringDecoder.GetString(1375936672), StringDecoder.GetString(1375940429)]);
            }
        }
    }

    public string NonReachableIP
    {
        get
        {
            var local = IpAddressPair.ParseList(PrivateBridgeIP);
            var nat = IpAddressPair.ParseList(PrivateIP);
            var tmpIP = IpAddressPair.MergeAddresses(IpAddressPair.ParseList(PrivateWANIP), nat);
            return ListToString(local, tmpIP);
        }
    }

    /// <summary>
    /// Returns the raw bridge string without parsing or filtering.
    /// </summary>
    public string ReachableIP => PrivateBridgeIP;

    public string PublicIP
    {
        get
        {
            return _publicIP;
        }
        set
        {
            if (value != _publicIP)
            {
                _publicIP = value;
                OnPropertyChanged(StringDecoder.GetString(1375936759));
            }
        }
    }

    public DateTimeOffset? LastLoginTime
    {
        get { return _lastLoginTime; }
        set
        {
            if (_lastLoginTime != value)
            {
                _lastLoginTime = value;
                OnPropertyChanged(StringDecoder.GetString(1375967288));
            }
        }
    }

    public bool IsOwn
    {
        get { return _isOwn; }
        set { _isOwn = value; }
    }

    public int TAP
    {
        get { return _tap; }
        set
        {
            if (_tap != value)
            {
                _tap = value;
                OnPropertyChanged(StringDecoder.GetString(1375940454));
            }
        }
    }

    public bool RuntimeRequireUserAuthorization
    {
        get { return _runtimeRequireUserAuthorization; }
        set
        {
            if (_runtimeRequireUserAuthorization != value)
            {
                _runtimeRequireUserAuthorization = value;
                OnPropertyChanged(StringDecoder.GetString(1375967444));
            }
        }
    }

    /// <summary>
    /// CPUArchitecture, UpdateStatus and SelectedDisplay have no equality guard, so they raise the
    /// event on every assignment.
    /// </summary>
    public WindowsReleaseMapper.CpuArchitecture CPUArchitecture
    {
        get { return _cpuArch; }
        set {
            _cpuArch = value;
            OnPropertyChanged(StringDecoder.GetString(1375966838));
            }
    }

    public WindowsReleaseMapper.UpdateStatus UpdateStatus
    {
        get => _updateStatus;
        set
        {
            _updateStatus = value;
            OnPropertyChanged(StringDecoder.GetString(1375966763));
        }
    }

    #region Screens Section

    public int SelectedDisplay
    {
        get => _selectedDisplay;
        set
        {
            _selectedDisplay = value;
            OnPropertyChanged(StringDecoder.GetString(1375955133));
        }
    }

    public int DisplayCount { get; private set; }

    public int PrimaryDisplayIndex { get; private set; }

    /// <summary>
    /// Rebuilds the list as one Extended entry at index 0, followed by one entry per display
    /// numbered from 1. The entry whose number equals primaryIndex becomes Primary. For example,
    /// (2, 3, 2) yields Extended, Normal, Primary, Normal. A count of 0 or less leaves only the
    /// Extended entry, and a primaryIndex outside 1..count marks no entry Primary.
    /// </summary>
    public void SetDisplays(int selectedDisplay, int displaysCount, int primaryIndex)
    {
        _displays.Clear();
        _displays.Add(new Display(DisplayKind.Extended));

        for (var i = 1; i <= displaysCount; i++)
        {
            var type = i == primaryIndex ? DisplayKind.Primary : DisplayKind.Normal;
            _displays.Add(new Display(type));
        }

        DisplayCount = displaysCount;
        PrimaryDisplayIndex = primaryIndex;
        // Guarded because SelectedDisplay's setter notifies on every assignment.
        if (SelectedDisplay != selectedDisplay)
        {
            SelectedDisplay = selectedDisplay;
        }
        // DisplayCount and PrimaryDisplayIndex have auto setters that raise nothing, so the names
        // are announced here after all the state is in place.
        OnPropertyChanged(StringDecoder.GetString(1375968596));
        OnPropertyChanged(StringDecoder.GetString(1375955186));
        OnPropertyChanged(StringDecoder.GetString(1375955073));
        OnPropertyChanged(StringDecoder.GetString(1375967486));
    }

    #endregion

    private void NotifyLicensesChanged()
    {
        OnPropertiesChanged([StringDecoder.GetString(1375966918), StringDecoder.GetString(1375966857), StringDecoder.GetString(1375966891)]);
    }

    /// <summary>
    /// Reads the event field once into a local, so the null check and the invoke use the same
    /// delegate.
    /// </summary>
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler? changed = this.PropertyChanged;
        changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Raises the names one at a time, synchronously and in array order.
    /// </summary>
    private void OnPropertiesChanged(string[] propertyNames)
    {
        foreach (string name in propertyNames)
        {
            this.OnPropertyChanged(name);
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    #region Peer to Peer

    /// <summary>
    /// Prefers the live ConnectionManager values. Without one, these return the constructor
    /// arguments, which are zero for a device made by the first constructor.
    /// </summary>
    public int PeerToPeerKeepAliveTime => peerToPeerNode?.PeerToPeerKeepAliveTime ?? peerToPeerKeepAliveTime;
    public int PeerResponseTimeout => peerToPeerNode?.PeerResponseTimeout ?? peerResponseTimeout;

    #endregion

    #region Address helpers

    /// <summary>
    /// Walks remote in order and appends each entry that overlaps no local entry. The separator
    /// goes before every appended entry except the first. If all entries overlap, or remote is
    /// empty, the result is an empty string.
    /// </summary>
    private static string ListToString(IEnumerable<IpAddressPair> local, IEnumerable<IpAddressPair> remote)
    {
        var result = string.Empty;
        foreach (var rip in remote)
        {
            bool isPresent = (from e in local where e.Overlaps(rip) select e).Any();
            if (!isPresent)
            {
                result += (!string.IsNullOrEmpty(result) ? StringDecoder.GetString(1375936272) : string.Empty) + rip.ToString();
            }
        }
        return result;
    }

    /// <summary>
    /// Holds an IPv4 address and an optional mask as text. The default value has both null, which
    /// HasNoFirstAddress reports, and ParseList filters such values out.
    /// </summary>
    private struct IpAddressPair
    {
        private string _firstAddress;
        private string _secondAddress;

        public IpAddressPair(string ip)
        {
            SetFirstAddress(null);
            SetSecondAddress(null);
            string[] parts = ip.Split(new char[]
            {
                '|'
            }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
            {
                if (IsValidIpv4(parts[0]) && IsValidIpv4(parts[1]))
                {
                    SetFirstAddress(parts[0]);
                    SetSecondAddress(parts[1]);
                    return;
                }
            }
            else if (parts.Length == 1 && IsValidIpv4(parts[0]))
            {
                SetFirstAddress(parts[0]);
            }
        }

        public readonly string GetFirstAddress()
        {
            return _firstAddress;
        }

        private void SetFirstAddress(string address)
        {
            _firstAddress = address;
        }

        public readonly string GetSecondAddress()
        {
            return _secondAddress;
        }

        private void SetSecondAddress(string address)
        {
            _secondAddress = address;
        }

        public bool HasNoFirstAddress()
        {
            return string.IsNullOrEmpty(GetFirstAddress());
        }

        public bool HasSecondAddress()
        {
            return !string.IsNullOrEmpty(GetSecondAddress());
        }

        /// <summary>
        /// Identical address text overlaps even without masks. Otherwise both sides need a mask,
        /// and each address is reduced with its own mask before the two are compared.
        /// </summary>
        public bool Overlaps(IpAddressPair other)
        {
            if (HasNoFirstAddress() || other.HasNoFirstAddress()) return false;
            if (GetFirstAddress() == other.GetFirstAddress()) return true;
            if (!HasSecondAddress() || !other.HasSecondAddress()) return false;

            return IsSameNetwork(GetFirstAddress(), GetSecondAddress(), other.GetFirstAddress(), other.GetSecondAddress());
        }

        public static bool IsValidIpv4(string address)
        {
            if (string.IsNullOrEmpty(address)) return false;
            string[] parts = address.Trim().Split('.');

            if (parts.Length != 4) return false;

            foreach (string part in parts)
            {
                if (!TryParseOctet(part, out uint value)) return false;
                if (value > 255) return false;
            }

            return true;
        }

        /// <summary>
        /// Splits on ';', drops empty entries and entries that produced no address, and keeps the
        /// input order. A null string throws.
        /// </summary>
        public static IEnumerable<IpAddressPair> ParseList(string addresses)
        {
            var list = new List<IpAddressPair>();

            list.AddRange(addresses.
                Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).
                Select(text => new IpAddressPair(text)).
                Where(pair => !pair.HasNoFirstAddress()));

            return list.AsReadOnly();
        }

        public static IEnumerable<IpAddressPair> MergeAddresses(IEnumerable<IpAddressPair> remote, IEnumerable<IpAddressPair> local)
        {
            var list = new List<IpAddressPair>();

            foreach (var ipRemote in remote)
            {
                if (ipRemote.HasSecondAddress())
                {
                    list.Add(ipRemote);
                    continue;
                }

                var sameLocal = local.FirstOrDefault(currentLocal => currentLocal.GetFirstAddress() == ipRemote.GetFirstAddress());

                if (!sameLocal.HasNoFirstAddress())
                {
                    list.Add(sameLocal);
                    continue;
                }

                list.Add(ipRemote);
            }

            return list.
                Concat(local.
                Where(e => !remote.Select(r => r.GetFirstAddress()).Contains(e.GetFirstAddress())));
        }

        /// <summary>
        /// For a default pair this returns null.
        /// </summary>
        public override readonly string ToString()
        {
            if (!string.IsNullOrEmpty(GetSecondAddress()))
                return GetFirstAddress() + StringDecoder.GetString(1375933237) + GetSecondAddress();
            return GetFirstAddress();
        }

        private static bool TryParseOctet(string text, out uint value)
        {
            return uint.TryParse(text, out value);
        }

        private static bool IsSameNetwork(string address, string mask, string otherAddress, string otherMask)
        {
            try
            {
                uint addressValue = ToUInt32(address);
                uint maskValue = ToUInt32(mask);
                uint otherAddressValue = ToUInt32(otherAddress);
                uint otherMaskValue = ToUInt32(otherMask);

                return (addressValue & maskValue) == (otherAddressValue & otherMaskValue);
            }
            catch
            {
                return false;
            }
        }

        private static uint ToUInt32(string address)
        {
            uint result = 0;
            string[] parts = address.Split('.');
            if (parts.Length == 4)
            {
                for (int i = 0; i < 3; i++)
                {
                    result += uint.Parse(parts[i]);
                    result <<= 8;
                }
                result += uint.Parse(parts[3]);
            }
            return result;
        }
    }

    #endregion

    /// <summary>
    /// Bindable description of one desktop session on the device: ID, user name and session name.
    /// Each setter raises PropertyChanged only when the value changes.
    /// </summary>
    internal sealed class SessionInfo : INotifyPropertyChanged
    {
        private int _sessionID;
        private string _username;
        private string _sessionName;

        #region Constructors
        public SessionInfo()
        {
            _sessionID = 0;
            _sessionName = string.Empty;
            _username = string.Empty;
        }

        /// <summary>
        /// Note the parameter order: session name comes before user name. The fields are set
        /// directly, without events.
        /// </summary>
        public SessionInfo(int sessionID, string sessionName, string userName)
        {
            _sessionID = sessionID;
            _username = userName;
            _sessionName = sessionName;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the strings start empty, then fills them
        /// through the setters before anyone can subscribe.
        /// </summary>
        public SessionInfo(ItemRecord record) : this()
        {
            LoadFrom(record);
        }

        #endregion

        #region Properties

        public int SessionID
        {
            get => _sessionID;
            set
            {
                if (_sessionID != value)
                {
                    _sessionID = value;
                    NotifyChanged(StringDecoder.GetString(1375969010));
                }
            }
        }

        public string Username
        {
            get => _username;
            set
            {
                if (_username != value)
                {
                    _username = value;
                    NotifyChanged(StringDecoder.GetString(1375968898));
                }
            }
        }

        public string SessionName
        {
            get => _sessionName;
            set
            {
                if (_sessionName != value)
                {
                    _sessionName = value;
                    NotifyChanged(StringDecoder.GetString(1375968917));
                }
            }
        }

        #endregion

        public void LoadFrom(ItemRecord record)
        {
            SessionID = record.SessionID;
            SessionName = record.SessionName;
            Username = record.Username;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Public, so code outside the class can also raise change notifications for this session.
        /// </summary>
        public void NotifyChanged(string propertyName)
        {
            PropertyChangedEventHandler? changed = this.PropertyChanged;
            changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #region DisplayDescrition
    /// <summary>
    /// Immutable value describing one display by its DisplayKind. Equality follows the record
    /// pattern: two instances are equal when their type contracts and kinds match.
    /// </summary>
    internal sealed class Display : IEquatable<Display>
    {
        private readonly DisplayKind displayType;

        public Display(DisplayKind type) => displayType = type;

        /// <summary>
        /// Used by Clone to copy the kind.
        /// </summary>
        private Display(Display original) => displayType = original.displayType;

        /// <summary>
        /// The init accessor may write the readonly field, so object initializers can set Type.
        /// </summary>
        public DisplayKind Type { get => displayType; init => displayType = value; }

        #region Equality members

        /// <summary>
        /// Display is sealed, so any two non-null instances have the same contract, and equality
        /// comes down to the kind.
        /// </summary>
        private System.Type GetEqualityContract() => typeof(Display);

        /// <summary>
        /// Text is assembled as a prefix, the member text from PrintMembers and a closing brace.
        /// PrintMembers returns true, so the space before the brace is appended each time.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder(StringDecoder.GetString(1375968931));
            builder.Append(StringDecoder.GetString(1375958330));
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// EnsureSufficientExecutionStack throws InsufficientExecutionStackException when too
        /// little stack remains.
        /// </summary>
        private bool PrintMembers(StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append(StringDecoder.GetString(1375968949));
            builder.Append(Type.ToString());
            return true;
        }

        public static bool operator !=(Display? left, Display? right) => !(left == right);

        /// <summary>
        /// The reference check covers the case where both sides are null. A null left side with a
        /// non-null right side gives false.
        /// </summary>
        public static bool operator ==(Display? left, Display? right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (left is null)
                return false;
            return left.Equals(right);
        }

        /// <summary>
        /// Multiplies the type hash by a constant and adds the kind hash. Overflow wraps in the
        /// default unchecked context. Equal displays share a kind and so hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return (EqualityComparer<System.Type>.Default.GetHashCode(GetEqualityContract()) * -1521134295) + EqualityComparer<DisplayKind>.Default.GetHashCode(displayType);
        }

        /// <summary>
        /// Any object that is not a Display becomes null through the as cast, which makes the
        /// result false.
        /// </summary>
        public override bool Equals(object? obj) => Equals(obj as Display);

        public bool Equals(Display? other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other is null)
                return false;

            if (GetEqualityContract() != other.GetEqualityContract())
               return false;

            return EqualityComparer<DisplayKind>.Default.Equals(displayType, other.displayType);
        }

        public Display Clone()
        {
            return new Display(this);
        }

        public void GetKind(out DisplayKind type)
        {
            type = Type;
        }

        #endregion
    }
    #endregion

    /// <summary>
    /// Values follow declaration order: Extended is 0 and the default value, then Primary, then
    /// Normal. SetDisplays puts Extended at index 0 and marks the other entries Primary or Normal.
    /// </summary>
    internal enum DisplayKind
    {
        Extended,
        Primary,
        Normal
    }
}
