using System.ComponentModel;

/// <summary>One process on the device: its name, memory (bytes), CPU share (percent) and id.</summary>
internal sealed class ProcessStats : INotifyPropertyChanged
{
    private string _name;
    private uint _memory;
    private double _cpu;

    public event PropertyChangedEventHandler PropertyChanged;

    public uint ProcessId { get; set; }

    public string Name
    {
        get => _name;
        set => Set(ref _name, value, nameof(Name));
    }

    public uint Memory
    {
        get => _memory;
        set => Set(ref _memory, value, nameof(Memory));
    }

    public double CPU
    {
        get => _cpu;
        set => Set(ref _cpu, value, nameof(CPU));
    }

    private void Set<T>(ref T field, T value, string name)
    {
        if (!Equals(field, value))
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
