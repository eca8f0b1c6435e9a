using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

internal sealed partial class RouterConfigurationViewModel
{
    /// <summary>
    /// Queues work on the page's thread; null where there is no page (tests), and then router
    /// packets are handled on the thread that receives them and nothing is shown.
    /// </summary>
    private Action<Action> uiThread;

    /// <summary>The router page's view model: packets are handled, and messages shown, on its thread.</summary>
    public RouterConfigurationViewModel(Dispatcher dispatcher) : this()
    {
        this.dispatcher = dispatcher;
        uiThread = action => dispatcher.BeginInvoke(action);
    }

    /// <summary>No error for the object as a whole; fields are checked through the indexer.</summary>
    public string Error => string.Empty;

    // The main window is reached only from the methods below, so the LAN logic itself loads no
    // WPF type where no window is.
    private void OnUiThread(Action action)
    {
        if (uiThread == null) action();
        else uiThread(action);
    }

    private void ShowMessage(string message, bool error)
    {
        if (uiThread != null) ShowOnWindow(message, error);
    }

    private void ShowNotification(string message)
    {
        if (uiThread != null) NotifyOnWindow(message);
    }

    /// <summary>The user's answer; no where there is no window to ask in.</summary>
    private bool Ask(string title, string question) => uiThread != null && AskOnWindow(title, question);

    private void NavigateToStartPage()
    {
        if (uiThread != null) NavigateOnWindow();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ShowOnWindow(string message, bool error) =>
        Configurator.AppContext.MainWindow.ShowMessage(message, error ? MessageBoxImage.Hand : MessageBoxImage.Asterisk);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void NotifyOnWindow(string message) => Configurator.AppContext.MainWindow.ShowNotification(message);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool AskOnWindow(string title, string question) =>
        Configurator.AppContext.MainWindow.Ask(title, question, MessageBoxImage.Question);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void NavigateOnWindow() =>
        Configurator.AppContext.MainWindow.Navigation.NavigateTo(Configurator.AppContext.MainWindow.Navigation.StartPage);
}
