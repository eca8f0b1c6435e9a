/// <summary>
/// Minimal start and stop contract for a service, with no way to query its state.
/// </summary>
internal interface IServiceLifecycle
{
    void Start();
    void Stop();
}
