using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The device's process list for ProcessListView: read from the session's process provider now and
/// then every interval while refreshing; rows are kept per process id and updated in place.
/// </summary>
internal sealed class ProcessListViewModel : INotifyPropertyChanged
{
    private readonly RemoteDeviceSession _session;
    private readonly IItemProvider _provider;
    private CancellationTokenSource _refreshing;

    public ProcessListViewModel(RemoteDeviceSession session, IItemProvider provider)
    {
        _session = session;
        _provider = provider;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<ProcessViewModel> Processes { get; } = new();

    /// <summary>Reads the list now and then every intervalMilliseconds until StopRefreshing.</summary>
    public void StartRefreshing(int intervalMilliseconds)
    {
        StopRefreshing();
        var refreshing = _refreshing = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            while (!refreshing.IsCancellationRequested)
            {
                try
                {
                    await RefreshAsync(refreshing.Token);
                    await Task.Delay(intervalMilliseconds, refreshing.Token);
                }
                catch (OperationCanceledException)
                {
                }
            }
        });
    }

    public void StopRefreshing()
    {
        _refreshing?.Cancel();
        _refreshing = null;
    }

    public async Task RefreshAsync(CancellationToken cancellationToken)
    {
        var items = await _provider.GetItemsAsync(cancellationToken);
        _session.PlatformContext.GetDispatcher().BeginInvoke(() =>
        {
            var ids = items.Select(p => p.ProcessId).ToHashSet();
            foreach (var gone in Processes.Where(p => !ids.Contains(p.ID)).ToList())
            {
                Processes.Remove(gone);
            }

            foreach (var item in items)
            {
                var row = Processes.FirstOrDefault(p => p.ID == item.ProcessId);
                if (row == null)
                {
                    Processes.Add(new ProcessViewModel(item, _provider));
                }
                else
                {
                    row.Name = item.Name;
                    row.MemoryBytes = item.Memory;
                    row.CPU = item.CPU;
                }
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Processes)));
        });
    }
}
