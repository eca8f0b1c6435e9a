using System.ComponentModel;
using System.Windows.Controls;

namespace Shell;

/// <summary>Sorts a list's items by the given property (none: the source's own order) and keeps its selection in view.</summary>
internal static class ItemsSelectionHelper
{
    public static void Sort(ItemCollection items, string? propertyName, ListView list, ListSortDirection? direction)
    {
        if (items.SortDescriptions.Count > 0)
        {
            items.SortDescriptions.Clear();
        }
        if (propertyName != null)
        {
            items.SortDescriptions.Add(new SortDescription(propertyName, direction ?? ListSortDirection.Ascending));
        }
        if (list.SelectedItem != null)
        {
            list.ScrollIntoView(list.SelectedItem);
        }
    }
}
