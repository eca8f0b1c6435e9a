using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using LocalizationResources;

internal sealed class ProcessViewModel : INotifyPropertyChanged
{
    private readonly ProcessStats adapter;
    private readonly IItemProvider client;

    private ICommand? killCommand;

    public ProcessViewModel(ProcessStats process, IItemProvider provider)
    {
        adapter = process;
        client = provider;

        // Every change on the wrapped stats object is re-raised under the same property name, so
        // bindings to Name and CPU follow it directly.
        adapter.PropertyChanged += (s, e) =>
        {
            PropertyChanged?.Invoke(this, e);

            // The icon is derived from the name, so a name change also has to refresh Icon.
            if (e.PropertyName == nameof(Name)) {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Icon"));
            }

            // The formatted values are derived from CPU and Memory, so they are refreshed as well.
            if (e.PropertyName == nameof(CPU)) {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FormattedCPU)));
            }
            if (e.PropertyName == nameof(ProcessStats.Memory)) {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FormattedMemory)));
            }
        };
    }

    public string Name
    {
        get => adapter.Name;
        set => adapter.Name = value;
    }
    public uint MemoryBytes
    {
        get => adapter.Memory;
        set => adapter.Memory = value;
    }
    public double CPU
    {
        get => adapter.CPU;
        set => adapter.CPU = value;
    }
    public uint ID => adapter.ProcessId;

    public string FormattedCPU => Math.Round(adapter.CPU).ToString();
    public ICommand KillCommand => killCommand ??= new RelayCommand2(KillProcess, p => true);
    /// <summary>
    /// Memory is divided by 1024 in integer arithmetic before formatting, so 1536000 shows as
    /// "1,500" and any remainder is dropped.
    /// </summary>
    public string FormattedMemory => string.Format(
        LocalizationResources_Global.FormattedMemory_KB, (MemoryBytes / 1024).ToString("N0"));

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Passes the process ID narrowed to int; with no cancellation token the call cannot be aborted
    /// from here.
    /// </summary>
    private async void KillProcess(object p)
    {
        try
        {
            await client.GetItemAsync((int)ID, CancellationToken.None);
        }
        catch (Exception)
        {
            // The process may already be gone or the connection lost; there is nothing to update here.
        }
    }
}
