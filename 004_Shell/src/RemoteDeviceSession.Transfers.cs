using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

internal sealed partial class RemoteDeviceSession
{
    private async Task ReceiveChunkAsync(RemoteFileInfo chunk)
    {
        void SendAnswer(InsertPosition result, long length = 0L)
        {
            SessionInfo2 answer = new()
            {
                Id = chunk.Name,
                Token = chunk.FullPath,
                Version = chunk.Attributes,
                Flags = result,
                Expires = length
            };
            Send(ChannelEvent.FileTransferAnswer, answer);
        }

        if (!context.IsServiceInstance())
        {
            CurrentFileTransferName = chunk.Name;
        }

        if (chunk.Kind == TransferChunkFlags.Complete)
        {
            NotifyTransferState(DocumentRefVariant.Completed, InsertPosition.None, string.Empty, string.Empty);
            IsTransferingFiles = false;
            if (!context.IsServiceInstance() && transferFilesDestination == LocalSystemBehaviour.FullPath)
            {
                LocalSystemBehaviour.OpenFile(LocalSystemBehaviour.FullPath);
            }
            receiveWriter?.Close();
            receiveWriter = null;
            if (!context.IsServiceInstance())
            {
                if (transferAnswer == TransferAnswer.Cancel)
                {
                    deviceLogsSource.TrySetResult(new StatusResult(false, currentTransferPath));
                }
                else
                {
                    CurrentFileTransferProgress = 100;
                    deviceLogsSource.TrySetResult(new StatusResult(true, currentTransferPath));
                }
            }
            return;
        }

        if (transferAnswer == TransferAnswer.Cancel)
        {
            return;
        }

        if (chunk.IsDirectory)
        {
            if (IsUnsafeChunkName(chunk.Name))
            {
                SendAnswer(InsertPosition.InvalidName);
                NotifyTransferState(DocumentRefVariant.Error, InsertPosition.InvalidName, chunk.Name, chunk.FullPath);
                return;
            }
            try
            {
                string directory = Path.Combine(PathUtil.ToPlatformSeparators(chunk.FullPath), chunk.Name);
                if (Directory.Exists(directory))
                {
                    if (transferAnswer == TransferAnswer.None)
                    {
                        if (ProtocolVersion >= 1007u)
                        {
                            AskTransferAnswer(string.Concat(chunk.FullPath, StringDecoder.GetString(1375941733), chunk.Name), true, ClientVersion);
                        }
                        else
                        {
                            transferAnswer = TransferAnswer.Overwrite;
                        }
                    }
                    if (transferAnswer == TransferAnswer.Resume)
                    {
                        transferAnswer = TransferAnswer.None;
                    }
                    else if (transferAnswer == TransferAnswer.Overwrite)
                    {
                        transferAnswer = TransferAnswer.None;
                    }
                    else if (transferAnswer == TransferAnswer.Skip || transferAnswer == TransferAnswer.SkipAll)
                    {
                        if (transferAnswer == TransferAnswer.Skip)
                        {
                            transferAnswer = TransferAnswer.None;
                        }
                        SendAnswer(InsertPosition.Skipped);
                        return;
                    }
                    else if (transferAnswer == TransferAnswer.Cancel)
                    {
                        CancelTransfers();
                        return;
                    }
                }
                else
                {
                    NotifyTransferState(DocumentRefVariant.Directory, InsertPosition.None, chunk.Name, chunk.FullPath);
                    Directory.CreateDirectory(directory);
                }
            }
            catch
            {
                SendAnswer(InsertPosition.CannotCreateDirectory);
                NotifyTransferState(DocumentRefVariant.Error, InsertPosition.CannotCreateDirectory, chunk.Name, chunk.FullPath);
                return;
            }
        }
        else
        {
            if ((chunk.Kind & TransferChunkFlags.Query) == TransferChunkFlags.Query)
            {
                if (chunk.FullPath != string.Empty && !Directory.Exists(chunk.FullPath))
                {
                    SendAnswer(InsertPosition.TargetMissing);
                }
                else if (IsUnsafeChunkName(chunk.Name))
                {
                    SendAnswer(InsertPosition.InvalidName);
                    return;
                }
                else
                {
                    string target = Path.Combine(PathUtil.ToPlatformSeparators(chunk.FullPath), chunk.Name);
                    if (File.Exists(target))
                    {
                        if (transferAnswer == TransferAnswer.None)
                        {
                            if (ProtocolVersion >= 1007u)
                            {
                                AskTransferAnswer(target, false, ClientVersion);
                            }
                            else
                            {
                                transferAnswer = TransferAnswer.Overwrite;
                            }
                        }
                        bool resume = false;
                        if (transferAnswer == TransferAnswer.Resume || transferAnswer == TransferAnswer.ResumeAll)
                        {
                            resume = true;
                            if (transferAnswer == TransferAnswer.Resume)
                            {
                                transferAnswer = TransferAnswer.None;
                            }
                        }
                        else if (transferAnswer == TransferAnswer.Overwrite)
                        {
                            transferAnswer = TransferAnswer.None;
                        }
                        else
                        {
                            if (transferAnswer == TransferAnswer.Skip || transferAnswer == TransferAnswer.SkipAll)
                            {
                                if (transferAnswer == TransferAnswer.Skip)
                                {
                                    transferAnswer = TransferAnswer.None;
                                }
                                SendAnswer(InsertPosition.Skipped);
                                return;
                            }
                            if (transferAnswer == TransferAnswer.Cancel)
                            {
                                CancelTransfers();
                                return;
                            }
                        }
                        FileInfo existing = null;
                        try
                        {
                            if (!resume)
                            {
                                File.Delete(target);
                            }
                            else
                            {
                                try
                                {
                                    existing = new FileInfo(target);
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                            NotifyTransferState(DocumentRefVariant.Error, InsertPosition.DeleteFailed, chunk.Name, chunk.FullPath);
                            SendAnswer(InsertPosition.DeleteFailed);
                            return;
                        }
                        SendAnswer(InsertPosition.Exists, existing != null ? existing.Length : 0L);
                    }
                    else
                    {
                        SendAnswer(InsertPosition.NotFound, 0L);
                    }
                    return;
                }
            }
            else if ((chunk.Kind & TransferChunkFlags.Begin) == TransferChunkFlags.Begin)
            {
                receiveWriter?.Close();
                receiveWriter = null;
                if (!Directory.Exists(PathUtil.ToPlatformSeparators(chunk.FullPath)))
                {
                    NotifyTransferState(DocumentRefVariant.Error, InsertPosition.TargetMissing, string.Empty, chunk.FullPath);
                }
                else if (IsUnsafeChunkName(chunk.Name))
                {
                    NotifyTransferState(DocumentRefVariant.Error, InsertPosition.InvalidName, chunk.Name, chunk.FullPath);
                    SendAnswer(InsertPosition.InvalidName);
                    return;
                }
                else
                {
                    string target = Path.Combine(PathUtil.ToPlatformSeparators(chunk.FullPath), chunk.Name);
                    if (File.Exists(target))
                    {
                        if (transferAnswer == TransferAnswer.None)
                        {
                            if (ProtocolVersion >= 1007u)
                            {
                                transferAnswer = TransferAnswer.Resume;
                            }
                            else
                            {
                                transferAnswer = TransferAnswer.Overwrite;
                            }
                        }
                        bool append = false;
                        if (transferAnswer == TransferAnswer.Resume || transferAnswer == TransferAnswer.ResumeAll)
                        {
                            append = true;
                            if (transferAnswer == TransferAnswer.Resume)
                            {
                                transferAnswer = TransferAnswer.None;
                            }
                        }
                        else if (transferAnswer == TransferAnswer.Overwrite)
                        {
                            transferAnswer = TransferAnswer.None;
                        }
                        else
                        {
                            if (transferAnswer == TransferAnswer.Skip || transferAnswer == TransferAnswer.SkipAll)
                            {
                                if (transferAnswer == TransferAnswer.Skip)
                                {
                                    transferAnswer = TransferAnswer.None;
                                }
                                SendAnswer(InsertPosition.Skipped);
                                return;
                            }
                            if (transferAnswer == TransferAnswer.Cancel)
                            {
                                CancelTransfers();
                                return;
                            }
                        }
                        try
                        {
                            if (!append)
                            {
                                File.Delete(target);
                            }
                            else
                            {
                                new FileInfo(target);
                            }
                        }
                        catch
                        {
                            NotifyTransferState(DocumentRefVariant.Error, InsertPosition.DeleteFailed, chunk.Name, chunk.FullPath);
                            SendAnswer(InsertPosition.DeleteFailed);
                            return;
                        }
                    }
                    try
                    {
                        receiveWriter = new BinaryWriter(File.Open(target, FileMode.Append));
                        NotifyTransferState(DocumentRefVariant.Started, InsertPosition.None, chunk.Name, chunk.FullPath);
                    }
                    catch (Exception ex)
                    {
                        InsertPosition failure = ex is UnauthorizedAccessException ? InsertPosition.AccessDenied : InsertPosition.CannotOpen;
                        NotifyTransferState(DocumentRefVariant.Error, failure, chunk.Name, chunk.FullPath);
                        receiveWriter = null;
                        SendAnswer(failure);
                        return;
                    }
                }
            }

            if ((chunk.Kind & TransferChunkFlags.Data) != 0 && receiveWriter != null && receiveWriter.BaseStream.CanWrite)
            {
                byte[] data = await ZLibCompression.DecompressAsync(chunk.Thumbnail, 0);
                receiveWriter.Write(data, 0, data.Length);
                if (!context.IsServiceInstance())
                {
                    CurrentFileTransferName = chunk.Name;
                    if (chunk.IsDirectory)
                    {
                        currentTransferPath = string.Empty;
                    }
                    else
                    {
                        currentTransferPath = string.Concat(chunk.FullPath, StringDecoder.GetString(1375941733), chunk.Name);
                    }
                    CurrentFileTransferProgress = chunk.LastModifiedTicks > 0L ? (int)((double)chunk.Length / (double)chunk.LastModifiedTicks * 100d) : 100;
                }
            }

            if ((chunk.Kind & TransferChunkFlags.End) != 0 && receiveWriter != null)
            {
                receiveWriter.Close();
                receiveWriter = null;
            }
        }

        if (chunk.Attributes != 0)
        {
            SendAnswer(InsertPosition.Ok);
            context.GetNetworkMonitor().NotifyActivity();
        }
    }

    public void SignalTransferResult(TransferAnswer answer, bool isFinal)
    {
        transferAnswer = answer;
        transferSignal.Set();
    }

    public void NotifyTransferState(DocumentRefVariant state, InsertPosition result, string name, string directory)
    {
        documentHost.Insert(state, result, name, directory);
    }

    internal void CancelTransfers()
    {
        receiveWriter?.Close();
        receiveWriter = null;
        if (IsTransferingFiles)
        {
            NotifyTransferState(DocumentRefVariant.Cancelled, InsertPosition.None, string.Empty, string.Empty);
            RemoteFileInfo cancel = new()
            {
                Kind = TransferChunkFlags.Cancel
            };
            SendFileChunk(cancel);
        }
        transferAnswer = TransferAnswer.Cancel;
        if (!context.IsServiceInstance())
        {
            CurrentFileTransferName = string.Empty;
            currentTransferPath = string.Empty;
            CurrentFileTransferProgress = 0;
        }
        transferSignal?.Set();
    }

    private void AskTransferAnswer(string path, bool isFolder, long clientVersion)
    {
        transferAnswer = TransferAnswer.None;
        documentHost.Navigate(path, isFolder);
        while (transferAnswer == TransferAnswer.None)
        {
            transferSignal.WaitOne();
        }
    }

    private bool WaitForAcknowledgements(int window)
    {
        while (acknowledgedPackets < sentPackets - window && transferAnswer != TransferAnswer.Cancel)
        {
            try
            {
                transferSignal.WaitOne();
            }
            catch
            {
                return false;
            }
        }
        if (transferAnswer == TransferAnswer.Cancel)
        {
            return false;
        }
        return true;
    }

    private async Task UploadAsync()
    {
        transferAnswer = TransferAnswer.None;
        sentPackets = 0;
        acknowledgedPackets = 0;
        lastTransferResult = InsertPosition.Ok;
        uint chunkSize = TransferDefaults.ChunkSize;
        while (filesToTransfer.Count > 0)
        {
            FileTransferEntry file = filesToTransfer[0];
            if (!WaitForAcknowledgements(0))
            {
                break;
            }
            bool keepGoing = file.IsFolder ? UploadFolderEntry(file) : await UploadFileEntryAsync(file, chunkSize);
            if (!keepGoing)
            {
                break;
            }
            filesToTransfer.Remove(file);
        }
        WaitForAcknowledgements(0);
        IsTransferingFiles = false;
        if (transferFilesDestination != string.Empty && !string.IsNullOrEmpty(FullPath) && FullPath == transferFilesDestination)
        {
            RefreshFolderListing(transferFilesDestination);
        }
        NotifyTransferState(DocumentRefVariant.Completed, InsertPosition.DeleteFailed, string.Empty, string.Empty);
    }

    private bool UploadFolderEntry(FileTransferEntry file)
    {
        RemoteFileInfo folder = new()
        {
            Kind = TransferChunkFlags.Begin,
            IsDirectory = true,
            Depth = 0,
            Name = file.FileName,
            FullPath = file.TargetDirectory,
            Attributes = ++sentPackets,
            Thumbnail = null
        };
        SendFileChunk(folder);
        NotifyTransferState(DocumentRefVariant.Directory, InsertPosition.None, file.FileName, file.TargetDirectory);
        if (ProtocolVersion >= 1007u)
        {
            if (!WaitForAcknowledgements(0))
            {
                return false;
            }
            if (lastTransferResult == InsertPosition.CannotCreateDirectory)
            {
                NotifyTransferState(DocumentRefVariant.Error, InsertPosition.CannotCreateDirectory, file.FileName, file.TargetDirectory);
                return true;
            }
            if (lastTransferResult == InsertPosition.InvalidName)
            {
                NotifyTransferState(DocumentRefVariant.Error, InsertPosition.InvalidName, file.FileName, file.TargetDirectory);
                return true;
            }
            if (lastTransferResult == InsertPosition.DirectoryExists)
            {
                if (transferAnswer == TransferAnswer.None)
                {
                    AskTransferAnswer(string.Concat(file.TargetDirectory, StringDecoder.GetString(1375941733), file.FileName), true, ClientVersion);
                }
                if (transferAnswer == TransferAnswer.Overwrite)
                {
                    transferAnswer = TransferAnswer.None;
                }
                else if (transferAnswer == TransferAnswer.Skip || transferAnswer == TransferAnswer.SkipAll)
                {
                    if (transferAnswer == TransferAnswer.Skip)
                    {
                        transferAnswer = TransferAnswer.None;
                    }
                    return true;
                }
            }
        }

        DirectoryInfo directory = new DirectoryInfo(Path.Combine(PathUtil.ToPlatformSeparators(file.SourceDirectory), file.FileName));
        string targetDirectory = string.Concat(file.TargetDirectory != StringDecoder.GetString(1375941733) ? file.TargetDirectory : string.Empty, StringDecoder.GetString(1375941733), file.FileName);
        try
        {
            FileInfo[] files = directory.GetFiles();
            for (int i = files.Length - 1; i >= 0; i--)
            {
                filesToTransfer.Insert(0, new FileTransferEntry
                {
                    IsFolder = false,
                    SourceDirectory = string.Concat(file.SourceDirectory, StringDecoder.GetString(1375941733), file.FileName),
                    FileName = files[i].Name,
                    TargetDirectory = targetDirectory
                });
            }
        }
        catch
        {
            NotifyTransferState(DocumentRefVariant.Error, InsertPosition.CannotList, file.FileName, file.SourceDirectory);
            return true;
        }
        try
        {
            DirectoryInfo[] directories = directory.GetDirectories();
            for (int i = directories.Length - 1; i >= 0; i--)
            {
                filesToTransfer.Insert(0, new FileTransferEntry
                {
                    IsFolder = true,
                    SourceDirectory = string.Concat(file.SourceDirectory, StringDecoder.GetString(1375941733), file.FileName),
                    FileName = directories[i].Name,
                    TargetDirectory = targetDirectory
                });
            }
        }
        catch
        {
            NotifyTransferState(DocumentRefVariant.Error, InsertPosition.CannotList, string.Empty, string.Empty);
            return true;
        }
        if (ClientVersion < ZensatiaVersions.Version6_9_0_0A)
        {
            return true;
        }
        try
        {
            TimestampedLabel times = new()
            {
                Title = PathUtil.JoinPath(new string[] { file.TargetDirectory, file.FileName }),
                Expires = directory.LastAccessTime,
                Created = directory.CreationTime,
                Modified = directory.LastWriteTime
            };
            Send(ChannelEvent.SetFileTimes, times);
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, string.Concat(StringDecoder.GetString(1375936530), file != null ? string.Concat(StringDecoder.GetString(1375936573), file.FileName) : string.Empty));
        }
        return true;
    }

    private async Task<bool> UploadFileEntryAsync(FileTransferEntry file, uint chunkSize)
    {
        try
        {
            NotifyTransferState(DocumentRefVariant.Started, InsertPosition.None, file.FileName, file.TargetDirectory);
            TransferChunkFlags mode = default;
            long offset = 0L;
            RemoteFileInfo query = new()
            {
                Kind = TransferChunkFlags.Query,
                Name = file.FileName,
                FullPath = file.TargetDirectory,
                Attributes = ++sentPackets
            };
            context.GetNetworkMonitor().NotifyActivity();
            SendFileChunk(query);
            if (!WaitForAcknowledgements(0))
            {
                return false;
            }
            switch (lastTransferResult)
            {
                case InsertPosition.Exists:
                    if (transferAnswer == TransferAnswer.None)
                    {
                        AskTransferAnswer(string.Concat(query.FullPath, StringDecoder.GetString(1375941733), query.Name), false, ClientVersion);
                    }
                    if (transferAnswer == TransferAnswer.Overwrite || transferAnswer == TransferAnswer.OverwriteAll)
                    {
                        mode = TransferChunkFlags.Overwrite;
                        if (transferAnswer == TransferAnswer.Overwrite)
                        {
                            transferAnswer = TransferAnswer.None;
                        }
                    }
                    else if (transferAnswer == TransferAnswer.Resume || transferAnswer == TransferAnswer.ResumeAll)
                    {
                        offset = resumeOffset;
                        mode = TransferChunkFlags.Resume;
                        if (transferAnswer == TransferAnswer.Resume)
                        {
                            transferAnswer = TransferAnswer.None;
                        }
                    }
                    else
                    {
                        if (transferAnswer == TransferAnswer.Skip || transferAnswer == TransferAnswer.SkipAll)
                        {
                            if (transferAnswer == TransferAnswer.Skip)
                            {
                                transferAnswer = TransferAnswer.None;
                            }
                            return true;
                        }
                        if (transferAnswer == TransferAnswer.Cancel)
                        {
                            return false;
                        }
                    }
                    break;
                case InsertPosition.NotFound:
                    break;
                default:
                    NotifyTransferState(DocumentRefVariant.Error, InsertPosition.CannotOpen, file.FileName, file.TargetDirectory);
                    return true;
            }

            using (BinaryReader reader = new BinaryReader(File.Open(Path.Combine(PathUtil.ToPlatformSeparators(file.SourceDirectory), file.FileName), FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                long length = reader.BaseStream.Length;
                if (offset != 0L)
                {
                    reader.BaseStream.Seek(offset, SeekOrigin.Begin);
                    length -= offset;
                }
                long sent = 0L;
                if (length > 0L || ProtocolVersion >= 1007u)
                {
                    do
                    {
                        if (!WaitForAcknowledgements(4))
                        {
                            return false;
                        }
                        byte[] raw = reader.ReadBytes((int)chunkSize);
                        byte[] compressed = await ZLibCompression.CompressAsync(raw, CompressionLevel.Optimal);
                        RemoteFileInfo chunk = new()
                        {
                            Kind = (sent == 0L ? TransferChunkFlags.Begin : default) | (sent + raw.Length == length ? TransferChunkFlags.End : default) | TransferChunkFlags.Data | mode,
                            Depth = raw.Length,
                            Name = file.FileName,
                            FullPath = file.TargetDirectory,
                            Attributes = ++sentPackets,
                            Thumbnail = compressed
                        };
                        sent += raw.Length;
                        context.GetNetworkMonitor().NotifyActivity();
                        SendFileChunk(chunk);
                        if ((chunk.Kind & TransferChunkFlags.Begin) == TransferChunkFlags.Begin)
                        {
                            if (!WaitForAcknowledgements(0))
                            {
                                return false;
                            }
                            switch (lastTransferResult)
                            {
                                case InsertPosition.CannotOpen:
                                case InsertPosition.AccessDenied:
                                case InsertPosition.DeleteFailed:
                                case InsertPosition.DiskFull:
                                    NotifyTransferState(DocumentRefVariant.Error, lastTransferResult, file.FileName, file.TargetDirectory);
                                    return true;
                            }
                        }
                        if (!context.IsServiceInstance())
                        {
                            CurrentFileTransferName = file.FileName;
                            CurrentFileTransferProgress = (int)((double)sent / (double)length * 100d);
                        }
                    }
                    while (sent < length);
                }
            }

            if (ClientVersion >= ZensatiaVersions.Version6_9_0_0A)
            {
                try
                {
                    FileInfo info = new FileInfo(Path.Combine(file.SourceDirectory, file.FileName));
                    TimestampedLabel times = new()
                    {
                        Title = PathUtil.JoinPath(new string[] { file.TargetDirectory, file.FileName }),
                        Expires = info.LastAccessTime,
                        Created = info.CreationTime,
                        Modified = info.LastWriteTime
                    };
                    Send(ChannelEvent.SetFileTimes, times);
                }
                catch (Exception ex)
                {
                    Log.Logger.Error(ex, string.Concat(StringDecoder.GetString(1375936706), file != null ? string.Concat(StringDecoder.GetString(1375936573), file.FileName) : string.Empty));
                }
            }
        }
        catch
        {
            NotifyTransferState(DocumentRefVariant.Error, InsertPosition.ReadError, file.FileName, file.SourceDirectory);
        }
        return true;
    }

	private static string FileNameTemporaryVersion(string path)
	{
		int i = 0;
		string ret = path;
		string dir = System.IO.Path.GetDirectoryName(path);
		string fileName = System.IO.Path.GetFileNameWithoutExtension(path);
		string ext = System.IO.Path.GetExtension(path);
		while (File.Exists(ret))
		{
			i++;
			ret = System.IO.Path.Combine(dir, $"{fileName} ({i}){ext}");
		}

		return ret;
	}

	public void ExportSelectedFiles()
	{
        if (!string.IsNullOrEmpty(FullPath) && SelectedFiles != null && SelectedFiles.Count > 0)
        {
            NameList2 fileList = new()
            {
                Label = FullPath
            };
            ArrayList fileOperation = [];
            foreach (TitledFlag entry in SelectedFiles.Select(f => new TitledFlag { Title = f.Name, IsDefault = f.IsFolder }))
            {
                fileOperation.Add(entry);
            }
            fileList.Entries = fileOperation;
            Send(ChannelEvent.CopyFiles, fileList);
        }
	}

    public void BeginUploadFromClipboard(string targetPath)
    {
        if (!IsTransferingFiles && clipboardProvider.GetSourceSession() == null && clipboardProvider.GetSelectedFiles() != null && clipboardProvider.GetSelectedFiles().Count > 0 && !string.IsNullOrEmpty(FullPath))
        {
            transferAnswer = TransferAnswer.None;
            IsTransferingFiles = true;
            transferFilesDestination = FullPath;
            if (!string.IsNullOrEmpty(targetPath))
                transferFilesDestination = transferFilesDestination + StringDecoder.GetString(1375941733) + targetPath;
            if (filesToTransfer == null)
            {
                filesToTransfer = [];
            }
            filesToTransfer.Clear();
            foreach (FileItem file in clipboardProvider.GetSelectedFiles())
            {
                filesToTransfer.Add(new FileTransferEntry
                {
                    SourceDirectory = clipboardProvider.GetLocalDirectory(),
                    IsFolder = file.IsFolder,
                    FileName = file.Name,
                    TargetDirectory = transferFilesDestination
                });
            }

            Task.Factory.StartNew<Task>(UploadAsync, TaskCreationOptions.LongRunning);
        }
    }

    public void UploadFiles(string sourceDirectory, List<FileItem> transferableFiles, string targetPath)
    {
        if (!IsTransferingFiles && transferableFiles != null && transferableFiles.Count > 0 && !string.IsNullOrEmpty(FullPath))
        {
            transferAnswer = TransferAnswer.None;
            IsTransferingFiles = true;
            transferFilesDestination = FullPath;
            if (!string.IsNullOrEmpty(targetPath))
                transferFilesDestination = transferFilesDestination + StringDecoder.GetString(1375941733) + targetPath;
            if (filesToTransfer == null)
            {
                filesToTransfer = [];
            }
            filesToTransfer.Clear();
            foreach (FileItem selectedFile in transferableFiles)
            {
                filesToTransfer.Add(new FileTransferEntry
                {
                    SourceDirectory = sourceDirectory,
                    IsFolder = selectedFile.IsFolder,
                    FileName = selectedFile.Name,
                    TargetDirectory = transferFilesDestination
                });
            }

            Task.Factory.StartNew<Task>(UploadAsync, TaskCreationOptions.LongRunning);
        }
    }

    public void SendFileSelectionToDevice(string path, TitledFlag item)
    {
        NameList2 fileList = new()
        {
            Label = PathUtil.GetDirectoryName(path),
            Entries = new ArrayList()
        };
        TitledFlag entry = new()
        {
            Title = item.Title,
            IsDefault = item.IsDefault
        };
        fileList.Entries.Add(entry);
        Send(ChannelEvent.CopyFiles, fileList);
    }

    public void SendRenameRequest(string directory, TitledFlag item, string newName)
    {
        if (!string.IsNullOrEmpty(directory) && item.Title != null)
        {
            RenameFileArgs rename = new()
            {
                Directory = directory,
                OldName = item.Title,
                NewName = newName,
                IsFolder = item.IsDefault
            };
            Send(ChannelEvent.RenameFile, rename);
        }
    }

    public void CreateRemoteFolder(string directory, string folder)
    {
        RemoteFileInfo message = new()
        {
            Kind = TransferChunkFlags.Begin,
            IsDirectory = true,
            FullPath = directory,
            Name = folder,
        };
        SendFileChunk(message);
    }

    public void UploadFiles(string sourceDirectory, string targetDirectory, IEnumerable<FileItem> transferableFiles)
    {
        if (IsTransferingFiles || transferableFiles == null || transferableFiles.Count() <= 0 || string.IsNullOrEmpty(targetDirectory))
        {
            return;
        }
        transferAnswer = TransferAnswer.None;
        IsTransferingFiles = true;
        if (filesToTransfer == null)
        {
            filesToTransfer = [];
        }
        filesToTransfer.Clear();
        foreach (FileItem selectedFile in transferableFiles)
        {
            filesToTransfer.Add(new FileTransferEntry()
            {
                SourceDirectory = sourceDirectory,
                IsFolder = selectedFile.IsFolder,
                FileName = selectedFile.Name,
                TargetDirectory = targetDirectory,
            });
        }

        Task.Factory.StartNew<Task>(UploadAsync);
    }

    public void DownloadFiles(string sourceDirectory, string targetDirectory, IEnumerable<TitledFlag> transferableFiles)
    {
        if (!IsTransferingFiles && transferableFiles != null && transferableFiles.Any())
        {
            transferAnswer = TransferAnswer.None;
            IsTransferingFiles = true;
            transferFilesDestination = sourceDirectory;
            FileRequestList request = new()
            {
                Files = new ArrayList()
            };
            foreach (TitledFlag selectedFile in transferableFiles)
            {
                request.Files.Add(new FileTransferEntry
                {
                    SourceDirectory = sourceDirectory,
                    IsFolder = selectedFile.IsDefault,
                    FileName = selectedFile.Title,
                    TargetDirectory = targetDirectory
                });
            }
            Send(ChannelEvent.RequestFiles, request);
        }
    }

    private static bool IsUnsafeChunkName(string name)
    {
        return name != null && (Path.IsPathRooted(name) || name.Split('/', '\\').Any(part => part == ".."));
    }

    private void SendFileChunk(RemoteFileInfo chunk)
    {
        if (ClientVersion >= ZensatiaVersions.Version9_0_0_19)
        {
            Send(ChannelEvent.FileChunk, chunk);
            return;
        }
        Send(ChannelEvent.FileChunkLegacy, ToLegacyChunk(chunk));
    }

    private static RemoteTransferInfo ToLegacyChunk(RemoteFileInfo chunk)
    {
        RemoteTransferInfo legacy = new()
        {
            Source = chunk.Name,
            Destination = chunk.FullPath,
            Priority = chunk.Attributes,
            Kind = chunk.Kind,
            IsRetry = chunk.IsDirectory,
            Attempts = chunk.Depth,
            Progress = (int)chunk.Length,
            Total = (int)chunk.LastModifiedTicks,
            Payload = chunk.Thumbnail
        };
        return legacy;
    }

    private static RemoteFileInfo FromLegacyChunk(RemoteTransferInfo legacy)
    {
        RemoteFileInfo chunk = new()
        {
            Name = legacy.Source,
            FullPath = legacy.Destination,
            Attributes = legacy.Priority,
            Kind = legacy.Kind,
            IsDirectory = legacy.IsRetry,
            Depth = legacy.Attempts,
            Length = legacy.Progress,
            LastModifiedTicks = legacy.Total,
            Thumbnail = legacy.Payload
        };
        return chunk;
    }

    public bool IsTransferingFiles
    {
        get => isTransferingFiles;
        set
        {
            if (isTransferingFiles != value)
            {
                isTransferingFiles = value;
                LocalSystemBehaviour.IsTransferingFiles = value;
                RaisePropertyChanged(StringDecoder.GetString(1375939079));
                RaisePropertyChanged(StringDecoder.GetString(1375936635));
                RaisePropertyChanged(StringDecoder.GetString(1375939100));
            }
        }
    }

    public bool SupportsExportDeviceLogs => DeviceInfo.SupportsExportDeviceLogs;

    public bool IsTransferingDeviceLogs
    {
        get => isTransferingDeviceLogs;
        private set
        {
            if (isTransferingDeviceLogs != value)
            {
                isTransferingDeviceLogs = value;
                RaisePropertyChanged(StringDecoder.GetString(1375939286));
                RaisePropertyChanged(StringDecoder.GetString(1375939100));
            }
        }
    }

    public bool IsTransferingOrIsExportingDeviceLogs
    {
        get
        {
            if (IsExportingDeviceLogs)
            {
                return true;
            }
            return IsTransferingDeviceLogs;
        }
    }

    public bool IsExportingDeviceLogs
    {
        get => isExportingDeviceLogs;
        set
        {
            if (isExportingDeviceLogs != value)
            {
                isExportingDeviceLogs = value;
                RaisePropertyChanged(StringDecoder.GetString(1375939325));
                RaisePropertyChanged(StringDecoder.GetString(1375939286));
            }
        }
    }

    internal Task<bool> ExportDeviceLogsAsync()
    {
        exportDeviceLogsSource.TryCreateSource();
        IsExportingDeviceLogs = true;
        CurrentFileTransferProgress = 0;
        Send(ChannelEvent.ExportDeviceLogs, null);
        return exportDeviceLogsSource.GetTask();
    }

    internal void MoveExportedLogs(StatusResult result)
    {
        try
        {
            if (!result.GetSuccess())
            {
                return;
            }
            string target = FileNameTemporaryVersion(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), StringDecoder.GetString(1375939217)), StringDecoder.GetString(1375939233)));
            File.Move(result.GetMessage(), target);
            Directory.Delete(Path.GetDirectoryName(result.GetMessage()));
            documentHost.Select(target);
        }
        finally
        {
            IsTransferingDeviceLogs = false;
        }
    }

