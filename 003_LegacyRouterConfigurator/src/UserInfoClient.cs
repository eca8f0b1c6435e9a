using LegacyRouterConfigurator.APIClient;

/// <summary>Reads the signed-in user's account from the management server.</summary>
internal sealed class UserInfoClient
{
    private readonly IApiClient apiClient;

    public UserInfoClient(IApiClient apiClient) => this.apiClient = apiClient;

    /// <summary>The account of the token the client carries, or null when there is none.</summary>
    public UserInfoResponse GetUserAccountContext() => apiClient.Get<UserInfoResponse>("api/users/me").Data;
}
