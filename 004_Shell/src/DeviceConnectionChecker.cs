using LocalizationResources;

/// <summary>
/// What a connected device lets this window do: the interactive tools (remote desktop, processes,
/// files, chat) or, for a non-interactive start, the VPN. A device that allows none of the tools
/// the start asked for fails validation with the no-capabilities message.
/// </summary>
internal sealed class DeviceConnectionChecker
{
    private readonly Tools.DeviceInfo info;
    private readonly bool isInteractive;

    public DeviceConnectionChecker(Tools.DeviceInfo info, bool isInteractive)
    {
        this.info = info;
        this.isInteractive = isInteractive;
    }

    public bool HasRemoteDesktop() => isInteractive && info.CanRemoteDesktop;

    public bool HasProcesses() => isInteractive && info.CanProcesses;

    public bool HasFileTransfer() => isInteractive && info.CanFileTransfer;

    /// <summary>Chat is the only interactive tool: the device allows chat but no remote desktop.</summary>
    public bool HasChatOnly() => isInteractive && info.CanChat && !info.CanRemoteDesktop;

    public bool HasVpn() => info.CanVPN;

    public bool TryValidateConnection(out BlockedConnection error)
    {
        bool allowed = isInteractive ? HasRemoteDesktop() || HasProcesses() || HasFileTransfer() || info.CanChat : HasVpn();
        error = allowed ? null : new BlockedConnection(LocalizationResources_DeviceConnection.ConnectionToDeviceFailed, LocalizationResources_DeviceConnection.NoCapabilities,
            $"Device {info.Name} allows no {(isInteractive ? "interactive tool" : "VPN")}");
        return allowed;
    }

    /// <summary>The panel the main window opens on once the device is connected.</summary>
    public Shell.MainWindow2.PanelKind GetBlockReason() => Shell.MainWindow2.PanelKind.DeviceInfo;

    /// <summary>Why a device cannot be used: the dialog's title and message, and the log line.</summary>
    internal sealed class BlockedConnection
    {
        private readonly string title;
        private readonly string message;
        private readonly string detail;

        public BlockedConnection(string title, string message, string detail)
        {
            this.title = title;
            this.message = message;
            this.detail = detail;
        }

        public string GetTitle() => title;

        public string GetMessage() => message;

        public string GetDetail() => detail;
    }
}
