using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using LocalizationResources;

internal sealed partial class LocalDeviceViewModel : ObservableObject
{
	#region Properties

	#region ViewModels

	[ObservableProperty]
	private string? title;

	[ObservableProperty]
	private string? name;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanSave))]
	[NotifyCanExecuteChangedFor(nameof(SaveCommand))]
	private string? address;

	#endregion
	#region Input

	public string Password
	{
		get => password!;
		set
		{
			if (SetProperty(ref password, value, StringDecoder.GetString(1375933489)))
			{
				hasStoredPassword = false;
			}
		}
	}

	public bool hasStoredPassword;

	/// <remarks>Bound to <see cref="Password"/>.</remarks>
	private string? password;

	private readonly string? storedPassword;

	#endregion
	#region Output

	public ConnectionCredential? result;

	#endregion
	#endregion

	public LocalDeviceViewModel(ConnectionCredential? localDevice)
	{
		if (localDevice is null)
		{
			Title = LocalizationResources_DeviceConnection.AddLocalDevice;
			Name = string.Empty;
			Address = string.Empty;
			Password = string.Empty;
		}
		else
		{
			Title = LocalizationResources_DeviceConnection.EditLocalDevice;
			Name = localDevice.Name;
			Address = localDevice.Address;

			if (!string.IsNullOrWhiteSpace(localDevice.Password))
			{
				Password = StringDecoder.GetString(1375946779);
				storedPassword = localDevice.Password;
				hasStoredPassword = true;
			}
		}
	}

	#region Commands

	private bool CanSave => HasAddress();

	/// <summary>
	/// A command for adding or editing a device and closing the dialog.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanSave))]
	private void Save(object? _)
	{
		result = new ConnectionCredential(Address!.Trim(), Name!.Trim(), hasStoredPassword ? storedPassword! : Password);

		if (_ is not Window window)
		{
			return;
		}

		window.Close();
	}

	#endregion
	#region Functions

	private bool HasAddress()
	{
		return !string.IsNullOrWhiteSpace(Address);
	}

	/// <summary>
	/// A command for closing the dialog without adding a device or changing an existing one.
	/// </summary>
	[RelayCommand]
	private static void Cancel(object? _)
	{
		if (_ is not Window window)
		{
			return;
		}

		window.Close();
	}

	#endregion
}
