using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>The device's processes: listed, and ended by id.</summary>
internal interface IItemProvider
{
    Task<IReadOnlyList<ProcessStats>> GetItemsAsync(CancellationToken cancellationToken);

    /// <summary>Ends the process with the id; true when the device did.</summary>
    Task<bool> GetItemAsync(int id, CancellationToken cancellationToken);
}
