/// <summary>A named hold (one connection window per device address).</summary>
internal interface IResourceHandle
{
    bool TryAcquire(string name);

    void Release();
}
