/// <summary>
/// Post and Schedule run the action at once on the calling thread and skip null; RunAsync hands it
/// to the thread pool through Task.Run; IsRunning always reports true.
/// </summary>
internal sealed class ActionRunner : IWorker
{
    public void Post(global::System.Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    public void Schedule(global::System.Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    public global::System.Threading.Tasks.Task RunAsync(global::System.Action action)
    {
        return global::System.Threading.Tasks.Task.Run(action);
    }

    public bool IsRunning()
    {
        return true;
    }
}
