internal static class Endpoints {
    /// <summary>
    /// Holds three candidate addresses besides Primary; all are fixed at type load.
    /// </summary>
    public static readonly string[] Candidates = [StringDecoder.GetString(1375934282), StringDecoder.GetString(1375934314), StringDecoder.GetString(1375934222)];
    public static readonly string Primary = StringDecoder.GetString(1375934251);
}
