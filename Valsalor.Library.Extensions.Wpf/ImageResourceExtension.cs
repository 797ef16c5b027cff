using System.IO.Packaging;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace Valsalor.Library.Extensions.Wpf;

/// <summary>
/// <c>{extensions:ImageResource Images/grid_16x16.png}</c>: the image resource at the given path (relative to the
/// project root) of the entry assembly, as a BitmapImage loaded from its pack URI.
/// </summary>
[MarkupExtensionReturnType( typeof( BitmapImage ) )]
public class ImageResourceExtension : MarkupExtension
{
	public ImageResourceExtension()
	{
	}

	public ImageResourceExtension( string path )
	{
		Path = path;
	}

	[ConstructorArgument( "path" )]
	public string Path { get; set; } = "";

	public override object ProvideValue( IServiceProvider serviceProvider )
	{
		return new BitmapImage( GetPackUri( Path ) );
	}

	/// <summary>
	/// pack://application:,,,/&lt;entry assembly&gt;;component/&lt;path&gt;.
	/// </summary>
	private static Uri GetPackUri( string path )
	{
		// Reading the scheme registers "pack" with Uri before the first pack URI is parsed.
		_ = PackUriHelper.UriSchemePack;

		var relativePath = path.TrimStart( '/' );
		var assemblyName = Assembly.GetEntryAssembly()!.GetName().Name;

		return new Uri( $"pack://application:,,,/{assemblyName};component/{relativePath}", UriKind.Absolute );
	}
}
