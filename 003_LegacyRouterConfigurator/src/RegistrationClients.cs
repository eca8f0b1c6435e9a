using LegacyRouterConfigurator.APIClient;

/// <summary>Registers routers (LAN or USB) in the signed-in user's directory.</summary>
internal sealed class RegistrationClient
{
    private readonly IApiClient apiClient;

    public RegistrationClient(IApiClient apiClient) => this.apiClient = apiClient;

    /// <summary>The registration, or null with the status saying why.</summary>
    public LanRegisteredDeviceResponse RegisterDevice(LanRegistrationDeviceRequest request, out ResponseStatus status)
    {
        ApiResponse<LanRegisteredDeviceResponse> response = apiClient.Post<LanRegisteredDeviceResponse>("api/devices/lan", request);
        status = response.Status;
        return response.Data;
    }

    public UsbRegisteredDeviceResponse RegisterDevice(UsbRegistrationDeviceRequest request, out ResponseStatus status)
    {
        ApiResponse<UsbRegisteredDeviceResponse> response = apiClient.Post<UsbRegisteredDeviceResponse>("api/devices/usb", request);
        status = response.Status;
        return response.Data;
    }
}

/// <summary>Reads the signed-in user's folder tree.</summary>
internal sealed class DirectoryClient
{
    private readonly IApiClient apiClient;

    public DirectoryClient(IApiClient apiClient) => this.apiClient = apiClient;

    /// <summary>The root folder with every folder below it, or null on failure.</summary>
    public DirectoryFolderResponse GetDirectory() => apiClient.Get<DirectoryFolderResponse>("api/directory").Data;
}
