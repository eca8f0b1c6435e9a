/// <summary>One entry of the IP assignment choice: the mode and its display text.</summary>
internal sealed class AssignmentOption
{
    public AssignmentOption(IpAssignmentMode mode, string text)
    {
        Mode = mode;
        Text = text;
    }

    public IpAssignmentMode Mode { get; }

    public string Text { get; }
}
