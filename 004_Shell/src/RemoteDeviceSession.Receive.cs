using System;
using System.Threading.Tasks;
using Shell;

// The third part of RemoteDeviceSession (RemoteDeviceSession.cs, RemoteDeviceSession.Transfers.cs): the
// receive side that dispatches incoming messages: listing replies, transfer answers, chunks of
// downloads and device logs, memory, chat, pings; answers a request is waiting for go to the
// message router first.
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

    private void SetPartnerNotification(DeviceMessage message)
    {
        lastResponseTick = PlatformHelper.GetTickCount();
        StatusChanged?.Invoke(this, new DataEventArgs(message));
        if (messageRouter.Publish(message.Header.Event, message.Body))
        {
            return;
        }

        switch (message.Header.Event)
        {
            case ChannelEvent.ListDirectory:
                var listing = message.Read<FolderListing>();
                if (context.IsServiceInstance())
                {
                    RefreshFolderContents(listing.Entries, listing.Directory);
                }
                else
                {
                    context.GetDispatcher().BeginInvoke(() => RefreshFolderContents(listing.Entries, listing.Directory));
                }

                break;
            case ChannelEvent.RequestRemoteFolderRefresh:
                if (!string.IsNullOrEmpty(FullPath))
                {
                    RefreshFolderListing(FullPath);
                }

                break;
            case ChannelEvent.FileTransferAnswer:
                var answer = message.Read<SessionInfo2>();
                lastTransferResult = answer.Flags;
                if (answer.Flags == InsertPosition.Exists)
                {
                    resumeOffset = answer.Expires;
                }

                if (answer.Version > acknowledgedPackets)
                {
                    acknowledgedPackets = answer.Version;
                }

                transferSignal?.Set();
                break;
            case ChannelEvent.FileChunk:
                ReceiveChunkAsync(message.Read<RemoteFileInfo>()).GetAwaiter().GetResult();
                break;
            case ChannelEvent.FileChunkLegacy:
                ReceiveChunkAsync(FromLegacyChunk(message.Read<RemoteTransferInfo>())).GetAwaiter().GetResult();
                break;
            case ChannelEvent.ExportDeviceLogs:
                var exported = message.Read<Flag2>().Value;
                IsExportingDeviceLogs = false;
                exportDeviceLogsSource.TrySetResult(exported);
                break;
            case ChannelEvent.RequestMemoryInfo:
                var memory = message.Read<MemoryInfo>();
                AvailableMemoryMB = memory.AvailableMemoryMB;
                TotalMemoryMB = memory.TotalMemoryMB;
                AvailableDiskMB = memory.AvailableDiskMB;
                TotalDiskMB = memory.TotalDiskMB;
                break;
            case ChannelEvent.ChatMessage:
                var chat = message.Read<NameValuePair>();
                uiFeatures.RaiseChatMessageReceived(string.IsNullOrEmpty(chat.Name) ? DeviceName : chat.Name, chat.Value);
                break;
            case ChannelEvent.PingFromDevice:
                RoundTripTime = roundTripTimeWatch.ElapsedMilliseconds;
                break;
            case ChannelEvent.Disconnect:
                DeviceConnectionStatus = ConnectionStatus.Disconnected;
                break;
        }
    }
}
