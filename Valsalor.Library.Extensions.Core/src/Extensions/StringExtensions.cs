namespace Valsalor.Library.Extensions.Core;

public static class StringExtensions
{
	public static bool IsNotNullOrEmpty( this string? text ) => !string.IsNullOrEmpty( text );

	/// <summary>
	/// The text, or the alternative when the text is null or empty.
	/// </summary>
	public static string IfNullOrEmpty( this string? text, string alternative ) => string.IsNullOrEmpty( text ) ? alternative : text;

	public static bool EqualsAnyOfIgnoringCase( this string? text, params string[] candidates )
	{
		return candidates.Any( candidate => string.Equals( text, candidate, StringComparison.OrdinalIgnoreCase ) );
	}

	public static bool ContainsAnyOf( this string text, params string[] parts )
	{
		return parts.Any( text.Contains );
	}
}
