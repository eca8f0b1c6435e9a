/*
 * Holds one network adapter's name, MAC address, enabled and connected flags, IP, gateway and DNS
 * addresses, and route list, with value equality, shallow copying, deconstruction and a text form.
 * Equals and GetHashCode both cover the declared type plus all eight fields. Routes compare
 * through the list object's own Equals. The setters change fields that feed GetHashCode, so an
 * instance changed while it is a key in a hashed collection can no longer be found there. ToString
 * builds its text through AppendFields.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

public sealed class NetworkAdapter : IEquatable<NetworkAdapter>
{
    private string _name;
    /// <summary>
    /// Readonly, yet the MacAddress init accessor can still replace it in an object initializer.
    /// </summary>
    private readonly string _macAddress;
    private bool _isEnabled;
    private IPAddress _ipAddress;
    private IPAddress _gateway;
    private IPAddress _dnsAddress;
    private bool _isConnected;
    private IReadOnlyList<IpAddressPair> _routes;

    /// <summary>
    /// The null-forgiving operators store nulls as given and check no argument, so getters with
    /// non-nullable return types can still return null.
    /// </summary>
    public NetworkAdapter(
        string? name,
        string? macAddress,
        bool isEnabled,
        IPAddress? ipAddress,
        IPAddress? gateway,
        IPAddress? dnsAddress,
        bool isConnected,
        IReadOnlyList<IpAddressPair>? routes)
    {
        _name = name!;
        _macAddress = macAddress!;
        _isEnabled = isEnabled;
        _ipAddress = ipAddress!;
        _gateway = gateway!;
        _dnsAddress = dnsAddress!;
        _isConnected = isConnected;
        _routes = routes!;
    }

    /// <summary>
    /// Copies each reference as is, so the route list and IPAddress objects are shared with the
    /// source.
    /// </summary>
    protected NetworkAdapter(NetworkAdapter original)
    {
        _name = original._name;
        _macAddress = original._macAddress;
        _isEnabled = original._isEnabled;
        _ipAddress = original._ipAddress;
        _gateway = original._gateway;
        _dnsAddress = original._dnsAddress;
        _isConnected = original._isConnected;
        _routes = original._routes;
    }

    /// <summary>
    /// Mixed into Equals and GetHashCode; the class is sealed, so this is always NetworkAdapter.
    /// </summary>
    protected Type GetDeclaredType() => typeof(NetworkAdapter);

    public string GetName() => _name;

    public void SetName(string value) => _name = value;

    public string MacAddress
    {
        get => _macAddress;
        init => _macAddress = value!;
    }

    public bool IsEnabled() => _isEnabled;

    public void SetEnabled(bool value) => _isEnabled = value;

    public IPAddress? GetIpAddress() => _ipAddress;

    public void SetIpAddress(IPAddress? value) => _ipAddress = value!;

    public IPAddress GetGateway() => _gateway;

    public void SetGateway(IPAddress? value) => _gateway = value!;

    public IPAddress GetDnsAddress() => _dnsAddress;

    public void SetDnsAddress(IPAddress? value) => _dnsAddress = value!;

    public bool IsConnected() => _isConnected;

    public void SetConnected(bool value) => _isConnected = value;

    public IReadOnlyList<IpAddressPair> GetRoutes() => _routes;

    public void SetRoutes(IReadOnlyList<IpAddressPair>? value) => _routes = value!;

    /// <summary>
    /// An enabled adapter counts as active whatever its routes; a disabled one counts only if its
    /// route list has at least one entry. For example, disabled with two routes gives true, and
    /// disabled with none gives false. A null route list on a disabled adapter throws
    /// NullReferenceException here.
    /// </summary>
    public bool HasActiveRoute()
    {
        if (IsEnabled())
        {
            return true;
        }

        return GetRoutes().Count > 0;
    }

    public override string ToString()
    {
        var builder = new StringBuilder(ResourceStrings.GetString(-1659881818));
        builder.Append(ResourceStrings.GetString(-1659882185));
        // AppendFields always returns true, so a space always comes before the closing brace.
        if (AppendFields(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected bool AppendFields(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException rather than overflowing the stack if appends
        // nest too deeply.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        // Each resource lookup is followed by one field value, in constructor parameter order.
        builder.Append(ResourceStrings.GetString(-1659881911));
        builder.Append((object?)GetName());
        builder.Append(ResourceStrings.GetString(-1659881893));
        builder.Append((object?)MacAddress);
        builder.Append(ResourceStrings.GetString(-1659881875));
        builder.Append(IsEnabled());
        builder.Append(ResourceStrings.GetString(-1659881868));
        builder.Append(GetIpAddress());
        builder.Append(ResourceStrings.GetString(-1659881957));
        builder.Append((object?)GetGateway());
        builder.Append(ResourceStrings.GetString(-1659881941));
        builder.Append((object?)GetDnsAddress());
        builder.Append(ResourceStrings.GetString(-1659881925));
        builder.Append(IsConnected());
        builder.Append(ResourceStrings.GetString(-1659880997));
        // Append(object) writes the list's own ToString, and a null value appends nothing.
        builder.Append((object?)GetRoutes());
        return true;
    }

    public static bool operator !=(NetworkAdapter? left, NetworkAdapter? right) => !(left == right);

    /// <summary>
    /// The reference check makes two nulls equal. After it, a null left side gives false, and a
    /// non-null one defers to Equals, which rejects a null right side.
    /// </summary>
    public static bool operator ==(NetworkAdapter? left, NetworkAdapter? right)
    {
        if (ReferenceEquals(left, right))
        {
            return true;
        }

        return left is not null && left.Equals(right);
    }

    /// <summary>
    /// Starts from the type hash, then for each field multiplies the running value by -1521134295
    /// and adds that field's hash. Null fields add 0, and overflow wraps in the default unchecked
    /// context.
    /// </summary>
    public override int GetHashCode() =>
        (((((((EqualityComparer<Type>.Default.GetHashCode(GetDeclaredType()) * -1521134295 +
            EqualityComparer<string>.Default.GetHashCode(_name)) * -1521134295 +
            EqualityComparer<string>.Default.GetHashCode(_macAddress)) * -1521134295 +
            EqualityComparer<bool>.Default.GetHashCode(_isEnabled)) * -1521134295 +
            EqualityComparer<IPAddress>.Default.GetHashCode(_ipAddress)) * -1521134295 +
            EqualityComparer<IPAddress>.Default.GetHashCode(_gateway)) * -1521134295 +
            EqualityComparer<IPAddress>.Default.GetHashCode(_dnsAddress)) * -1521134295 +
            EqualityComparer<bool>.Default.GetHashCode(_isConnected)) * -1521134295 +
            EqualityComparer<IReadOnlyList<IpAddressPair>>.Default.GetHashCode(_routes);

    /// <summary>
    /// A null, or any object that is not a NetworkAdapter, becomes null through as, so the typed
    /// Equals returns false.
    /// </summary>
    public override bool Equals(object? obj) => Equals(obj as NetworkAdapter);

    /// <summary>
    /// Stops at the first field that differs; a null field equals only another null.
    /// </summary>
    public bool Equals(NetworkAdapter? other) =>
        ReferenceEquals(this, other) ||
        (other is not null &&
            GetDeclaredType() == other.GetDeclaredType() &&
            EqualityComparer<string>.Default.Equals(_name, other._name) &&
            EqualityComparer<string>.Default.Equals(_macAddress, other._macAddress) &&
            EqualityComparer<bool>.Default.Equals(_isEnabled, other._isEnabled) &&
            EqualityComparer<IPAddress>.Default.Equals(_ipAddress, other._ipAddress) &&
            EqualityComparer<IPAddress>.Default.Equals(_gateway, other._gateway) &&
            EqualityComparer<IPAddress>.Default.Equals(_dnsAddress, other._dnsAddress) &&
            EqualityComparer<bool>.Default.Equals(_isConnected, other._isConnected) &&
            EqualityComparer<IReadOnlyList<IpAddressPair>>.Default.Equals(_routes, other._routes));

    /// <summary>
    /// Shallow copy made by the protected constructor; it equals its source until either one is
    /// changed.
    /// </summary>
    public NetworkAdapter Clone() => new(this);

    /// <summary>
    /// Outputs come in constructor parameter order, so positional deconstruction matches
    /// construction.
    /// </summary>
    public void Deconstruct(out string name, out string macAddress, out bool isEnabled, out IPAddress ipAddress, out IPAddress gateway, out IPAddress dnsAddress, out bool isConnected, out IReadOnlyList<IpAddressPair> routes)
    {
        name = GetName();
        macAddress = MacAddress;
        isEnabled = IsEnabled();
        ipAddress = GetIpAddress()!;
        gateway = GetGateway();
        dnsAddress = GetDnsAddress();
        isConnected = IsConnected();
        routes = GetRoutes();
    }
}
