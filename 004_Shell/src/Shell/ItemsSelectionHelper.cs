using System.ComponentModel;
using System.Windows.Controls;

namespace Shell;

/// <summary>Re-sorts a list's items (by the given property, or in the source's own order) and keeps its selection in view.</summary>
internal static class ItemsSelectionHelper
{
    public static void Sort(ItemCollection items, string? propertyName, ListView list, ListSortDirection? direction)
    {
        items.SortDescriptions.Clear();
        if (propertyName != null)
        {
            items.SortDescriptions.Add(new SortDescription(propertyName, direction ?? ListSortDirection.Ascending));
        }
        items.Refresh();
        if (list.SelectedItem != null)
        {
            list.ScrollIntoView(list.SelectedItem);
        }
    }
}
