/*
 * Record for one discovered device whose positional properties are redeclared as settable, with a
 * Get and Set method pair wrapping each except SerialNumber, which stays init-only. The device
 * list matches its entries by the id that GetDeviceId returns.
 */
using System;
using System.Collections.Generic;

public sealed record DeviceInfo(Guid DeviceId,
    string SerialNumber,
    ProductModel DeviceKind,
    Vendor ConnectionType,
    string Manufacturer,
    string Model,
    bool IsOnline,
    RestartState State,
    IReadOnlyList<NetworkAdapter> NetworkAdapters)
{
    /// <summary>
    /// Each redeclared property is initialised from the matching constructor parameter; because
    /// records compare by value, any setter call changes this instance's Equals and GetHashCode
    /// results.
    /// </summary>
    public Guid DeviceId { get; set; } = DeviceId;

    public Guid GetDeviceId() => DeviceId;

    public void SetDeviceId(Guid value) => DeviceId = value;

    /// <summary>
    /// The serial number of the device
    /// </summary>
    public string SerialNumber { get; init; } = SerialNumber;

    public ProductModel DeviceKind { get; set; } = DeviceKind;

    public ProductModel GetDeviceKind() => DeviceKind;

    public void SetDeviceKind(ProductModel value) => DeviceKind = value;

    public Vendor ConnectionType { get; set; } = ConnectionType;

    public Vendor GetConnectionType() => ConnectionType;

    public void SetConnectionType(Vendor value) => ConnectionType = value;

    public string Manufacturer { get; set; } = Manufacturer;

    public string GetManufacturer() => Manufacturer;

    public void SetManufacturer(string value) => Manufacturer = value;

    public string Model { get; set; } = Model;

    public string GetModel() => Model;

    public void SetModel(string value) => Model = value;

    public bool IsOnline { get; set; } = IsOnline;

    public bool GetIsOnline() => IsOnline;

    public void SetIsOnline(bool value) => IsOnline = value;

    public RestartState State { get; set; } = State;

    public RestartState GetState() => State;

    public void SetState(RestartState value) => State = value;

    /// <summary>
    /// A list of network adapters that the device has
    /// </summary>
    public IReadOnlyList<NetworkAdapter> NetworkAdapters { get; set; } = NetworkAdapters;

    public IReadOnlyList<NetworkAdapter> GetNetworkAdapters() => NetworkAdapters;

    /// <summary>
    /// Replaces the whole adapter list reference; the read-only interface keeps callers of the
    /// getter from adding or removing adapters through it.
    /// </summary>
    public void SetNetworkAdapters(IReadOnlyList<NetworkAdapter> value) => NetworkAdapters = value;
}
