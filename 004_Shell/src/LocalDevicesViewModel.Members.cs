using System;
using System.Threading.Tasks;
using System.Windows;
using Shell;

internal sealed partial class LocalDevicesViewModel
{
    // The dialogs the commands open: the device window and message boxes by default. Held as
    // delegates so the commands' rules also run where WPF cannot (the tests put their own here).
    internal Func<LocalDeviceViewModel, Task> ShowDeviceWindow = ShowLoginWindowAsync;

    internal Action<string, string> ShowError = (message, caption) =>
        MessageBoxHelper.ShowMessageWithButtons(message, caption, MessageKind.Error, false, string.Empty);

    internal Func<string, string, bool> ConfirmRemove = (message, caption) =>
        MessageBoxHelper.ShowYesNo(message, caption, MessageKind.Question, false, string.Empty, string.Empty) is MessageBoxResult.Yes;

    private static async Task ShowLoginWindowAsync(LocalDeviceViewModel device)
    {
        LoginWindow localDeviceWindow = new(device);
        await Application.Current.Dispatcher.InvokeAsync(localDeviceWindow.ShowDialog);
    }
}
