/// <summary>Whether WindowSnapper holds its window docked (maximized on a screen) or free.</summary>
internal enum DockState
{
    Undocked,
    Docked,
}
