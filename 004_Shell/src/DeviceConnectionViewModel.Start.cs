internal sealed partial class DeviceConnectionViewModel
{
    /// <summary>Every binding on the main window reads its value again.</summary>
    public void Refresh() => RaisePropertyChanged(string.Empty);
}
