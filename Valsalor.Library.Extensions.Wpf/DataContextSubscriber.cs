using System.Windows;

namespace Valsalor.Library.Extensions.Wpf;

/// <summary>
/// Keeps a view subscribed to its view model: <c>attach</c> runs for each DataContext of the type
/// <typeparamref name="TViewModel"/> the view gets (also the one it has already), <c>detach</c> when that
/// DataContext is replaced and on Dispose. Other DataContext types are ignored.
/// </summary>
public abstract class DataContextSubscriber : IDisposable
{
	public static DataContextSubscriber CreateFor<TView, TViewModel>( TView view, Action<TView, TViewModel> attach, Action<TView, TViewModel> detach )
		where TView : FrameworkElement
		where TViewModel : class
	{
		return new Subscriber<TView, TViewModel>( view, attach, detach );
	}

	public abstract void Dispose();

	private sealed class Subscriber<TView, TViewModel> : DataContextSubscriber
		where TView : FrameworkElement
		where TViewModel : class
	{
		private readonly TView view;
		private readonly Action<TView, TViewModel> attach;
		private readonly Action<TView, TViewModel> detach;
		private TViewModel? attachedViewModel;

		public Subscriber( TView view, Action<TView, TViewModel> attach, Action<TView, TViewModel> detach )
		{
			this.view = view;
			this.attach = attach;
			this.detach = detach;

			view.DataContextChanged += OnDataContextChanged;
			AttachTo( view.DataContext as TViewModel );
		}

		public override void Dispose()
		{
			view.DataContextChanged -= OnDataContextChanged;
			AttachTo( null );
		}

		private void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			AttachTo( e.NewValue as TViewModel );
		}

		private void AttachTo( TViewModel? viewModel )
		{
			if ( ReferenceEquals( attachedViewModel, viewModel ) )
				return;

			if ( attachedViewModel != null )
				detach( view, attachedViewModel );

			attachedViewModel = viewModel;

			if ( viewModel != null )
				attach( view, viewModel );
		}
	}
}
