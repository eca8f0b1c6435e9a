using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteDeviceStandIn;

// The device's files: the folder it serves is its whole file system ("" is its root; device paths
// use '\' and the client's path separator). It lists folders, stores uploads (query, overwrite or
// resume, zlib chunks, folders, file times), sends downloads and its log chunk by chunk, each
// chunk waiting for the client's answer, renames, and runs a program.
internal sealed partial class RemoteDevice
{
    private const int ChunkSize = 32768;

    /// <summary>The programs run through ChannelEvent.ExecuteFile (path and arguments).</summary>
    public List<string> Executed { get; } = new();

    /// <summary>
    /// The device's own log: ChannelEvent.ExportDeviceLogs writes it into a file (refused when it is
    /// empty), which ChannelEvent.TransferDeviceLogs then sends.
    /// </summary>
    public string LogText { get; set; } = string.Empty;

    partial void AddFileHandlers()
    {
        On(ChannelEvent.ListDirectory, (link, message) => link.Send(ChannelEvent.ListDirectory, List(message.Read<TextHolder>().Text2)));
        On(ChannelEvent.FileChunk, (link, message) => Store(link, message.Read<RemoteFileInfo>()));
        On(ChannelEvent.FileTransferAnswer, (link, message) => Answers(link).Add(message.Read<SessionInfo2>()));
        On(ChannelEvent.RequestFiles, (link, message) =>
        {
            var files = message.Read<FileRequestList>().Files.Cast<JsonElement>().Select(e => e.Deserialize<FileTransferEntry>(new JsonSerializerOptions { IncludeFields = true })).ToList();
            _ = Task.Run(() => SendFilesAsync(link, files.Select(f => (ToLocal(f.TargetDirectory, f.FileName), f.SourceDirectory, f.FileName)).ToList()));
        });
        On(ChannelEvent.TransferDeviceLogs, (link, message) =>
        {
            var target = message.Read<Marker22>().Text;
            var log = link.State.TryGetValue("log", out var exported) ? (string)exported : ExportLog(link);
            var files = new List<(string, string, string)>();
            if (log != null)
            {
                files.Add((log, target, "device.log"));
            }

            _ = Task.Run(() => SendFilesAsync(link, files));
        });
        On(ChannelEvent.ExportDeviceLogs, (link, _) => link.Send(ChannelEvent.ExportDeviceLogs, new Flag2 { Value = ExportLog(link) != null }));
        On(ChannelEvent.CloseDeviceLogs, (_, _) => { });
        On(ChannelEvent.RenameFile, (link, message) =>
        {
            var rename = message.Read<RenameFileArgs>();
            var from = ToLocal(rename.Directory, rename.OldName);
            var to = ToLocal(rename.Directory, rename.NewName);
            if (rename.IsFolder)
            {
                Directory.Move(from, to);
            }
            else
            {
                File.Move(from, to);
            }

            link.Send(ChannelEvent.RequestRemoteFolderRefresh, null);
        });
        On(ChannelEvent.SetFileTimes, (_, message) =>
        {
            var times = message.Read<TimestampedLabel>();
            var path = ToLocal(times.Title);
            if (File.Exists(path))
            {
                File.SetLastWriteTime(path, times.Modified);
            }
            else if (Directory.Exists(path))
            {
                Directory.SetLastWriteTime(path, times.Modified);
            }
        });
        On(ChannelEvent.ExecuteFile, (_, message) =>
        {
            var run = message.Read<ExecuteFileArgs>();
            lock (Executed)
            {
                Executed.Add((run.FilePath + " " + run.Arguments).Trim());
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ToLocal(run.FilePath), run.Arguments ?? string.Empty) { UseShellExecute = false })?.Dispose();
        });
    }

    /// <summary>Writes the log into a new file kept for the link; null when there is no log.</summary>
    private string ExportLog(DeviceLink link)
    {
        if (string.IsNullOrEmpty(LogText))
        {
            return null;
        }

        var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllText(file, LogText);
        link.State["log"] = file;
        return file;
    }

    /// <summary>The local path of a device path (parts joined by '\' or the client's separator).</summary>
    private string ToLocal(params string[] parts)
    {
        var separator = StringDecoder.GetString(1375941733);
        var names = parts.Where(p => !string.IsNullOrEmpty(p))
            .SelectMany(p => p.Replace(separator, "\\").Split('\\', '/'))
            .Where(n => n.Length > 0 && n != "." && n != "..");
        return Path.Combine(new[] { Folder }.Concat(names).ToArray());
    }

    private FolderListing List(string directory)
    {
        var local = new DirectoryInfo(ToLocal(directory));
        var entries = new List<StampRecord>();
        if (local.Exists)
        {
            entries.AddRange(local.GetDirectories().Select(d => new StampRecord { Name = d.Name, IsFolder = true, Modified = d.LastWriteTime }));
            entries.AddRange(local.GetFiles().Select(f => new StampRecord { Name = f.Name, Size = f.Length, Modified = f.LastWriteTime }));
        }

        return new FolderListing { Directory = directory, Entries = entries };
    }

    private static BlockingCollectionOf<SessionInfo2> Answers(DeviceLink link) =>
        (BlockingCollectionOf<SessionInfo2>)link.State.GetOrAdd("answers", _ => new BlockingCollectionOf<SessionInfo2>());

    private void Store(DeviceLink link, RemoteFileInfo chunk)
    {
        var result = InsertPosition.Ok;
        long length = 0;
        var target = ToLocal(chunk.FullPath, chunk.Name);
        if ((chunk.Kind & TransferChunkFlags.Cancel) != 0)
        {
            CloseUpload(link);
            return;
        }

        if (chunk.IsDirectory)
        {
            if (Directory.Exists(target) && chunk.Attributes != 0)
            {
                result = InsertPosition.DirectoryExists;
            }
            else
            {
                Directory.CreateDirectory(target);
            }
        }
        else if ((chunk.Kind & TransferChunkFlags.Query) != 0)
        {
            result = !Directory.Exists(ToLocal(chunk.FullPath)) ? InsertPosition.TargetMissing
                : File.Exists(target) ? InsertPosition.Exists : InsertPosition.NotFound;
            length = File.Exists(target) ? new FileInfo(target).Length : 0;
        }
        else
        {
            if ((chunk.Kind & TransferChunkFlags.Begin) != 0)
            {
                CloseUpload(link);
                try
                {
                    link.State["upload"] = new FileStream(target, (chunk.Kind & TransferChunkFlags.Resume) != 0 ? FileMode.Append : FileMode.Create);
                }
                catch (UnauthorizedAccessException)
                {
                    result = InsertPosition.AccessDenied;
                }
                catch (IOException)
                {
                    result = InsertPosition.CannotOpen;
                }
            }

            if ((chunk.Kind & TransferChunkFlags.Data) != 0 && link.State.TryGetValue("upload", out var stream))
            {
                ((Stream)stream).Write(ZLibCompression.Decompress(chunk.Thumbnail, chunk.Depth));
            }

            if ((chunk.Kind & TransferChunkFlags.End) != 0)
            {
                CloseUpload(link);
            }
        }

        if (chunk.Attributes != 0)
        {
            link.Send(ChannelEvent.FileTransferAnswer, new SessionInfo2 { Id = chunk.Name, Token = chunk.FullPath, Version = chunk.Attributes, Flags = result, Expires = length });
        }
    }

    private static void CloseUpload(DeviceLink link)
    {
        if (link.State.TryRemove("upload", out var stream))
        {
            ((Stream)stream).Dispose();
        }
    }

    /// <summary>Sends files to the client: a query, then the data in chunks, each answered; then the end.</summary>
    private async Task SendFilesAsync(DeviceLink link, List<(string Local, string ClientFolder, string Name)> files)
    {
        var answers = Answers(link);
        var number = 0;
        foreach (var (local, clientFolder, name) in files)
        {
            link.Send(ChannelEvent.FileChunk, new RemoteFileInfo { Kind = TransferChunkFlags.Query, Name = name, FullPath = clientFolder, Attributes = ++number });
            var answer = answers.Take(TimeSpan.FromSeconds(30));
            if (answer == null || answer.Flags is not (InsertPosition.Exists or InsertPosition.NotFound))
            {
                continue;
            }

            var data = await File.ReadAllBytesAsync(local);
            var offset = answer.Flags == InsertPosition.Exists ? (int)Math.Min(answer.Expires, data.Length) : 0;
            var sent = offset;
            do
            {
                var count = Math.Min(ChunkSize, data.Length - sent);
                var chunk = new RemoteFileInfo
                {
                    Kind = (sent == offset ? TransferChunkFlags.Begin : 0) | (sent + count == data.Length ? TransferChunkFlags.End : 0) | TransferChunkFlags.Data,
                    Name = name,
                    FullPath = clientFolder,
                    Depth = count,
                    Attributes = ++number,
                    Length = sent + count,
                    LastModifiedTicks = data.Length,
                    Thumbnail = await ZLibCompression.CompressAsync(data.AsMemory(sent, count), CompressionLevel.Optimal),
                };
                link.Send(ChannelEvent.FileChunk, chunk);
                sent += count;
                if (answers.Take(TimeSpan.FromSeconds(30)) == null)
                {
                    return;
                }
            }
            while (sent < data.Length);
        }

        link.Send(ChannelEvent.FileChunk, new RemoteFileInfo { Kind = TransferChunkFlags.Complete });
    }

    /// <summary>The client's answers, taken in order by the sending task.</summary>
    private sealed class BlockingCollectionOf<T> where T : class
    {
        private readonly System.Collections.Concurrent.BlockingCollection<T> _items = new();

        public void Add(T item) => _items.Add(item);

        public T Take(TimeSpan timeout) => _items.TryTake(out var item, timeout) ? item : null;
    }
}
