using Shell;

/// <summary>
/// Opens a VNC service: a WebSocket bridge (WebSocketServer) to the sub-device's address and the
/// service's port, and the VNC viewer window (WebViewWindow) on the bridge's local port. Closing
/// the window stops the bridge.
/// </summary>
internal sealed class VncLaunchAction : ItemDescriptorBase
{
    private const int DefaultVncPort = 5900;

    public VncLaunchAction(IDeviceRecord entry, IServiceNode context)
        : base(entry, context)
    {
    }

    public override bool Validate() => true;

    public override void Apply()
    {
        WebSocketServer bridge = StartBridge();
        var window = new WebViewWindow(bridge.Port);
        window.CloseRequested += (_, _) => bridge.Stop();
        window.Show();
    }

    /// <summary>Starts the WebSocket ↔ TCP bridge to the service.</summary>
    internal WebSocketServer StartBridge()
    {
        var bridge = new WebSocketServer(context.Address, entry.Port ?? DefaultVncPort);
        _ = bridge.RunAsync();
        return bridge;
    }
}
