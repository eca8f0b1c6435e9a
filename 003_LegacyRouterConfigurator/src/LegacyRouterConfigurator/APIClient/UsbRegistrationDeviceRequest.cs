/*
 * Carries only the optional target folder id for a USB device registration.
 */
namespace LegacyRouterConfigurator.APIClient;

using System;

internal class UsbRegistrationDeviceRequest
{
    public UsbRegistrationDeviceRequest(Guid? folderID)
    {
        this.FolderID = folderID;
    }

    public Guid? FolderID { get; set; }
}
