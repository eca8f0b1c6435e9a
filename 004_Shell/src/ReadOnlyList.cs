using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>A read-only view of a list (device displays, sub-devices).</summary>
internal sealed class ReadOnlyList<T>(IList<T> items) : ReadOnlyCollection<T>(items);
