/*
 * Carries the data for registering a LAN device, turning raw inputs into transport-friendly values
 * when constructed.
 */
namespace LegacyRouterConfigurator.APIClient;

using System;

internal class LanRegistrationDeviceRequest
{
    public LanRegistrationDeviceRequest(
        string deviceName,
        Guid? folderID,
        byte[] hwID,
        byte[] macAddress,
        DeviceSystemFamily systemFamily)
    {
        this.DeviceName = deviceName;
        this.FolderID = folderID;
        // Hardware id and MAC address are stored as Base64 text, and Convert.ToBase64String throws
        // on a null array, so both must be non-null.
        this.HWID = Convert.ToBase64String(hwID);
        this.MACAddress = Convert.ToBase64String(macAddress);
        // The system family enum is kept as its integer value.
        this.SystemFamily = (int)systemFamily;
    }

    public string DeviceName { get; set; }

    public Guid? FolderID { get; set; }

    public string
        HWID
    { get; set; }

    public string MACAddress { get; set; }

    public int SystemFamily { get; set; }
}
