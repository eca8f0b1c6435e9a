using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using Shell;

/// <summary>
/// The prompts of a LAN connection (DeviceConnector's IConnectionFactory): the address and
/// password dialog (PasswordPromptWindow over ConnectionViewModel) stays open for the session,
/// each header is the user's next Connect (an endpoint) or Close (a stop); errors show as message
/// boxes and an untrusted certificate is asked about in ContextWindow.
/// </summary>
internal sealed class ConnectionWindowManager : IConnectionFactory
{
    private readonly Window owner;
    private readonly ConfigStore configStore;
    private ConnectionViewModel? viewModel;
    private PasswordPromptWindow? window;

    public ConnectionWindowManager(Window owner, ConfigStore configStore)
    {
        this.owner = owner;
        this.configStore = configStore;
    }

    public IDisposable OpenSession()
    {
        owner.Dispatcher.Invoke(() =>
        {
            var model = new ConnectionViewModel(configStore) { IsManageDevicesCommandEnabled = true };
            var dialog = new PasswordPromptWindow(model);
            // Closing the dialog stops the run like its Close button.
            dialog.Closed += (sender, args) => model.CloseCommand.Execute(null);
            viewModel = model;
            window = dialog;
            dialog.Show();
        });
        return new Session(this);
    }

    public async Task<RecordBase> ReadHeaderAsync()
    {
        ConnectionViewModel model = viewModel!;
        Task<RecordBase> answer = owner.Dispatcher.Invoke(() =>
        {
            model.IsConnectCommandEnabled = true;
            return model.AwaitConnectionResult();
        });
        RecordBase record = await answer;
        // Connect stays off while this endpoint is tried; the next read enables it again.
        owner.Dispatcher.Invoke(() => model.IsConnectCommandEnabled = false);
        return record;
    }

    public Task<AuthenticationResult> AuthenticateAsync(X509Certificate2 certificate, StatusSnapshot validation)
    {
        var trust = new CertificateTrustViewModel(certificate, validation);
        owner.Dispatcher.Invoke(() => new ContextWindow(trust) { Owner = window }.ShowDialog());
        return Task.FromResult(trust.Result);
    }

    public Task SendAsync(string message, string title, MessageKind kind)
    {
        owner.Dispatcher.Invoke(() => MessageBoxHelper.ShowMessageWithButtons(message, title, kind, false, string.Empty));
        return Task.CompletedTask;
    }

    /// <summary>The saved devices are read again (a connection may have saved one).</summary>
    public void Reset()
    {
        owner.Dispatcher.Invoke(() =>
        {
            if (viewModel != null)
                viewModel.TargetDevices = configStore.GetCredentials();
        });
    }

    private sealed class Session : IDisposable
    {
        private readonly ConnectionWindowManager manager;

        public Session(ConnectionWindowManager manager) => this.manager = manager;

        public void Dispose()
        {
            manager.owner.Dispatcher.Invoke(() => manager.window?.Close());
            manager.window = null;
        }
    }
}
