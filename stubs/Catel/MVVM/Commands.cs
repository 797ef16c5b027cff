// Stand-in for Catel.MVVM's ICatelCommand, Command, TaskCommand and TaskCommand<T>: they run their delegates when
// CanExecute allows it and raise CanExecuteChanged on the UI thread when asked to.
using System.Windows;
using System.Windows.Input;

namespace Catel.MVVM;

public interface ICatelCommand : ICommand
{
    void RaiseCanExecuteChanged();
}

/// <summary>
/// Shared event plumbing: CanExecuteChanged is raised on the dispatcher of the application when called from
/// another thread.
/// </summary>
public abstract class CommandBase : ICatelCommand
{
    public event EventHandler CanExecuteChanged;

    public void RaiseCanExecuteChanged()
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(new Action(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty)));
            return;
        }

        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public abstract bool CanExecute(object parameter);

    public abstract void Execute(object parameter);
}

public class Command : CommandBase
{
    private readonly Action execute;
    private readonly Func<bool> canExecute;

    public Command(Action execute, Func<bool> canExecute = null)
    {
        this.execute = execute;
        this.canExecute = canExecute;
    }

    public override bool CanExecute(object parameter)
    {
        return canExecute?.Invoke() ?? true;
    }

    public override void Execute(object parameter)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        execute();
    }
}

/// <summary>
/// Runs an asynchronous delegate. While it runs the command cannot execute again.
/// </summary>
public class TaskCommand<TExecuteParameter> : CommandBase
{
    private readonly Func<TExecuteParameter, Task> execute;
    private readonly Func<TExecuteParameter, bool> canExecute;

    public TaskCommand(Func<TExecuteParameter, Task> execute, Func<TExecuteParameter, bool> canExecute = null)
    {
        this.execute = execute;
        this.canExecute = canExecute;
    }

    public bool IsExecuting { get; private set; }

    public override bool CanExecute(object parameter)
    {
        return !IsExecuting && (canExecute?.Invoke(ToParameter(parameter)) ?? true);
    }

    public override async void Execute(object parameter)
    {
        await ExecuteAsync(parameter);
    }

    public async Task ExecuteAsync(object parameter)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        IsExecuting = true;
        RaiseCanExecuteChanged();
        try
        {
            await execute(ToParameter(parameter));
        }
        finally
        {
            IsExecuting = false;
            RaiseCanExecuteChanged();
        }
    }

    private static TExecuteParameter ToParameter(object parameter)
    {
        return parameter is TExecuteParameter typed ? typed : default;
    }
}

public class TaskCommand : TaskCommand<object>
{
    public TaskCommand(Func<Task> execute, Func<bool> canExecute = null)
        : base(_ => execute(), canExecute == null ? null : _ => canExecute())
    {
    }
}
