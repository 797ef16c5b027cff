/*
 * Wraps an optional COM object so that disposing it, for instance in a using block, calls
 * Marshal.ReleaseComObject on it; with a null instance Dispose does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Valsalor.Library.Extensions.Core;

public class SafeComHandler<TComObject> : IDisposable where TComObject : class
{
	private readonly TComObject? comInstance;

	internal SafeComHandler( TComObject? comInstance )
	{
		this.comInstance = comInstance;
	}

	public TComObject? Instance => comInstance;

	[SupportedOSPlatform( "windows" )]
	public void Dispose()
	{
		if ( this.comInstance != null )
			Marshal.ReleaseComObject( this.comInstance );
	}
}
