/// <summary>
/// ILicenseService asks as methods what ModeSelector holds as properties: a paused selector is
/// pending, a running one available, and the Linux peer-to-peer mode is a running mode, so the
/// stopped selector is in none of them.
/// </summary>
public sealed partial class ModeSelector
{
    ModeKind ILicenseService.CurrentMode() => CurrentMode;

    bool ILicenseService.IsStopped() => IsStopped;

    bool ILicenseService.IsPending() => IsPaused;

    bool ILicenseService.IsAvailable() => IsRunning;

    bool ILicenseService.IsLinuxPeerToPeerMode() => IsRunning;
}
