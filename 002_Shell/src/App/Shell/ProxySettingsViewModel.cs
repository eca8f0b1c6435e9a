/*
 * View model for a settings screen covering display language, connection port, proxy and
 * certificate import. The constructor reads the stored values from the AppSettings singleton into
 * the observable fields and builds the option lists the view binds to. ApplyConfiguration writes
 * the current values back through SaveSettings and reports success or failure in a message dialog.
 * ImportCA is independent of that state: it copies a chosen .pem file into the certificate folder
 * and reloads the store. AddLegacyPortOptionIfSelected is meant to run after construction, because
 * the initial port list has no entry for Port8888.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalizationResources;
using Microsoft.Win32;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

#nullable enable

namespace App.Shell;

internal sealed partial class ProxySettingsViewModel : ObservableObject
{
	/// <summary>
	/// Pairs a port value with its display text. Equality, hashing and Deconstruct all use both
	/// fields, so two options with the same port but different labels are not equal.
	/// </summary>
	public sealed class ConnectionPortOption : IEquatable<ConnectionPortOption>
	{
		private readonly ConnectionPort value;

		private readonly string displayName;

		public ConnectionPortOption(ConnectionPort Value, string DisplayName)
		{
			this.value = Value;
			this.displayName = DisplayName;
		}

		protected ConnectionPortOption(ConnectionPortOption original)
		{
			this.value = original.value;
			this.displayName = original.displayName;
		}

		protected Type GetOptionType()
		{
			return typeof(ConnectionPortOption);
		}

		public ConnectionPort Value
		{
			get
			{
				return this.value;
			}
			init
			{
				this.value = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
			init
			{
				this.displayName = value;
			}
		}

		/// <summary>
		/// The text is the prefix, the literal word from the next line, then PrintMembers' output;
		/// an option for Port443 labelled "Port 443" yields "ProxyConfigurationReadOnly {
		/// PrintMembersValuePort443 = Port 443 }".
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder("ProxyConfigurationReadOnly { ");
			stringBuilder.Append("PrintMembers");
			if (this.PrintMembers(stringBuilder))
			{
				stringBuilder.Append(' ');
			}
			stringBuilder.Append('}');
			return stringBuilder.ToString();
		}

		protected bool PrintMembers(StringBuilder builder)
		{
			RuntimeHelpers.EnsureSufficientExecutionStack();
			builder.Append("Value");
			builder.Append(this.Value.ToString());
			builder.Append(" = ");
			builder.Append(this.DisplayName);
			return true;
		}

		public static bool operator !=(ConnectionPortOption left, ConnectionPortOption right)
		{
			return !(left == right);
		}

		public static bool operator ==(ConnectionPortOption left, ConnectionPortOption right)
		{
			// The reference check comes first, so two nulls are equal; a null left side with a
			// non-null right side is unequal, and Equals is never called on null.
			return (object)left == right || ((object)left != null && left.Equals(right));
		}

		public override int GetHashCode()
		{
			// Hashes the same three inputs that Equals compares, so equal options always produce
			// equal hashes.
			return (((EqualityComparer<Type>.Default.GetHashCode(this.GetOptionType()) * -1521134295 + EqualityComparer<ConnectionPort>.Default.GetHashCode(this.value)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.displayName)));
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ConnectionPortOption);
		}

		public bool Equals(ConnectionPortOption? other)
		{
			// Compares the option type, then the port, then the label; a null other is unequal.
			return (object)this == other || ((object)other != null && GetOptionType() == other.GetOptionType() && EqualityComparer<ConnectionPort>.Default.Equals(value, other.value) && EqualityComparer<string>.Default.Equals(displayName, other.displayName));
		}

		/// <summary>
		/// Copies both fields through the protected copy constructor, giving a separate but equal
		/// instance.
		/// </summary>
		public ConnectionPortOption Clone()
		{
			return new ConnectionPortOption(this);
		}

		/// <summary>
		/// Allows positional unpacking, for example var (port, name) = option.
		/// </summary>
		public void Deconstruct(out ConnectionPort Value, out string DisplayName)
		{
			Value = this.Value;
			DisplayName = this.DisplayName;
		}
	}

	/// <summary>
	/// Same shape and equality rules as ConnectionPortOption, but for ProxyKind values.
	/// </summary>
	public sealed class ProxyTypeOption : IEquatable<ProxyTypeOption>
	{
		private readonly ProxyKind value;

		private readonly string displayName;

		public ProxyTypeOption(ProxyKind Value, string DisplayName)
		{
			this.value = Value;
			this.displayName = DisplayName;
		}

		protected ProxyTypeOption(ProxyTypeOption original)
		{
			this.value = original.value;
			this.displayName = original.displayName;
		}

		protected Type GetOptionType()
		{
			return typeof(ProxyTypeOption);
		}

		public ProxyKind Value
		{
			get
			{
				return this.value;
			}
			init
			{
				this.value = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
			init
			{
				this.displayName = value;
			}
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder("StringOptionReadOnly { ");
			stringBuilder.Append("PrintMembers");
			if (this.PrintMembers(stringBuilder))
			{
				stringBuilder.Append(' ');
			}
			stringBuilder.Append('}');
			return stringBuilder.ToString();
		}

		protected bool PrintMembers(StringBuilder builder)
		{
			RuntimeHelpers.EnsureSufficientExecutionStack();
			builder.Append("Value");
			builder.Append(this.Value.ToString());
			builder.Append(" = ");
			builder.Append(this.DisplayName);
			return true;
		}

		public static bool operator !=(ProxyTypeOption left, ProxyTypeOption right)
		{
			return !(left == right);
		}

		public static bool operator ==(ProxyTypeOption left, ProxyTypeOption right)
		{
			return (object)left == right || ((object)left != null && left.Equals(right));
		}

		public override int GetHashCode()
		{
			return (((EqualityComparer<Type>.Default.GetHashCode(this.GetOptionType()) * -1521134295 + EqualityComparer<ProxyKind>.Default.GetHashCode(this.value)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.displayName)));
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ProxyTypeOption);
		}

		public bool Equals(ProxyTypeOption? other)
		{
			return (object)this == other || ((object)other != null && GetOptionType() == other.GetOptionType() && EqualityComparer<ProxyKind>.Default.Equals(value, other.value) && EqualityComparer<string>.Default.Equals(displayName, other.displayName));
		}

		public ProxyTypeOption Clone()
		{
			return new ProxyTypeOption(this);
		}

		public void Deconstruct(out ProxyKind Value, out string DisplayName)
		{
			Value = this.Value;
			DisplayName = this.DisplayName;
		}
	}

	/// <summary>
	/// Each member's numeric value equals its port number, with 0 for automatic; that integer is
	/// what gets stored in settings.
	/// </summary>
	public enum ConnectionPort
	{
		PortAuto = 0,
		Port80 = 80,
		Port443 = 443,
		Port8888 = 8888,
		Port5935 = 5935
	}

	/// <summary>
	/// The toolkit generates a public property for each of these fields. The constructor assigns
	/// the fields directly, so no change notifications are raised there.
	/// </summary>
	[ObservableProperty]
	private IReadOnlyDictionary<AppLanguage, string> supportedLanguages;

	[ObservableProperty]
	private AppLanguage selectedLanguage;

	[ObservableProperty]
	private ConnectionPort selectedConnectionPortOption;

	[ObservableProperty]
	private ObservableCollection<ConnectionPortOption> connectionPortOptions;

	[ObservableProperty]
	private IReadOnlyCollection<ProxyTypeOption> proxyTypes;

	/// <summary>
	/// IsManualProxy and IsProxyAuthenticationSupported are computed from ProxyType, so a change
	/// here must notify them too, or bound controls would keep stale state.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsManualProxy))]
	[NotifyPropertyChangedFor(nameof(IsProxyAuthenticationSupported))]
	private ProxyKind proxyType;

	[ObservableProperty]
	private string proxyAddress;

	[ObservableProperty]
	private int proxyPort;

	[ObservableProperty]
	private string proxyUserName;

	[ObservableProperty]
	private string proxyPassword;

	public ProxySettingsViewModel(ILanguageService hostContext)
	{
		IReadOnlyCollection<AppLanguage> languages = ILanguageService.SupportedLanguages;
		// Each language's display name is looked up in the global resources under the enum
		// member's name.
		IEnumerable<KeyValuePair<AppLanguage, string>> source = languages.Select(language => new KeyValuePair<AppLanguage, string>(language, LocalizationResources_Global.ResourceManager.GetString(language.ToString())));
		// The pairs are sorted by localized name before being copied into the dictionary.
		supportedLanguages = new Dictionary<AppLanguage, string>(source.OrderBy(pair => pair.Value));
		selectedLanguage = hostContext.GetCurrentLanguage();
		// An undefined stored value, such as 8080, falls back to PortAuto. The setting is read
		// once for the check and again for the value.
		selectedConnectionPortOption = (Enum.IsDefined((ConnectionPort)AppSettings.GetInstance().GetInt("dec5.connectionPort", 0)) ? ((ConnectionPort)AppSettings.GetInstance().GetInt("dec5.connectionPort", 0)) : ConnectionPort.PortAuto);
		// Port8888 is left out here; AddLegacyPortOptionIfSelected adds it only when that value is
		// already selected.
		connectionPortOptions = new ObservableCollection<ConnectionPortOption>
		{
			new ConnectionPortOption(ConnectionPort.PortAuto, LocalizationResources_Global.Auto),
			new ConnectionPortOption(ConnectionPort.Port80, "Port 80"),
			new ConnectionPortOption(ConnectionPort.Port443, "Port 443"),
			new ConnectionPortOption(ConnectionPort.Port5935, "Port 5935")
		};
		proxyTypes =
		[
			new ProxyTypeOption(ProxyKind.None, LocalizationResources_Global.None),
			new ProxyTypeOption(ProxyKind.HTTP, "HTTP"),
			new ProxyTypeOption(ProxyKind.SOCKS5, "SOCKS 5")
		];
		// The stored integer is cast straight to ProxyKind without the defined-value check used
		// for the port.
		proxyType = (ProxyKind)AppSettings.GetInstance().GetInt("dec5.proxyType", 1);
		proxyAddress = AppSettings.GetInstance().GetString("dec5.proxyHost", string.Empty);
		// A stored 0 becomes 80 and any other value is kept, so 0 gives 80 and 3128 gives 3128.
		proxyPort = ((AppSettings.GetInstance().GetInt("dec5.proxyPort", 80) != 0) ? AppSettings.GetInstance().GetInt("dec5.proxyPort", 80) : 80);
		proxyUserName = AppSettings.GetInstance().GetString("dec5.proxyUserName", string.Empty);
		proxyPassword = AppSettings.GetInstance().GetString("dec5.proxyPassword", string.Empty);
	}

	/// <summary>
	/// Call after construction. The entry is added only when the loaded selection is Port8888, so
	/// the view has an item to show for it. A second call with that selection adds a duplicate
	/// entry.
	/// </summary>
	public void AddLegacyPortOptionIfSelected()
	{
		if (SelectedConnectionPortOption == ConnectionPort.Port8888)
		{
			ConnectionPortOptions.Add(new ConnectionPortOption(ConnectionPort.Port8888, "Custom"));
		}
	}

	/// <summary>
	/// The toolkit generates ImportCACommand for the view to bind to.
	/// </summary>
	[RelayCommand]
	private static void ImportCA()
	{
		string pathForAVDeployment = default(string);
		OpenFileDialog openFileDialog = new OpenFileDialog();
		openFileDialog.DefaultExt = ".pem";
		openFileDialog.Filter = LocalizationResources_Settings.CertificateFiles + " (*.pem)|*.pem";
		openFileDialog.Multiselect = false;
		openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
		OpenFileDialog dialog = openFileDialog;
		// A null dialog result, as when the dialog is cancelled, counts as false, and nothing is
		// imported.
		if (dialog.ShowDialog().GetValueOrDefault(defaultValue: false))
		{
			try
			{
				// The comparison is exact and case-sensitive, so a file named cert.PEM is rejected
				// as an invalid format.
				if (Path.GetExtension(dialog.FileName) != ".pem")
				{
					MessageDialogs.ShowMessage(LocalizationResources_Settings.FileFormatIsInvalid, LocalizationResources_Settings.InvalidFileFormat, MessageSeverity.Error, false, string.Empty);
					return;
				}
				// The target is a fixed file name inside the store's certificate folder, so every
				// import writes to the same path.
				pathForAVDeployment = Path.Combine(CertificateStore.GetInstance().GetCertificateFolder(), "InstalledSSLDecryptionCertificate.pem");
				// A false result is reported as needing administrator rights. On success the store
				// reloads its certificates so the imported one is picked up.
				if (CertificateImporter.GetInstance().Import(dialog.FileName, pathForAVDeployment))
				{
					CertificateStore.GetInstance().LoadCertificates();
					MessageDialogs.ShowMessage(LocalizationResources_Settings.CertificateAuthorityCorrectlyImported, LocalizationResources_Settings.CAImported, MessageSeverity.Information, false, string.Empty);
				}
				else
				{
					MessageDialogs.ShowMessage(LocalizationResources_Settings.CertificateAuthorityImportFailedAdminRequired, LocalizationResources_Settings.CAImportFailed, MessageSeverity.Error, false, string.Empty);
				}
			}
			catch (FileNotFoundException ex)
			{
				// A missing file shows the exception's own message to the user, while the handler
				// below shows a generic import-failed text.
				Log.Logger.Error("EngineConfigurationManagerWindowsV4::HandleImportCertificateAuthority error null. " + ex.Message);
				MessageDialogs.ShowMessage(ex.Message, LocalizationResources_Global.Error, MessageSeverity.Error, false, string.Empty);
			}
			catch (Exception ex2)
			{
				Log.Logger.Error("EngineConfigurationManagerWindowsV4::HandleImportCertificateAuthority error null. " + ex2.Message);
				MessageDialogs.ShowMessage(LocalizationResources_Settings.CertificateAuthorityImportFailed, LocalizationResources_Settings.CAImportFailed, MessageSeverity.Error, false, string.Empty);
			}
		}
	}

	/// <summary>
	/// The toolkit generates ApplyConfigurationCommand. If SaveSettings throws, the success message
	/// is skipped and the error is logged and shown instead.
	/// </summary>
	[RelayCommand]
	private void ApplyConfiguration()
	{
		try
		{
			SaveSettings();
			ShowSavedMessage();
		}
		catch (Exception ex)
		{
			Log.Logger.Error(ex, "EngineConfigurationManagerWindowsV4::ExecuteSaveSettings error null.");
			ShowSaveErrorMessage();
		}
	}

	private void SaveSettings()
	{
		// Every value is written as a string; the port and proxy type are stored as their integer
		// values, so Port443 becomes "443".
		AppSettings.GetInstance().SetString("dec5.language", ILanguageService.LanguageToLanguageCode(SelectedLanguage));
		AppSettings.GetInstance().SetString("dec5.connectionPort", ((int)SelectedConnectionPortOption).ToString());
		AppSettings.GetInstance().SetString("dec5.proxyType", ((int)ProxyType).ToString());
		// With no proxy, host and port are written as empty strings instead of the values still
		// held in the fields.
		AppSettings.GetInstance().SetString("dec5.proxyHost", (ProxyType != ProxyKind.None) ? ProxyAddress : string.Empty);
		AppSettings.GetInstance().SetString("dec5.proxyPort", (ProxyType != ProxyKind.None) ? ProxyPort.ToString() : string.Empty);
		// Credentials are kept only for HTTP; choosing SOCKS5 or none clears the stored user name
		// and password.
		AppSettings.GetInstance().SetString("dec5.proxyUserName", IsProxyAuthenticationSupported ? ProxyUserName : string.Empty);
		AppSettings.GetInstance().SetString("dec5.proxyPassword", IsProxyAuthenticationSupported ? ProxyPassword : string.Empty);
		// Save runs after all the values are set, so the settings are saved in a single call at
		// the end.
		AppSettings.GetInstance().Save();
	}

	private static void ShowSavedMessage()
	{
		MessageDialogs.ShowMessage(LocalizationResources_Settings.ConfigurationSuccessfullySaved, LocalizationResources_Settings.ConfigurationApplied, false, string.Empty);
	}

	private static void ShowSaveErrorMessage()
	{
		MessageDialogs.ShowMessage(LocalizationResources_Settings.ErrorSavingConfiguration, LocalizationResources_Settings.ConfigurationError, MessageSeverity.Error, false, string.Empty);
	}

	/// <summary>
	/// True for HTTP or SOCKS5; false for None and any other value.
	/// </summary>
	public bool IsManualProxy
	{
		get
		{
			if (ProxyType != ProxyKind.HTTP)
			{
				return ProxyType == ProxyKind.SOCKS5;
			}
			return true;
		}
	}

	public bool IsProxyAuthenticationSupported => ProxyType == ProxyKind.HTTP;

	/// <summary>
	/// Always returns true.
	/// </summary>
	public static bool IsAlwaysEnabled
	{
		get
		{
			return true;
		}
	}
}
