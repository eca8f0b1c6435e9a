using System.ComponentModel;

/// <summary>Base of the update prompts (UpdateDialogBuilder, UpdatePrompt).</summary>
internal abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
}