    public int CurrentFileTransferProgress
    {
        get => currentFileTransferProgress;
        set
        {
            if (currentFileTransferProgress != value)
            {
                currentFileTransferProgress = value;
                RaisePropertyChanged(StringDecoder.GetString(1375939259));
            }
        }
    }

    public string CurrentFileTransferName
    {
        get => currentFileTransferName;
        set
        {
            if (currentFileTransferName != value)
            {
                currentFileTransferName = value;
                RaisePropertyChanged(StringDecoder.GetString(1375938905));
            }
        }
    }

    public bool IsTransferingFilesAndIsNotTransferingDeviceLogs
    {
        get
        {
            if (!IsTransferingFiles)
            {
                return false;
            }
            return !IsTransferingDeviceLogs;
        }
    }

    public bool CanTransferFiles
    {
        get
        {
            if (!DeviceInfo.IsRemoteAccessFileRead)
            {
                return false;
            }
            if (LocalSystemBehaviour.GetHandle() != null && string.IsNullOrWhiteSpace(LocalSystemBehaviour.FullPath))
            {
                return false;
            }
            if (SelectedFiles == null || SelectedFiles.Count == 0)
            {
                return false;
            }
            if (SelectedFiles != null)
            {
                foreach (FileItem file in SelectedFiles)
                {
                    if (file.Name == StringDecoder.GetString(1375939932))
                    {
                        return false;
                    }
                }
            }
            return !IsTransferingFiles;
        }
    }

