/*
 * Holds the sign-in, server and proxy settings behind a settings view. It loads each value from
 * the Notifier store at construction, and most setters write the new value back. The server choice
 * and WebApiUrl are coupled: picking the public option forces the default URL, and any change to a
 * non-blank URL is persisted, passed to the API client and followed by a sign-out. Sign-in stores
 * a JWT and arms a timer that re-arms until the expiry passes, then signs out and offers to sign
 * in again. GetApiClient lazily creates the single client that receives these login events.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using LegacyRouterConfigurator.Login;
using LocalizationResources;
using System.Security;
using System.Timers;

namespace Configurator
{
    internal sealed class SettingsViewModel : INotifyPropertyChanged
    {
        private string _email;
        private string _username;
        private string _domain;
        private string _password;
        private bool _signedIn;
        private ObservableCollection<DirectoryFolder> _directoryModel;
        /// <summary>
        /// Set only by SignOutSilently and never cleared in this class; other code reads it to
        /// learn that a silent sign-out was requested.
        /// </summary>
        public bool signOutRequested = false;
        private List<ProxyTypeEntry> _proxyTypes;

        private string _webApiURL;
        private string _proxyAddress;
        private string _proxyUsername;
        private string _proxyPassword;
        private ServerOption _serverOption;
        private ProxyMode _proxyType = ProxyMode.None;
        private int _proxyPort;
        /// <summary>
        /// Resource-supplied URL of the public server; a stored URL is classed as public or private
        /// by comparing it with this value.
        /// </summary>
        private static readonly string DefaultServerUrl = AppResources.WebApiURL;

        /// <summary>
        /// Display labels for the two server choices, exposed through ServerOptions.
        /// </summary>
        private Dictionary<ServerOption, string> _serverOptions = new Dictionary<ServerOption, string> {
            { ServerOption.PublicServerOptionType, "Public" },
            { ServerOption.PrivateServerOptionType, "Private" }
        };

        /// <summary>
        /// Created lazily by GetApiClient and reused afterwards. It stays null until then, so the
        /// ?. calls skip client notifications before the first GetApiClient.
        /// </summary>
        private ILoginObserver _apiClient;
        /// <summary>
        /// Expiry timer armed by StartTokenExpirationTimer and disposed on sign-out.
        /// </summary>
        private Timer _idleTimer;
        private JwtToken _lastValidToken;
        /// <summary>
        /// Optional session hook: SignIn connects it and SignOut disconnects it, but only when it
        /// is set.
        /// </summary>
        public IConnection SessionObserver;

        /// <summary>
        /// Order matters: the server URL loads first. Because the WebApiUrl setter calls
        /// UpdateWebApiUrl, a stored non-blank URL is written back to settings and triggers a
        /// SignOut. With no client or session observer yet, that SignOut only resets the sign-in
        /// state and the password.
        /// </summary>
        public SettingsViewModel()
        {
            LoadWebApiServerSettings();
            LoadSignInSettings();
            LoadProxySettings();
        }

        public string EMail
        {
            get
            {
                return _email;
            }
            set
            {
                // An unchanged value skips both the settings write and the notification. Domain
                // and the proxy setters have no such check and write on every assignment.
                if (_email == value)
                    return;
                _email = value;
                Notifier.GetInstance().SetSetting("EMail", value);
                RaisePropertyChanged("EMail");
            }
        }

        public string UserName
        {
            get
            {
                return _username;
            }
            set
            {
                if (_username == value)
                    return;
                _username = value;
                Notifier.GetInstance().SetSetting("UserName", value);
                RaisePropertyChanged("UserName");
            }
        }

        public string Domain
        {
            get { return _domain; }
            set
            {
                _domain = value;
                Notifier.GetInstance().SetSetting("Domain", value);
                RaisePropertyChanged("Domain");
            }
        }

        public string UserPassword
        {
            get
            {
                return _password;
            }
            set
            {
                // Kept in memory only: unlike the other sign-in fields it is not written to the
                // settings store, and SignOut clears it.
                _password = value;
                RaisePropertyChanged("UserPassword");
            }
        }

        public bool SignedIn
        {
            get
            {
                return _signedIn;
            }
            set
            {
                if (_signedIn == value)
                    return;
                _signedIn = value;
                RaisePropertyChanged("SignedIn");
            }
        }

        public ObservableCollection<DirectoryFolder> DirectoryViewModel
        {
            get
            {
                return _directoryModel;
            }
            set
            {
                _directoryModel = value;
                RaisePropertyChanged("DirectoryViewModel");
            }
        }

        /// <summary>
        /// Constant true; nothing in this class disables the view.
        /// </summary>
        public bool IsUIEnabled
        {
            get
            {
                return true;
            }
        }

        public List<ProxyTypeEntry> proxyTypes
        {
            get => _proxyTypes;
            set => _proxyTypes = value;
        }

        /// <summary>
        /// Built once on first read, with None, HTTP and SOCKS5 entries in that order. If
        /// proxyTypes was first assigned a non-null list, that list is returned as it is.
        /// </summary>
        public List<ProxyTypeEntry> ProxyTypes
        {
            get
            {
                if (proxyTypes == null)
                {
                    proxyTypes = new List<ProxyTypeEntry>();
                    proxyTypes.Add(new ProxyTypeEntry()
                    {
                        ProxyType = ProxyMode.None,
                        ProxyTypeDescription = AppResources.ProxyType_None
                    });
                    proxyTypes.Add(new ProxyTypeEntry()
                    {
                        ProxyType = ProxyMode.HTTP,
                        ProxyTypeDescription = AppResources.ProxyType_HTTP
                    });
                    proxyTypes.Add(new ProxyTypeEntry()
                    {
                        ProxyType = ProxyMode.SOCKS5,
                        ProxyTypeDescription = AppResources.ProxyType_SOCKS5
                    });
                }
                return proxyTypes;
            }
        }

        public ProxyMode ProxyType
        {
            get
            {
                return _proxyType;
            }
            set
            {
                _proxyType = value;
                // Stored as the enum's integer value so LoadProxySettings can read it back as an
                // int. The two extra notifications refresh the properties derived from ProxyType.
                Notifier.GetInstance().SetSetting("ProxyType", ((int)_proxyType).ToString());
                RaisePropertyChanged("ProxyType");
                RaisePropertyChanged("IsManualProxy");
                RaisePropertyChanged("IsProxyAuthenticationSupported");
            }
        }

        public bool IsManualProxy
        {
            get
            {
                return (ProxyType == ProxyMode.HTTP || ProxyType == ProxyMode.SOCKS5);
            }
        }

        /// <summary>
        /// Only HTTP proxies take credentials; SOCKS5 counts as manual but not as authenticated.
        /// </summary>
        public bool IsProxyAuthenticationSupported
        {
            get
            {
                return (ProxyType == ProxyMode.HTTP);
            }
        }

        public string ProxyUserName
        {
            get
            {
                return _proxyUsername;
            }
            set
            {
                _proxyUsername = value;
                Notifier.GetInstance().SetSetting("ProxyUserName", value);
                RaisePropertyChanged("ProxyUserName");
            }
        }

        public string ProxyPassword
        {
            get
            {
                return _proxyPassword;
            }
            set
            {
                _proxyPassword = value;
                Notifier.GetInstance().SetSetting("ProxyPassword", value);
                RaisePropertyChanged("ProxyPassword");
            }
        }

        public string ProxyAddress
        {
            get
            {
                return _proxyAddress;
            }
            set
            {
                _proxyAddress = value;
                Notifier.GetInstance().SetSetting("ProxyAddress", value);
                RaisePropertyChanged("ProxyAddress");
            }
        }

        public int ProxyPort
        {
            get
            {
                return _proxyPort;
            }
            set
            {
                _proxyPort = value;
                Notifier.GetInstance().SetSetting("ProxyPort", value.ToString());
                RaisePropertyChanged("ProxyPort");
            }
        }

        public ServerOption SelectedServerOption
        {
            get { return _serverOption; }
            set
            {
                // The field starts at PublicServerOptionType, so assigning public on a fresh
                // instance returns here without touching WebApiUrl.
                if (_serverOption == value)
                    return;

                _serverOption = value;
                RaisePropertyChanged("ServerOptions");
                RaisePropertyChanged("SelectedServerOption");

                // Public forces the default URL; through WebApiUrl this persists the URL and signs
                // out if it differed. Any other option clears the URL only when it still holds the
                // public default, so a custom private URL survives. The cleared empty value is
                // neither saved nor causes a sign-out, because UpdateWebApiUrl returns on blank
                // input.
                switch (_serverOption)
                {
                    case ServerOption.PublicServerOptionType:
                    {
                        WebApiUrl = DefaultServerUrl;
                        break;
                    }
                    default:
                    {
                        if (WebApiUrl == DefaultServerUrl)
                        {
                            WebApiUrl = string.Empty;
                        }
                        break;
                    }
                }
            }
        }

        public Dictionary<ServerOption, string> ServerOptions => _serverOptions;

        public string WebApiUrl
        {
            get => _webApiURL;
            set
            {
                if (_webApiURL == value)
                    return;
                _webApiURL = value;
                RaisePropertyChanged("WebApiUrl");
                // Runs after the notification, so every real change to a non-blank URL ends in a
                // sign-out.
                UpdateWebApiUrl(value);
            }
        }

        public bool IsServerPrivate => SelectedServerOption == ServerOption.PrivateServerOptionType;

        /// <summary>
        /// Computed from the app data folder on each read; the same path is passed to the API
        /// client when it is created.
        /// </summary>
        public string CertificateDir => Path.Combine(AppPaths.GetAppDataDir(), "Certificate");

        RelayCommand _importCAcommand;
        public RelayCommand ImportCACommand
        {
            get
            {
                // Created once; its can-execute delegate always returns true.
                if (_importCAcommand == null)
                    _importCAcommand = new RelayCommand(_ => ImportCACommandExecute(), _ => true);

                return _importCAcommand;
            }
        }

        private void ImportCACommandExecute()
        {
            string destFilePath;
            OpenFileDialog dlg = new OpenFileDialog
            {
                DefaultExt = ".cert",
                Filter = "Certificate Files (*.cert)|*.cert",
                Multiselect = false,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
            };

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    // The comparison is ordinal and case-sensitive, so a file named cert.CERT
                    // chosen in the dialog is rejected here.
                    if (Path.GetExtension(dlg.FileName) != ".cert")
                    {
                        AppContext.Dialogs.Show("The file selected is not a valid Windows CA Certificate file.",
                                                MessageBoxImage.Error);
                        return;
                    }

                    // Every import targets the same bundle file name inside CertificateDir, and
                    // that path is the tool's destination.
                    var newCaFileName = Path.Combine(CertificateDir, AppContext.CaBundleFilename);
                    destFilePath = newCaFileName;

                    // A true result from the tool takes the already-exists branch; false takes the
                    // imported branch.
                    if (ExternalToolRunner.GetInstance().RunTool(dlg.FileName, destFilePath))
                    {
                        Log.LogWarn("Imported Certificate Authority already exists in ");
                        AppContext.Dialogs.Show("Certificate Authority Already Exists",
                                                MessageBoxImage.Information);
                    }
                    else
                    {
                        Log.LogError("Imported Certificate Authority file failed to match existing CAs. Importing CA file to ");
                        AppContext.Dialogs.Show("Certificate Authority Imported Successfully",
                                                MessageBoxImage.Error);
                    }
                }
                catch (FileNotFoundException fnEx)
                {
                    Log.LogError("Import Certificate Authority failed: " + fnEx.Message);
                    AppContext.Dialogs.Show(fnEx.Message,
                                            MessageBoxImage.Error);
                }
                catch (Exception ex)
                {
                    Log.LogError("Import Certificate Authority failed: " + ex.Message);
                    AppContext.Dialogs.Show("Import Certificate Authority failed",
                                            MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// The token is stored before the timer starts because the timer callback re-reads
        /// _lastValidToken. _apiClient has no null check here, so GetApiClient must have run before
        /// SignIn.
        /// </summary>
        private void UserSignedIn(JwtToken token)
        {
            _lastValidToken = token;
            StartTokenExpirationTimer(token);
            _apiClient.OnLoginSucceeded(token);
        }

        /// <summary>
        /// Clears all token state and notifies the client if one exists; SignOut and
        /// SignOutSilently both use it.
        /// </summary>
        private void UserSignedOut()
        {
            _lastValidToken = null;
            _idleTimer?.Dispose();
            _idleTimer = null;
            _apiClient?.OnLoggedOut();
        }

        /// <summary>
        /// A token without a readable expiry gets no timer and is never expired locally. An expiry
        /// already in the past signs out at once through TokenExpired.
        /// </summary>
        private void StartTokenExpirationTimer(JwtToken token)
        {
            DateTimeOffset? expiration = TokenParser.GetExpirationTime(token);
            if (expiration == null)
            {
                return;
            }

            if (expiration < DateTimeOffset.UtcNow)
            {
                TokenExpired();
                return;
            }

            TimeSpan remainingTime = expiration.Value - DateTimeOffset.UtcNow;
            // System.Timers.Timer intervals cannot exceed int.MaxValue milliseconds, about 24.8
            // days. For example, a token 30 days out (2,592,000,000 ms) gets a 2,147,483,647 ms
            // timer. When that fires, CheckTokenExpiration re-arms with the remaining 5.2 days or
            // so.
            double nextTimeout = Math.Min(int.MaxValue, remainingTime.TotalMilliseconds);
            _idleTimer = new Timer(nextTimeout);
            _idleTimer.Elapsed += CheckTokenExpiration;
            _idleTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Unhooking the handler stops this timer from calling back
        /// again before a fresh timer is built from the stored token.
        /// </summary>
        private void CheckTokenExpiration(object sender, ElapsedEventArgs e)
        {
            _idleTimer.Elapsed -= CheckTokenExpiration;
            StartTokenExpirationTimer(_lastValidToken);
        }

        /// <summary>
        /// Signs out before asking, so the state is already reset whatever the user answers. A true
        /// answer from the dialog runs the sign-in command.
        /// </summary>
        private void TokenExpired()
        {
            SignOut();

            Log.LogWarn(AppResources.Token_Expired);
            if (AppContext.Dialogs.Show(AppResources.Token_Expired, AppResources.Token_Expired_Title,
                                        MessageBoxImage.Exclamation))
            {
                AppContext.SignInCommand.Execute(null);
            }
        }

        /// <summary>
        /// The client and the timer are updated before SignedIn flips and the session connects.
        /// </summary>
        public void SignIn(JwtToken token)
        {
            UserSignedIn(token);

            SignedIn = true;
            SessionObserver?.Connect();
        }

        public void SignOut()
        {
            UserSignedOut();

            SignedIn = false;
            UserPassword = string.Empty;
            SessionObserver?.Disconnect();
        }

        /// <summary>
        /// Clears the token, the timer and the client login but leaves SignedIn, the password and
        /// the session observer untouched; it only marks signOutRequested.
        /// </summary>
        public void SignOutSilently()
        {
            UserSignedOut();

            signOutRequested = true;
        }

        /// <summary>
        /// The client is built from the URL current at the first call and then cached. Later URL
        /// changes reach it through OnLoginFailed in UpdateWebApiUrl, not through a new instance.
        /// </summary>
        public IApiClient GetApiClient()
        {
            if (_apiClient != null)
            {
                return (IApiClient)_apiClient;
            }

            _apiClient = new ApiClient(CertificateDir, WebApiUrl, new ClientOptions());
            return (IApiClient)_apiClient;
        }

        public void UpdateWebApiUrl(string newWebApiUrl)
        {
            // Blank URLs, such as the empty one set when switching to private, are not saved and
            // do not sign out.
            if (string.IsNullOrWhiteSpace(newWebApiUrl))
            {
                return;
            }

            Notifier.GetInstance().SetSetting("WebApiUrl", newWebApiUrl);
            // The client, if one exists, is told the new URL before the sign-out, which then calls
            // its OnLoggedOut.
            _apiClient?.OnLoginFailed(newWebApiUrl);

            SignOut();
            Log.LogWarn(AppResources.ChangeServerMessage);
        }

        private void LoadWebApiServerSettings()
        {
            WebApiUrl = Notifier.GetInstance().GetSetting("WebApiUrl", DefaultServerUrl);
            // The option is inferred from the URL: only an exact match with the default counts as
            // public, and any other stored URL selects private.
            SelectedServerOption = WebApiUrl == DefaultServerUrl
                                       ? ServerOption.PublicServerOptionType
                                       : ServerOption.PrivateServerOptionType;
        }

        private void LoadSignInSettings()
        {
            Domain = Notifier.GetInstance().GetSetting("Domain", string.Empty);
            UserName = Notifier.GetInstance().GetSetting("UserName", string.Empty);
            EMail = Notifier.GetInstance().GetSetting("EMail", string.Empty);
        }

        private void LoadProxySettings()
        {
            // The stored value is read as an int, with 1 as the fallback, and cast to ProxyMode.
            // Each setter call below writes its value straight back to the store.
            ProxyType = (ProxyMode)Notifier.GetInstance().GetSetting("ProxyType", 1);

            ProxyAddress = Notifier.GetInstance().GetSetting("ProxyAddress", string.Empty);
            ProxyPort = Notifier.GetInstance().GetSetting("ProxyPort", 80);
            ProxyUserName = Notifier.GetInstance().GetSetting("ProxyUserName", string.Empty);
            ProxyPassword = Notifier.GetInstance().GetSetting("ProxyPassword", string.Empty);
            // A stored port of 0 is replaced by 80, and the setter saves that 80.
            if (ProxyPort == 0)
            {
                ProxyPort = 80;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region ProxyTypes

        /// <summary>
        /// The values match the keys of _serverOptions. 0 is also the field's default value, so a
        /// new instance starts as public.
        /// </summary>
        public enum ServerOption
        {
            PublicServerOptionType = 0,
            PrivateServerOptionType = 1
        }

        /// <summary>
        /// Pairs a proxy mode with its localized label for the ProxyTypes list.
        /// </summary>
        internal sealed class ProxyTypeEntry
        {
            public ProxyMode ProxyType { get; set; }

            public string ProxyTypeDescription { get; set; }
        }
        #endregion
    }
}
