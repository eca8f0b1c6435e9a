/// <summary>
/// Enumeration contracts with typed variants; IItemEnumerator adds Release and a typed
/// GetCurrentObject that hides the object-returning one.
/// </summary>
internal interface IEnumeratorCore
{
    bool MoveNext();
    object GetCurrentObject();
    void Reset();
}

internal interface IReleasable
{
    void Release();
}

internal interface IItemEnumerator<T> : IEnumeratorCore, IReleasable
{
    new T GetCurrentObject();
}

internal interface IIterable
{
    IEnumeratorCore GetCoreEnumerator();
}

internal interface IItemSequence<T> : IIterable
{
    IItemEnumerator<T> GetEnumerator();
}
