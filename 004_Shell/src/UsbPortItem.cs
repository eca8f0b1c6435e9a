#nullable enable

#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using LocalizationResources;
using Shell;
using UsbMountState = App.AudioDevices.MountState;

#endregion

/// <summary>
/// Contains information about a USB port.
/// Implements INotifyPropertyChanged to allow data binding in XAML to
/// dynamically update the list of discovered devices.
/// </summary>
internal sealed class UsbPortItem : INotifyPropertyChanged, IEquatable<UsbPortItem>
{
    
    private LabelPair? usBPortInfo;
    private string? name;
    private App.AudioDevices.MountState status = App.AudioDevices.MountState.Unmounted;
    private USBType type;
    private EventHandler? statusChanged;

    /// <summary>
    /// A dictionary for mapping USB types to their human-readable equivalents
    /// </summary>
    private Dictionary<USBType, string> typeText = new Dictionary<USBType, string>
    {
        { USBType.Device, LocalizationResources_DeviceConnection.USBType_Device },
        { USBType.Audio, LocalizationResources_DeviceConnection.USBType_Audio },
        { USBType.CommunicationsAndCDCControl, LocalizationResources_DeviceConnection.USBType_CommunicationsAndCDCControl },
        { USBType.HID, LocalizationResources_DeviceConnection.USBType_HID },
        { USBType.Physical, LocalizationResources_DeviceConnection.USBType_Physical },
        { USBType.Image, LocalizationResources_DeviceConnection.USBType_Image },
        { USBType.Printer, LocalizationResources_DeviceConnection.USBType_Printer },
        { USBType.MassStorage, LocalizationResources_DeviceConnection.USBType_MassStorage },
        { USBType.Hub, LocalizationResources_DeviceConnection.USBType_Hub },
        { USBType.CDCData, LocalizationResources_DeviceConnection.USBType_CDCData },
        { USBType.SmartCard, LocalizationResources_DeviceConnection.USBType_SmartCard },
        { USBType.ContentSecurity, LocalizationResources_DeviceConnection.USBType_ContentSecurity },
        { USBType.Video, LocalizationResources_DeviceConnection.USBType_Video },
        { USBType.PersonalHealthcare, LocalizationResources_DeviceConnection.USBType_PersonalHealthcare },
        { USBType.AudioVideoDevice, LocalizationResources_DeviceConnection.USBType_AudioVideoDevice },
        { USBType.BillboardDevice, LocalizationResources_DeviceConnection.USBType_BillboardDevice },
        { USBType.USBTypeCBridge, LocalizationResources_DeviceConnection.USBType_USBTypeCBridge },
        { USBType.DiagnosticDevice, LocalizationResources_DeviceConnection.USBType_DiagnosticDevice },
        { USBType.WirelessController, LocalizationResources_DeviceConnection.USBType_WirelessController },
        { USBType.Miscellaneous, LocalizationResources_DeviceConnection.USBType_Miscellaneous },
        { USBType.ApplicationSpecific, LocalizationResources_DeviceConnection.USBType_ApplicationSpecific },
        { USBType.VendorSpecific, LocalizationResources_DeviceConnection.USBType_VendorSpecific }
    };

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="usBPortInfo">Information about the USB port to wrap.</param>
    /// <param name="name">The name of the device which is using the port (if any).</param>
    /// <param name="status">The status of the port (unmounted, mounted, mounting or unmounting).</param>
    /// <param name="type">The type of the device on the port.</param>
    public UsbPortItem(LabelPair usBPortInfo, string name, App.AudioDevices.MountState status, USBType type)
    {
        
        // Setting through the properties raises PropertyChanged; no subscriber can be attached
        // yet, so this only stores the values.
        this.USBPortInfo = usBPortInfo;
        this.Name = name;
        this.Status = status;
        this.Type = type;
        
    }

    #endregion

    #region Properties

    /// <summary>
    /// Information about the USB port.
    /// </summary>
    public LabelPair USBPortInfo
    {
        get
        {
            // The field is set in the constructor, so the null-forgiving operator holds unless
            // null is assigned later.
            return this.usBPortInfo!;
        }
        set
        {
            this.usBPortInfo = value;
        }
    }

    /// <summary>
    /// The name of the device (if any) using the port.
    /// </summary>
    public string Name
    {
        get
        {
            return this.name!;
        }
        set
        {
            // Skipping equal values avoids a PropertyChanged event when nothing changed.
            if (this.name != value)
            {
                this.name = value;
                this.OnPropertyChanged("Name");
            }
        }
    }

