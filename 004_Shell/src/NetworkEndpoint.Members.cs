/// <summary>The service's program and working path (MappingExtensions.ToPortSettings sets them).</summary>
internal sealed partial class NetworkEndpoint
{
    private string program;
    private string path;

    public void SetProgram(string value) => program = value;

    public void SetPath(string value) => path = value;
}
