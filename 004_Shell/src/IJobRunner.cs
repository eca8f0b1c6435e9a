/// <summary>
/// Processes a RemoteDeviceSession; callers poll HasFinished to learn whether the work has
/// completed.
/// </summary>
internal interface IJobRunner
{
    void Process(RemoteDeviceSession session);
    bool HasFinished();
}
