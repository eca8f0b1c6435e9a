/// <summary>
/// No-op runner: it never reports finished and ignores every session.
/// </summary>
internal sealed class NullObserver : IJobRunner
{
    public bool HasFinished()
    {
        return false;
    }

    void IJobRunner.Process(RemoteDeviceSession session)
    {
    }
}
