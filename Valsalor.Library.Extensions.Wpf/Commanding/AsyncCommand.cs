using System.Windows.Input;

namespace Valsalor.Library.Extensions.Wpf.Commanding;

/// <summary>
/// A command that runs an asynchronous delegate. CanExecute asks the optional canExecute delegate (without one the
/// command can always execute); its answer is requeried only when RaiseCanExecuteChanged is called.
/// </summary>
public class AsyncCommand : ICommand
{
	private readonly Func<object?, Task> execute;
	private readonly Func<object?, bool>? canExecute;

	public AsyncCommand( Func<Task> execute, Func<bool>? canExecute = null )
		: this( _ => execute(), canExecute == null ? null : _ => canExecute() )
	{
	}

	protected AsyncCommand( Func<object?, Task> execute, Func<object?, bool>? canExecute )
	{
		this.execute = execute;
		this.canExecute = canExecute;
	}

	public event EventHandler? CanExecuteChanged;

	public bool CanExecute( object? parameter )
	{
		return canExecute?.Invoke( parameter ) ?? true;
	}

	/// <summary>
	/// Starts the delegate; an exception it throws surfaces on the caller's synchronization context (the
	/// dispatcher).
	/// </summary>
	public async void Execute( object? parameter )
	{
		await execute( parameter );
	}

	public void RaiseCanExecuteChanged()
	{
		CanExecuteChanged?.Invoke( this, EventArgs.Empty );
	}
}

/// <summary>
/// An AsyncCommand with a parameter of type <typeparamref name="T"/>; a parameter of another type, or null, gives
/// default(T).
/// </summary>
public class AsyncCommand<T> : AsyncCommand
{
	public AsyncCommand( Func<T, Task> execute, Func<T, bool>? canExecute = null )
		: base( parameter => execute( ConvertParameter( parameter ) ),
				canExecute == null ? null : parameter => canExecute( ConvertParameter( parameter ) ) )
	{
	}

	private static T ConvertParameter( object? parameter )
	{
		return parameter is T value ? value : default!;
	}
}