    public Task<StatusResult> StartDeviceLogTransfer()
    {
        if (!IsTransferingFiles)
        {
            transferAnswer = TransferAnswer.None;
            IsTransferingDeviceLogs = true;
            IsTransferingFiles = true;
            deviceLogsSource.TryCreateSource();
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            Marker22 target = new()
            {
                Text = directory
            };
            Send(ChannelEvent.TransferDeviceLogs, target);
            return deviceLogsSource.GetTask();
        }
        deviceLogsSource.SetResult2(new StatusResult(false, string.Empty));
        return deviceLogsSource.GetTask();
    }

    public void DownloadFiles(string sourceDirectory, string targetDirectory, List<FileItem> transferableFiles)
    {
        if (!IsTransferingFiles && transferableFiles != null && transferableFiles.Count > 0)
        {
            transferAnswer = TransferAnswer.None;
            IsTransferingFiles = true;
            transferFilesDestination = sourceDirectory;
            FileRequestList request = new()
            {
                Files = new ArrayList()
            };
            foreach (FileItem selectedFile in transferableFiles)
            {
                request.Files.Add(new FileTransferEntry
                {
                    SourceDirectory = sourceDirectory,
                    IsFolder = selectedFile.IsFolder,
                    FileName = selectedFile.Name,
                    TargetDirectory = targetDirectory
                });
            }
            Send(ChannelEvent.RequestFiles, request);
        }
    }

