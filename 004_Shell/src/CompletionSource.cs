using System.Threading.Tasks;

/// <summary>A task completion source that can be made anew for each request.</summary>
internal sealed class CompletionSource<T>
{
    private readonly TaskCreationOptions _options;
    private TaskCompletionSource<T> _source;

    public CompletionSource(TaskCreationOptions options)
    {
        _options = options;
        _source = new TaskCompletionSource<T>(options);
    }

    /// <summary>Starts a new request unless one is still waiting.</summary>
    public void TryCreateSource()
    {
        if (_source.Task.IsCompleted)
        {
            _source = new TaskCompletionSource<T>(_options);
        }
    }

    public Task<T> GetTask() => _source.Task;

    public bool TrySetResult(T result) => _source.TrySetResult(result);

    /// <summary>Completes the request with the result, starting a new one if the last has ended.</summary>
    public void SetResult2(T result)
    {
        TryCreateSource();
        _source.TrySetResult(result);
    }
}
