using System.IO;

/// <summary>The result of opening a second link to the device.</summary>
internal abstract record ConnectOutcome
{
    internal sealed record ConnectFailure : ConnectOutcome;

    internal sealed record ConnectSuccess(Stream Client) : ConnectOutcome
    {
        public Stream GetClient() => Client;
    }
}
