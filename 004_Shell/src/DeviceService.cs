using Serilog;
using System.Collections.Generic;

/// <summary>
/// forwards device commands to the assigned backend client
/// </summary>
internal sealed class DeviceService
{
    private static readonly object padlock = new();
    private static DeviceService _devprot;
    private ClientBase3 backend;

    static DeviceService()
    {
    }

    /// <summary>
    /// assigns the backend where all commands are sent to.
    /// </summary>
    /// <param name="c"></param>
    public void SetBackend(ClientBase3 c)
    {
        // Every forwarding method below dereferences backend, so this must run before any of them or
        // they throw NullReferenceException.
        backend = c;
    }

    /// <summary>
    /// DeviceService static singleton object 
    /// </summary>
    /// <returns></returns>
    public static DeviceService Instance()
    {
        // Double-checked lock: the outer test skips locking once the instance exists, the inner
        // test stops two threads that both saw null from each building one.
        if (_devprot == null)
        {
            lock (padlock)
            {
                if (_devprot == null)
                    _devprot = new DeviceService();
            }
        }
        return _devprot;
    }

    public bool Initialize()
    {
        Log.Information("HardwareComm :: CheckPeerIsReadPeer");
        return backend.Initialize();
    }

    public bool Select(string DevicePath)
    {
        Log.Information("HardwareComm :: BindGovernor");
        return backend.Select(DevicePath);
    }

    public bool Apply(List<string> UsnStreamNames, List<string> UsnInterleaveStreams, string Subdevice)
    {
        Log.Information("HardwareComm :: SetUSNStreamNames");
        // The backend takes Subdevice first, so the argument order differs from this method's
        // parameters.
        return backend.Apply(Subdevice, UsnStreamNames, UsnInterleaveStreams);
    }

    public bool SetPort(string Subdevice, bool IsSlect, string InterleaveMode, string SubframesPerFrame)
    {
        // Only the stop message logs InterleaveMode and SubframesPerFrame; both values are still
        // forwarded either way.
        if (IsSlect)
            Log.Information("HardwareComm :: SetStreamWithProtocolUSN : " + Subdevice + " STARTED" + IsSlect.ToString());
        else
            Log.Information("HardwareComm :: SetStreamWithProtocolUSN : " + Subdevice + " STOPPED" + InterleaveMode + " : " + SubframesPerFrame);

        return backend.SetPort(Subdevice, IsSlect, InterleaveMode, SubframesPerFrame);
    }

    public bool Enable(string port)
    {
        Log.Information("HardwareComm :: Port " + port + " : Enable");
        return backend.Enable(port);
    }

    public bool Disable(string port)
    {
        Log.Information("HardwareComm :: Port " + port + " : Disable");
        return backend.Disable(port);
    }

    public bool SendToDevices(string target, List<TextTriplet> list)
    {
        Log.Information("HardwareComm :: SetLayout");
        // Each TextTriplet is mapped to its data form before sending; a null list throws here.
        return backend.SendToDevices(target, list.ConvertAll(item => ConfigMappingExtensions.ToData(item)));
    }

    public bool SendToDevicesConverted(string target, List<TextTriplet> list)
    {
        Log.Information("HardwareComm :: SendToDevicesConverted");
        // Same mapping as SendToDevices, but it goes to the backend's converted send path.
        return backend.SendToDevicesConverted(target, list.ConvertAll(item => ConfigMappingExtensions.ToData(item)));
    }

    public bool Reset()
    {
        Log.Information("HardwareComm :: Reset");
        return backend.Reset();
    }

    public bool Stop()
    {
        Log.Information("HardwareComm :: Stop");
        return backend.Stop();
    }
}