    /// <summary>
    /// The status of the USB port (unmounted, mounted, mounting or unmounting).
    /// </summary>
    public App.AudioDevices.MountState Status
    {
        get
        {
            return this.status;
        }
        set
        {
            if (this.status != value)
            {
                this.status = value;
                // A status change also changes StatusLink, IsStatusLinkEnabled and StatusText, so
                // each gets its own notification or bound controls would show stale text.
                this.OnPropertyChanged("Status");
                this.OnPropertyChanged("StatusLink");
                this.OnPropertyChanged("IsStatusLinkEnabled");
                this.OnPropertyChanged("StatusText");
                // statusChanged is raised after the property notifications, so its handlers
                // already see the new bound values; it fires only when the value actually differs.
                this.statusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The type of device on the port (if any).
    /// </summary>
    public USBType Type
    {
        get
        {
            return this.type;
        }
        set
        {
            // Type raises no change notification, so TypeText bindings do not refresh if Type
            // changes after construction.
            this.type = value;
        }
    }

    /// <summary>
    /// Indicates if the port is shared (ie: mounted or unmounting).
    /// </summary>
    public bool IsShared
    {
        get
        {
            switch (this.Status)
            {
                case App.AudioDevices.MountState.Mounted:
                    return true;
                default:
                    break;
            }
            // True for Mounted and Unmounting; Unmounted and Mounting count as not shared.
            return this.Status == App.AudioDevices.MountState.Unmounting;
        }
    }

    /// <summary>
    /// Gets the text for the status link.
    /// </summary>
    public string StatusLink
    {
        get
        {
            switch (this.Status)
            {
                case App.AudioDevices.MountState.Unmounted:
                    return LocalizationResources_DeviceConnection.USBStatusLink_Mount;
                case App.AudioDevices.MountState.Mounted:
                    return LocalizationResources_DeviceConnection.USBStatusLink_Unmount;
                default:
                    break;
            }
            // Mounting and Unmounting have no action, so the link text is empty while a transition
            // is in progress.
            return string.Empty;
        }
    }

    /// <summary>
    /// Gets if the status link is enabled (It's disabled while mounting/unmounting).
    /// </summary>
    public bool IsStatusLinkEnabled
    {
        get
        {
            switch (this.Status)
            {
                case App.AudioDevices.MountState.Unmounted:
                    return true;
                default:
                    break;
            }
            // The link is enabled only in the two stable states, Unmounted and Mounted.
            return this.Status == App.AudioDevices.MountState.Mounted;
        }
    }

    /// <summary>
    /// The human-readable text description of the port's current status.
    /// </summary>
    public string StatusText
    {
        get
        {
            switch (Status)
            {
                case App.AudioDevices.MountState.Unmounted:
                    return LocalizationResources_DeviceConnection.USBStatus_Unmounted;
                case App.AudioDevices.MountState.Mounted:
                    return LocalizationResources_DeviceConnection.USBStatus_Mounted;
                case App.AudioDevices.MountState.Mounting:
                    return LocalizationResources_DeviceConnection.USBStatus_Mounting_Ellipsis;
                case App.AudioDevices.MountState.Unmounting:
                    return LocalizationResources_DeviceConnection.USBStatus_Unmounting_Ellipsis;
                default:
                    break;
            }
            // Any state outside the four known ones shows the global not-available text.
            return LocalizationResources_Global.NotAvailable;
        }
    }

    /// <summary>
    /// The human-readable text for each type of supported USB device.
    /// </summary>
    public string TypeText
    {
        get
        {
            // A type missing from the map, for example a new enum value, falls back to the
            // unknown-device text instead of throwing.
            return this.typeText.ContainsKey(this.Type) ? this.typeText[this.Type] : LocalizationResources_DeviceConnection.USBType_UnknownDevice;
        }
    }
    #endregion

    #region Events

    /// <summary>
    /// Adds a delegate to the status changed event.
    /// </summary>
    /// <param name="handler">The delegate to add.</param>
    public void AddStatusChanged(EventHandler handler)
    {
        EventHandler? current = this.statusChanged;
        EventHandler? original;
        do
        {
            original = current;
            EventHandler? combined = (EventHandler?)Delegate.Combine(original, handler);
            // CompareExchange stores the combined delegate only if no other thread replaced the
            // field since it was read; otherwise the loop retries with the newer value, so
            // concurrent adds are never lost.
            current = Interlocked.CompareExchange(ref this.statusChanged, combined, original);
        }
        while (current != original);
    }

    /// <summary>
    /// Removes a delegate from the status changed event.
    /// </summary>
    /// <param name="handler">The delegate to remove.</param>
    public void RemoveStatusChanged(EventHandler handler)
    {
        EventHandler? current = this.statusChanged;
        EventHandler? original;
        do
        {
            original = current;
            EventHandler? reduced = (EventHandler?)Delegate.Remove(original, handler);
            // Same retry pattern as AddStatusChanged; removing a handler that was never added
            // leaves the chain unchanged and the loop ends on the first pass.
            current = Interlocked.CompareExchange(ref this.statusChanged, reduced, original);
        }
        while (current != original);
    }

    /// <summary>
    /// Raised when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises the PropertyChanged event for the given property.
    /// </summary>
    /// <param name="propertyName">The name of the property that changed.</param>
    public void OnPropertyChanged(string propertyName)
    {
        // Copying the handler to a local guards against a subscriber being removed between the
        // null check and the call.
        PropertyChangedEventHandler? handler = this.PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #endregion

    #region Equality

    public override bool Equals(object? obj)
    {
        return this.Equals(obj as UsbPortItem);
    }

    public bool Equals(UsbPortItem? other)
    {
        // Name and Status take no part in equality, so two items for the same port and type are
        // equal whatever their mount state.
        return other != null
            && EqualityComparer<LabelPair>.Default.Equals(this.USBPortInfo, other.USBPortInfo)
            && this.Type == other.Type;
    }

    public override int GetHashCode()
    {
        // The hash uses only USBPortInfo and Type, the same fields Equals compares, so equal items
        // always hash alike; Name and Status are left out because they change while the item sits
        // in a list.
        int hashCode = (897813423 + EqualityComparer<LabelPair>.Default.GetHashCode(this.USBPortInfo)) * -1521134295;
        return hashCode + this.Type.GetHashCode();
    }

    #endregion

    public override string ToString()
    {
        return $"{StringDecoder.GetString(1375953046)}{this.Name}{StringDecoder.GetString(1375953061)}{this.USBPortInfo}";
    }
}
