using System.Linq;
using System.Threading.Tasks;
using Shell;

/// <summary>The audio call's ICE (STUN / TURN) servers, from the management API.</summary>
internal sealed class ServiceBase
{
    private readonly IRequestClient client;

    public ServiceBase(IRequestClient client)
    {
        this.client = client;
    }

    /// <summary>The ICE servers; FileSelection refuses an empty list.</summary>
    public Task<FileSelection> GetIceServersAsync()
    {
        return Task.Run(() => new FileSelection(client.Fetch<IceServerEntry[]>("api/ice-servers").GetData()?
            .Select(s => new Credentials3(s.Url, s.Username, s.Credential)).ToList()));
    }

    internal sealed class IceServerEntry
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Credential { get; set; }
    }
}