    public void UploadClipboardFiles()
    {
        if (!IsTransferingFiles && ReferenceEquals(clipboardProvider.GetSourceSession(), this) && clipboardProvider.GetSelectedFiles() != null && clipboardProvider.GetSelectedFiles().Count > 0)
        {
            transferAnswer = TransferAnswer.None;
            IsTransferingFiles = true;
            transferFilesDestination = clipboardProvider.GetRemoteDirectory();
            FileRequestList request = new()
            {
                Files = new ArrayList()
            };
            foreach (FileItem selectedFile in clipboardProvider.GetSelectedFiles())
            {
                request.Files.Add(new FileTransferEntry
                {
                    SourceDirectory = clipboardProvider.GetRemoteDirectory(),
                    IsFolder = selectedFile.IsFolder,
                    FileName = selectedFile.Name,
                    TargetDirectory = clipboardProvider.GetLocalDirectory()
                });
            }
            CurrentFileTransferProgress = 0;
            Send(ChannelEvent.RequestFiles, request);
        }
    }

    public void RequestFileRename(string newName)
    {
        if (!string.IsNullOrEmpty(FullPath) && SelectedFile != null)
        {
            RenameFileArgs rename = new()
            {
                Directory = FullPath,
                OldName = SelectedFile.Name,
                NewName = newName,
                IsFolder = SelectedFile.IsFolder
            };
            Send(ChannelEvent.RenameFile, rename);
            if (ClientVersion < ZensatiaVersions.Version14_3_0_0B)
            {
                RefreshFolderListing(FullPath);
            }
        }
    }
}
