/*
 * Dialog view model that edits an IPv4 address and a subnet mask and exposes the outcome as an
 * AddressMaskBase result. Result starts as a cancelled result. Apply replaces it with the entered
 * address and mask, and cancel resets it. Both then close every open window whose title matches a
 * resource string. The apply command is enabled only while both texts validate, and each property
 * setter asks the command to re-query that check whenever its value changes.
 */
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

public sealed class NetworkConfigViewModel : ObservableObject, IResultHolder<AddressMaskBase>
{
    private readonly DeviceInfo parent;

    private string ipAddress;

    private string mask;

    private AddressMaskBase result;

    private readonly IRelayCommand _applyConfiguration;

    private readonly IRelayCommand _cancelConfiguration;

    public NetworkConfigViewModel(DeviceInfo parent)
    {
       this.parent = parent;
       ipAddress = string.Empty;
       mask = string.Empty;
       // Because Result starts as cancelled, closing the dialog without either command leaves a
       // cancelled result.
       Result = new AddressMaskBase.CancelledResult();
       _applyConfiguration = new RelayCommand(apply, canApply);
       _cancelConfiguration = new RelayCommand(cancel);
    }

    public string IPAddress
    {
        get
        {
            return ipAddress;
        }
        set
        {
            // SetProperty returns true only when the value actually changed, so the apply command
            // re-evaluates canApply just then.
            if (SetProperty(ref ipAddress, value, ResourceStrings.GetString(-1659881379)))
                ApplyConfiguration.NotifyCanExecuteChanged();
        }
    }

    public string Mask
    {
        get
        {
            return mask;
        }
        set
        {
            if (SetProperty(ref mask, value, ResourceStrings.GetString(-1659881372)))
                ApplyConfiguration.NotifyCanExecuteChanged();
        }
    }

    public AddressMaskBase Result
    {
        get
        {
            return result;
        }
        private set
        {
            result = value;
        }
    }

    public IRelayCommand ApplyConfiguration => _applyConfiguration;

    public IRelayCommand CancelConfiguration => _cancelConfiguration;

    private void apply()
    {
        Result = new AddressMaskBase.AddressMask(IPAddress, Mask);
        foreach (Window window in Application.Current.Windows)
        {
            if (window.Title == ResourceStrings.GetString(-1659881462))
                window.Close();
        }
    }

    private void cancel()
    {
        Result = new AddressMaskBase.CancelledResult();
        foreach (Window window in Application.Current.Windows)
        {
            if (window.Title == ResourceStrings.GetString(-1659881462))
                window.Close();
        }
    }

    private bool isIPAddressReady()
    {
        string ipAddress = IPAddress;
        System.Net.IPAddress ipAddress1;
        // Three dots are required because IPAddress.TryParse alone also accepts shorter forms such
        // as "10.1".
        return ipAddress.Count(aChar => aChar == '.') == 3
               && System.Net.IPAddress.TryParse(IPAddress, out ipAddress1);
    }

    private bool isMaskReady()
    {
        if (Mask.Count(aChar => aChar == '.') != 3 || !System.Net.IPAddress.TryParse(Mask, out System.Net.IPAddress ipAddress))
            return false;

        byte[] addressBytes = ipAddress.GetAddressBytes();
        bool readZero = false;
        foreach (byte num1 in addressBytes)
        {
            for (int index = 7; index >= 0; --index)
            {
                bool flag = (num1 & 1 << index) != 0;
                if (flag & readZero)
                    return false;
                if (!flag)
                    readZero = true;
            }
        }
        return true;
    }

    private bool canApply()
    {
        return isIPAddressReady() && isMaskReady();
    }
}
