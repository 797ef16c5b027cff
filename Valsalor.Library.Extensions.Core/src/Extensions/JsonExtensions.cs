using System.Text.Json;

namespace Valsalor.Library.Extensions.Core;

/// <summary>
/// JSON round trip with System.Text.Json and its default options. The runtime type is written,
/// so properties of derived types are kept.
/// </summary>
public static class JsonExtensions
{
	public static string SerializeToJsonString<T>( this T value )
	{
		return JsonSerializer.Serialize( value, value?.GetType() ?? typeof( T ) );
	}

	public static T DeserializeJsonTo<T>( this string json )
	{
		return JsonSerializer.Deserialize<T>( json )!;
	}

	/// <summary>
	/// False, with the default value, when the text is not JSON of the type.
	/// </summary>
	public static bool TryDeserializeJsonTo<T>( this string json, out T? value )
	{
		try
		{
			value = JsonSerializer.Deserialize<T>( json );

			return true;
		}
		catch ( Exception ex ) when ( ex is JsonException or NotSupportedException )
		{
			value = default;

			return false;
		}
	}
}
