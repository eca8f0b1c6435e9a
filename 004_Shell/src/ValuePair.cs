/// <summary>A download request for FileDownloader: the address (first) and the target file (second).</summary>
internal sealed class ValuePair
{
    private readonly string first;
    private readonly string second;

    public ValuePair(string first, string second)
    {
        this.first = first;
        this.second = second;
    }

    public string GetFirst() => first;

    public string GetSecond() => second;
}
