/*
 * Drives a connection to a remote device as a state machine. It gets the device endpoint either
 * from a host kept from an earlier run or from header records read through the connection factory,
 * then resolves its address and connects. When the server certificate is unverified, stored trust
 * or a decision from the factory settles it, and the device is then logged into with a
 * per-instance session key and its credential saved. RunAsync loops over ConnectionPhase values
 * held in a ConnectionContext until it returns a stopped, aborted or connected outcome. Whether a
 * kept host exists selects the reporter, which decides where errors go and where a failed run
 * resumes. ConnectAsync reuses the host and reporter left by RunAsync to open a further connection
 * on a given port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using LocalizationResources;
using Serilog;
using Shell;

/// <summary>
/// One instance holds the resolved host between calls: RunAsync sets it, ResetHost clears it in
/// headless mode, and ConnectAsync and any later RunAsync read it.
/// </summary>
internal sealed class DeviceConnector : ClientInfo
{
    /// <summary>
    /// Random 16 bytes from a new GUID, fixed for the instance's lifetime and sent both on the
    /// first login and on each reconnect.
    /// </summary>
    private readonly byte[] _sessionKey;
    private readonly IConnectionFactory _connectionFactory;
    private readonly IResourceHandle _resourceHandle;
    private readonly ICertificateValidator _certificateValidator;
    private readonly ConfigStore _configStore;
    /// <summary>
    /// Chosen anew on each RunAsync; ConnectAsync reports through whichever reporter the last
    /// RunAsync set, so it is unset if RunAsync has never run.
    /// </summary>
    private IConnectionReporter _reporter;
    /// <summary>
    /// Set after a successful resolve; its presence at the start of RunAsync selects the
    /// interactive reporter and skips header reading.
    /// </summary>
    private ConnectionResult.ResolvedHost _resolvedHost;

    public DeviceConnector(
        IConnectionFactory connectionFactory,
        IResourceHandle resourceHandle,
        ICertificateValidator certificateValidator,
        ConfigStore configStore)
    {
        _connectionFactory = connectionFactory;
        _resourceHandle = resourceHandle;
        _certificateValidator = certificateValidator;
        _configStore = configStore;
        _sessionKey = Guid.NewGuid().ToByteArray();
    }

    /// <summary>
    /// Stopped and Aborted end RunAsync; each other phase is handled by one pass of its loop, which
    /// sets the next phase.
    /// </summary>
    private enum ConnectionPhase
    {
        ReadingHeader,
        Resolving,
        Connecting,
        ConfirmingCertificate,
        LoggingIn,
        Stopped,
        Aborted
    }

    /// <summary>
    /// The two implementations decide where a run starts, where it goes after a reported failure,
    /// and where error text is sent.
    /// </summary>
    private interface IConnectionReporter
    {
        bool IsInteractive { get; }

        ConnectionPhase GetInitialState();

        ConnectionPhase GetCompletedState();

        Task ReportErrorAsync(string title, string message, string logMessage);
    }

    public byte[] GetSessionKey()
    {
        return _sessionKey;
    }

    public async Task<ConnectionOutcome> RunAsync()
    {
        // Null when no host is kept; the ReadingHeader phase then fills it from an endpoint record
        // before Resolving uses it.
        var device = _resolvedHost?.GetDevice();
        // Interactive when a host was kept from an earlier run: a second RunAsync after a login
        // that left _resolvedHost set starts at Resolving with that device, while a fresh instance
        // starts at ReadingHeader.
        _reporter = CreateReporter(_resolvedHost?.GetDevice() != null, _connectionFactory);
        var context = new ConnectionContext(_reporter);

        // The session object is disposed when the loop returns one of the outcomes.
        using (_connectionFactory.OpenSession())
        {
            // Only the returns in the LoggingIn, Stopped and Aborted cases leave this loop; an
            // exception from any awaited call also escapes it.
            while (true)
            {
                switch (context.GetState())
                {
                    case ConnectionPhase.ReadingHeader:
                    {
                        // Records that aren't endpoints go to HandleRecord; kinds it doesn't
                        // recognise leave the phase at ReadingHeader, so the next pass reads
                        // another header.
                        var record = await _connectionFactory.ReadHeaderAsync();
                        if (record is RecordBase.EndpointRecord endpoint)
                        {
                            device = endpoint;
                            context.SetState(ConnectionPhase.Resolving);
                        }
                        else
                        {
                            HandleRecord(record);
                        }

                        break;
                    }

                    case ConnectionPhase.Resolving:
                    {
                        var result = await ResolveAddressAsync(device);
                        if (result is ConnectionResult.UnresolvedHost)
                        {
                            // The third argument is only logged by the interactive reporter, while
                            // the headless one sends the localized title and message instead.
                            await _reporter.ReportErrorAsync(
                                LocalizationResources_DeviceConnection.LocalConnectionToDevice,
                                string.Format(LocalizationResources_DeviceConnection.CouldNotResolveHostName,
                                    device.GetAddress().Address),
                                StringDecoder.GetString(1375959017) + device.GetAddress().Address +
                                StringDecoder.GetString(1375947743));
                            // Interactive runs end as Aborted; headless runs return to
                            // ReadingHeader to wait for another endpoint.
                            context.SetState(_reporter.GetCompletedState());
                            break;
                        }

                        // Stored before the resource check so later phases and ResetHost can see
                        // it.
                        _resolvedHost = (ConnectionResult.ResolvedHost)result;
                        // Acquisition is keyed by the IP text; if it fails the run stops without a
                        // report, and on later failures ResetHost releases the handle in headless
                        // mode.
                        if (!_resourceHandle.TryAcquire(_resolvedHost.IPAddress.ToString()))
                        {
                            context.SetState(ConnectionPhase.Stopped);
                            break;
                        }

                        context.SetState(ConnectionPhase.Connecting);
                        break;
                    }

                    case ConnectionPhase.Connecting:
                    {
                        // Each pass builds a new client, so coming back here after a certificate
                        // decision reconnects from scratch.
                        context.SetClient(CreateClient());
                        var connectResult = await context.GetClient().ConnectAsync(
                            _resolvedHost.GetDevice().GetAddress().Address,
                            _resolvedHost.IPAddress,
                            _resolvedHost.GetDevice().Port);

                        if (connectResult is ServerConnector.ConnectResult.HostUnreachable)
                        {
                            await _reporter.ReportErrorAsync(
                                LocalizationResources_DeviceConnection.LocalConnectionToDevice,
                                string.Format(LocalizationResources_DeviceConnection.ConnectionFailedToHost,
                                    _resolvedHost.GetDevice().GetAddress().Address),
                                StringDecoder.GetString(1375958965) + _resolvedHost.GetDevice().GetAddress().Address +
                                StringDecoder.GetString(1375947743));
                            // Clears the host and releases the resource only in headless mode;
                            // interactive runs keep both.
                            ResetHost();
                            context.ReleaseClient();
                            context.SetState(_reporter.GetCompletedState());
                            break;
                        }

                        // An insecure result carries the server certificate, so its trust is
                        // checked against the validator's state for this IP.
                        if (connectResult is ServerConnector.ConnectResult.SecureConnectResult unsecured &&
                            !unsecured.GetIsSecure())
                        {
                            var certificate = unsecured.GetCertificate();
                            var validation = _certificateValidator.Validate(_resolvedHost.IPAddress, certificate);
                            // When the validation reports IsPrimary the certificate is accepted
                            // without asking, and the same client goes on to log in.
                            if (validation.IsPrimary())
                            {
                                context.SetState(ConnectionPhase.LoggingIn);
                                break;
                            }

                            // Kept in the context because ConfirmingCertificate drops the client
                            // before asking and still needs the certificate and validation
                            // afterwards.
                            context.SetCertificate(certificate);
                            context.SetValidation(validation);
                            context.SetState(ConnectionPhase.ConfirmingCertificate);
                            break;
                        }

                        // A result that is neither unreachable nor a secure-connect result leaves
                        // the phase at Connecting, so the next pass connects again with a new
                        // client.
                        if (connectResult is ServerConnector.ConnectResult.SecureConnectResult secured &&
                            secured.GetIsSecure())
                        {
                            context.SetState(ConnectionPhase.LoggingIn);
                        }

                        break;
                    }

                    case ConnectionPhase.ConfirmingCertificate:
                    {
                        // The unverified connection is closed before waiting for a decision; a
                        // trusting decision reconnects through the Connecting phase.
                        context.ReleaseClient();
                        var decision = await _connectionFactory.AuthenticateAsync(
                            context.GetCertificate(), context.GetValidation());

                        // A decision outside these three cases leaves the phase unchanged, so the
                        // next pass asks again.
                        switch (decision)
                        {
                            case AuthenticationResult.Rejected:
                                ResetHost();
                                context.SetCertificate(null);
                                // The validator's state is saved on rejection as well as on
                                // permanent trust.
                                _certificateValidator.Save();
                                context.SetState(_reporter.GetCompletedState());
                                break;

                            case AuthenticationResult.TrustedOnce:
                                // Trust for this run only; unlike the permanent case below, it is
                                // not followed by Save.
                                _certificateValidator.TrustOnce(_resolvedHost.IPAddress, context.GetCertificate());
                                context.SetState(ConnectionPhase.Connecting);
                                break;

                            case AuthenticationResult.TrustedPermanently:
                                _certificateValidator.TrustPermanently(_resolvedHost.IPAddress, context.GetCertificate());
                                _certificateValidator.Save();
                                context.SetState(ConnectionPhase.Connecting);
                                break;
                        }

                        break;
                    }

                    case ConnectionPhase.LoggingIn:
                    {
                        // The token cancels 10000 ms (10 seconds) after this line, bounding how
                        // long the login may wait.
                        var cancellationToken = new CancellationTokenSource(10000).Token;
                        var authResult = await context.GetClient().AuthenticateAsync(
                            GetSessionKey(),
                            _resolvedHost.GetDevice().GetAddress().Password,
                            cancellationToken);

                        // Only the localized text is used; the returned log text is discarded and
                        // a separate log string is passed instead.
                        if (TryGetAuthErrorMessage(authResult, out var message, out _))
                        {
                            await _reporter.ReportErrorAsync(
                                LocalizationResources_DeviceConnection.LocalConnectionToDevice,
                                message,
                                StringDecoder.GetString(1375958647));
                            // Failure cleanup: headless mode drops the host and resource, then the
                            // client is closed and the certificate forgotten before leaving
                            // LoggingIn.
                            ResetHost();
                            context.ReleaseClient();
                            context.SetCertificate(null);
                            context.SetState(_reporter.GetCompletedState());
                            break;
                        }

                        // Every result that TryGetAuthErrorMessage doesn't map is taken as success
                        // here.
                        var success = (ServerConnector.AuthResult.AuthSuccessResult)authResult;
                        // With keep-alive the full address record is stored; otherwise a new
                        // credential with the same address and name but an empty third value is
                        // stored.
                        if (device.GetKeepAlive())
                        {
                            SaveCredential(device.GetAddress());
                        }
                        else
                        {
                            SaveCredential(new ConnectionCredential(
                                device.GetAddress().Address, device.GetAddress().Name, string.Empty));
                        }

                        // The connected outcome ends RunAsync while _resolvedHost stays set, so
                        // ConnectAsync can use it afterwards.
                        return new ConnectionOutcome.ConnectedSession(
                            _resolvedHost.GetDevice().GetAddress().Address,
                            _resolvedHost.GetDevice().Port,
                            _resolvedHost.IPAddress,
                            success.GetSession(),
                            success.ChatParticipants);
                    }

                    // Reached after a failed resource acquisition or a simple record.
                    case ConnectionPhase.Stopped:
                        return new ConnectionOutcome.StoppedOutcome();

                    // Reached from a marker record or, in interactive mode, after any reported
                    // failure.
                    case ConnectionPhase.Aborted:
                        return new ConnectionOutcome.AbortedOutcome();
                }
            }
        }

        // Local function sharing the run's context; in interactive mode it resets nothing, so a
        // host kept from an earlier run survives the failure.
        void ResetHost()
        {
            if (context.GetInteractive())
            {
                return;
            }

            _resolvedHost = null;
            _resourceHandle.Release();
        }

        // Simple records stop the run and marker records abort it; any other kind changes nothing.
        void HandleRecord(RecordBase record)
        {
            if (record is RecordBase.SimpleRecord)
            {
                context.SetState(ConnectionPhase.Stopped);
                return;
            }

            if (record is RecordBase.MarkerRecord)
            {
                context.SetState(ConnectionPhase.Aborted);
            }
        }
    }

    /// <summary>
    /// Opens a further connection to the already resolved host and reattaches on the given port
    /// using the session key from the login. Unlike RunAsync it never asks about a certificate: an
    /// unverified one that doesn't validate fails the attempt.
    /// </summary>
    public async Task<ConnectOutcome> ConnectAsync(int port)
    {
        // Requires a host kept by RunAsync; in headless mode a failed run clears it, so this call
        // then throws.
        if (_resolvedHost == null)
        {
            throw new InvalidOperationException(StringDecoder.GetString(1375958566));
        }

        var client = CreateClient();
        var connectResult = await client.ConnectAsync(
            _resolvedHost.GetDevice().GetAddress().Address,
            _resolvedHost.IPAddress,
            _resolvedHost.GetDevice().Port);

        if (connectResult is ServerConnector.ConnectResult.HostUnreachable)
        {
            await _reporter.ReportErrorAsync(
                LocalizationResources_DeviceConnection.LocalVPNToDevice,
                string.Format(LocalizationResources_DeviceConnection.ConnectionFailedToHost,
                    _resolvedHost.GetDevice().GetAddress().Address),
                StringDecoder.GetString(1375958727) + _resolvedHost.GetDevice().GetAddress().Address +
                StringDecoder.GetString(1375947743));
            return new ConnectOutcome.ConnectFailure();
        }

        var secureResult = (ServerConnector.ConnectResult.SecureConnectResult)connectResult;
        // Only a validation that reports IsPrimary lets an insecure connection through; otherwise
        // the client is disconnected and the attempt fails.
        if (!secureResult.GetIsSecure())
        {
            var validation = _certificateValidator.Validate(_resolvedHost.IPAddress, secureResult.GetCertificate());
            if (!validation.IsPrimary())
            {
                await _reporter.ReportErrorAsync(
                    LocalizationResources_DeviceConnection.LocalVPNToDevice,
                    string.Format(LocalizationResources_DeviceConnection.LocalVPNConnectionFailed_UntrustedServerCertificate,
                        _resolvedHost.GetDevice().GetAddress().Address),
                    StringDecoder.GetString(1375958782) + _resolvedHost.GetDevice().GetAddress().Address +
                    StringDecoder.GetString(1375958689));
                client.Disconnect();
                return new ConnectOutcome.ConnectFailure();
            }
        }

        // Same 10-second bound as the first login.
        var cancellationToken = new CancellationTokenSource(10000).Token;
        var attempt = await client.ReconnectAsync(
            port, GetSessionKey(), _resolvedHost.GetDevice().GetAddress().Password, cancellationToken);

        // These three outcomes share one report and fail; any other outcome is treated as a
        // connected one.
        if (attempt is ServerConnector.AttemptOutcome.AuthRejected
            or ServerConnector.AttemptOutcome.AuthTimedOut
            or ServerConnector.AttemptOutcome.AuthAborted)
        {
            await _reporter.ReportErrorAsync(
                LocalizationResources_DeviceConnection.LocalVPNToDevice,
                string.Format(LocalizationResources_DeviceConnection.LocalVPNConnectionFailed_ConnectionReset,
                    _resolvedHost.GetDevice().GetAddress().Address),
                $"{StringDecoder.GetString(1375958782)}{_resolvedHost.GetDevice().GetAddress().Address}{StringDecoder.GetString(1375958388)}{Environment.NewLine}{StringDecoder.GetString(1375958276)}");
            client.Disconnect();
            return new ConnectOutcome.ConnectFailure();
        }

        // Returns the client carried by the connected outcome, not the local client, to the
        // caller.
        return new ConnectOutcome.ConnectSuccess(((ServerConnector.AttemptOutcome.ConnectedOutcome)attempt).GetClient());
    }

    /// <summary>
    /// Factory used for the clients of both RunAsync and ConnectAsync.
    /// </summary>
    protected ServerConnector CreateClient()
    {
        return new ServerConnector();
    }

    /// <summary>
    /// Interactive gets the logging reporter, which starts at Resolving and ends as Aborted;
    /// otherwise the headless reporter starts and ends at ReadingHeader and sends errors through
    /// the factory.
    /// </summary>
    private IConnectionReporter CreateReporter(bool interactive, IConnectionFactory connectionFactory)
    {
        if (interactive)
        {
            return new LoggingReporter();
        }

        return new HeadlessReporter(connectionFactory);
    }

    private static async Task<ConnectionResult> ResolveAddressAsync(RecordBase.EndpointRecord device)
    {
        if (!IPAddress.TryParse(device.GetAddress().Address, out var ipAddress))
        {
            try
            {
                // The blocking DNS lookup runs on the thread pool; only the first IPv4 address is
                // kept, so a name that resolves to IPv6 addresses alone yields null.
                ipAddress = await Task.Run(() => Dns.GetHostEntry(device.GetAddress().Address)
                    .AddressList
                    .FirstOrDefault(static address => address.AddressFamily == AddressFamily.InterNetwork));

                if (ipAddress == null)
                {
                    return new ConnectionResult.UnresolvedHost();
                }
            }
            catch
            {
                // Any lookup exception, such as for an unknown name, counts as unresolved instead
                // of propagating.
                return new ConnectionResult.UnresolvedHost();
            }
        }

        return new ConnectionResult.ResolvedHost(device, ipAddress);
    }

    /// <summary>
    /// Maps the five known failure kinds to a localized message with the device address filled in,
    /// plus a log text; returns false for any other result, which the caller treats as success.
    /// Reads _resolvedHost, so it needs a host to be set.
    /// </summary>
    private bool TryGetAuthErrorMessage(ServerConnector.AuthResult result, out string message, out string logMessage)
    {
        var address = _resolvedHost.GetDevice().GetAddress().Address;

        if (result is ServerConnector.AuthResult.ConnectionDropped)
        {
            message = string.Format(LocalizationResources_DeviceConnection.LocalConnectionFailed_ConnectionDropped, address);
            logMessage = StringDecoder.GetString(1375957823) + address + StringDecoder.GetString(1375957973);
            return true;
        }

        if (result is ServerConnector.AuthResult.TimedOut)
        {
            message = string.Format(LocalizationResources_DeviceConnection.LocalConnectionFailed_ConnectionTimedOut, address);
            logMessage = StringDecoder.GetString(1375957823) + address + StringDecoder.GetString(1375957995);
            return true;
        }

        if (result is ServerConnector.AuthResult.LoginFailed)
        {
            message = string.Format(LocalizationResources_DeviceConnection.LocalConnectionFailed_LoginFailed, address);
            logMessage = StringDecoder.GetString(1375957890) + address + StringDecoder.GetString(1375957914);
            return true;
        }

        if (result is ServerConnector.AuthResult.VersionMismatch)
        {
            message = string.Format(LocalizationResources_DeviceConnection.LocalConnectionFailed_ProtocolVersionMismatch, address);
            logMessage = StringDecoder.GetString(1375957923) + address + StringDecoder.GetString(1375957936);
            return true;
        }

        if (result is ServerConnector.AuthResult.TooManyAttempts)
        {
            message = string.Format(LocalizationResources_DeviceConnection.LocalConnectionFailed_TooManyAttempts, address);
            logMessage = StringDecoder.GetString(1375957923) + address + StringDecoder.GetString(1375957512);
            return true;
        }

        message = null;
        logMessage = null;
        return false;
    }

    /// <summary>
    /// Removing before adding replaces an entry the store considers matching instead of storing a
    /// second one; the store is then written.
    /// </summary>
    private void SaveCredential(ConnectionCredential credential)
    {
        _configStore.RemoveCredential(credential);
        _configStore.AddCredential(credential);
        _configStore.Save();
    }

    /// <summary>
    /// Used when a host was kept from an earlier run: failures go only to the Serilog logger, and
    /// the title and localized message are dropped.
    /// </summary>
    private sealed class LoggingReporter : IConnectionReporter
    {
        public bool IsInteractive => true;

        public ConnectionPhase GetInitialState()
        {
            return ConnectionPhase.Resolving;
        }

        public ConnectionPhase GetCompletedState()
        {
            return ConnectionPhase.Aborted;
        }

        public Task ReportErrorAsync(string title, string message, string logMessage)
        {
            Log.Logger.Error(logMessage);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Used for fresh runs: failures go out through SendAsync as error messages with the localized
    /// text and title, and the log text is ignored.
    /// </summary>
    private sealed class HeadlessReporter : IConnectionReporter
    {
        private readonly IConnectionFactory _connectionFactory;

        public HeadlessReporter(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public bool IsInteractive => false;

        public ConnectionPhase GetInitialState()
        {
            return ConnectionPhase.ReadingHeader;
        }

        public ConnectionPhase GetCompletedState()
        {
            // Going back to ReadingHeader after a failure keeps a headless run waiting for the
            // next endpoint record instead of ending.
            return ConnectionPhase.ReadingHeader;
        }

        public async Task ReportErrorAsync(string title, string message, string logMessage)
        {
            await _connectionFactory.SendAsync(message, title, MessageKind.Error);
        }
    }

    /// <summary>
    /// Per-run mutable state for RunAsync: the current phase, the active client, and the
    /// certificate and validation awaiting a decision.
    /// </summary>
    private sealed class ConnectionContext
    {
        private readonly bool _interactive;
        private ConnectionPhase _state;
        private ServerConnector _client;
        private X509Certificate2 _certificate;
        private StatusSnapshot _validation;

        public ConnectionContext(IConnectionReporter reporter)
        {
            _interactive = reporter.IsInteractive;
            // The reporter fixes the starting phase, so the context is ready to step as soon as it
            // is built.
            SetState(reporter.GetInitialState());
        }

        public bool GetInteractive()
        {
            return _interactive;
        }

        public ConnectionPhase GetState()
        {
            return _state;
        }

        public void SetState(ConnectionPhase state)
        {
            _state = state;
        }

        public ServerConnector GetClient()
        {
            return _client;
        }

        public void SetClient(ServerConnector client)
        {
            _client = client;
        }

        public X509Certificate2 GetCertificate()
        {
            return _certificate;
        }

        public void SetCertificate(X509Certificate2 certificate)
        {
            _certificate = certificate;
        }

        public StatusSnapshot GetValidation()
        {
            return _validation;
        }

        public void SetValidation(StatusSnapshot validation)
        {
            _validation = validation;
        }

        /// <summary>
        /// Disconnects a present client, does nothing when none is set, and clears the slot so the
        /// next Connecting pass creates a new one.
        /// </summary>
        public void ReleaseClient()
        {
            GetClient()?.Disconnect();
            SetClient(null);
        }
    }

    /// <summary>
    /// Result of ResolveAddressAsync: either the device paired with its address, or a marker for a
    /// failed lookup.
    /// </summary>
    internal abstract record ConnectionResult
    {
        public sealed record ResolvedHost : ConnectionResult
        {
            private RecordBase.EndpointRecord _device;

            public ResolvedHost(RecordBase.EndpointRecord device, IPAddress ipAddress)
            {
                _device = device;
                IPAddress = ipAddress;
            }

            public IPAddress IPAddress { get; init; }

            public RecordBase.EndpointRecord GetDevice()
            {
                return _device;
            }

            public void SetDevice(RecordBase.EndpointRecord device)
            {
                _device = device;
            }

            /// <summary>
            /// Returns the pair given to the constructor, unless SetDevice replaced the device.
            /// </summary>
            public void DeconstructDevice(out RecordBase.EndpointRecord device, out IPAddress ipAddress)
            {
                device = GetDevice();
                ipAddress = IPAddress;
            }
        }

        public sealed record UnresolvedHost : ConnectionResult;
    }

    /// <summary>
    /// What RunAsync returns: stopped, aborted, or connected with the session's details.
    /// </summary>
    internal abstract record ConnectionOutcome
    {
        internal sealed record StoppedOutcome : ConnectionOutcome;

        internal sealed record AbortedOutcome : ConnectionOutcome;

        /// <summary>
        /// Carries the host text, port, resolved address, the session profile from the login result
        /// and the chat participants that result reported.
        /// </summary>
        internal sealed record ConnectedSession : ConnectionOutcome
        {
            private string _host;
            private IPAddress _address;
            private ClientEndpoint _profile;

            public ConnectedSession(
                string host,
                int port,
                IPAddress address,
                ClientEndpoint profile,
                IReadOnlyCollection<string> chatParticipants)
            {
                _host = host;
                Port = port;
                _address = address;
                _profile = profile;
                ChatParticipants = chatParticipants;
            }

            public int Port { get; init; }

            public IReadOnlyCollection<string> ChatParticipants { get; init; }

            public string GetHost()
            {
                return _host;
            }

            public void SetHost(string host)
            {
                _host = host;
            }

            public IPAddress GetAddress()
            {
                return _address;
            }

            public void SetAddress(IPAddress address)
            {
                _address = address;
            }

            public ClientEndpoint GetProfile()
            {
                return _profile;
            }

            public void SetProfile(ClientEndpoint profile)
            {
                _profile = profile;
            }

            /// <summary>
            /// Unpacks all five values in constructor order.
            /// </summary>
            public void DeconstructSession(
                out string host,
                out int port,
                out IPAddress address,
                out ClientEndpoint profile,
                out IReadOnlyCollection<string> chatParticipants)
            {
                host = GetHost();
                port = Port;
                address = GetAddress();
                profile = GetProfile();
                chatParticipants = ChatParticipants;
            }
        }
    }

    /// <summary>
    /// Session profile returned by a successful login; GetId returns the local port and GetFeatures
    /// the remote port, as given to the constructor.
    /// </summary>
    internal sealed record ClientEndpoint
    {
        private Metadata2 _user;
        private FrameReceiver _server;
        private int _localPort;
        private int _remotePort;

        public ClientEndpoint(Metadata2 user, FrameReceiver server, int localPort, int remotePort)
        {
            _user = user;
            _server = server;
            _localPort = localPort;
            _remotePort = remotePort;
        }

        public Metadata2 GetName()
        {
            return _user;
        }

        public void SetUser(Metadata2 user)
        {
            _user = user;
        }

        public FrameReceiver GetChannel()
        {
            return _server;
        }

        public void SetServer(FrameReceiver server)
        {
            _server = server;
        }

        public int GetId()
        {
            return _localPort;
        }

        public void SetLocalPort(int localPort)
        {
            _localPort = localPort;
        }

        public int GetFeatures()
        {
            return _remotePort;
        }

        public void SetRemotePort(int remotePort)
        {
            _remotePort = remotePort;
        }

        public void DeconstructEndpoint(out Metadata2 user, out FrameReceiver server, out int localPort, out int remotePort)
        {
            user = GetName();
            server = GetChannel();
            localPort = GetId();
            remotePort = GetFeatures();
        }
    }
}
