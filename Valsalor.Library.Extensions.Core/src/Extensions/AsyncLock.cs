namespace Valsalor.Library.Extensions.Core;

/// <summary>
/// A lock for async code: <c>using ( await AsyncLock.Single() ) { ... }</c>. Single() is one
/// lock for the whole process; it is not re-entrant.
/// </summary>
public sealed class AsyncLock
{
	private static readonly AsyncLock single = new();

	private readonly SemaphoreSlim semaphore = new( 1, 1 );

	public static Task<IDisposable> Single( CancellationToken cancellationToken = default ) => single.LockAsync( cancellationToken );

	public async Task<IDisposable> LockAsync( CancellationToken cancellationToken = default )
	{
		await semaphore.WaitAsync( cancellationToken ).ConfigureAwait( false );

		return new Releaser( semaphore );
	}

	private sealed class Releaser( SemaphoreSlim semaphore ) : IDisposable
	{
		private int disposed;

		public void Dispose()
		{
			if ( Interlocked.Exchange( ref disposed, 1 ) == 0 )
				semaphore.Release();
		}
	}
}
