// The third part of RemoteDeviceSession (RemoteDeviceSession.cs, RemoteDeviceSession.2.cs): the
// receive side that dispatches incoming messages. [9 of 15] writes it; here only its nested
// transfer state, which the shared interfaces name.
internal sealed partial class RemoteDeviceSession
{
    /// <summary>State of one file transfer, reported to the connection window.</summary>
    internal enum DocumentRefVariant
    {
        Started,
        Transferring,
        CreatingFolder,
        Directory,
        Completed,
        Deleted,
        DeletedFolder,
        FileDeleted,
        FolderDeleted,
        Cancelled,
        Aborted,
        Failed,
        Error,
    }
}
