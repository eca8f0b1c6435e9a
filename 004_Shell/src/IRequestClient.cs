/// <summary>
/// Generic request contract: Send overloads carry a body and Fetch overloads don't; each returns a
/// CachedValue&lt;T&gt;.
/// </summary>
public interface IRequestClient
{
    CachedValue<T> Send<T>(string path, string query, object body);
    CachedValue<T> Fetch<T>(string path, string query);
    CachedValue<T> Fetch<T>(string path);
    CachedValue<T> Send<T>(string path, object body);
}
