/// <summary>The management API calls the client makes through an IRequestClient.</summary>
internal sealed class ServiceHolder
{
    private readonly IRequestClient client;

    public ServiceHolder(IRequestClient client)
    {
        this.client = client;
    }

    /// <summary>The user, or null when the API does not answer with one.</summary>
    public Tools.User.User GetUser(string userId) => client.Fetch<Tools.User.User>("api/users/" + userId).GetData();
}
