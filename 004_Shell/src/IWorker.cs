/*
 * Runs actions through Post, Schedule or RunAsync, the last of which returns an awaitable Task.
 */
using System;
using System.Threading.Tasks;

internal interface IWorker
{
    void Post(Action action);
    void Schedule(Action action);
    Task RunAsync(Action action);
    bool IsRunning();
}
