/*
 * Stores the four IAsyncResult values in plain fields that callers fill through the setter
 * methods. No member signals the wait handle or changes completion by itself, so each property
 * returns exactly what its setter last stored, or the field default before that.
 */
using System;
using System.Threading;

/// <summary>
///     A simple settable <see cref="IAsyncResult" /> result.
/// </summary>
internal sealed class AsyncResultState : IAsyncResult
{
    private object asyncState;
    private WaitHandle asyncWaitHandle;
    private bool completedSynchronously;
    private bool isCompleted;

    public void SetUserState(object value) => asyncState = value;

    public object AsyncState => asyncState;

    public void SetHandle(WaitHandle value) => asyncWaitHandle = value;

    public WaitHandle AsyncWaitHandle => asyncWaitHandle;

    public void SetCompletedSync(bool value) => completedSynchronously = value;

    public bool CompletedSynchronously => completedSynchronously;

    public void SetFinished(bool value) => isCompleted = value;

    public bool IsCompleted => isCompleted;
}
