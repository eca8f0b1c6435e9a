#nullable enable

#region Using Directives

using System;
using System.Diagnostics;
using System.Windows.Input;

#endregion

/// <summary>
/// A command that relays its execution and availability to delegates.
/// </summary>
internal sealed class RelayCommand2 : ICommand
{

    private readonly Action<object?> execute;
    private readonly Predicate<object?>? canExecute;

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="execute">The action to run when the command executes.</param>
    /// <param name="canExecute">Decides whether the command can execute (null means always).</param>
    public RelayCommand2(Action<object?> execute, Predicate<object?>? canExecute = null)
    {
        // The execute delegate is required; a null canExecute is allowed and means the command is
        // always available.
        if (execute == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(1375975398));
        }
        this.execute = execute;
        this.canExecute = canExecute;
    }

    #endregion

    [DebuggerStepThrough]
    public bool CanExecute(object? parameter)
    {
        // With no predicate, the command can always execute.
        if (this.canExecute == null)
        {
            return true;
        }
        return this.canExecute(parameter);
    }

    public event EventHandler? CanExecuteChanged
    {
        add
        {
            // Handlers are forwarded to CommandManager.RequerySuggested, so WPF decides when to
            // re-query CanExecute; this class never raises the event itself.
            CommandManager.RequerySuggested += value;
        }
        remove
        {
            CommandManager.RequerySuggested -= value;
        }
    }

    public void Execute(object? parameter)
    {
        this.execute(parameter);
    }
}
