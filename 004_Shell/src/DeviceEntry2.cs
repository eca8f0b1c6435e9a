/*
 * Stores one device entry whose type, name and slot can change after construction, while order,
 * flags and the enabled state stay fixed. Either constructor sets the same members, taking the
 * type, name and slot either as explicit values or from a DeviceSeed.
 */
using System;

internal sealed class DeviceEntry2 {
    private string name;
    private int slot;
    /// <summary>
    /// These three stay as given at construction and have no setters.
    /// </summary>
    private readonly int order;
    private readonly uint flags;
    private readonly bool enabled;

    public DeviceEntry2(Devices.LicenseType kind, string name, int slot, int order, uint flags, bool enabled) {
        Type = kind;
        SetName(name);
        SetSlot(slot);
        this.order = order;
        this.flags = flags;
        this.enabled = enabled;
    }

    /// <summary>
    /// Copies Kind, Name and Slot out of the seed, so later changes to the seed do not reach this
    /// entry.
    /// </summary>
    public DeviceEntry2(DeviceSeed seed, int order, uint flags, bool enabled) {
        Type = seed.Kind;
        SetName(seed.Name);
        SetSlot(seed.Slot);
        this.order = order;
        this.flags = flags;
        this.enabled = enabled;
    }

    public Devices.LicenseType Type { get; set; }
    public string GetName() => name;
    public void SetName(string value) => name = value;
    public int GetSlot() => slot;
    public void SetSlot(int value) => slot = value;
    public int GetOrder() => order;
    public uint GetFlags() => flags;
    public bool IsEnabled() => enabled;
    /// <summary>
    /// False for both a null name and an empty name.
    /// </summary>
    public bool HasName() => !string.IsNullOrEmpty(GetName());
}
