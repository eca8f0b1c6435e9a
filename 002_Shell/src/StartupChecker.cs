using System;
using System.Windows;

namespace App.Shell;

/// <summary>
/// What the single-instance check needs from the application: 005_App's IWindowHost under the
/// names MainApp implements (its window, and the step that raises it when a second start is
/// refused).
/// </summary>
internal interface IAppHost : IWindowHost
{
    void ExitApp();

    Window GetShellWindow();

    Window IWindowHost.GetWindow() => GetShellWindow();

    void IWindowHost.Close() => ExitApp();
}

/// <summary>
/// Single-instance check: 005_App's SingleInstanceGuard under the name MainApp calls.
/// </summary>
internal sealed class StartupChecker : IDisposable
{
    private readonly SingleInstanceGuard _guard;

    public StartupChecker(IAppHost host)
    {
        _guard = new SingleInstanceGuard(host);
    }

    public bool TryAcquire(string name) => _guard.TryAcquire(name);

    public void Dispose() => _guard.Dispose();
}
