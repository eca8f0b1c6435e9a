using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace RemoteDeviceStandIn;

// The device's processes and memory are this machine's: it lists its processes, ends one by id,
// and reports its memory and the disk of the folder it serves.
internal sealed partial class RemoteDevice
{
    partial void AddProcessHandlers()
    {
        On(ChannelEvent.ProcessList, (link, _) => link.Send(ChannelEvent.ProcessList, Process.GetProcesses().Select(p =>
        {
            using (p)
            {
                return new ProcessStats { ProcessId = (uint)p.Id, Name = p.ProcessName, Memory = (uint)Math.Min(uint.MaxValue, WorkingSet(p)) };
            }
        }).ToList()));
        On(ChannelEvent.KillProcess, (link, message) =>
        {
            var request = message.Read<DeviceRequestChannel.ProcessKill>();
            try
            {
                using var process = Process.GetProcessById(request.ProcessId);
                process.Kill();
                process.WaitForExit(5000);
                request.Killed = true;
            }
            catch (Exception exception) when (exception is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
            {
                request.Killed = false;
            }

            link.Send(ChannelEvent.KillProcess, request);
        });
        On(ChannelEvent.RequestMemoryInfo, (link, _) =>
        {
            var memory = GC.GetGCMemoryInfo();
            var drive = new DriveInfo(Path.GetPathRoot(Folder));
            const long MB = 1024 * 1024;
            link.Send(ChannelEvent.RequestMemoryInfo, new MemoryInfo
            {
                TotalMemoryMB = (uint)(memory.TotalAvailableMemoryBytes / MB),
                AvailableMemoryMB = (uint)(AvailableMemory(memory) / MB),
                TotalDiskMB = (uint)(drive.TotalSize / MB),
                AvailableDiskMB = (uint)(drive.AvailableFreeSpace / MB),
            });
        });
        On(ChannelEvent.RequestCapabilities, (_, _) => { });
        On(ChannelEvent.RelaySpeedQualityScreenResolution, (_, _) => { });
    }

    /// <summary>
    /// This machine's available memory: MemAvailable of /proc/meminfo where the system has one,
    /// else the free part the GC saw at its last collection.
    /// </summary>
    private static long AvailableMemory(GCMemoryInfo memory)
    {
        var line = File.Exists("/proc/meminfo") ? File.ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemAvailable:")) : null;
        return line != null
            ? long.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]) * 1024
            : memory.TotalAvailableMemoryBytes - memory.MemoryLoadBytes;
    }

    private static long WorkingSet(Process process)
    {
        try
        {
            return process.WorkingSet64;
        }
        catch (InvalidOperationException)
        {
            return 0;
        }
    }
}
