/*
 * This view model runs a sign-in page and its connect command, which either signs out, starts an
 * external identity-provider session, or requests a token with credentials and hands any token to
 * the settings manager's SignIn. Two pairs of flags, email versus username and external versus
 * internal, are kept as complements by their setters, and ApplyLoginMode sets both pairs together
 * on the UI thread. Background work runs through Task.Run, and property changes are posted back
 * through the main host's dispatcher. In the external flow, Validate finds an identity provider; a
 * null provider switches to internal auth, and otherwise a LoginSession's status and completion
 * handlers show and close a SessionDialog and try to connect to the device. A nested watcher,
 * registered as the manager's SessionObserver, reacts to connect and disconnect by raising
 * notifications, refreshing account details and resetting internal mode.
 */
using System;
using System.ComponentModel;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Configurator;
using AppContext = Configurator.AppContext;
using LegacyRouterConfigurator.APIClient;
using LegacyRouterConfigurator.Login;

internal sealed partial class LoginViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Only the constructor assigns this flag, and it has a private setter that raises no change
    /// notification.
    /// </summary>
    private bool _IsAuthenticationPageConfigurationLoaded;
    private readonly SettingsViewModel _Manager;
    private bool _LoginByEmail;
    private bool _LoginByUsername;
    private bool _UseExternalAuth;
    private bool _UseInternalAuth;
    private string _ErrorMessage;
    private bool _ShowAuthenticatingMessage;
    private RelayCommand _ConnectCommand;
    /// <summary>
    /// Holds the last mode passed to ApplyLoginMode; ReportLoginMode publishes it and
    /// ResetInternalLoginMode reads it.
    /// </summary>
    private LoginMode _LoginMode;
    private readonly IApiClient _ApiClient;
    private LoginSession _Session;
    private SessionDialog _SessionDialog;
    /// <summary>
    /// Volatile because the completion and cancel handlers set it off the UI thread, while
    /// ShowSessionDialog reads it on the UI thread.
    /// </summary>
    private volatile bool _SessionEnded;

    public event PropertyChangedEventHandler PropertyChanged;

    public LoginViewModel(SettingsViewModel manager)
    {
        _Manager = manager;
        // The watcher is registered before the API client is fetched, so the manager can call back
        // into this instance from here on.
        Manager.SessionObserver = new ContentSourceWatcher(this);
        _ApiClient = manager.GetApiClient();

        // Default to not having the connection context loaded at all.
        IsAuthenticationPageConfigurationLoaded = false;
    }

    public bool IsAuthenticationPageConfigurationLoaded
    {
        get => _IsAuthenticationPageConfigurationLoaded;
        private set => _IsAuthenticationPageConfigurationLoaded = value;
    }

    public SettingsViewModel Manager => _Manager;

    public bool LoginByEmail
    {
        get => _LoginByEmail;
        // Setting one identifier flag assigns the opposite value to the other, and the recursion
        // stops once a setter sees no change. Example: email false and username true, set email
        // true; email notifies, username becomes false and notifies, then assigns email true,
        // which is unchanged. Both start false, so the first assignment of either flag leaves the
        // other false.
        private set
        {
            if (_LoginByEmail != value)
            {
                _LoginByEmail = value;
                OnPropertyChanged(nameof(LoginByEmail));
                LoginByUsername = !_LoginByEmail;
            }
        }
    }

    public bool LoginByUsername
    {
        get => _LoginByUsername;
        private set
        {
            if (_LoginByUsername != value)
            {
                _LoginByUsername = value;
                OnPropertyChanged(nameof(LoginByUsername));
                LoginByEmail = !_LoginByUsername;
            }
        }
    }

    public bool UseExternalAuth
    {
        get => _UseExternalAuth;
        // Raises UseInternalAuth before that field changes, and the assignment that follows raises
        // it again when the internal value actually flips.
        set
        {
            if (_UseExternalAuth != value)
            {
                _UseExternalAuth = value;
                OnPropertyChanged(nameof(UseExternalAuth));
                OnPropertyChanged(nameof(UseInternalAuth));
                UseInternalAuth = !_UseExternalAuth;
            }
        }
    }

    public bool UseInternalAuth
    {
        get => _UseInternalAuth;
        set
        {
            if (_UseInternalAuth != value)
            {
                _UseInternalAuth = value;
                OnPropertyChanged(nameof(UseInternalAuth));
                UseExternalAuth = !_UseInternalAuth;
            }
        }
    }

    public string ErrorMessage
    {
        get => _ErrorMessage;
        set
        {
            if (_ErrorMessage != value)
            {
                _ErrorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
                OnPropertyChanged(nameof(ShowErrorMessage));
            }
        }
    }

    /// <summary>
    /// The authenticating message takes precedence: with error text "x" and
    /// ShowAuthenticatingMessage true this is false, and it becomes true once authentication ends.
    /// </summary>
    public bool ShowErrorMessage => !ShowAuthenticatingMessage && !string.IsNullOrEmpty(_ErrorMessage);

    public bool ShowAuthenticatingMessage
    {
        get => _ShowAuthenticatingMessage;
        set
        {
            if (_ShowAuthenticatingMessage != value)
            {
                _ShowAuthenticatingMessage = value;
                OnPropertyChanged(nameof(ShowAuthenticatingMessage));
                OnPropertyChanged(nameof(ShowErrorMessage));
            }
        }
    }

    public string ConnectionCommandText
    {
        // Signed-in state is checked first, so "Disconnect" shows whatever the auth mode;
        // otherwise external auth shows "Connect" and internal shows "Login".
        get
        {
            if (_Manager.SignedIn)
            {
                return "Disconnect";
            }
            if (UseExternalAuth)
            {
                return "Connect";
            }
            return "Login";
        }
    }

    public string ConnectionStatus => _Manager.SignedIn ? "Connected" : "Disconnected";

    /// <summary>
    /// Created on first access and always executable; DoConnectCommand decides what the click does
    /// from the current state.
    /// </summary>
    public ICommand ConnectCommand => _ConnectCommand ?? (_ConnectCommand = new RelayCommand(DoConnectCommand, _ => true));

    private void ConnectCommandAuthenticationStart()
    {
        // Runs the external sign-in off the UI thread; the returned task is not awaited, so
        // a failure inside it is logged and reported by the continuation.
        Task.Run(new Func<Task>(DoConnectCommandAuthenticationStartAsync)).ContinueWith(t =>
        {
            // OnlyOnFaulted means this runs only for failed tasks, so t.Exception is present here;
            // ValidationCode.None falls to the generic error text.
            Log.Error(t.Exception.ToString());
            SafeUIThreadInvokeBeginInvoke(() =>
            {
                ShowAuthenticatingMessage = false;
                ErrorMessage = GetErrorMessage(ValidationCode.None);
            });
        }, TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Status changes open the session dialog on the UI thread, except during refresh-token grants,
    /// which run without showing anything.
    /// </summary>
    private void OnLoginProcessStateChanged(object sender, SessionStatusArgs state)
    {
        // Nothing is shown to the user while a refresh token is being used.
        if (state.GetGrantType() == GrantType.ByRefreshToken)
        {
            return;
        }

        SafeUIThreadInvokeBeginInvoke(ShowSessionDialog);
    }

    private void DetachSessionHandlers()
    {
        // Set before the handlers are removed so a ShowSessionDialog call still queued on the
        // dispatcher returns without opening a dialog.
        _SessionEnded = true;
        _Session.RemoveStatusHandler(OnLoginProcessStateChanged);
        _Session.RemoveCompletedHandler(OnLoginProcessResultDataChanged);
    }

    /// <summary>
    /// Completion handler for the external session: it detaches first, then closes the dialog
    /// synchronously on the UI thread before acting on the outcome.
    /// </summary>
    private void OnLoginProcessResultDataChanged(object sender, OperationEventArgs newResultData)
    {
        DetachSessionHandlers();

        AppContext.MainHost.Dispatcher.Invoke(() =>
        {
            AppContext.MainHost.BringToFront();
            if (_SessionDialog != null)
            {
                // The cancel handler is cleared before Close, so this dialog no longer reaches the
                // handler that ShowSessionDialog attached.
                _SessionDialog.CancelRequested = null;
                _SessionDialog.Close();
                _SessionDialog = null;
            }
        });

        try
        {
            switch (newResultData.GetOutcome())
            {
                // The user cancelled the sign-in process; nothing to do.
                case OperationEventArgs.Outcome.Cancelled:
                    Log.Debug("OIDC Login Cancelled; " + newResultData.GetMessage());
                    return;

                // There was an error trying to connect to the device using external credentials.
                case OperationEventArgs.Outcome.Failed:
                    SafeUIThreadInvokeBeginInvoke(() =>
                        AppContext.MainHost.ShowMessage("Login Fail" + newResultData.GetMessage(),
                            MessageBoxImage.Error)
                    );
                    return;

                case OperationEventArgs.Outcome.Succeeded:
                    FailureReason failureReason;
                    // A null result or empty token counts as failure, and failureReason chooses
                    // which message GetErrorMessage shows.
                    JwtToken oidc_login = TryConnectToDevice(newResultData.GetDetail(),
                        newResultData.GetSource(), newResultData.GetCorrelationId(), out failureReason, null);
                    if (oidc_login == null || string.IsNullOrEmpty(oidc_login.Token))
                    {
                        Log.Error("OIDC Authentication result was unexpected.  "
                                  + "Please check the domain name.");

                        SafeUIThreadInvokeBeginInvoke(() =>
                            {
                                // Update the UI but show that the user cannot login.
                                ErrorMessage = GetErrorMessage(failureReason);
                            }
                        );
                        return;
                    }

                    // We do have a valid device token now so store it off to sign the user in.
                    ConnectToDeviceApplyJwtToken(oidc_login);
                    break;

                default:
                    // An unknown outcome throws, but the finally block below still clears the
                    // authenticating message.
                    throw new ArgumentOutOfRangeException(
                        string.Format("{0} does not handle the scenario {1}", nameof(OnLoginProcessResultDataChanged),
                            newResultData.GetOutcome().ToString()));
            }
        }
        finally
        {
            // Runs for every outcome, including the early returns and the thrown exception.
            SafeUIThreadInvokeBeginInvoke(() =>
                {
                    // Make sure to clear out the status message as we are done and we don't need it anymore.
                    ShowAuthenticatingMessage = false;
                }
            );
        }
    }

    /// <summary>
    /// Runs the credential login on the thread pool. The first call passes null; when the service
    /// answers VerificationCodeRequired, the user is prompted and StartLogin recurses with the
    /// entered code as a new task. Example: a null code gives an empty token and
    /// VerificationCodeRequired, then "123456" is entered and a second attempt sends it. Any other
    /// empty-token code shows its message.
    /// </summary>
    private void StartLogin(string verificationCode)
    {
        Task.Run(() =>
        {
            ValidationCode code = ValidationCode.None;
            string token = LoginByEmail
                ? LoginWithEmail(Manager.Domain, Manager.EMail, Manager.UserPassword, verificationCode, out code)
                : LoginWithUsername(Manager.Domain, Manager.UserName, Manager.UserPassword, verificationCode, out code);
            if (string.IsNullOrEmpty(token))
            {
                if (code != ValidationCode.VerificationCodeRequired)
                {
                    Log.Error(StringLookup.Get(452199850));
                    SafeUIThreadInvokeBeginInvoke(() => ErrorMessage = GetErrorMessage(code));
                    return;
                }

                string enteredCode;
                if (!PromptForVerificationCode(out enteredCode))
                {
                    // Cancelling or leaving the prompt empty clears the stored password and ends
                    // the attempt without an error message.
                    Manager.UserPassword = string.Empty;
                    return;
                }
                StartLogin(enteredCode);
                return;
            }

            ConnectToDeviceApplyJwtToken(new JwtToken(token));
        });
    }

    private void ConnectToDeviceApplyJwtToken(JwtToken oidcLogin)
    {
        // Whitespace-only tokens are rejected as well as empty ones, so Manager.SignIn only
        // receives a token with content.
        if (string.IsNullOrWhiteSpace(oidcLogin.Token))
        {
            Log.Error("OIDC Authentication result was unexpected.  " +
                      "Please check the domain name.");
            return;
        }

        Manager.SignIn(oidcLogin);
    }

    /// <summary>
    /// Called from the watcher after a connection; a null response leaves Domain, UserName and
    /// EMail unchanged.
    /// </summary>
    private void UpdateAccountContext()
    {
        // Build up the request to the router for information about who is logging in.
        UserInfoClient helper = new UserInfoClient(_ApiClient);
        UserInfoResponse info = helper.GetUserAccountContext();
        if (info == null)
        {
            // Signal that we have no context returned.
            return;
        }

        // Update the information that the user shows us right now.
        Manager.Domain = info.Domain;
        Manager.UserName = info.Username;
        Manager.EMail = info.Email;
    }

    private void SignOutFromDevice()
    {
        Manager.SignOut();
    }

    private bool PromptForVerificationCode(out string code)
    {
        // Dispatcher.Invoke blocks the calling background thread until the modal window closes; a
        // null FinalResult counts as false, and empty text counts as no code.
        string userSuppliedCode =
            AppContext.MainHost.Dispatcher.Invoke(
                () =>
                {
                    VerificationCodeWindow window = new VerificationCodeWindow();
                    window.ShowDialog();
                    return window.FinalResult.GetValueOrDefault() ? window.CodeTextBox.Text : null;
                });
        code = userSuppliedCode;
        return !string.IsNullOrEmpty(userSuppliedCode);
    }

    /// <summary>
    /// Posts the action without waiting and discards the returned operation, so callers continue at
    /// once; posts at the same priority run in the order they were queued.
    /// </summary>
    private void SafeUIThreadInvokeBeginInvoke(Action action)
    {
        Dispatcher dispatcher = AppContext.MainHost.Dispatcher;
        Action operation = action;
        DispatcherOperation dispatcherOperation = dispatcher.BeginInvoke(operation);
    }

    /// <summary>
    /// Checks run in order (domain, then email or username by mode), and the first failure returns
    /// error text with no provider. Otherwise both values are URL-escaped into the provider
    /// address, and the fetched provider may be null, which callers treat as internal auth.
    /// </summary>
    private LoginValidation Validate()
    {
        if (string.IsNullOrEmpty(Manager.Domain))
        {
            return new LoginValidation(StringLookup.Get(452200432), null);
        }
        if (LoginByEmail && !IsValidEmail(Manager.EMail))
        {
            return new LoginValidation(StringLookup.Get(452200211), null);
        }
        if (LoginByUsername && string.IsNullOrEmpty(Manager.UserName))
        {
            return new LoginValidation(StringLookup.Get(452200255), null);
        }

        string providerUrl = StringLookup.Get(452200285) + Uri.EscapeDataString(Manager.Domain) + StringLookup.Get(452198599)
            + (LoginByUsername
                ? StringLookup.Get(452200312) + Uri.EscapeDataString(Manager.UserName)
                : StringLookup.Get(452200303) + Uri.EscapeDataString(Manager.EMail));
        return new LoginValidation(null, FetchIdentityProvider(providerUrl));
    }

    private bool IsValidEmail(string email)
    {
        try
        {
            MailAddress address = new MailAddress(email);
            return address.Address == email;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Both overloads fall back to the same generic message for values they do not map.
    /// </summary>
    private string GetErrorMessage(FailureReason reason)
    {
        if (reason == FailureReason.InvalidCredentials)
        {
            return StringLookup.Get(452200072);
        }
        if (reason == FailureReason.AccessDenied)
        {
            return StringLookup.Get(452200095);
        }
        return StringLookup.Get(452200121);
    }

    private string GetErrorMessage(ValidationCode code)
    {
        switch (code)
        {
            case ValidationCode.InvalidCredentials:
                return StringLookup.Get(452200072);
            case ValidationCode.InvalidVerificationCode:
                return StringLookup.Get(452200141);
            case ValidationCode.VerificationCodeRequired:
                return StringLookup.Get(452200150);
            case ValidationCode.AccountLocked:
                return StringLookup.Get(452200165);
            case ValidationCode.PasswordExpired:
                return StringLookup.Get(452199936);
            case ValidationCode.ServiceUnavailable:
                return StringLookup.Get(452199975);
            default:
                return StringLookup.Get(452200121);
        }
    }

    /// <summary>
    /// Always picks an external mode: true switches the identifier type and false keeps it.
    /// Example: with LoginByEmail true, true gives UsernameExternal and false gives EmailExternal.
    /// </summary>
    public void SwitchLoginMode(bool toggleIdentifier)
    {
        LoginMode mode;
        if (toggleIdentifier)
        {
            mode = LoginByEmail ? LoginMode.UsernameExternal : LoginMode.EmailExternal;
        }
        else
        {
            mode = LoginByEmail ? LoginMode.EmailExternal : LoginMode.UsernameExternal;
        }
        ApplyLoginMode(mode);
    }

    private void SwitchToInternalAuth()
    {
        ApplyLoginMode(LoginByUsername ? LoginMode.UsernameInternal : LoginMode.EmailInternal);
    }

    private void ReportLoginMode()
    {
        // The mode is published as its integer value.
        Notifier.GetInstance().Publish(StringLookup.Get(452200002),
            string.Format(StringLookup.Get(452200043), (int)_LoginMode));
    }

    private void ResetInternalLoginMode()
    {
        // Only internal modes are reset; SwitchLoginMode(false) moves to the external mode with
        // the same identifier type.
        if (_LoginMode == LoginMode.UsernameInternal || _LoginMode == LoginMode.EmailInternal)
        {
            SwitchLoginMode(false);
        }
    }

    private void ApplyLoginMode(LoginMode mode)
    {
        // Runs synchronously on the UI thread, so callers on background threads wait until the
        // flags, link text and content source are updated.
        AppContext.MainHost.Dispatcher.Invoke(() =>
        {
            switch (mode)
            {
                case LoginMode.EmailExternal:
                    LoginByEmail = true;
                    UseExternalAuth = true;
                    AppContext.MainHost.LoginLink.DisplayName = string.Empty;
                    AppContext.MainHost.ContentSource = AppContext.MainHost.ExternalLoginLink.Source;
                    break;
                case LoginMode.EmailInternal:
                    LoginByEmail = true;
                    UseInternalAuth = true;
                    AppContext.MainHost.LoginLink.DisplayName = StringLookup.Get(452199899);
                    AppContext.MainHost.ContentSource = AppContext.MainHost.LoginLink.Source;
                    break;
                case LoginMode.UsernameExternal:
                    LoginByUsername = true;
                    UseExternalAuth = true;
                    AppContext.MainHost.LoginLink.DisplayName = string.Empty;
                    AppContext.MainHost.ContentSource = AppContext.MainHost.ExternalLoginLink.Source;
                    break;
                case LoginMode.UsernameInternal:
                    LoginByUsername = true;
                    UseInternalAuth = true;
                    AppContext.MainHost.LoginLink.DisplayName = StringLookup.Get(452199899);
                    AppContext.MainHost.ContentSource = AppContext.MainHost.LoginLink.Source;
                    break;
            }

            // Also reached for a value that matches no case: the flags and page stay as they were,
            // but the mode is still recorded and the error and password cleared.
            _LoginMode = mode;
            ErrorMessage = string.Empty;
            Manager.UserPassword = string.Empty;
        });
    }

    private void StartValidation()
    {
        // Validation calls the provider lookup, so it runs off the UI thread.
        Task.Run(new Action(ValidateLoginSettings));
    }

    private string LoginWithUsername(string domain, string userName, string password, string verificationCode, out ValidationCode code)
    {
        // Both login helpers add the same fifth lookup value; RequestToken returns the token, or
        // an empty value with the reason in code.
        UsernameCredentials<string, string, string, string, string> credentials =
            new UsernameCredentials<string, string, string, string, string>(domain, userName, password, verificationCode, StringLookup.Get(452213201));
        return RequestToken(credentials, out code);
    }

    private string LoginWithEmail(string domain, string email, string password, string verificationCode, out ValidationCode code)
    {
        EmailCredentials<string, string, string, string, string> credentials =
            new EmailCredentials<string, string, string, string, string>(domain, email, password, verificationCode, StringLookup.Get(452213201));
        return RequestToken(credentials, out code);
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void DoConnectCommand(object parameter)
    {
        // When signed in, the command only signs out; none of the steps below run.
        if (Manager.SignedIn)
        {
            SignOutFromDevice();
            return;
        }

        ErrorMessage = string.Empty;
        // Clears the identifier not in use so only the active one stays stored.
        if (LoginByEmail)
        {
            Manager.UserName = string.Empty;
        }
        else
        {
            Manager.EMail = string.Empty;
        }

        if (UseExternalAuth)
        {
            ConnectCommandAuthenticationStart();
            return;
        }

        StartLogin(null);
    }

    /// <summary>
    /// Runs on the thread pool, started by ConnectCommandAuthenticationStart. It validates, falls
    /// back to internal auth when no provider is found, and otherwise runs an interactive session
    /// whose completion handler finishes the sign-in.
    /// </summary>
    private async Task DoConnectCommandAuthenticationStartAsync()
    {
        SafeUIThreadInvokeBeginInvoke(() => ErrorMessage = string.Empty);

        LoginValidation validation = Validate();
        if (!string.IsNullOrEmpty(validation.GetErrorText()))
        {
            SafeUIThreadInvokeBeginInvoke(() => ErrorMessage = validation.GetErrorText());
            return;
        }

        if (validation.GetIdentityProvider() == null)
        {
            SwitchToInternalAuth();
            return;
        }

        _Session = new LoginSession(
            new LoginRequest(validation.GetIdentityProvider(), LoginByEmail ? Manager.EMail : null),
            SessionPrompt.Interactive, AppContext.MainHost, new ClientOptions(), null);
        // Reset before the handlers are attached so status changes from this session can open the
        // dialog again.
        _SessionEnded = false;
        _Session.AddStatusHandler(OnLoginProcessStateChanged);
        _Session.AddCompletedHandler(OnLoginProcessResultDataChanged);
        SafeUIThreadInvokeBeginInvoke(() => ShowAuthenticatingMessage = true);

        await _Session.RunAsync();

        // Also clears the message if the session ends without reaching the completion handler's
        // finally block.
        SafeUIThreadInvokeBeginInvoke(() => ShowAuthenticatingMessage = false);
    }

    private void ShowSessionDialog()
    {
        // Prevents a second dialog for repeated status changes and blocks one after the session
        // has ended.
        if (_SessionDialog != null || _SessionEnded)
        {
            return;
        }
        _SessionDialog = new SessionDialog();
        // Cancelling clears the status message, cancels the session and detaches the handlers,
        // which also marks the session ended.
        _SessionDialog.CancelRequested += () =>
        {
            SafeUIThreadInvokeBeginInvoke(() => ShowAuthenticatingMessage = false);
            _Session?.Cancel();
            DetachSessionHandlers();
        };
        // ShowDialog is modal, so the field is cleared only after the dialog closes, whether by
        // the user or by the completion handler.
        _SessionDialog.ShowDialog();
        _SessionDialog = null;
    }

    /// <summary>
    /// Uses the same checks as the external connect flow without starting a session: errors are
    /// shown, and a null provider switches to internal auth at Background priority.
    /// </summary>
    private void ValidateLoginSettings()
    {
        LoginValidation validation = Validate();
        if (!string.IsNullOrEmpty(validation.GetErrorText()))
        {
            SafeUIThreadInvokeBeginInvoke(() => ErrorMessage = validation.GetErrorText());
            return;
        }

        if (validation.GetIdentityProvider() == null)
        {
            AppContext.MainHost.Dispatcher.BeginInvoke(new Action(SwitchToInternalAuth), DispatcherPriority.Background);
        }
    }

    /// <summary>
    /// Lets the manager report connect and disconnect events back to the owning view model.
    /// </summary>
    private sealed class ContentSourceWatcher : IConnection
    {
        private readonly LoginViewModel _Owner;

        public ContentSourceWatcher(LoginViewModel owner)
        {
            _Owner = owner;
        }

        /// <summary>
        /// Raises two lookup-named property notifications, publishes the mode, reloads account
        /// details before logging them, and then runs any pending deferred action.
        /// </summary>
        public void Connect()
        {
            _Owner.OnPropertyChanged(StringLookup.Get(452199912));
            _Owner.OnPropertyChanged(StringLookup.Get(452199923));
            _Owner.ReportLoginMode();
            _Owner.UpdateAccountContext();
            Log.Info(StringLookup.Get(452199711) + _Owner.Manager.UserName + StringLookup.Get(452199730)
                     + _Owner.Manager.Domain + StringLookup.Get(452204756));
            if (AppContext.DeferredAction.IsPending())
            {
                AppContext.DeferredAction.Run();
            }
        }

        public void Disconnect()
        {
            _Owner.OnPropertyChanged(StringLookup.Get(452199912));
            _Owner.OnPropertyChanged(StringLookup.Get(452199923));
            // The content source check is posted to the dispatcher rather than run inside
            // Disconnect.
            AppContext.MainHost.Dispatcher.BeginInvoke(new Action(CheckContentSource));
        }

        private void CheckContentSource()
        {
            // When the current page address contains the looked-up text, internal mode is reset to
            // the external mode for the same identifier type.
            if (AppContext.MainHost.ContentSource.ToString().Contains(StringLookup.Get(452199750)))
            {
                Log.Info(StringLookup.Get(452199786));
                _Owner.ResetInternalLoginMode();
            }
        }
    }

    /// <summary>
    /// Result of Validate: non-empty error text means failure; no error with a null provider means
    /// internal auth; otherwise the provider drives the external session.
    /// </summary>
    private struct LoginValidation
    {
        private string m_ErrorText;
        private IdentityProviderInfo m_IdentityProvider;

        public LoginValidation(string errorText, IdentityProviderInfo identityProvider)
        {
            m_ErrorText = errorText;
            m_IdentityProvider = identityProvider;
        }

        public string GetErrorText()
        {
            return m_ErrorText;
        }

        public IdentityProviderInfo GetIdentityProvider()
        {
            return m_IdentityProvider;
        }
    }
}
